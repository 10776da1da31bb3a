/*
 * Checks the text format each GSMDevice Save method writes to its device folder. The constructor
 * points the shared BusinessLogic user at "tester" and makes a device with a random name. Each
 * test fills one member list or field, calls the matching Save, then reads the file back through
 * ReadLines and compares the lines exactly.
 */
using System;
using System.IO;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Device's local files: each Save* method writes, under the user's and the device's folder, the
    /// lines that the list windows split again when they open.
    /// </summary>
    public class DeviceFileTests
    {
        private readonly GSMDevice _Dev;

        public DeviceFileTests()
        {
            // The user name on the shared singleton is one part of every file path, so it must be
            // set before any Save or ReadLines call.
            BusinessLogic.GetInstance().UserName = "tester";
            // xUnit builds a new class instance for each test, so the random eight-character name
            // gives each test its own folder and no files left from another test.
            _Dev = new GSMDevice("G" + Guid.NewGuid().ToString("N").Substring(0, 8), "000001", "ON");
        }

        /// <summary>
        /// The path the windows read, e.g. SHLSettingWnd: BaseDirectory\UserName\strDevName\SHLInfo.txt.
        /// </summary>
        private string[] ReadLines(string strFile)
        {
            // The path is joined with backslashes, so it matches the Windows-style paths that the
            // Save methods are expected to use.
            return File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + _Dev.strDevName + "\\" + strFile);
        }

        [Fact]
        public void SaveSHLWritesSerialNumberStartEndDaysAndReplacesTheOldList()
        {
            _Dev.SHLNumMemberData.Add(new SHLNumMember { UserName = "SHL001", Num = "123", StartTime = "08:00", EndTime = "18:00", IsMon = true, IsWed = true, IsSun = true });
            _Dev.SaveSHL();
            _Dev.SHLNumMemberData.Add(new SHLNumMember { UserName = "SHL002", Num = "456", StartTime = "09:30", EndTime = "10:00", IsTue = true });
            _Dev.SaveSHL();

            // Days become digit positions from Monday: Mon, Wed and Sun give "137" and Tue gives
            // "2". The second save rewrites the whole list, so SHL001 appears only once.
            Assert.Equal(new[] { "SHL001-123-08:00-18:00-137", "SHL002-456-09:30-10:00-2" }, ReadLines("SHLInfo.txt"));
        }

        [Fact]
        public void SavePHLWritesSerialNumberTimesAndDates()
        {
            _Dev.PHLNumMemberData.Add(new PHLNumMember { UserName = "PHL001", Num = "138", StartTime = "08:00", EndTime = "18:00", StartDate = "260101", EndDate = "261231" });
            _Dev.SavePHL();

            Assert.Equal(new[] { "PHL001-138-08:00-18:00-260101-261231" }, ReadLines("PHLInfo.txt"));
        }

        [Fact]
        public void SaveQHLWritesSerialNumberTimes()
        {
            _Dev.QHLNumMemberData.Add(new QHLNumMember { UserName = "QHL001", Num = "139", Times = "5" });
            _Dev.SaveQHL();

            Assert.Equal(new[] { "QHL001-139-5" }, ReadLines("QHLInfo.txt"));
        }

        [Fact]
        public void SaveLOGWritesUserNumberTime()
        {
            _Dev.LOGNumMemberData.Add(new LOGNumMember { UserName = "LOG001", Num = "137", Time = "20261213 0800" });
            _Dev.SaveLOG();

            Assert.Equal(new[] { "LOG001-137-20261213 0800" }, ReadLines("LOGInfo.txt"));
        }

        [Fact]
        public void SaveWHLWritesSerialNumberToTheGroupFile()
        {
            // SaveWHL writes to strWHLFileName. This path must be set first and placed inside the
            // device folder so that ReadLines can find the file.
            _Dev.strWHLFileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + _Dev.strDevName + "\\WHL1G-home.txt";
            _Dev.WHLNumMemberData.Add(new WHLNumMember { UserName = "WHL001", Num = "13800000000" });
            _Dev.SaveWHL();

            Assert.Equal(new[] { "WHL001-13800000000" }, ReadLines("WHL1G-home.txt"));
        }

        [Fact]
        public void SaveAlarmWritesTheFiveNumbersOneALine()
        {
            _Dev.strComAlarm1 = "111";
            _Dev.strComAlarm3 = "333";
            _Dev.SaveAlarm();

            // Alarms 2, 4 and 5 were never set, so they come out as "0000".
            Assert.Equal(new[] { "111", "0000", "333", "0000", "0000" }, ReadLines("AlarmInfo.txt"));
        }
    }
}
