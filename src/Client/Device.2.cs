using System;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Client
{
    /// <summary>
    /// 设备基类
    /// </summary>
    public class Device : QuavofenMVVM.NotifyPropertyBase
    {
        public event PropertyChangedEventHandler PropertyChange;
        public event PropertyChangedEventHandler PropertyChange2;
        public event Window2.DevDisConnectHandler DevDisConnectEvent;

        //属性值
        string _strDevName;
        string _strType;
        string _Remarks;
        /// <summary>
        /// Default device password. It is sent as the #PWD prefix of device commands until changed.
        /// </summary>
        string _strPsd = "qhlcs";
        string _strOnOff;
        bool _bConnected;

        /// <summary>
        /// These start as null, so their trimming getters throw NullReferenceException until a
        /// value has been assigned.
        /// </summary>
        string _strACM;
        string _strReport;
        string _strReply;
        string _strMode;
        string _strGot;
        string _strSysStatus;

        /// <summary>
        /// 设备类
        /// </summary>
        /// <param name="strName">设备名</param>
        /// <param name="strType">设备类型</param>
        public Device(string strName, string strType, string strONOFF)
        {
            // Values are stored untrimmed; the getters trim them. strType has no setter, so it is
            // fixed here.
            this._strDevName = strName;
            this._strType = strType;
            this._strOnOff = strONOFF;
        }

        public delegate void DataSysMenuHandle(string strRecv);

        /// <summary>
        /// A public field, so any holder can replace or clear the handler.
        /// </summary>
        public DataSysMenuHandle DataSysMenu;

        /// <summary>
        /// 设备名(编号)
        /// </summary>
        public string strDevName
        {
            set { this._strDevName = value; Notify("strDevName"); }
            // Returns the trimmed name, so file paths and commands built from it never carry
            // surrounding spaces.
            get { return this._strDevName.Trim(); }
        }

        /// <summary>
        /// 用户工程文件改变
        /// </summary>
        public void ChangeProject()
        {
            if (PropertyChange2 != null)
            {
                // "ChangeProject" is used as a signal name, not a real property.
                PropertyChange2(this, new PropertyChangedEventArgs("ChangeProject"));
            }
        }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string strType
        {
            get { return this._strType.Trim(); }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks
        {
            set { this._Remarks = value; Notify("Remarks"); }
            get { return this._Remarks; }
        }

        /// <summary>
        /// 设备密码
        /// </summary>
        public string strPsd
        {
            set { this._strPsd = value; Notify("strPsd"); }
            get { return this._strPsd.Trim(); }
        }

        /// <summary>
        /// 设备在不在线
        /// </summary>
        public string strOnOff
        {
            set { this._strOnOff = value; Notify("strOnOff"); }
            get { return this._strOnOff; }
        }

        /// <summary>
        /// ACM
        /// </summary>
        public string strACM
        {
            set { this._strACM = value; Notify("strACM"); }
            get { return this._strACM.Trim(); }
        }

        /// <summary>
        /// Report
        /// </summary>
        public string strReport
        {
            set { this._strReport = value; Notify("strReport"); }
            get { return this._strReport.Trim(); }
        }

        /// <summary>
        /// Reply
        /// </summary>
        public string strReply
        {
            set { this._strReply = value; Notify("strReply"); }
            get { return this._strReply.Trim(); }
        }

        /// <summary>
       /// Mode
       /// </summary>
        public string strMode
        {
            set { this._strMode = value; Notify("strMode"); }
            get { return this._strMode.Trim(); }
        }

        /// <summary>
        /// Got
        /// </summary>
        public string strGot
        {
            set { this._strGot = value; Notify("strGot"); }
            get { return this._strGot.Trim(); }
        }
    
        /// <summary>
        /// 系统状态
        /// </summary>
        public string strSysStatus
        {
            set { this._strSysStatus = value; Notify("strSysStatus"); }
            get { return this._strSysStatus.Trim(); }
        }

        /// <summary>
        /// 通信是否成功
        /// </summary>
        public bool IsConnected
        {
            set
            {
                this._bConnected = value;
                Notify("IsConnected");
            }
            get
            {
                return this._bConnected;
            }
        }

        private ObservableCollection<string> communicateCollection = new ObservableCollection<string>();
        public ObservableCollection<string> CommunicateCollection
        {
            // Replacing the collection notifies bindings. AnalyseHeartData always appends to the
            // current instance.
            set { this.communicateCollection = value; Notify("CommunicateCollection"); }
            get { return this.communicateCollection; }
        }

        public Window ControlWnd { get; set; }

        public Window SystemSetWnd { get; set; }

        public Window LOGWnd { get; set; }

        public Window DlgWnd { get; set; }

        /// <summary>
        /// These collections are not created in this class. LOGSettingWnd reads
        /// LOGNumMemberData.Count, so it must be assigned before that window opens.
        /// </summary>
        public ObservableCollection<LOGNumMember> LOGNumMemberData { get; set; }

        public ObservableCollection<WHLNumMember> WHLNumMemberData { get; set; }

        public ObservableCollection<QHLNumMember> QHLNumMemberData { get; set; }

        public ObservableCollection<SHLNumMember> SHLNumMemberData { get; set; }

        public ObservableCollection<PHLNumMember> PHLNumMemberData { get; set; }

        /// <summary>
        /// 分析不同设备类型心跳消息
        /// </summary>
        /// <param name="strHeart">心跳消息</param>
        public virtual void AnalyseHeartData(string strHeart)
        {

        }

        /// <summary>
        /// The base versions of these hooks do nothing; a device type overrides only the messages
        /// it handles.
        /// </summary>
        public virtual void EnableAllButton(bool bEnable)
        {

        }

        public virtual void DeviceDataSet(string strRecv)
        {

        }

        public virtual void RecvSysStatus(string strRecv)
        {

        }

        public virtual void RecvUnitName(string strRecv)
        {

        }

        public virtual void RecvUnitTime(string strRecv)
        {

        }

        public virtual void RecvACM(string strRecv)
        {

        }

        public virtual void RecvReport(string strRecv)
        {

        }

        public virtual void RecvReply(string strRecv)
        {

        }

        public virtual void RecvMode(string strRecv)
        {

        }

        public virtual void RecvGotDelay(string strRecv)
        {

        }

        public virtual void RecvOutOnOff(string strRecv)
        {

        }

        public virtual void RecvRlyStatus(string strRecv)
        {

        }

        public virtual void RecvText(string strRecv)
        {

        }

        /// <summary>
        /// 开始请求告警
        /// </summary>
        public void BeginRequestDriverAlarm()
        {
            // The request is made only while LoginWnd.DriverAlarmThread is null; otherwise this
            // does nothing.
            if (LoginWnd.DriverAlarmThread == null)
            {
                BusinessLogic.GetInstance().RequestDriverAlarm();
            }
        }

        /// <summary>
        /// 执行通信成功回调
        /// </summary>
        /// <param name="strRecv">收到的消息</param>
        public void Communicate_Subscribe(string strRecv)
        {
            // Success is recorded only while an equipment operation thread exists; otherwise the
            // message is ignored.
            if (LoginWnd.EquipmentOperationThread != null)
            {
                //设置成功
                this.IsConnected = true;//更改通信状态
                BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            }
        }

        public void DevDisConnect(string strDevName)
        {
            if (DevDisConnectEvent != null)
            {
                // Passes the given name, which need not be this device's own name.
                DevDisConnectEvent(strDevName);
            }
        }
    }
}
