/*
 * Device subtype for a unit with two relay outputs. Heartbeat messages are parsed field by field
 * into the inherited status properties, the output state and the device time. Command replies flip
 * single characters of the two-character output string. Work aimed at windows goes to whichever
 * settings and control windows the device has open, cast to their relay-specific types, and is
 * skipped when a window is null. Each assignment to the output string raises both a property
 * notification and OnOutChange.
 */
using System;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;

namespace Client
{
    /// <summary>
    /// RELAY设备类
    /// </summary>
    public class TwoRelayDevice : Device
    {
        /// <summary>
        /// Raised on every strOut assignment, with null event args, even when the value is
        /// unchanged.
        /// </summary>
        public event EventHandler OnOutChange;

        //属性值
        string _strTitle = "RELAY";//标题
        /// <summary>
        /// Holds two characters, the first for output 1 and the second for output 2, where '1'
        /// means on.
        /// </summary>
        string _strOut = "00";//输出状态
        string _strTime = "0000-00-00 00:00:00";


        /// <summary>
        /// 设备类
        /// </summary>
        /// <param name="strName">设备名</param>
        /// <param name="strType">设备类型</param>
        public TwoRelayDevice(string strName, string strType, string strONOFF)
            : base(strName, strType, strONOFF)
        {

        }

        public string strTitle
        {
            get { return (_strTitle + "-" + this.strDevName); }
            // The setter ignores its value and only re-raises the notification, since the getter
            // builds the title from _strTitle and strDevName.
            set { Notify("strTitle"); }
        }

        public string strOut
        {
            set
            {
                _strOut = value;
                Notify("strOut");

                if (OnOutChange != null)
                {
                    OnOutChange(this, null);
                }
            }
            get { return _strOut; }
        }

        public string strTime
        {
            set
            {
                // Expects at least 14 digits, split into groups of 4, 2, 2, 2, 2 and 2 to give
                // year-month-day hour:minute:second; shorter input throws.
                _strTime = string.Format("{0}-{1}-{2} {3}:{4}:{5}", value.Substring(0, 4), value.Substring(4, 2), value.Substring(6, 2), value.Substring(8, 2), value.Substring(10, 2), value.Substring(12, 2));
                Notify("strTime");
            }
            get { return _strTime; }
        }



        /// <summary>
        /// 分析心跳消息
        /// </summary>
        /// <param name="strHeart">心跳消息</param>
        public override void AnalyseHeartData(string strHeart)
        {
            //收到报文之后Listbox去掉一个Item
            if (this.CommunicateCollection.Count > 100)//消息过多动态去除
            {
                // The oldest entry is removed once the log holds more than 100, so the collection
                // never exceeds 101 entries.
                this.CommunicateCollection.RemoveAt(0);
            }
            this.CommunicateCollection.Add("Receive:" + strHeart);

            // A failure while parsing stops at that field; fields set before it keep their new
            // values, and the exception is swallowed.
            try
            {
                string strData = strHeart.ToLower().Trim();
                int iBegin, iEnd;
                // Each value starts at the key's index plus the key's length plus 3, skipping the
                // three characters after the key (for a JSON pair, the quote, colon and quote). It
                // ends two characters before the next comma, which drops the closing quote. In
                // "acm":"5", the value starts 6 characters after the 'a' and comes out as "5".
                // IndexOf takes the first occurrence of each key, and a missing key or a missing
                // trailing comma throws.
                iBegin = strData.IndexOf("acm") + 6;
                iEnd = strData.IndexOf(',', iBegin) - 2;
                this.strACM = strData.Substring(iBegin, iEnd - iBegin + 1);

                iBegin = strData.IndexOf("report") + 9;
                iEnd = strData.IndexOf(',', iBegin) - 2;
                this.strReport = strData.Substring(iBegin, iEnd - iBegin + 1);

                iBegin = strData.IndexOf("reply") + 8;
                iEnd = strData.IndexOf(',', iBegin) - 2;
                this.strReply = strData.Substring(iBegin, iEnd - iBegin + 1);


                iBegin = strData.IndexOf("mode") + 7;
                iEnd = strData.IndexOf(',', iBegin) - 2;
                this.strMode = strData.Substring(iBegin, iEnd - iBegin + 1);

                iBegin = strData.IndexOf("got") + 6;
                iEnd = strData.IndexOf(',', iBegin) - 2;
                string strGot1 = strData.Substring(iBegin, iEnd - iBegin + 1);
                iBegin = strData.IndexOf("div") + 6;
                iEnd = strData.IndexOf(',', iBegin) - 2;
                string strGot2 = strData.Substring(iBegin, iEnd - iBegin + 1);
                // strGot holds the got value followed directly by the div value with no separator;
                // for example, "10" and "5" give "105".
                this.strGot = strGot1 + strGot2;


                iBegin = strData.IndexOf("out") + 6;
                iEnd = strData.IndexOf(',', iBegin) - 2;
                strOut = strData.Substring(iBegin, iEnd - iBegin + 1);


                if (this.ControlWnd != null)
                {
                    Action action = () =>
                    {
                        ((TwoRelayWnd)this.ControlWnd).SetLight(this.strOut);
                    };
                    // BeginInvoke queues the light update on the window's UI thread without
                    // waiting for it.
                    this.ControlWnd.Dispatcher.BeginInvoke(action);
                }


                iBegin = strData.IndexOf("time") + 7;
                iEnd = strData.IndexOf(',', iBegin) - 2;
                // Time is parsed last, so a failure here leaves all earlier fields already
                // updated; the setter then reformats the digits.
                this.strTime = strData.Substring(iBegin, iEnd - iBegin + 1);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 启用界面按钮
        /// </summary>
        /// <param name="bEnable">可用否</param>
        public override void EnableAllButton(bool bEnable)
        {
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).EnableButton(bEnable);
            }

            if (this.ControlWnd != null)
            {
                ((TwoRelayWnd)this.ControlWnd).EnableButton(bEnable);
            }
        }

        public override void DeviceDataSet(string strRecv)
        {
            // Each pair of checks updates one output character: Timer Start and ON OK set it to
            // '1', and OFF OK sets it to '0'. The three pairs are independent, so with strOut at
            // "00", "OUT2 ON OK" gives "01", and a reply naming both ON and OFF ends at OFF. Each
            // change goes through the strOut setter.
            if (strRecv.Contains("OUT1 Timer Start"))
            {
                strOut = "1" + strOut.Substring(1, strOut.Length - 1);
            }
            else if (strRecv.Contains("OUT2 Timer Start"))
            {
                strOut = strOut.Substring(0, 1) + "1";
            }
            if (strRecv.Contains("OUT1 ON OK"))
            {
                strOut = "1" + strOut.Substring(1, strOut.Length - 1);
            }
            else if (strRecv.Contains("OUT2 ON OK"))
            {
                strOut = strOut.Substring(0, 1) + "1";
            }
            if (strRecv.Contains("OUT1 OFF OK"))
            {
                strOut = "0" + strOut.Substring(1, strOut.Length - 1);
            }
            else if (strRecv.Contains("OUT2 OFF OK"))
            {
                strOut = strOut.Substring(0, 1) + "0";
            }
            // Buttons are re-enabled after every reply, whether or not any text matched.
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).EnableButton(true);
            }

            if (this.ControlWnd != null)
            {
                ((TwoRelayWnd)this.ControlWnd).EnableButton(true);
            }
        }

        /// <summary>
        /// These Recv overrides only forward the reply to the open settings window; when no
        /// settings window is open, the reply is dropped.
        /// </summary>
        public override void RecvSysStatus(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).RecvSysStatus(strRecv);
            }
        }

        public override void RecvUnitName(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).RecvUnitName(strRecv);
            }
        }

        public override void RecvUnitTime(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).RecvUnitTime(strRecv);
            }
        }

        public override void RecvACM(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).RecvACM(strRecv);
            }
        }

        public override void RecvReport(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).RecvReport(strRecv);
            }
        }

        public override void RecvReply(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).RecvReply(strRecv);
            }
        }

        public override void RecvMode(string strRecv)
        {


            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).RecvMode(strRecv);
            }
        }

        public override void RecvGotDelay(string strRecv)
        {
            if (this.SystemSetWnd != null)
            {
                ((TwoRelayOutputSettingWnd)this.SystemSetWnd).RecvGotDelay(strRecv);
            }
        }
    }


}
