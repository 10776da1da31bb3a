/*
 * Holds the status side of a device: text fields whose setters raise change notifications through
 * Notify, a connection flag, and hooks by which windows and owners learn of events. Property
 * changes, project-file changes and disconnects each have their own event, raised only when a
 * handler is attached. The virtual Recv methods do nothing here so that derived device types can
 * override the ones they handle.
 */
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
    public partial class Device
    {
        public event PropertyChangedEventHandler PropertyChange;
        /// <summary>
        /// Raised by ChangeProject, with "ChangeProject" given as the property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChange2;
        public event DevDisConnectHandler DevDisConnectEvent;

        string _strType;
        string _Remarks;
        string _strOnOff;
        bool _bConnected;

        /// <summary>
        /// Starts as null, so the trimming getter of strSysStatus throws NullReferenceException
        /// until a value has been assigned.
        /// </summary>
        string _strSysStatus;

        public delegate void DataSysMenuHandle(string strRecv);

        public delegate void DevDisConnectHandler(string strDevName);

        /// <summary>
        /// This is a public delegate field, not an event, so any holder can replace it or invoke it
        /// directly.
        /// </summary>
        public DataSysMenuHandle DataSysMenu;

        /// <summary>
        /// 用户工程文件改变
        /// </summary>
        public void ChangeProject()
        {
            if (PropertyChange2 != null)
            {
                PropertyChange2(this, new PropertyChangedEventArgs("ChangeProject"));
            }
        }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string strType
        {
            // Trims on every read, so padded type strings come back without surrounding
            // whitespace; reading while _strType is null throws.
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
        /// 设备在不在线
        /// </summary>
        public string strOnOff
        {
            set { this._strOnOff = value; Notify("strOnOff"); }
            get { return this._strOnOff; }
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
                // The value is stored before notifying, so listeners that read IsConnected in
                // their handler see the new value.
                Notify("IsConnected");
            }
            get
            {
                return this._bConnected;
            }
        }

        public Window DlgWnd { get; set; }

        public virtual void RecvOutOnOff(string strRecv)
        {

        }

        public virtual void RecvRlyStatus(string strRecv)
        {

        }

        public virtual void RecvText(string strRecv)
        {

        }

        public void DevDisConnect(string strDevName)
        {
            // Passes the name on to disconnect listeners; with none attached the call does
            // nothing.
            if (DevDisConnectEvent != null)
            {
                DevDisConnectEvent(strDevName);
            }
        }
    }
}
