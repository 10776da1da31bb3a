/*
 * Device subclass for a GSM alarm unit with two outputs. AnalyseHeartData logs each heartbeat,
 * cuts field values out of it at fixed offsets into bindable properties, and then, on the main
 * window's dispatcher, sets the alarm picture and may play a sound. DeviceDataSet updates the
 * two-character output state from command replies and re-enables the buttons. The Recv overrides
 * pass replies to the settings window only while one is open. Every property setter calls Notify,
 * and strAlarm and strOut also raise their own change events.
 */
using System;
using System.Linq;

namespace Client
{
    public class GSMDevice : Device
    {

        public GSMDevice(string strName, string strType, string strONOFF)
            : base(strName, strType, strONOFF)
        {

        }

        /// <summary>
        /// 心跳数据进行分析
        /// </summary>
        /// <param name="strHeart"></param>
        public override void AnalyseHeartData(string strHeart)
        {
            // When more than 100 entries are held, the oldest is dropped first, so adding through
            // this path stops the log at 101 entries.
            if (CommunicateCollection.Count > 100)
            {
                CommunicateCollection.RemoveAt(0);
            }
            CommunicateCollection.Add("Receive:" + strHeart);

            try
            {
                #region 分析GSM报警器的数据

                // Lower-casing makes the key searches case-insensitive, so every extracted value
                // comes out lower-case too.
                string _strHeartData = strHeart.ToLower().Trim();
                // Every field is read the same way: start is the key position plus key length plus
                // 3, and end is two before the next comma. If the text holds "acm":"on", with 'a'
                // at p, then start = p+6 is 'o', the comma sits at p+9, end = p+7, and the length
                // end-start+1 = 2 gives "on". A missing key or comma gives a bad start or a
                // negative length, Substring throws, and the catch logs it; fields assigned before
                // the failure keep their new values.
                int indexStart = _strHeartData.IndexOf("acm") + 6;
                int indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strACM = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);

                indexStart = _strHeartData.IndexOf("report") + 9;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strReport = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);

                indexStart = _strHeartData.IndexOf("reply") + 8;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strReply = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);

                indexStart = _strHeartData.IndexOf("mode") + 7;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strMode = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);

                indexStart = _strHeartData.IndexOf("got") + 6;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                string _strGot = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);

                indexStart = _strHeartData.IndexOf("div") + 6;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                string _strDiv = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);
                // The got and div values are joined with nothing between them, so "10" and "30"
                // give "1030".
                strGot = _strGot + _strDiv;

                //处理输出1报警
                indexStart = _strHeartData.IndexOf("alarm1") + 9;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strAlarm1 = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);
                //处理输出1报警类型
                indexStart = _strHeartData.IndexOf("alarm1mode") + 13;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                // Upper-cased and given the " :" suffix so it matches this property's default "SMS
                // :".
                this.strAlarm1Type = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1).ToUpper() + " :";
                //处理输出触发电话次数
                indexStart = _strHeartData.IndexOf("alarm1t") + 10;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strSMS = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);

                //处理输出2报警
                indexStart = _strHeartData.IndexOf("alarm2") + 9;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strAlarm2 = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);
                //处理输出2报警类型
                indexStart = _strHeartData.IndexOf("alarm2mode") + 13;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strAlarm2Type = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1).ToUpper() + " :";
                //处理输出触发电话次数
                indexStart = _strHeartData.IndexOf("alarm2t") + 10;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strPhone = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);

                //处理OUT信息
                indexStart = _strHeartData.LastIndexOf("out") + 6;
                indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                this.strOut = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);

                if (MainWindow.MainWnd != null)
                {
                    // Invoke runs the block on the main window's UI thread and waits for it to
                    // finish; the lambda reuses the captured indexStart and indexEnd locals. When
                    // MainWnd is null the block is skipped and strAlarm keeps its old value.
                    MainWindow.MainWnd.Dispatcher.Invoke(
                        new Action(() =>
                        {
                            //处理报警信息
                            indexStart = _strHeartData.LastIndexOf("alarm") + 8;
                            indexEnd = _strHeartData.IndexOf(',', indexStart) - 2;
                            this.strAlarm = _strHeartData.Substring(indexStart, indexEnd - indexStart + 1);
                            if (strAlarm.Contains('0'))
                            {
                                MainWindow.MainWnd.PlayDevOnSound(3, this.strDevName);
                                strAlarmPic = "Res/alarm-on.png";

                            }
                            else
                            {
                                strAlarmPic = "Res/alarm-off.png";
                            }
                        }));
                }
                #endregion

            }
            catch (Exception e)
            {
                // A parse failure is logged with the same capped append as the heartbeat, so it
                // does not propagate to the caller.
                if (CommunicateCollection.Count > 100)
                {
                    CommunicateCollection.RemoveAt(0);
                }
                CommunicateCollection.Add("Error:" + e.ToString());
            }
        }
        /// <summary>
        /// 使能能指定的模块对应的所有按键
        /// </summary>
        public override void EnableAllButton(bool bEnable)
        {
            // Both casts assume the open windows are a GSMOutputSettingWnd and a GSM_Key; any
            // other type throws InvalidCastException. A null window is skipped.
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).EnableButton(bEnable);

            }

            if (ControlWnd != null)
            {
                ((GSM_Key)this.ControlWnd).EnableButton(bEnable);
            }
        }


        public override void DeviceDataSet(string strRecv)
        {

            // strOut holds one character per output, with output 1 first. Only the first matching
            // reply text is applied: with strOut "01", "OUT1 ON OK" gives "11" and "OUT2 OFF OK"
            // gives "00". The Substring calls need strOut to be at least two characters long.
            if( strRecv.Contains("#RLY1-ON") )
                strOut = "1"+this.strOut.Substring(1,1);

            else if( strRecv.Contains("#RLY2-ON"))
                strOut = this.strOut.Substring(0, 1) + "1";

            else if(strRecv.Contains("OUT1 ON OK"))
                strOut = "1"+this.strOut.Substring(1,1);

            else if(strRecv.Contains("OUT2 ON OK"))
                strOut = this.strOut.Substring(0, 1) + "1";

            else if (strRecv.Contains("OUT1 OFF OK"))
                strOut = "0" + this.strOut.Substring(1, 1);

            else if (strRecv.Contains("OUT2 OFF OK"))
                strOut = this.strOut.Substring(0, 1) + "0";

            // The buttons are re-enabled whether or not any reply text matched.
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).EnableButton(true);

            }

            if (ControlWnd != null)
            {
                ((GSM_Key)this.ControlWnd).EnableButton(true);
            }
        }

        #region 系统参数设置相关
        /// <summary>
        /// 收到单元名后
        /// </summary>
        /// <param name="strRecv"></param>
        public override void RecvUnitName(string strRecv)
        {
            // A reply that arrives while no settings window is open is dropped.
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).RecvUnitName(strRecv);
            }
        }
        /// <summary>
        /// 接收系统状态
        /// </summary>
        /// <param name="strRecv"></param>
        public override void RecvSysStatus(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).RecvSysStatus(strRecv);
            }
        }
        /// <summary>
        /// 接收时间
        /// </summary>
        /// <param name="strRecv"></param>
        public override void RecvUnitTime(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).RecvUnitTime(strRecv);
            }
        }
        #endregion

        #region GSM模块设置
        /// <summary>
        /// These GSM module replies follow the same rule: each one goes to the open settings window
        /// or is dropped.
        /// </summary>
        public override void RecvACM(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).RecvACM(strRecv);
            }
        }
        public override void RecvReport(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).RecvReport(strRecv);
            }
        }
        public override void RecvReply(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).RecvReply(strRecv);
            }
        }
        public override void RecvMode(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).RecvMode(strRecv);
            }
        }
        public override void RecvGotDelay(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((GSMOutputSettingWnd)this.SystemSetWnd).RecvGotDelay(strRecv);
            }
        }
        #endregion 

        /// <summary>
        ///输出1 
        /// </summary>
        private string _strAlarm1 = "OFF";
        public string strAlarm1
        {
            get
            {
                return _strAlarm1;
            }
            set
            {
                // Notify is called on every assignment, even when the value does not change; the
                // other properties below do the same.
                _strAlarm1 = value;
                Notify("strAlarm1");
            }
        }

        /// <summary>
        ///输出1报警次数 
        /// </summary>
        private string _strSMS = "0";
        public string strSMS
        {
            get
            {
                return _strSMS;
            }
            set
            {
                _strSMS = value;
                Notify("strSMS");
            }
        }

        /// <summary>
        /// 输出2报警状态
        /// </summary>
        private string _strAlarm2 = "OFF";
        public string strAlarm2
        {
            get
            {
                return _strAlarm2;
            }
            set
            {
                _strAlarm2 = value;
                Notify("strAlarm2");
            }
        }

        /// <summary>
        /// 输出2报警次数
        /// </summary>
        private string _strPhone = "0";
        public string strPhone
        {
            get
            {
                return _strPhone;
            }
            set
            {
                _strPhone = value;
                Notify("strPhone");
            }
        }

        /// <summary>
        /// 报警
        /// </summary>
        private string _strAlarm = "00";
        /// <summary>
        /// Raised after every strAlarm assignment, with null as both the sender and the arguments.
        /// </summary>
        public event EventHandler OnAlarmChange;
        public string strAlarm
        {
            get
            {
                return _strAlarm;
            }
            set
            {
                _strAlarm = value;
                Notify("strAlarm");
                if (OnAlarmChange != null)
                    OnAlarmChange(null, null);
            }
        }

        /// <summary>
        /// 输出状态
        /// </summary>
        public event EventHandler OnOutChange;
        private string _strOut = "00";
        public string strOut
        {
            get
            {
                return _strOut;
            }
            set
            {
                _strOut = value;
                Notify("strOut");
                if (OnOutChange != null)
                {
                    // OnOutChange receives the string "Update" as its sender and null arguments.
                    OnOutChange("Update", null);
                }
            }
        }

        private string _strAlarm1Type = "SMS :";
        /// <summary>
        /// 输出1报警类型
        /// </summary>
        public string strAlarm1Type
        {
            get
            {
                return _strAlarm1Type;
            }
            set
            {
                _strAlarm1Type = value;
                Notify("strAlarm1Type");
            }
        }

        private string _strAlarm2Type = "SMS :";
        /// <summary>
        /// 输出2报警类型
        /// </summary>
        public string strAlarm2Type
        {
            get
            {
                return _strAlarm2Type;
            }
            set
            {
                _strAlarm2Type = value;
                Notify("strAlarm2Type");
            }
        }

        private string _strTitle = "GSM-KEY";
        public string strTitle
        {
            // The title is always built from the fixed prefix and the current device name, as
            // GSM-KEY-<name>. The setter ignores its value and only calls Notify, so bindings read
            // the title again.
            get { return _strTitle + "-" + strDevName; }
            set { Notify("strTitle"); }
        }
    }
}
