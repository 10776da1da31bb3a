/*
 * Lets the user read and change a relay unit's settings, including texts for each output picked in
 * cmbOutput. It works like GSMOutputSettingWnd and sends and parses through that class's static
 * SendCmd and ShowReply. Query texts may hold {0}, which is filled with the selected output number
 * when clicked. The GOT delay and the output texts are set as chains: the click sends the first
 * command, and public Set methods send each following one from the window's current boxes and
 * selection. The output count is a constructor argument: seven here, two in
 * TwoRelayOutputSettingWnd.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using App_S332;

namespace Client
{
    /// <summary>
    /// 继电器设备系统设置：查询/设置单元参数，各输出的开关文字、回复文字、继电器文字
    /// </summary>
    public partial class RelayOutputSettingWnd : Window
    {
        private Device _CurrDev;
        /// <summary>
        /// 查询按钮 → 命令（{0} 为所选输出）及回复类型
        /// </summary>
        private Dictionary<CommonBtn, KeyValuePair<string, CmdType>> _QueryCmds;
        /// <summary>
        /// 设置按钮 → 命令
        /// </summary>
        private Dictionary<CommonBtn, Func<string>> _SetCmds;

        /// <summary>
        /// Public form, used for the seven-output device.
        /// </summary>
        public RelayOutputSettingWnd(Device dev)
            : this(dev, 7)
        {
        }

        /// <summary>
        /// Protected so a subclass can pick the count; the count only changes how many OUTn entries
        /// the selector offers.
        /// </summary>
        protected RelayOutputSettingWnd(Device dev, int nOutputs)
        {
            InitializeComponent();
            _CurrDev = dev;
            _CurrDev.SystemSetWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;
            for (int i = 1; i <= nOutputs; i++)
            {
                // The entry at index i-1 is OUTi, so SelectedIndex + 1 is the output number used
                // in every per-output command.
                cmbOutput.Items.Add("OUT" + i);
            }
            cmbOutput.SelectedIndex = 0;

            #region 命令文字（查询 "#KEY?"，回复 "KEY=值1&值2"，设置 "#KEY=值"）
            // Keys without {0} pass through string.Format unchanged. With OUT3 selected,
            // btnGetRlyText sends "OUT3RLY?".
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
                { btnGetOnOffText, new KeyValuePair<string, CmdType>("OUT{0}TEXT?", CmdType.GetOutOnOffText) },
                { btnGetOnOffReply, new KeyValuePair<string, CmdType>("OUT{0}REPLY?", CmdType.GetOutOnOffReplyText) },
                { btnGetRlyText, new KeyValuePair<string, CmdType>("OUT{0}RLY?", CmdType.GetOutOnOffRlyText) },
            };
            // GOT is absent here because its delay and unit go out as two commands; see
            // btnSetGot_MouseLeftButtonUp.
            _SetCmds = new Dictionary<CommonBtn, Func<string>>
            {
                { btnSetName, () => "NAME=" + txtName.Text },
                { btnSetTime, () => "TIME=" + DateTime.Now.ToString("yyyyMMddHHmmss") },
                { btnSetACM, () => "ACM=" + txtACM.Text },
                { btnSetReport, () => "REPORT=" + txtReport.Text },
                { btnSetReply, () => "REPLY=" + txtReply.Text },
                { btnSetMode, () => "MODE=" + txtMode.Text },
            };
            #endregion

            // Runs after _QueryCmds is filled, since it labels its keys.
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
                lblGot.Text = "GOT延时/单位：";
                lblOutput.Text = "输出：";
                lblOnOffText.Text = "开/关文字：";
                lblOnOffReply.Text = "开/关回复：";
                lblRlyText.Text = "继电器文字/回复：";
                btnSetTime.ContentStr = "同 步";
                btnSetText.ContentStr = "设置文字";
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
                lblOutput.Text = "Output:";
                lblOnOffText.Text = "On/Off Text:";
                lblOnOffReply.Text = "On/Off Reply:";
                lblRlyText.Text = "RLY Text/Reply:";
                btnSetTime.ContentStr = "Sync";
                btnSetText.ContentStr = "Set Text";
                strQuery = "Query";
                strSet = "Set";
            }
            foreach (CommonBtn btn in _QueryCmds.Keys)
            {
                btn.ContentStr = strQuery;
            }
            // btnSetGot gets the Set label even though it has its own handler; btnSetTime and
            // btnSetText were labelled above.
            foreach (CommonBtn btn in new CommonBtn[] { btnSetName, btnSetACM, btnSetReport, btnSetReply, btnSetMode, btnSetGot })
            {
                btn.ContentStr = strSet;
            }
        }

        #region Event
        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            Close();
        }

        private void btnQuery_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            // Same flow as the GSM window, plus the output number: with index 1 selected,
            // "OUT{0}REPLY?" becomes "OUT2REPLY?".
            GSMOutputSettingWnd.SendCmd(_CurrDev, string.Format(_QueryCmds[(CommonBtn)sender].Key, cmbOutput.SelectedIndex + 1), _QueryCmds[(CommonBtn)sender].Value);
        }

        private void btnSet_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            GSMOutputSettingWnd.SendCmd(_CurrDev, _SetCmds[(CommonBtn)sender](), CmdType.IsSetSuccess);
        }
        #endregion

        #region GOT延时：先设值，回复后再设单位
        private void btnSetGot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            // The RelayGotUnitSet reply type marks that the unit step, SetGotDelayUnit, is still
            // to come.
            GSMOutputSettingWnd.SendCmd(_CurrDev, "GOT=" + txtGot.Text, CmdType.RelayGotUnitSet);
        }

        public void SetGotDelayUnit()
        {
            // Sends the unit as DIV with IsSetSuccess, the same type the single-command set
            // buttons use. It goes through the dispatcher because it reads a text box and may be
            // called off the UI thread.
            Dispatcher.Invoke(new Action(() => GSMOutputSettingWnd.SendCmd(_CurrDev, "DIV=" + txtGotUnit.Text, CmdType.IsSetSuccess)));
        }
        #endregion

        #region 输出文字：开 → 关 → 开回复 → 关回复 → 继电器文字 → 继电器回复，每一步在上一步回复后发送
        private void btnSetText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Starts the six-step chain with ON n. Each later step reads cmbOutput again when it
            // runs, so changing the selection mid-chain sends the remaining texts to the newly
            // chosen output.
            GSMOutputSettingWnd.SendCmd(_CurrDev, "ON" + (cmbOutput.SelectedIndex + 1) + "=" + txtOnText.Text, CmdType.SetOutOnText);
        }

        public void SetOutOffText()
        {
            // Goes through the dispatcher because reading txtOffText and cmbOutput needs the UI
            // thread.
            Dispatcher.Invoke(new Action(() => GSMOutputSettingWnd.SendCmd(_CurrDev, "OFF" + (cmbOutput.SelectedIndex + 1) + "=" + txtOffText.Text, CmdType.SetOutOffText)));
        }

        public void SetOutOnReplyText()
        {
            Dispatcher.Invoke(new Action(() => GSMOutputSettingWnd.SendCmd(_CurrDev, "ONREPLY" + (cmbOutput.SelectedIndex + 1) + "=" + txtOnReply.Text, CmdType.SetOutOnReplyText)));
        }

        public void SetOutOffReplyText()
        {
            Dispatcher.Invoke(new Action(() => GSMOutputSettingWnd.SendCmd(_CurrDev, "OFFREPLY" + (cmbOutput.SelectedIndex + 1) + "=" + txtOffReply.Text, CmdType.SetOutOffReplyText)));
        }

        public void SetOutRLYText()
        {
            Dispatcher.Invoke(new Action(() => GSMOutputSettingWnd.SendCmd(_CurrDev, "RLYTEXT" + (cmbOutput.SelectedIndex + 1) + "=" + txtRlyText.Text, CmdType.SetOutRlyText)));
        }

        public void SetOutRLYReplyText()
        {
            // Last step; its reply type names this step instead of IsSetSuccess.
            Dispatcher.Invoke(new Action(() => GSMOutputSettingWnd.SendCmd(_CurrDev, "RLYREPLY" + (cmbOutput.SelectedIndex + 1) + "=" + txtRlyReply.Text, CmdType.SetOutRlyReplyText)));
        }
        #endregion

        #region 查询回复
        /// <summary>
        /// Reply values fill the listed boxes in order. Per-output replies give the on text then
        /// the off text, or the relay text then its reply.
        /// </summary>
        public void RecvSysStatus(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtSysStatus); }
        public void RecvUnitName(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtName); }
        public void RecvUnitTime(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtTime); }
        public void RecvACM(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtACM); }
        public void RecvReport(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtReport); }
        public void RecvReply(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtReply); }
        public void RecvMode(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtMode); }
        public void RecvGotDelay(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtGot, txtGotUnit); }
        public void RecvOutOnOffText(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtOnText, txtOffText); }
        public void RecvOutOnOffReplyText(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtOnReply, txtOffReply); }
        public void RecvOutOnOffRlyText(string strRecv) { GSMOutputSettingWnd.ShowReply(gdContent, strRecv, txtRlyText, txtRlyReply); }
        #endregion

        public void EnableButton(bool bEnable)
        {
            // Goes through the dispatcher so replies and chain steps can call it from any thread.
            Dispatcher.Invoke(new Action(() => gdContent.IsEnabled = bEnable));
        }
    }
}
