/*
 * Holds the client-side state of one remote device and keeps it bound to the WPF views. It also
 * parses the text replies the device sends back for its number lists (whitelist, time list, date
 * list, strategy list, call log) and its alarm numbers. Each reply handler extracts the list text,
 * adds entries to an ObservableCollection on the owning window's dispatcher thread, and then
 * rewrites a per-user, per-device text file through the matching Save method. Settings such as the
 * password and alias go straight to files under BaseDirectory\UserName\device name. The query
 * handlers share _CmdIndex to follow the sequence of multi-part replies. Subclasses override the
 * empty virtual Recv/Analyse methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;

namespace Client
{
    public partial class Device : INotifyPropertyChanged
    {
        /// <summary>
        /// 控制界面
        /// </summary>
        public Window ControlWnd;
        /// <summary>
        /// 全局设置
        /// </summary>
        public Window SystemSetWnd;
        /// <summary>
        /// 白名单设置
        /// </summary>
        public WHLSettingWnd WHLWnd;
        /// <summary>
        /// 白名单记录文件
        /// </summary>
        public StreamWriter WHLInfoSW;
        /// <summary>
        /// 时间列表设置
        /// </summary>
        public SHLSettingWnd SHLWnd;
        /// <summary>
        /// 时间列表文件
        /// </summary>
        public StreamWriter SHLInfoSW;
        /// <summary>
        /// 日期列表设置
        /// </summary>
        public PHLSettingWnd PHLWnd;
        /// <summary>
        /// 日期列表文件
        /// </summary>
        public StreamWriter PHLInfoSW;
        /// <summary>
        /// 策略列表设置
        /// </summary>
        public QHLSettingWnd QHLWnd;
        /// <summary>
        /// 策略列表文件
        /// </summary>
        public StreamWriter QHLInfoSW;
        /// <summary>
        /// 通话记录
        /// </summary>
        public LOGSettingWnd LOGWnd;
        /// <summary>
        /// 通话记录文件
        /// </summary>
        public StreamWriter LOGInfoSW;
        /// <summary>
        /// 警报
        /// </summary>
        public AlarmSettingWnd AlarmWnd;
        /// <summary>
        /// 警报状态文件
        /// </summary>
        public StreamWriter AlarmInfoSW;
        /// <summary>
        /// 修改密码
        /// </summary>
        public PsdSettingWnd PsdWnd;

        /// <summary>
        /// 命令索引号
        /// </summary>
        private int _CmdIndex;

        /// <summary>
        /// 日志输出
        /// </summary>
        public ObservableCollection<string> CommunicateCollection = new ObservableCollection<string>();

        //白名单
        public ObservableCollection<WHLNumMember> WHLNumMemberData = new ObservableCollection<WHLNumMember>();
        //时间列表号码集合
        public ObservableCollection<SHLNumMember> SHLNumMemberData = new ObservableCollection<SHLNumMember>();
        //日期列表号码集合
        public ObservableCollection<PHLNumMember> PHLNumMemberData = new ObservableCollection<PHLNumMember>();
        //策略号码集合
        public ObservableCollection<QHLNumMember> QHLNumMemberData = new ObservableCollection<QHLNumMember>();
        //通话记录号码集合
        public ObservableCollection<LOGNumMember> LOGNumMemberData = new ObservableCollection<LOGNumMember>();


        /// <summary>
        /// SaveWHL uses this as the full path of the whitelist file, so it must be set before
        /// SaveWHL runs. The other Save methods build their paths from the device folder instead.
        /// </summary>
        public string strWHLFileName = string.Empty;
        

        /// <summary>
        /// 密码
        /// </summary>
        private string _strPsd = string.Empty;
        /// <summary>
        /// The password is kept in PsdSetting.txt inside the device folder, so it lasts across runs
        /// and is shared by every Device object with the same user and device name.
        /// </summary>
        public string strPsd
        {
            get
            {
                // The getter reads the file on every access and takes its first line. If the file
                // does not exist, it returns whatever was last stored in _strPsd, which starts as
                // an empty string.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\PsdSetting.txt"))
                {
                    StreamReader sr = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\PsdSetting.txt");
                    _strPsd = sr.ReadLine();
                    sr.Close();
                }
                return _strPsd;
            }
            set
            {
                _strPsd = value;

                // The device folder may not exist yet on first save, so it is created first. The
                // StreamWriter then replaces any earlier file with a single line.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName);
                }
                StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\PsdSetting.txt");
                sw.WriteLine(_strPsd);
                sw.Close();
            }
        }

        /// <summary>
        /// 警报IP
        /// </summary>
        private string _strComAlarm1 = "0000";
        /// <summary>
        /// strComAlarm1 to strComAlarm5 are five ordered slots. AlarmNumQuery fills them from one
        /// '&amp;'-separated reply, and SaveAlarm writes them one per line in the same order. Each
        /// slot shows "0000" until the device reports otherwise.
        /// </summary>
        public string strComAlarm1
        {
            get
            {
                return _strComAlarm1;
            }
            set
            {
                _strComAlarm1 = value;
                Notify("strComAlarm1");
            }
        }
        /// <summary>
        /// 警报IP
        /// </summary>
        private string _strComAlarm2 = "0000";
        public string strComAlarm2
        {
            get
            {
                return _strComAlarm2;
            }
            set
            {
                _strComAlarm2 = value;
                Notify("strComAlarm2");
            }
        }
        /// <summary>
        /// 警报IP
        /// </summary>
        private string _strComAlarm3 = "0000";
        public string strComAlarm3
        {
            get
            {
                return _strComAlarm3;
            }
            set
            {
                _strComAlarm3 = value;
                Notify("strComAlarm3");
            }
        }
        /// <summary>
        /// 警报IP
        /// </summary>
        private string _strComAlarm4 = "0000";
        public string strComAlarm4
        {
            get
            {
                return _strComAlarm4;
            }
            set
            {
                _strComAlarm4 = value;
                Notify("strComAlarm4");
            }
        }
        /// <summary>
        /// 警报IP
        /// </summary>
        private string _strComAlarm5 = "0000";
        public string strComAlarm5
        {
            get
            {
                return _strComAlarm5;
            }
            set
            {
                _strComAlarm5 = value;
                Notify("strComAlarm5");
            }
        }

        /// <summary>
        /// 设备图片路径
        /// </summary>
        private string _strDevImgPath = "Res/GSMKeyOFF.ico";
        /// <summary>
        /// strStatus normally sets this path from the device type. The .ico default stays in place
        /// when the type matches none of the listed codes.
        /// </summary>
        public string strDevImgPath
        {
            get
            {
                return _strDevImgPath;
            }
            set
            {
                _strDevImgPath = value;
                Notify("strDevImgPath");
            }
        }
        /// <summary>
        /// 警报图片
        /// </summary>
        private string _strAlarmPic = "Res/alarm-off.png";
        public string strAlarmPic
        {
            get
            {
                return _strAlarmPic;
            }
            set
            {
                _strAlarmPic = value;
                Notify("strAlarmPic");
            }
        }

        /// <summary>
        /// 设备名称
        /// </summary>
        private string _strDevName = string.Empty;
        /// <summary>
        /// Setting the name only changes the field and raises the change event. No files are moved.
        /// Every file path is built from _strDevName when it is used, so after a rename later reads
        /// and writes go to the folder of the new name.
        /// </summary>
        public string strDevName
        {
            get
            {
                return _strDevName;
            }
            set
            {
                _strDevName = value;
                Notify("strDevName");
            }
        }
        /// <summary>
        /// 别名
        /// </summary>
        private string _strName = "";
        /// <summary>
        /// The alias is read from the first line of DevNameInfo.txt on every get. The cached field
        /// is returned only when that file is absent.
        /// </summary>
        public string strName
        {
            get
            {
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\DevNameInfo.txt"))
                {
                    StreamReader sr = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\DevNameInfo.txt");
                    _strName = sr.ReadLine();
                    sr.Close();
                }
                return _strName;
            }
            set
            {
                // The file is written before the field is updated and the event is raised. If the
                // write throws, the bound view keeps showing the old alias.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName);
                }
                StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\DevNameInfo.txt");
                sw.WriteLine(value);
                sw.Close();


                _strName = value;
                Notify("strName");
            }
        }
        /// <summary>
        /// 设备型号
        /// </summary>
        public string strDevType { get; set; }
        /// <summary>
        /// 设备在线/离线状态
        /// </summary>
        private string _strStatus = "OFF";
        /// <summary>
        /// Setting the status also picks the device image. "ON" selects the online picture for the
        /// current strDevType, and any other value selects the offline one. strDevType therefore
        /// has to be assigned before the status for the right picture to appear.
        /// </summary>
        public string strStatus
        {
            get
            {
                return _strStatus;
            }
            set
            {
                _strStatus = value;
                Notify("strStatus");
                //GSM在线设备图片
                if (value == "ON")
                {

                    // Only the listed type codes change the image. For an unmatched type the image
                    // path keeps its previous value.
                    if (strDevType == "000001")
                    { strDevImgPath = "Res/D000001-online.png"; }
                    else if (strDevType == "000002")
                    { strDevImgPath = "Res/D000002-online.png"; }
                    else if (strDevType == "000003")
                    { strDevImgPath = "Res/D000003-online.png"; }
                    else if (strDevType == "000004")
                    { strDevImgPath = "Res/D000004-online.png"; }
                    else if (strDevType == "000021")
                    { strDevImgPath = "Res/D0000021-online.png"; }
                    else if (strDevType == "000010")
                    { strDevImgPath = "Res/D000010-online.png"; }
                    else if (strDevType == "000041")
                    { strDevImgPath = "Res/D000041-online.png"; }
                }
                //GSM离线设备图片
                else
                {

                    if (strDevType == "000001")
                    { strDevImgPath = "Res/D000001-offline.png"; }
                    else if (strDevType == "000002")
                    { strDevImgPath = "Res/D000002-offline.png"; }
                    else if (strDevType == "000003")
                    { strDevImgPath = "Res/D000003-offline.png"; }
                    else if (strDevType == "000004")
                    { strDevImgPath = "Res/D000004-offline.png"; }
                    else if (strDevType == "000021")
                    { strDevImgPath = "Res/D0000021-offline.png"; }
                    else if (strDevType == "000010")
                    { strDevImgPath = "Res/D000010-offline.png"; }
                    else if (strDevType == "000041")
                    { strDevImgPath = "Res/D000041-offline.png"; }

                }
                
            }
        }

        /// <summary>
        /// 设备控制面板宽度
        /// </summary>
        private double _CtrlWidth = 260;
        /// <summary>
        /// The setter stores ten less than it is given. For example, setting 270 stores and reports
        /// 260, which is also the starting value.
        /// </summary>
        public double CtrlWidth
        {
            set
            {
                _CtrlWidth = (value - 10);
                Notify("CtrlWidth");
            }
            get
            {
                return _CtrlWidth;
            }
        }
        /// <summary>
        /// strACM, strReport, strReply, strMode and strGot are plain notifying properties. Their
        /// starting values ("OFF", "MODE1", "0s") are what the view shows before any value is set.
        /// </summary>
        private string _strACM = "OFF";
        public string strACM
        {
            get
            {
                return _strACM;
            }
            set
            {
                _strACM = value;
                Notify("strACM");
            }
        }
        private string _strReport = "OFF";
        public string strReport
        {
            get
            {
                return _strReport;
            }
            set
            {
                _strReport = value;
                Notify("strReport");
            }
        }
        private string _strReply = "OFF";
        public string strReply
        {
            get
            {
                return _strReply;
            }
            set
            {
                _strReply = value;
                Notify("strReply");
            }
        }
        private string _strMode = "MODE1";
        public string strMode
        {
            get
            {
                return _strMode;
            }
            set
            {
                _strMode = value;
                Notify("strMode");
            }
        }
        private string _strGot = "0s";
        public string strGot
        {
            get
            {
                return _strGot;
            }
            set
            {
                _strGot = value;
                Notify("strGot");
            }
        }



        /// <summary>
        /// 接口INotifyPropertyChanged成员
        /// 属性值变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 激活事件
        /// </summary>
        /// <param name="propName"></param>
        protected void Notify(string propName)
        {
            // The event is raised only when at least one handler is attached. A Device with no
            // bound view therefore skips building the event arguments.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// 通话记录信息
        /// </summary>
        List<string> strLogList = new List<string>();
        /// <summary>
        /// 设备构造函数
        /// </summary>
        /// <param name="strName">设备名称</param>
        /// <param name="strType">设备类型</param>
        /// <param name="strONOFF">设备ON/OFF</param>
        public Device(string strName, string strType, string strONOFF)
        {
            // The name goes into the backing field so no change event fires during construction.
            // strDevType is set before strStatus because the status setter uses the type to choose
            // the device image.
            _strDevName = strName;
            strDevType = strType;
            strStatus = strONOFF;
            this._strType = strType;
            this._strOnOff = strONOFF;
        }
        /// <summary>
        /// 设备可用性设置
        /// </summary>
        /// <param name="bEnable"></param>
        public virtual void EnableAllButton(bool bEnable)
        {
            
        }
        /// <summary>
        /// 解析心跳包
        /// </summary>
        /// <param name="strHeart">心跳包</param>
        public virtual void AnalyseHeartData(string strHeart)
        {

        }
        /// <summary>
        /// 设备数据查询-设置设备数据
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void DeviceDataSet(string strRecv)
        {

        }
        /// <summary>
        /// GSM设备状态查询
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void RecvSysStatus(string strRecv)
        {

        }
        /// <summary>
        /// GSM设备名称查询
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void RecvUnitName(string strRecv)
        {

        }
        /// <summary>
        /// GSM设备时间查询
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void RecvUnitTime(string strRecv)
        {

        }
        /// <summary>
        /// GSM设备ACM状态查询
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void RecvACM(string strRecv)
        {

        }
        /// <summary>
        /// GSM设备Report状态查询
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void RecvReport(string strRecv)
        {

        }
        /// <summary>
        /// GSM设备Reply状态查询
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void RecvReply(string strRecv)
        {

        }
        /// <summary>
        /// 继电器模式查询
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void RecvMode(string strRecv)
        {

        }
        /// <summary>
        /// 继电器GOT延时查询
        /// </summary>
        /// <param name="strRecv"></param>
        public virtual void RecvGotDelay(string strRecv)
        {

        }
        /// <summary>
        /// 保存白名单
        /// </summary>
        public void SaveWHL()
        {

            // The writer is created only when the field is null, and it is closed and cleared at
            // the end. Each call therefore opens a fresh writer and replaces the file with the
            // whole current collection.
            if (WHLInfoSW == null)
            {
                // The device folder is created here, but the file itself goes to strWHLFileName.
                // That path has to lie in a folder that exists.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName);
                }
                WHLInfoSW = new StreamWriter(strWHLFileName);
            }

            foreach (WHLNumMember item in WHLNumMemberData)
            {
                // One line per entry in the form name-number. With an empty collection the file
                // ends up empty.
                WHLInfoSW.WriteLine(item.UserName + "-" + item.Num);
            }
            WHLInfoSW.Flush();
            WHLInfoSW.Close();
            // Resetting the field to null makes the next save open a new writer instead of using
            // the closed one.
            WHLInfoSW = null;
        }
        /// <summary>
        /// 保存时间列表
        /// </summary>
        public void SaveSHL()
        {
            if (SHLInfoSW == null)
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName);
                }
                // The time list is written to SHLInfo.txt in the device folder. It is overwritten
                // on every call, like the other list files.
                SHLInfoSW = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\SHLInfo.txt");
            }

            string strDateTxt;
            foreach (SHLNumMember item in SHLNumMemberData)
            {
                // The checked weekdays become their digits, Monday = 1 to Sunday = 7. For example,
                // Mon, Wed and Fri give "135", the same digit form SHLQuery reads back into the
                // flags.
                strDateTxt = (item.IsMon ?  "1" : "") + (item.IsTue ? "2" : "") + (item.IsWed ? "3" : "") + (item.IsThu ? "4" : "") + (item.IsFri ? "5" : "") + (item.IsSat ? "6" : "") + (item.IsSun ? "7" : "");
                 SHLInfoSW.WriteLine(item.UserName + "-" + item.Num + "-" + item.StartTime + "-" + item.EndTime + "-" +
                                     strDateTxt);
            }
            SHLInfoSW.Flush();
            SHLInfoSW.Close();
            SHLInfoSW = null;
        }

        /// <summary>
        /// 保存日期列表
        /// </summary>
        public void SavePHL()
        {
            if (PHLInfoSW == null)
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName);
                }
                PHLInfoSW = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\PHLInfo.txt");
            }

            foreach (PHLNumMember item in PHLNumMemberData)
            {
                // Each line reads name-number-start time-end time-start date-end date, joined with
                // '-'.
                PHLInfoSW.WriteLine(item.UserName + "-" + item.Num + "-" + item.StartTime + "-" + item.EndTime + "-" + item.StartDate + "-" + item.EndDate);
            }
            PHLInfoSW.Flush();
            PHLInfoSW.Close();
            PHLInfoSW = null;
        }
        /// <summary>
        /// 保存策略列表
        /// </summary>
        public void SaveQHL()
        {
            if (QHLInfoSW == null)
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName);
                }
                QHLInfoSW = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\QHLInfo.txt");
            }

            foreach (QHLNumMember item in QHLNumMemberData)
            {
                // Each line reads name-number-Times, with the strategy text written unchanged.
                QHLInfoSW.WriteLine(item.UserName + "-" + item.Num + "-" + item.Times);
            }
            QHLInfoSW.Flush();
            QHLInfoSW.Close();
            QHLInfoSW = null;
        }

        /// <summary>
        /// 保存通话记录
        /// </summary>
        public void SaveLOG()
        {
            if (LOGInfoSW == null)
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName);
                }
                LOGInfoSW = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\LOGInfo.txt");
            }

            foreach (LOGNumMember item in LOGNumMemberData)
            {
                // Each line reads name-number-time. For relay devices the time may already contain
                // a ':' added by LogQuery.
                LOGInfoSW.WriteLine(item.UserName + "-" + item.Num + "-" + item.Time);
            }
            LOGInfoSW.Flush();
            LOGInfoSW.Close();
            LOGInfoSW = null;
        }
        /// <summary>
        /// 保存警报状态
        /// </summary>
        public void SaveAlarm()
        {
            if (AlarmInfoSW == null)
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName);
                }
                AlarmInfoSW = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + _strDevName + @"\AlarmInfo.txt");
            }
            AlarmInfoSW.WriteLine(strComAlarm1);
            AlarmInfoSW.WriteLine(strComAlarm2);
            AlarmInfoSW.WriteLine(strComAlarm3);
            AlarmInfoSW.WriteLine(strComAlarm4);
            AlarmInfoSW.WriteLine(strComAlarm5);
            AlarmInfoSW.Flush();
            AlarmInfoSW.Close();
            AlarmInfoSW = null;
        }

        /// <summary>
        /// 密码输入错误
        /// </summary>
        public void ErrorOldPsd()
        {
            // The work runs through the dispatcher of MainWindow.MainWnd.CurrentWnd because a
            // reply handler may call this from outside the UI thread.
            Action show = () =>
            {

                MessageBox.Show("Password Error");
                // A modal password dialog opens only when a password is stored and no password
                // window is open. If one is already open, its confirm button is enabled again so
                // the user can retry.
                if (!string.IsNullOrEmpty(strPsd) && PsdWnd == null)
                {
                    PsdSettingWnd psw = new PsdSettingWnd(this);
                    psw.ShowDialog();
                }
                if (PsdWnd != null)
                {
                    PsdWnd.btnConfirmPsd.IsEnabled = true;
                }
            };
            // Dispatcher.Invoke is synchronous, so this method returns only after the message box,
            // and any dialog it opens, is closed.
            MainWindow.MainWnd.CurrentWnd.Dispatcher.Invoke(show);
        }
        public void GPRSOFF()
        {
            // Setting the status to "OFF" on the UI thread also switches the device image to its
            // offline picture, through the strStatus setter.
            Action GPRSOFF = () =>
            {
                strStatus = "OFF";
            };
            MainWindow.MainWnd.CurrentWnd.Dispatcher.Invoke(GPRSOFF);
        }
        #region   SETTING VIEW 白名单、时间列表、日期列表、策略表、通话记录

        /// <summary>
        /// 白名单号码设置
        /// </summary>
        /// <param name="strRecv">Socket接收信息</param>
        public void WHLNumSet(string strRecv)
        {
            // Handles the device's acknowledgement of one uploaded whitelist entry and then sends
            // the next one, so a whole list is uploaded one entry per round trip. The entry name
            // runs from "WHL" up to the next space. A reply with no "WHL" is ignored.
            int iIndex = strRecv.IndexOf("WHL");
            if (iIndex == -1)
            {
                return;
            }
            int iEndIndex = strRecv.IndexOf(" ", iIndex);
            // For a reply containing "WHL03 ok", the name taken is "WHL03". A reply with no space
            // after the name would give a negative length here.
            string strRecvResult = strRecv.Substring(iIndex, iEndIndex - iIndex);
            for (int i = 0; i < WHLNumMemberData.Count; i++)
            {
                if (WHLNumMemberData[i].UserName == strRecvResult)
                {
                    string UserID = WHLNumMemberData[i].ID;
                    string sUserName = WHLNumMemberData[i].UserName;
                    string sUserNum = WHLNumMemberData[i].Num;
                    // The values are copied into locals, and the item is replaced instead of
                    // changed in place. Setting an ObservableCollection element raises a Replace
                    // notification, so the bound list redraws the row.
                    Action MarkWHLDownloaded = () =>
                    {
                        WHLNumMemberData[i] = new WHLNumMember()
                        {
                            ID = UserID,
                            UserName = sUserName,
                            Num = sUserNum,
                            ColorBrush = new SolidColorBrush(Color.FromRgb(255, 0, 187))
                        };
                    };
                    // Invoke is synchronous, so the loop variable i still points at the
                    // acknowledged entry while the lambda runs.
                    WHLWnd.Dispatcher.Invoke(MarkWHLDownloaded);
                    //下载下一条
                    if (i < WHLNumMemberData.Count - 1)
                    {
                        // The next entry is sent as "#PWD<password>#name=number", inside a JSON
                        // command with cmd 101 addressed to this device. strPsd reads the stored
                        // password file at this point.
                        string send = string.Format("#PWD{0}#{1}",strPsd, WHLNumMemberData[i + 1].UserName + "=" + WHLNumMemberData[i + 1].Num);
                        string cmd = "{\"cmd\":\"101\",\"sendto\":\"" + strDevName + "\",\"info\":\"" + send + "\",\"id\":1}";
                        // The command type is recorded before sending, which lets the reply to
                        // this command be routed back to WHLNumSet.
                        BusinessLogic.GetInstance().CommuCmdType = CmdType.WHLSet;
                        BusinessLogic.GetInstance().SendCmd(cmd);
                    }
                    else
                    {
                        // After the last entry is acknowledged, the whitelist window's buttons are
                        // enabled again on its own thread. The completion message is shown on the
                        // calling thread.
                        Action DownloadWHLEnd = () =>
                        {
                            WHLWnd.EnableButton(true);

                        };
                        WHLWnd.Dispatcher.Invoke(DownloadWHLEnd);
                        MessageBox.Show("Finish download all number!");
                    }
                    break;
                }
            }
            
        }

        /// <summary>
        /// 白名单号码查询
        /// </summary>
        /// <param name="strRecv"></param>
        public void WHLQuery(string strRecv)
        {
            // Replies containing "start" or "end" (any case) only reset the sequence counter.
            // "end" also enables the whitelist window's buttons again. Neither kind adds entries.
            if (strRecv.ToLower().Contains("start")||strRecv.ToLower().Contains("end"))
            {
                _CmdIndex = 0;
                if (strRecv.ToLower().Contains("end"))
                {
                    Action QueryWHLEnd = () =>
                    {
                        WHLWnd.EnableButton(true);
                    };
                    WHLWnd.Dispatcher.Invoke(QueryWHLEnd);
                }
                return;
            }
            //接收命令索引号
            int rev_CmdIndex = Int32.Parse(strRecv.Substring(strRecv.IndexOf(':') + 2, 3));
            // The reply index is the three characters starting two places after the first ':'. For
            // example, ": 012" gives 12. The first data reply sets the counter. After that, a jump
            // of more than one counts as a lost reply: a stored 3 followed by a received 5 clears
            // the counter and starts the whole query again, while 3 followed by 4 is accepted.
            if (_CmdIndex == 0)
            {
                _CmdIndex = rev_CmdIndex;
            }
            else
            {
                //命令丢失，重新查询
                if (_CmdIndex < rev_CmdIndex - 1)
                {
                    _CmdIndex = 0;
                    Action QueryWHLEnd = () =>
                    {

                        WHLWnd.QueryWHLNum();
                    };
                    WHLWnd.Dispatcher.Invoke(QueryWHLEnd);
                    return;
                }
                _CmdIndex = rev_CmdIndex;
            }

            int iIndex = strRecv.IndexOf("WHL");
            if (iIndex == -1)
            {
                return;
            }
            // The list text runs from "WHL" to the next double quote, which is where the device
            // text ends inside the JSON reply. Replies without that quote are ignored.
            int iEndIndex = strRecv.IndexOf('"', iIndex);

            if (iIndex < 0 || iEndIndex < 0 || iEndIndex < iIndex)
            {
                return;
            }

            string strRecvResult = strRecv.Substring(iIndex, iEndIndex - iIndex);
            // One reply can carry several entries separated by commas, and each one is handled on
            // its own below.
            string[] strTemp = strRecvResult.Split(',');
            if (WHLWnd != null)
            {
                Action RevWHLCommand = () =>
                {
                    foreach (var temp in strTemp)
                    {
                        // An entry containing "end" closes the sequence by resetting the shared
                        // counter and adds nothing. Entries whose number is "0000" are skipped
                        // because that value marks an empty slot.
                        if (temp.ToLower().Contains("end"))
                        {
                            _CmdIndex = 0;
                            continue;
                        }
                        //空号码不添加
                        if (temp.Substring(temp.ToLower().IndexOf("is") + 3, temp.Length - temp.ToLower().IndexOf("is") - 3) == "0000")
                        {
                            continue;
                        }
                        // The name is the text before the first space, and the number is
                        // everything from three characters after the first "is" (any case). For
                        // example, "WHL01 is 5550100" gives name "WHL01" and number "5550100". IDs
                        // are the running count plus one.
                        WHLNumMemberData.Add(new WHLNumMember
                        {
                            ID = (WHLNumMemberData.Count + 1).ToString(),
                            UserName = temp.Substring(0, temp.IndexOf(' ')),
                            Num = temp.Substring(temp.ToLower().IndexOf("is") + 3, temp.Length - temp.ToLower().IndexOf("is") - 3),
                            ColorBrush = new SolidColorBrush(Color.FromRgb(255, 0, 187))
                        });
                    }
                };
                WHLWnd.Dispatcher.Invoke(RevWHLCommand);
                // The file is rewritten only after the synchronous Invoke has finished, so it
                // includes the entries just added. Replies arriving while WHLWnd is null are
                // dropped without saving.
                SaveWHL();
            }

        }
        /// <summary>
        /// 白名单号码添加
        /// </summary>
        /// <param name="strRecv"></param>
        public void WHLNumAdd(string strRecv)
        {
            // An "overflow" reply from the device is reported as a data format error, and nothing
            // else is done.
            if (strRecv.Contains("overflow"))
            {
                Action RevWHLOverflow = () =>
                {
                    MessageBox.Show("Data format error!");
                };
                WHLWnd.Dispatcher.Invoke(RevWHLOverflow);
                return;
            }
            Action RevAddWHL = () =>
            {
                // On an "ok" reply the whitelist is queried again so the window shows the device's
                // current list. The text from "whl" through "ok" is then shown.
                if (strRecv.ToLower().Contains("ok"))
                {
                    WHLWnd.QueryWHLNum();
                    //获取返回值的WHL到OK部分  "WHL03 amd0 OK"
                    int iIndex = strRecv.ToLower().IndexOf("whl");
                    int iEndIndex = strRecv.ToLower().IndexOf("ok");
                    // The length adds 2 so the shown text includes "ok". For example, "WHL03 amd0
                    // OK" is shown in full.
                    string strTemp = strRecv.Substring(iIndex, iEndIndex - iIndex + 2);
                    MessageBox.Show(strTemp);
                }
            };
            WHLWnd.Dispatcher.Invoke(RevAddWHL);
        }
        /// <summary>
        /// 时间列表查询
        /// </summary>
        /// <param name="strRecv"></param>
        public void SHLQuery(string strRecv)
        {
            // Handles the time-list query using the same start/end convention as WHLQuery. Unlike
            // WHLQuery, it does not read the reply index or check for lost replies.
            if (strRecv.ToLower().Contains("start") || strRecv.ToLower().Contains("end"))
            {
                _CmdIndex = 0;
                if (strRecv.ToLower().Contains("end"))
                {
                    Action QuerySHLEnd = () =>
                    {
                        SHLWnd.EnableButton(true);
                    };
                    SHLWnd.Dispatcher.Invoke(QuerySHLEnd);
                }
                return;
            }

            //对日期/时间进行截取
            int iIndex = strRecv.IndexOf("SHL");
            if (iIndex == -1)
            {
                return;
            }
            int iEndIndex = strRecv.IndexOf('"', iIndex);

            if (iIndex < 0 || iEndIndex < 0 || iEndIndex < iIndex)
            {
                return;
            }

            string strRecvResult = strRecv.Substring(iIndex, iEndIndex - iIndex);
            string[] strTemp = strRecvResult.Split(',');
            // A reply holding a single item that contains "0000" is shown to the user as a
            // message, and nothing is added or saved.
            if (strTemp.Length == 1 && strTemp[0].Contains("0000"))
            {
                MessageBox.Show(strTemp[0]);
                return;
            }
            if (SHLWnd != null)
            {
                Action RevSHLCommand = () =>
                {
                    foreach (var temp in strTemp)
                    {
                        if (temp.ToLower().Contains("end"))
                        {
                            _CmdIndex = 0;
                            continue;
                        }
                        string strWeekDays;
                        string strTime;
                        // The weekday digits lie between the first ':' and '(' and the time range
                        // between '(' and ')'. For example, "SHL01 is 5550100:135(0800-1800)"
                        // gives number "5550100", days "135" (Mon, Wed, Fri), start "0800" and end
                        // "1800".
                        strWeekDays = temp.Substring(temp.IndexOf(':') + 1, temp.IndexOf('(') - temp.IndexOf(':') - 1);
                        strTime = temp.Substring(temp.IndexOf('(') + 1, temp.IndexOf(')') - temp.IndexOf('(') - 1);


                        
                        // The time range must contain a '-', or reading the end time throws inside
                        // the dispatcher call.
                        SHLNumMemberData.Add(new SHLNumMember
                        {
                            ID = (SHLNumMemberData.Count + 1).ToString(),
                            UserName = temp.Substring(0, temp.IndexOf(' ')),
                            Num = temp.Substring(temp.ToLower().IndexOf("is") + 3, temp.IndexOf(':') - temp.ToLower().IndexOf("is") - 3),
                            StartTime = strTime.Split('-')[0],
                            EndTime = strTime.Split('-')[1],
                            IsMon = strWeekDays.Contains('1'),
                            IsTue = strWeekDays.Contains('2'),
                            IsWed = strWeekDays.Contains('3'),
                            IsThu = strWeekDays.Contains('4'),
                            IsFri = strWeekDays.Contains('5'),
                            IsSat = strWeekDays.Contains('6'),
                            IsSun = strWeekDays.Contains('7')

                        });
                    }
                };
                SHLWnd.Dispatcher.Invoke(RevSHLCommand);
                // The time-list file is rewritten from the whole collection after each data reply.
                SaveSHL();
            }

        }
        /// <summary>
        /// 时间列表添加
        /// </summary>
        /// <param name="strRecv"></param>
        public void SHLNumAdd(string strRecv)
        {
            // On an "ok" reply the time list is queried again, and the text from "shl" through
            // "ok" is shown. Other replies produce no feedback.
            Action RevSHLAdd = () =>
            {
                if (strRecv.ToLower().Contains("ok"))
                {
                    SHLWnd.QuerySHLNum();
                    //获取返回值的SHL到OK部分
                    int iIndex = strRecv.ToLower().IndexOf("shl");
                    int iEndIndex = strRecv.ToLower().IndexOf("ok");
                    string strTemp = strRecv.Substring(iIndex, iEndIndex - iIndex + 2);
                    MessageBox.Show(strTemp);
                }
            };
            SHLWnd.Dispatcher.Invoke(RevSHLAdd);
        }
        /// <summary>
        /// 日期列表号码查询
        /// </summary>
        /// <param name="strRecv"></param>
        public void PHLQuery(string strRecv)
        {
            // Handles the date-list query using the same start/end and "0000" conventions as
            // SHLQuery, with no reply-index check.
            if (strRecv.ToLower().Contains("start") || strRecv.ToLower().Contains("end"))
            {
                _CmdIndex = 0;
                if (strRecv.ToLower().Contains("end"))
                {
                    Action QueryPHLEnd = () =>
                    {
                        PHLWnd.EnableButton(true);
                    };
                    PHLWnd.Dispatcher.Invoke(QueryPHLEnd);
                }
                return;
            }
            //对日期/时间进行截取
            int iIndex = strRecv.IndexOf("PHL");
            if (iIndex == -1)
            {
                return;
            }
            int iEndIndex = strRecv.IndexOf('"', iIndex);

            if (iIndex < 0 || iEndIndex < 0 || iEndIndex < iIndex)
            {
                return;
            }

            string strRecvResult = strRecv.Substring(iIndex, iEndIndex - iIndex);
            string[] strTemp = strRecvResult.Split(',');
            if (strTemp.Length == 1 && strTemp[0].Contains("0000"))
            {
                MessageBox.Show(strTemp[0]);
                return;
            }

            if (PHLWnd != null)
            {
                Action RevPHLCommand = () =>
                {
                    // Any parse error ends the loop without a message. Entries added before the
                    // bad one stay in the collection and are still saved below.
                    try
                    {
                        foreach (var temp in strTemp)
                        {
                            if (temp.ToLower().Contains("end"))
                            {
                                _CmdIndex = 0;
                                continue;
                            }
                            // The date range lies between ':' and '(' and the time range in
                            // parentheses, and each is split on '-'. For example, "PHL01 is
                            // 5550100:0101-0131(0800-1800)" gives dates "0101" and "0131" and
                            // times "0800" and "1800".
                            string strDate = temp.Substring(temp.IndexOf(':') + 1, temp.IndexOf('(') - temp.IndexOf(':') - 1);
                            string strTime = temp.Substring(temp.IndexOf('(') + 1, temp.IndexOf(')') - temp.IndexOf('(') - 1);
                            PHLNumMemberData.Add(new PHLNumMember
                            {
                                ID = (PHLNumMemberData.Count + 1).ToString(),
                                UserName = temp.Substring(0, temp.IndexOf(' ')),
                                Num = temp.Substring(temp.ToLower().IndexOf("is") + 3, temp.IndexOf(':') - temp.ToLower().IndexOf("is") - 3),
                                StartTime = strTime.Split('-')[0],
                                EndTime = strTime.Split('-')[1],
                                StartDate = strDate.Split('-')[0],
                                EndDate = strDate.Split('-')[1],
                            });
                        }
                    }
                    catch (Exception) { }
                };
                PHLWnd.Dispatcher.Invoke(RevPHLCommand);
                // This runs even after a swallowed parse error, so the file always matches
                // whatever is in the collection.
                SavePHL();
            }

        }
        /// <summary>
        /// 日期列表号码添加
        /// </summary>
        /// <param name="strRecv"></param>
        public void PHLNumAdd(string strRecv)
        {
            // On an "ok" reply the date list is queried again, and the text from "phl" through
            // "ok" is shown.
            Action RevPHLAdd = () =>
            {
                if (strRecv.ToLower().Contains("ok"))
                {
                    PHLWnd.QueryPHLNum();
                    //获取返回值的PHL到OK部分
                    int iIndex = strRecv.ToLower().IndexOf("phl");
                    int iEndIndex = strRecv.ToLower().IndexOf("ok");
                    string strTemp = strRecv.Substring(iIndex, iEndIndex - iIndex + 2);
                    MessageBox.Show(strTemp);
                }
            };
            PHLWnd.Dispatcher.Invoke(RevPHLAdd);
        }
        /// <summary>
        /// 策略表查询
        /// </summary>
        /// <param name="strRecv"></param>
        public void QHLNumQuery(string strRecv)
        {
            // Handles the strategy-list query using the same start/end and "0000" conventions as
            // SHLQuery.
            if (strRecv.ToLower().Contains("start") || strRecv.ToLower().Contains("end"))
            {
                _CmdIndex = 0;
                if (strRecv.ToLower().Contains("end"))
                {
                    Action QueryQHLEnd = () =>
                    {
                        QHLWnd.EnableButton(true);
                    };
                    QHLWnd.Dispatcher.Invoke(QueryQHLEnd);
                }
                return;
            }
            //对策略进行截取
            int iIndex = strRecv.IndexOf("QHL");
            if (iIndex == -1)
            {
                return;
            }
            int iEndIndex = strRecv.IndexOf('"', iIndex);

            if (iIndex < 0 || iEndIndex < 0 || iEndIndex < iIndex)
            {
                return;
            }

            string strRecvResult = strRecv.Substring(iIndex, iEndIndex - iIndex);
            string[] strTemp = strRecvResult.Split(',');
            if (strTemp.Length == 1 && strTemp[0].Contains("0000"))
            {
                MessageBox.Show(strTemp[0]);
                return;
            }
            if (QHLWnd != null)
            {
                Action RevQHLCommand = () =>
                {
                    foreach (var temp in strTemp)
                    {
                        if (temp.ToLower().Contains("end"))
                        {
                            _CmdIndex = 0;
                            continue;
                        }
                        // Everything after the first ':' is kept as the strategy text. For
                        // example, "QHL01 is 5550100:3" gives number "5550100" and Times "3".
                        string strTimes = temp.Substring(temp.IndexOf(':') + 1, temp.Length - temp.IndexOf(':') - 1);
                        QHLNumMemberData.Add(new QHLNumMember
                        {
                            ID = (QHLNumMemberData.Count + 1).ToString(),
                            UserName = temp.Substring(0, temp.IndexOf(' ')),
                            Num = temp.Substring(temp.ToLower().IndexOf("is") + 3, temp.IndexOf(':') - temp.ToLower().IndexOf("is") - 3),
                            Times = strTimes
                        });
                    }
                };
                QHLWnd.Dispatcher.Invoke(RevQHLCommand);
                SaveQHL();
            }

        }
        /// <summary>
        /// 策略表-添加
        /// </summary>
        /// <param name="strRecv"></param>
        public void QHLNumAdd(string strRecv)
        {
            // On an "ok" reply the strategy list is queried again, and the text from "qhl" through
            // "ok" is shown.
            Action RevQHLAdd = () =>
            {
                if (strRecv.ToLower().Contains("ok"))
                {
                    QHLWnd.QueryQHLNum();
                    //获取返回值的QHL到OK部分
                    int iIndex = strRecv.ToLower().IndexOf("qhl");
                    int iEndIndex = strRecv.ToLower().IndexOf("ok");
                    string strTemp = strRecv.Substring(iIndex, iEndIndex - iIndex + 2);
                    MessageBox.Show(strTemp);
                }
            };
            QHLWnd.Dispatcher.Invoke(RevQHLAdd);
        }

        /// <summary>
        /// 警报号码查询
        /// </summary>
        /// <param name="strRecv"></param>
        public void AlarmNumQuery(string strRecv)
        {

            // Reads the five alarm numbers from the text between "ALARM" and the next double
            // quote. Replies without either marker are ignored.
            int iIndex = strRecv.IndexOf("ALARM");
            if (iIndex == -1)
            {
                return;
            }
            int iEndIndex = strRecv.IndexOf('"', iIndex);

            if (iIndex < 0 || iEndIndex < 0 || iEndIndex < iIndex)
            { return; }

            string strRecvResult = strRecv.Substring(iIndex, iEndIndex - iIndex);
            string[] strTemp = strRecvResult.Split(',');
            if (AlarmWnd != null)
            {
                Action RevAlarmCommand = () =>
                {
                    foreach (var temp in strTemp)
                    {
                        // The numbers follow "is " and are separated by '&'. For example, "ALARM
                        // is 111&222&0000&0000&0000" fills the slots in order. Fewer than five
                        // parts throws, and when there are several comma-separated items the last
                        // one wins.
                        string strNums = temp.Substring(temp.ToLower().IndexOf("is") + 3, temp.Length - temp.ToLower().IndexOf("is") - 3);
                        strComAlarm1 = strNums.Split('&')[0];
                        strComAlarm2 = strNums.Split('&')[1];
                        strComAlarm3 = strNums.Split('&')[2];
                        strComAlarm4 = strNums.Split('&')[3];
                        strComAlarm5 = strNums.Split('&')[4];
                    }
                    // The alarm window is enabled again only after all slots are set, so it cannot
                    // be edited while an update is half done.
                    AlarmWnd.IsEnabled = true;
                };
                AlarmWnd.Dispatcher.Invoke(RevAlarmCommand);
                // The five slots are saved after the UI update finishes. Replies arriving while
                // AlarmWnd is null change nothing.
                SaveAlarm();
            }
        }
        /// <summary>
        /// 通话记录
        /// </summary>
        /// <param name="strRecv"></param>
        public void LogQuery(string strRecv)
        {
            // A reply whose last '{' is not at position 0 is treated as two JSON messages joined
            // together and split into two queued items. A single message is queued as it is.
            // Splitting clears any items still pending from an earlier call.
            if (strRecv.LastIndexOf('{') != 0)
            {
                strLogList.Clear();
                int startIdx = strRecv.IndexOf('{');
                int endIdx = strRecv.IndexOf('{', startIdx + 1);
                // The first item ends two characters before the second '{', so exactly one
                // separator character is expected between the messages. For example, "{a},{b}"
                // gives "{a}".
                string strItem = strRecv.Substring(startIdx, endIdx - startIdx - 1);

                
                strLogList.Add(strItem);

                startIdx = strRecv.IndexOf('{', startIdx + 1);
                endIdx = strRecv.IndexOf('}', startIdx + 1);
                // The second item runs from the second '{' through the next '}' inclusive. Any
                // later messages in the same reply are not queued.
                strItem = strRecv.Substring(startIdx, endIdx - startIdx + 1);
                strLogList.Add(strItem);
            }
            else
            {
                strLogList.Add(strRecv);
            }
            // Items are taken from the front of the queue, so the two parts of a joined reply are
            // handled in the order they arrived.
            while (strLogList.Count > 0)
            {
                strRecv = strLogList[0];
                strLogList.RemoveAt(0);
                // "start"/"end" items that do not contain "cipsend" reset the counter, and "end"
                // also enables the log window's buttons. Items that do contain "cipsend" fall
                // through and are parsed as data.
                if (strRecv.ToLower().Contains("start") || strRecv.ToLower().Contains("end"))
                {
                    if (!strRecv.ToLower().Contains("cipsend"))
                    {
                        _CmdIndex = 0;
                        if (strRecv.ToLower().Contains("end"))
                        {
                            Action QueryLOGEnd = () =>
                            {
                                LOGWnd.EnableButton(true);
                            };
                            MainWindow.MainWnd.CurrentWnd.Dispatcher.Invoke(QueryLOGEnd);
                        }                        
                        continue;
                    }
                    
                }
                //接收命令索引号
                int rev_CmdIndex = Int32.Parse(strRecv.Substring(strRecv.IndexOf(':') + 2, 3));
                // Both branches store the received index, so this handler only tracks the sequence
                // and never asks for a new query the way WHLQuery does.
                if (_CmdIndex == 0)
                {
                    _CmdIndex = rev_CmdIndex;
                }
                else
                {
                    _CmdIndex = rev_CmdIndex;
                }
                // The log text runs from "LOG" to the next double quote. Items without either
                // marker are skipped, and the rest of the queue is still processed.
                int iIndex = strRecv.IndexOf("LOG");
                if (iIndex == -1)
                {
                    continue;
                }
                int iEndIndex = strRecv.IndexOf('"', iIndex);

                if (iIndex < 0 || iEndIndex < 0 || iEndIndex < iIndex)
                {
                    continue;
                }

                string strRecvResult = strRecv.Substring(iIndex, iEndIndex - iIndex);
                string[] strTemp = strRecvResult.Split(',');
                if (LOGWnd != null)
                {
                    Action RevLogCommand = () =>
                    {
                        foreach (var temp in strTemp)
                        {
                            if (temp.ToLower().Contains("end"))
                            {
                                _CmdIndex = 0;
                                continue;
                            }
                            // Each log entry is split on ':' into name, time and number, and at
                            // least three parts are needed.
                            string[] strLogItem = temp.Split(':');
                            // GSM devices use the three parts as they are. Any other device type
                            // adds no entry but still triggers a save.
                            if (this is GSMDevice)
                            {
                                LOGNumMemberData.Add(new LOGNumMember()
                                {
                                    ID = (LOGNumMemberData.Count + 1).ToString(),
                                    UserName = strLogItem[0],
                                    Time = strLogItem[1],
                                    Num = strLogItem[2]
                                });
                            }
                            else if (this is RelayDevice || this is TwoRelayDevice)
                            {
                                // For relay devices, a fourth part is added to the time after a
                                // ':'. For example, parts "LOG01", "10", "5550100", "30" give time
                                // "10:30" and number "5550100".
                                LOGNumMemberData.Add(new LOGNumMember()
                                {

                                    ID = (LOGNumMemberData.Count + 1).ToString(),
                                    UserName = strLogItem[0],
                                    Time = strLogItem[1] +(strLogItem.Length == 4 ?(":" +strLogItem[3]):""),
                                    Num = strLogItem[2]
                                });
                            }
                        }
                       
                    };
                    LOGWnd.Dispatcher.Invoke(RevLogCommand);
                    // The log file is rewritten after each data item, so it always holds the full
                    // collection so far.
                    SaveLOG();
                }
            }

        }
        #endregion

    }
}
