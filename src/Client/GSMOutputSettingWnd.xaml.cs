/*
 * Lets the user read and change a GSM unit's settings and name its inputs and outputs. Query and
 * set buttons are looked up in two dictionaries keyed by the button itself. Every command goes out
 * through SendCmd, which wraps it with the device password and records the expected reply type in
 * the BusinessLogic singleton. Replies come back through the public Recv methods into ShowReply,
 * which fills text boxes and enables gdContent again. The output texts are set as a chain of
 * public steps, each sent after the previous one is answered. Input and output names are not sent
 * to the unit; they are kept locally in a SystemInfo.xml per user and device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using App_S332;

namespace Client
{
    /// <summary>
    /// GSM设备系统设置：查询/设置单元参数，输出文字，输入输出名称
    /// </summary>
    public partial class GSMOutputSettingWnd : Window
    {
        /// <summary>
        /// Device this window talks to. Its name and password go into every command, and its name
        /// also goes into the window title and the SystemInfo path.
        /// </summary>
        private Device _CurrDev;
        /// <summary>
        /// 查询按钮 → 命令及回复类型
        /// </summary>
        private Dictionary<CommonBtn, KeyValuePair<string, CmdType>> _QueryCmds;
        /// <summary>
        /// 设置按钮 → 命令
        /// </summary>
        private Dictionary<CommonBtn, Func<string>> _SetCmds;

        public GSMOutputSettingWnd(Device dev)
        {
            InitializeComponent();
            _CurrDev = dev;
            // The device and the main window both keep a reference to this window;
            // CloseBtn_MouseLeftButtonUp points CurrentWnd back at the main window.
            _CurrDev.SystemSetWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;

            #region 命令文字（查询 "#KEY?"，回复 "KEY=值1&值2"，设置 "#KEY=值"）
            // Keys are the button controls, so one click handler serves all of them by looking up
            // the sender. A button wired to btnQuery_MouseLeftButtonUp but missing here throws
            // KeyNotFoundException. For btnGetGot, "GOT?" is sent and GetGot is recorded as the
            // reply type.
            _QueryCmds = new Dictionary<CommonBtn, KeyValuePair<string, CmdType>>
            {
                { btnGetName, new KeyValuePair<string, CmdType>("NAME?", CmdType.GetUnitName) },
                { btnGetSysStatus, new KeyValuePair<string, CmdType>("STATUS?", CmdType.GetSysStatus) },
                { btnGetTime, new KeyValuePair<string, CmdType>("TIME?", CmdType.GetUnitTime) },
                { btnGetACM, new KeyValuePair<string, CmdType>("ACM?", CmdType.GetACM) },
                { btnGetReport, new KeyValuePair<string, CmdType>("REPORT?", CmdType.GetReport) },
                { btnGetReply, new KeyValuePair<string, CmdType>("REPLY?", CmdType.GetReply) },
                { btnGetMode, new KeyValuePair<string, CmdType>("MODE?", CmdType.GetMode) },
                { btnGetGot, new KeyValuePair<string, CmdType>("GOT?", CmdType.GetGot) },
                { btnGetAlarmText, new KeyValuePair<string, CmdType>("ALARMTEXT?", CmdType.GetAlarmText) },
                { btnGetText1, new KeyValuePair<string, CmdType>("OUT1TEXT?", CmdType.GetText1) },
                { btnGetText2, new KeyValuePair<string, CmdType>("OUT2TEXT?", CmdType.GetText2) },
            };
            // Each lambda reads its text boxes when the button is clicked, not when the window is
            // built. btnSetTime sends the PC clock as 14 digits, year to second. The two-value
            // entries join their boxes with '&', the separator ShowReply splits on.
            _SetCmds = new Dictionary<CommonBtn, Func<string>>
            {
                { btnSetName, () => "NAME=" + txtName.Text },
                { btnSetTime, () => "TIME=" + DateTime.Now.ToString("yyyyMMddHHmmss") },
                { btnSetACM, () => "ACM=" + txtACM.Text },
                { btnSetReport, () => "REPORT=" + txtReport.Text },
                { btnSetReply, () => "REPLY=" + txtReply.Text },
                { btnSetMode, () => "MODE=" + txtMode.Text },
                { btnSetGot, () => "GOT=" + txtGot.Text + "&" + txtGotUnit.Text },
                { btnSetAlarmText, () => "ALARMTEXT=" + txtAlarmText1.Text + "&" + txtAlarmText2.Text },
            };
            #endregion

            // 输入输出名称（GSM_Key 从 SystemInfo.xml 读取）
            string strPath = SystemInfoPath();
            // Without the file, the four name boxes get fixed English defaults.
            if (File.Exists(strPath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities named in the file are not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(strPath);
                foreach (TextBox txt in new TextBox[] { txtOutput1, txtOutput2, txtInput1, txtInput2 })
                {
                    // The element name is the box name minus its first three characters, so
                    // txtOutput1 reads element Output1, the same names btnSaveName writes. If an
                    // element is absent, the node list gives null and InnerText throws out of the
                    // constructor.
                    txt.Text = xmlDoc.DocumentElement.GetElementsByTagName(txt.Name.Substring(3))[0].InnerText;
                }
            }
            else
            {
                txtOutput1.Text = "Out1";
                txtOutput2.Text = "Out2";
                txtInput1.Text = "Input1";
                txtInput2.Text = "Input2";
            }
            // Must follow the dictionary setup, since it labels every key of _QueryCmds.
            LanguageChange();
        }

        private void LanguageChange()
        {
            string strQuery, strSet;
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                lblTitle.Text = "系统设置-" + _CurrDev.strDevName;
                lblName.Text = "单元名称：";
                lblSysStatus.Text = "系统状态：";
                lblTime.Text = "单元时间：";
                lblGot.Text = "门磁延时/单位：";
                lblAlarmText.Text = "输入1/2报警文字：";
                lblOut1Text.Text = "输出1开/关/触发：";
                lblOut2Text.Text = "输出2开/关/触发：";
                lblIOName.Text = "输出1/2,输入1/2名称：";
                btnSetTime.ContentStr = "同 步";
                btnSaveName.ContentStr = "保 存";
                strQuery = "查 询";
                strSet = "设 置";
            }
            else
            {
                lblTitle.Text = "System Setting-" + _CurrDev.strDevName;
                lblName.Text = "Unit Name:";
                lblSysStatus.Text = "System Status:";
                lblTime.Text = "Unit Time:";
                lblGot.Text = "GOT Delay/Unit:";
                lblAlarmText.Text = "Input1/2 Alarm Text:";
                lblOut1Text.Text = "Out1 Open/Close/Trig:";
                lblOut2Text.Text = "Out2 Open/Close/Trig:";
                lblIOName.Text = "Out1/2,Input1/2 Name:";
                btnSetTime.ContentStr = "Sync";
                btnSaveName.ContentStr = "Save";
                strQuery = "Query";
                strSet = "Set";
            }
            foreach (CommonBtn btn in _QueryCmds.Keys)
            {
                btn.ContentStr = strQuery;
            }
            // This list is kept apart from _SetCmds. It adds the two output-text buttons and
            // leaves out btnSetTime, which was labelled Sync above.
            foreach (CommonBtn btn in new CommonBtn[] { btnSetName, btnSetACM, btnSetReport, btnSetReply, btnSetMode, btnSetGot, btnSetAlarmText, btnSetText1, btnSetText2 })
            {
                btn.ContentStr = strSet;
            }
        }

        #region Event
        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove may only be called while the left button is down, hence the check.
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            // Clears the expected reply type so it no longer names a command of this window.
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            Close();
        }

        private void btnQuery_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Disables all of gdContent so no second command goes out while one is pending;
            // ShowReply enables it again for query replies.
            EnableButton(false);
            SendCmd(_CurrDev, _QueryCmds[(CommonBtn)sender].Key, _QueryCmds[(CommonBtn)sender].Value);
        }

        private void btnSet_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            // The lambda runs here, so the command carries the box contents at the moment of the
            // click.
            SendCmd(_CurrDev, _SetCmds[(CommonBtn)sender](), CmdType.IsSetSuccess);
        }

        private void btnSaveName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Creates the per-user, per-device folder on the first save.
            if (!Directory.Exists(Path.GetDirectoryName(SystemInfoPath())))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SystemInfoPath()));
            }
            // Builds a new document holding only the four names and replaces the whole file with
            // it.
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("SystemInfo");
            xmlDoc.AppendChild(root);
            foreach (TextBox txt in new TextBox[] { txtOutput1, txtOutput2, txtInput1, txtInput2 })
            {
                XmlElement xe = xmlDoc.CreateElement(txt.Name.Substring(3));
                xe.InnerText = txt.Text;
                root.AppendChild(xe);
            }
            xmlDoc.Save(SystemInfoPath());
            MessageBox.Show("Set Success");
        }
        #endregion

        #region 输出文字：开启文字 → 关闭文字 → 触发文字，每一步在上一步回复后发送
        private void btnSetText1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            // First of three steps. Each step's reply type is named after the step it answers;
            // TRIG1 goes out with IsSetSuccess, the type the plain set buttons use.
            SendCmd(_CurrDev, "OPEN1=" + txtOpen1.Text, CmdType.SetOpen1Text);
        }

        public void SetClose1Text()
        {
            // Runs on the window's dispatcher because the text box may only be read on the UI
            // thread, and this step is called after a reply has arrived.
            Dispatcher.Invoke(new Action(() => SendCmd(_CurrDev, "CLOSE1=" + txtClose1.Text, CmdType.SetClose1Text)));
        }

        public void SetTrig1Text()
        {
            Dispatcher.Invoke(new Action(() => SendCmd(_CurrDev, "TRIG1=" + txtTrig1.Text, CmdType.IsSetSuccess)));
        }

        private void btnSetText2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            SendCmd(_CurrDev, "OPEN2=" + txtOpen2.Text, CmdType.SetOpen2Text);
        }

        public void SetClose2Text()
        {
            Dispatcher.Invoke(new Action(() => SendCmd(_CurrDev, "CLOSE2=" + txtClose2.Text, CmdType.SetClose2Text)));
        }

        public void SetTrig2Text()
        {
            Dispatcher.Invoke(new Action(() => SendCmd(_CurrDev, "TRIG2=" + txtTrig2.Text, CmdType.IsSetSuccess)));
        }
        #endregion

        #region 查询回复
        /// <summary>
        /// Each reply fills its boxes in the order listed; RecvGotDelay, for example, puts the
        /// delay first and then the unit.
        /// </summary>
        public void RecvUnitName(string strRecv) { ShowReply(gdContent, strRecv, txtName); }
        public void RecvSysStatus(string strRecv) { ShowReply(gdContent, strRecv, txtSysStatus); }
        public void RecvUnitTime(string strRecv) { ShowReply(gdContent, strRecv, txtTime); }
        public void RecvACM(string strRecv) { ShowReply(gdContent, strRecv, txtACM); }
        public void RecvReport(string strRecv) { ShowReply(gdContent, strRecv, txtReport); }
        public void RecvReply(string strRecv) { ShowReply(gdContent, strRecv, txtReply); }
        public void RecvMode(string strRecv) { ShowReply(gdContent, strRecv, txtMode); }
        public void RecvGotDelay(string strRecv) { ShowReply(gdContent, strRecv, txtGot, txtGotUnit); }
        public void RecvAlarmText(string strRecv) { ShowReply(gdContent, strRecv, txtAlarmText1, txtAlarmText2); }
        /// <summary>
        /// An OUT1TEXT reply carries three values: open, close and trigger text.
        /// </summary>
        public void RecvGet1Text(string strRecv) { ShowReply(gdContent, strRecv, txtOpen1, txtClose1, txtTrig1); }
        public void RecvGet2Text(string strRecv) { ShowReply(gdContent, strRecv, txtOpen2, txtClose2, txtTrig2); }
        #endregion

        public void EnableButton(bool bEnable)
        {
            // Goes through the dispatcher so it works from the receive thread as well as from
            // click handlers.
            Dispatcher.Invoke(new Action(() => gdContent.IsEnabled = bEnable));
        }

        private string SystemInfoPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + _CurrDev.strDevName + "\\SystemInfo.xml";
        }

        /// <summary>
        /// 发送 "#PWD密码#命令" 到设备
        /// </summary>
        internal static void SendCmd(Device dev, string strCmd, CmdType cmdType)
        {
            // Static so RelayOutputSettingWnd sends through it too. For device "D1" with password
            // "1234" and strCmd "NAME?", this yields
            // {"cmd":"101","sendto":"D1","info":"#PWD1234#NAME?","id":1}.
            string strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + dev.strDevName + "\",\"info\":\"#PWD" + dev.strPsd + "#" + strCmd + "\",\"id\":1}";
            // Recorded before sending, so the type is already in place whenever the reply comes
            // back. There is only one slot, so a second command overwrites the first one's type.
            BusinessLogic.GetInstance().CommuCmdType = cmdType;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
        }

        /// <summary>
        /// 把回复 "KEY=值1&amp;值2" 的各值依次填入输入框，并恢复按钮（从接收线程调用）
        /// </summary>
        internal static void ShowReply(FrameworkElement gdContent, string strRecv, params TextBox[] txtBoxes)
        {
            // 8 is the length of "info":" so iStart lands on the first character of the value,
            // which runs to the next double quote.
            int iStart = strRecv.IndexOf("\"info\":\"") + 8;
            string strInfo = strRecv.Substring(iStart, strRecv.IndexOf('"', iStart) - iStart);
            // Everything after the first '=' is split on '&': info "GOT=30&1" gives "30" and "1".
            // With no '=', the whole info is split.
            string[] strValues = strInfo.Substring(strInfo.IndexOf('=') + 1).Split('&');
            gdContent.Dispatcher.Invoke(new Action(() =>
            {
                // Surplus values are dropped, and surplus boxes keep their old text.
                for (int i = 0; i < txtBoxes.Length && i < strValues.Length; i++)
                {
                    txtBoxes[i].Text = strValues[i];
                }
                gdContent.IsEnabled = true;
            }));
        }
    }
}
