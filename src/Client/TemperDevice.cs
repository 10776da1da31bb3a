/*
 * Represents a temperature device whose state arrives as heartbeat strings. AnalyseHeartData logs
 * each heartbeat and pulls its fields out with HeartValue. It sets the bound properties, each of
 * which raises Notify, adds the reading to ValueList1 on the UI thread and passes it to an open
 * TmperShowWnd. Parse failures are logged rather than thrown, and the log is trimmed to stay near
 * a hundred entries. ValueList1His and ValueList2His are not filled in this class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Client
{
    /// <summary>
    /// 温度设备类
    /// </summary>
    public class TemperDevice : Device
    {
        #region Binding Variable
        /// <summary>
        /// Shown until the first heartbeat is parsed.
        /// </summary>
        private string _strTitle = "TEMPER";
        private string _strT1 = "0";
        private string _strMin1 = "0";
        private string _strMax1 = "0";
        private string _strAlarm1 = "OFF";
        private string _strAlarm1Mode = "SMS";
        private string _strAlarm1T = "0";
        private string _strOut = "00";
        private string _strTime = "0000-00-00 00:00:00";

        /// <summary>
        /// 实时温度曲线（时间，温度）
        /// </summary>
        public ObservableCollection<KeyValuePair<DateTime, double>> ValueList1 = new ObservableCollection<KeyValuePair<DateTime, double>>();
        /// <summary>
        /// 历史温度曲线
        /// </summary>
        public ObservableCollection<KeyValuePair<DateTime, double>> ValueList1His = new ObservableCollection<KeyValuePair<DateTime, double>>();
        /// <summary>
        /// 历史数据中超过一小时的间隔
        /// </summary>
        public ObservableCollection<KeyValuePair<DateTime, double>> ValueList2His = new ObservableCollection<KeyValuePair<DateTime, double>>();
        #endregion

        public TemperDevice(string strName, string strType, string strONOFF)
            : base(strName, strType, strONOFF)
        {
        }

        #region Parameters Name
        public string strTitle
        {
            // The device name is appended on read, so "TEMPER" for device "T1" reads as
            // "TEMPER-T1"; the setter replaces only the prefix.
            get { return _strTitle + "-" + strDevName; }
            set { _strTitle = value; Notify("strTitle"); }
        }
        public string strT1
        {
            get { return _strT1; }
            set { _strT1 = value; Notify("strT1"); }
        }
        /// <summary>
        /// 温度下限，未设置时为"0"
        /// </summary>
        public string strMin1
        {
            get { return _strMin1; }
            set { _strMin1 = value; Notify("strMin1"); }
        }
        /// <summary>
        /// 温度上限，未设置时为"0"
        /// </summary>
        public string strMax1
        {
            get { return _strMax1; }
            set { _strMax1 = value; Notify("strMax1"); }
        }
        public string strAlarm1
        {
            get { return _strAlarm1; }
            set { _strAlarm1 = value; Notify("strAlarm1"); }
        }
        public string strAlarm1Mode
        {
            get { return _strAlarm1Mode; }
            set { _strAlarm1Mode = value; Notify("strAlarm1Mode"); }
        }
        public string strAlarm1T
        {
            get { return _strAlarm1T; }
            set { _strAlarm1T = value; Notify("strAlarm1T"); }
        }
        public string strOut
        {
            get { return _strOut; }
            set { _strOut = value; Notify("strOut"); }
        }
        public string strTime
        {
            get { return _strTime; }
            set { _strTime = value; Notify("strTime"); }
        }
        #endregion

        /// <summary>
        /// 解析温度设备心跳包："t1","min1","max1","alarm1","alarm1mode","alarm1t","out","time" 各字段
        /// 以 "key":"value", 的形式给出，time 为 yyyyMMddHHmmss
        /// </summary>
        public override void AnalyseHeartData(string strHeart)
        {
            // Removing one entry when over 100, before adding, keeps the log at no more than 101
            // entries: 101 becomes 100, then 101 again.
            if (CommunicateCollection.Count > 100)
            {
                CommunicateCollection.RemoveAt(0);
            }
            CommunicateCollection.Add("Receive:" + strHeart);

            try
            {
                // The whole string is lowercased, so keys match in lowercase and values arrive
                // lowercase too. For example, strAlarm1 becomes "off" where the default is "OFF";
                // only the alarm mode is uppercased back.
                string str = strHeart.ToLower().Trim();
                // HeartValue searches for the key with its closing quote, so "alarm1" does not
                // match inside "alarm1mode" or "alarm1t".
                strT1 = HeartValue(str, "t1");
                strMin1 = HeartValue(str, "min1");
                strMax1 = HeartValue(str, "max1");
                strAlarm1 = HeartValue(str, "alarm1");
                strAlarm1Mode = HeartValue(str, "alarm1mode").ToUpper();
                strAlarm1T = HeartValue(str, "alarm1t");
                strOut = HeartValue(str, "out");
                // A time that is not exactly 14 digits throws here. The properties set above keep
                // their new values, but no point is added.
                DateTime dtTime = DateTime.ParseExact(HeartValue(str, "time"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                strTime = dtTime.ToString("yyyy-MM-dd HH:mm:ss");
                // Invariant culture, so "23.5" parses as 23.5 whatever the PC's decimal separator.
                double dT = double.Parse(strT1, CultureInfo.InvariantCulture);

                // The chart of an open window is bound to ValueList1, so it changes on the UI thread.
                MainWindow.MainWnd.Dispatcher.Invoke(new Action(() =>
                {
                    ValueList1.Add(new KeyValuePair<DateTime, double>(dtTime, dT));
                }));
                // ControlWnd is cast to TmperShowWnd, so this step expects a control window of
                // that type.
                if (ControlWnd != null)
                {
                    ControlWnd.Dispatcher.Invoke(new Action(() =>
                    {
                        ((TmperShowWnd)ControlWnd).SetCurrT(1, dT);
                    }));
                }
            }
            catch (Exception e)
            {
                if (CommunicateCollection.Count > 100)
                {
                    CommunicateCollection.RemoveAt(0);
                }
                CommunicateCollection.Add("Error:" + e.ToString());
            }
        }

        /// <summary>
        /// 取出 "key":"value", 中的 value
        /// </summary>
        private string HeartValue(string str, string strKey)
        {
            // The start lands just past the value's opening quote, because the quoted key plus
            // colon and quote add 4 to the key length. The end is two characters before the next
            // comma, skipping the closing quote. For the text "t1":"23.5", starting at index 0,
            // iPos1 is 6, the comma is at 11 and iPos2 is 9, giving "23.5". A value with no comma
            // after it makes Substring throw, which AnalyseHeartData logs.
            int iPos1 = str.IndexOf("\"" + strKey + "\":\"") + strKey.Length + 4;
            int iPos2 = str.IndexOf(',', iPos1) - 2;
            return str.Substring(iPos1, iPos2 - iPos1 + 1);
        }
    }
}
