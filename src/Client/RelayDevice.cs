/*
 * Models a relay unit with seven outputs on top of Device, keeping its output states, time and
 * other parameters as bindable properties that raise Notify. Heartbeat text is parsed by
 * AnalyseHeartData into these fields. Acknowledgement text is applied by DeviceDataSet to the
 * seven-character output string, and heartbeat outputs are also pushed to the relay control
 * window. Every assignment of strOut raises OnOutChange. The Recv overrides pass command replies
 * on to the relay output setting window when one is open, while button enabling reaches both
 * windows.
 */
using System;
using System.Linq;

using MySql.Data;
using MySql.Data.MySqlClient;

namespace Client
{
    public class RelayDevice : Device
    {
        /// <summary>
        /// delegate for Output change
        /// </summary>
        public event EventHandler OnOutChange;

        #region Binding Variable
        /// <summary>
        /// strTitle
        /// RELAY-RL000101
        /// </summary>
        private string _strTitle = "RELAY";
        /// <summary>
        /// strOut
        /// 0000000
        /// </summary>
        private string _strOut = "0000000";
        /// <summary>
        /// strTime
        /// 2012-11-12 13:14:54
        /// </summary>
        private string _strTime = "0000-00-00 00:00:00";
        #endregion

        #region Initialize
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strName">strName</param>
        /// <param name="strType">strType</param>
        /// <param name="strONOFF">strONOFF</param>
        public RelayDevice(string strName, string strType, string strONOFF) : base(strName, strType, strONOFF)
        {

        }
        #endregion

        #region Parameters Name
        /// <summary>
        /// The getter joins the fixed prefix and the device name, such as "RELAY-RL000101". The
        /// setter discards the value and only raises a change notice for bindings.
        /// </summary>
        public string strTitle
        {
            get { return _strTitle + "-" + strDevName; }
            set { Notify("strTitle"); }
        }
        /// <summary>
        /// Holds one character per output, OUT1 first, where "1" is on and "0" is off, as
        /// DeviceDataSet writes them.
        /// </summary>
        public string strOut
        {
            get { return _strOut; }
            set
            {
                // Every assignment notifies and raises OnOutChange with null event data, even when
                // the value is unchanged.
                _strOut = value;
                Notify("strOut");

                if (OnOutChange != null)
                {
                    OnOutChange(this, null);
                }
            }
        }
        public string strTime
        {
            get { return _strTime; }
            set
            {
                // Needs at least 14 characters of compact date and time: "20121112131454" becomes
                // "2012-11-12 13:14:54". Shorter input throws ArgumentOutOfRangeException before
                // the field changes, so the old time remains.
                _strTime = string.Format("{0}-{1}-{2} {3}:{4}:{5}", value.Substring(0, 4),
                                                  value.Substring(4, 2),
                                                  value.Substring(6, 2),
                                                  value.Substring(8, 2),
                                                  value.Substring(10, 2),
                                                  value.Substring(12, 2));
                Notify("strTime");
            }
        }
        #endregion

        #region Override Virtual Functions
        /// <summary>
        /// Analyse Light Device Heart Data
        /// </summary>
        /// <param name="strHeart">Heart Data</param>
        public override void AnalyseHeartData(string strHeart)
        {
            // Keeps the traffic log bounded: once it holds 101 entries, the oldest is removed
            // before each add, so it settles at 101.
            if (CommunicateCollection.Count > 100)
            {
                CommunicateCollection.RemoveAt(0);
            }
            CommunicateCollection.Add("Receive:" + strHeart);

            // A missing key or short value throws, and the empty catch drops the rest of the
            // heartbeat. Fields assigned before the failure keep their new values.
            try
            {
                // Lowercasing lets the key searches below match any case, and it also lowercases
                // every extracted value.
                string str = strHeart.ToLower().Trim();

                // Each start offset is the key length plus three, skipping the key and the three
                // characters after it. For text like "acm":"1", the value starts right after the
                // second quote.
                int iPos1 = str.IndexOf("acm") + 6;
                // The end index is two characters before the next comma, which is the last value
                // character. The length below is end minus start plus one, so for "1", it is one
                // character.
                int iPos2 = str.IndexOf(',', iPos1) - 2;
                strACM = str.Substring(iPos1, iPos2 - iPos1 + 1);

                iPos1 = str.IndexOf("report") + 9;
                iPos2 = str.IndexOf(',', iPos1) - 2;
                strReport = str.Substring(iPos1, iPos2 - iPos1 + 1);

                iPos1 = str.IndexOf("reply") + 8;
                iPos2 = str.IndexOf(',', iPos1) - 2;
                strReply = str.Substring(iPos1, iPos2 - iPos1 + 1);

                iPos1 = str.IndexOf("mode") + 7;
                iPos2 = str.IndexOf(',', iPos1) - 2;
                strMode = str.Substring(iPos1, iPos2 - iPos1 + 1);

                // The got and div values are read separately and stored together in strGot, with
                // the got value first.
                iPos1 = str.IndexOf("got") + 6;
                iPos2 = str.IndexOf(',', iPos1) - 2;
                string strGot1 = str.Substring(iPos1, iPos2 - iPos1 + 1);
                iPos1 = str.IndexOf("div") + 6;
                iPos2 = str.IndexOf(',', iPos1) - 2;
                string strGot2 = str.Substring(iPos1, iPos2 - iPos1 + 1);
                strGot = strGot1 + strGot2;


                iPos1 = str.IndexOf("out") + 6;
                iPos2 = str.IndexOf(',', iPos1) - 2;
                // Assigning strOut raises Notify and OnOutChange on the calling thread.
                strOut = str.Substring(iPos1, iPos2 - iPos1 + 1);
                if (ControlWnd != null)
                {
                    // The light update is queued to the window's dispatcher, since WPF controls
                    // may only be used on their own thread. The delegate reads strOut when it
                    // runs, not when it is queued.
                    ControlWnd.Dispatcher.BeginInvoke(
                        new Action(
                            delegate
                            {
                                ((RelayWnd)ControlWnd).SetLight(strOut);
                            }
                        )
                    );
                }

                iPos1 = str.IndexOf("time") + 7;
                iPos2 = str.IndexOf(',', iPos1) - 2;
                // The time value must have the compact form that the strTime setter slices;
                // otherwise its exception lands in the empty catch.
                strTime = str.Substring(iPos1, iPos2 - iPos1 + 1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 使能所有按钮
        /// </summary>
        /// <param name="bEnable">是否使能</param>
        public override void EnableAllButton(bool bEnable)
        {
            // Each window is cast to its relay type and only reached when it is open.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).EnableButton(bEnable);
            }
            if (ControlWnd != null)
            {
                ((RelayWnd)ControlWnd).EnableButton(bEnable);
            }
        }

        /// <summary>
        /// DeviceDataSet
        /// </summary>
        /// <param name="strRecv">Recv Data</param>
        public override void DeviceDataSet(string strRecv)
        {
            // Contains is case-sensitive here, unlike the lowercased heartbeat parsing. Only the
            // first output that matches in this chain is switched on: with "0000000", "OUT3 ON OK"
            // gives "0010000".
            if (strRecv.Contains("OUT1 Timer Start") || strRecv.Contains("OUT1 ON OK"))
            {
                // Each branch rebuilds the string around one position. The OUT7 branch keeps only
                // the first six characters, so its result has exactly seven.
                strOut = "1" + strOut.Substring(1, strOut.Length - 1);
            }
            else if (strRecv.Contains("OUT2 Timer Start") || strRecv.Contains("OUT2 ON OK"))
            {
                strOut = strOut.Substring(0, 1) + "1" + strOut.Substring(2, strOut.Length - 2);
            }
            else if (strRecv.Contains("OUT3 Timer Start") || strRecv.Contains("OUT3 ON OK"))
            {
                strOut = strOut.Substring(0, 2) + "1" + strOut.Substring(3, strOut.Length - 3);
            }
            else if (strRecv.Contains("OUT4 Timer Start") || strRecv.Contains("OUT4 ON OK"))
            {
                strOut = strOut.Substring(0, 3) + "1" + strOut.Substring(4, strOut.Length - 4);
            }
            else if (strRecv.Contains("OUT5 Timer Start") || strRecv.Contains("OUT5 ON OK"))
            {
                strOut = strOut.Substring(0, 4) + "1" + strOut.Substring(5, strOut.Length - 5);
            }
            else if (strRecv.Contains("OUT6 Timer Start") || strRecv.Contains("OUT6 ON OK"))
            {
                strOut = strOut.Substring(0, 5) + "1" + strOut.Substring(6, strOut.Length - 6);
            }
            else if (strRecv.Contains("OUT7 Timer Start") || strRecv.Contains("OUT7 ON OK"))
            {
                strOut = strOut.Substring(0, 6) + "1";
            }


            // The off chain is checked independently of the on chain, so one reply can switch one
            // output on and another off. "OUT3 OFF OK" turns "0010000" back into "0000000".
            if (strRecv.Contains("OUT1 OFF OK"))
            {
                strOut = "0" + strOut.Substring(1, strOut.Length - 1);
            }
            else if (strRecv.Contains("OUT2 OFF OK"))
            {
                strOut = strOut.Substring(0, 1) + "0" + strOut.Substring(2, strOut.Length - 2);
            }
            else if (strRecv.Contains("OUT3 OFF OK"))
            {
                strOut = strOut.Substring(0, 2) + "0" + strOut.Substring(3, strOut.Length - 3);
            }
            else if (strRecv.Contains("OUT4 OFF OK"))
            {
                strOut = strOut.Substring(0, 3) + "0" + strOut.Substring(4, strOut.Length - 4);
            }
            else if (strRecv.Contains("OUT5 OFF OK"))
            {
                strOut = strOut.Substring(0, 4) + "0" + strOut.Substring(5, strOut.Length - 5);
            }
            else if (strRecv.Contains("OUT6 OFF OK"))
            {
                strOut = strOut.Substring(0, 5) + "0" + strOut.Substring(6, strOut.Length - 6);
            }
            else if (strRecv.Contains("OUT7 OFF OK"))
            {
                strOut = strOut.Substring(0, 6) + "0";
            }

            // Set Related Button Status
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).EnableButton(true);
            }
            // Buttons in both windows are enabled again after every reply, whether or not an
            // output pattern matched.
            if (ControlWnd != null)
            {
                ((RelayWnd)ControlWnd).EnableButton(true);
            }

        }

        /// <summary>
        /// Command DPU_SYSTEM_MODE
        /// </summary>
        public override void RecvSysStatus(string strRecv)
        {
            // Replies that arrive while no setting window is open are dropped; every Recv override
            // below follows the same pattern.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).RecvSysStatus(strRecv);
            }
        }

        /// <summary>
        /// Command DPU_UNIT_NANE
        /// </summary>
        public override void RecvUnitName(string strRecv)
        {
            // The unit name reply is passed on as received, with no parsing here.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).RecvUnitName(strRecv);
            }
        }

        /// <summary>
        /// Command UNIT_TIME
        /// </summary>
        public override void RecvUnitTime(string strRecv)
        {
            // The unit time reply is passed on raw and does not go through the strTime formatting.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).RecvUnitTime(strRecv);
            }
        }

        /// <summary>
        /// Command DPU_RELAY_ACM
        /// </summary>
        public override void RecvACM(string strRecv)
        {
            // The ACM reply goes to the setting window and does not update strACM.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).RecvACM(strRecv);
            }
        }

        /// <summary>
        /// Command DPU_RELAY_REPORT
        /// </summary>
        public override void RecvReport(string strRecv)
        {
            // The report reply goes to the setting window and does not update strReport.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).RecvReport(strRecv);
            }
        }

        /// <summary>
        /// Command DPU_RELAY_REPLY
        /// </summary>
        public override void RecvReply(string strRecv)
        {
            // The reply setting goes to the setting window and does not update strReply.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).RecvReply(strRecv);
            }
        }

        /// <summary>
        /// Command DPU_RELAY_MODE
        /// </summary>
        public override void RecvMode(string strRecv)
        {
            // The mode reply goes to the setting window and does not update strMode.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).RecvMode(strRecv);
            }
        }

        /// <summary>
        /// Command DPU_RELAY_GOT_DELAY
        /// </summary>
        public override void RecvGotDelay(string strRecv)
        {
            // The delay reply goes to the setting window and does not update strGot.
            if (SystemSetWnd != null)
            {
                ((RelayOutputSettingWnd)SystemSetWnd).RecvGotDelay(strRecv);
            }
        }
        #endregion

    }
}
