/*
 * Window for viewing and changing up to five alarm phone numbers held on a Device. The constructor
 * registers the window on the device and as the main window's current window, fills the numbers
 * from a per-user, per-device AlarmInfo.txt, binds the layout to the device and applies the login
 * language. The load and set buttons each wrap a '#PWD' password command in a cmd 101 JSON
 * envelope, record the pending command type in the BusinessLogic singleton and send it. Closing
 * hands CurrentWnd back and clears the command type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using App_S332;

namespace Client
{
    /// <summary>
    /// Interaction logic for AlarmSettingWnd.xaml
    /// </summary>
    public partial class AlarmSettingWnd : Window
    {
        /// <summary>
        /// Device whose numbers this window shows and edits; it is also the data source of the
        /// whole layout.
        /// </summary>
        Device _CurrDev;

        public AlarmSettingWnd(Device currDev)
        {
            InitializeComponent();
            this._CurrDev = currDev;
            this._CurrDev.AlarmWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;
            // The path is <base directory>\<user name>\<device name>\AlarmInfo.txt, so each
            // logged-in user keeps separate numbers for each device.
            string _alarmNumPath = AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + @"\" + _CurrDev.strDevName + @"\AlarmInfo.txt";
            if (File.Exists(_alarmNumPath))
            {
                using (StreamReader readNum = new StreamReader(_alarmNumPath))
                {
                    // Lines one to five map in order to strComAlarm1 to strComAlarm5. A missing or
                    // empty line leaves the device's current value, so a file with two lines
                    // changes only the first two numbers.
                    string _line = readNum.ReadLine();
                    if (!string.IsNullOrEmpty(_line))
                        _CurrDev.strComAlarm1 = _line;
                    _line = readNum.ReadLine();
                    if (!string.IsNullOrEmpty(_line))
                        _CurrDev.strComAlarm2 = _line;
                    _line = readNum.ReadLine();
                    if (!string.IsNullOrEmpty(_line))
                        _CurrDev.strComAlarm3 = _line;
                    _line = readNum.ReadLine();
                    if (!string.IsNullOrEmpty(_line))
                        _CurrDev.strComAlarm4 = _line;
                    _line = readNum.ReadLine();
                    if (!string.IsNullOrEmpty(_line))
                        _CurrDev.strComAlarm5 = _line;
                    readNum.Close();
                }
            }
            LayoutRoot.DataContext = currDev;
            LanguageChange();
        }

        private void LanguageChange()
        {
            // Any language other than Chinese falls back to the English texts.
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                lblTitle.Text = "报警设置";
                lblNum1.Text = "号码一：";
                lblNum2.Text = "号码二：";
                lblNum3.Text = "号码三：";
                lblNum4.Text = "号码四：";
                lblNum5.Text = "号码五：";
                lblReportNum.Text = "（报告号码）";
                btnSetNum1.ContentStr = "设 置";
                btnSetNum2.ContentStr = "设 置";
                btnSetNum3.ContentStr = "设 置";
                btnSetNum4.ContentStr = "设 置";
                btnSetNum5.ContentStr = "设 置";
                btnLoadNum.ContentStr = "加载号码";
            }
            else
            {
                lblTitle.Text = "Alarm Setting";
                lblNum1.Text = "Num1：";
                lblNum2.Text = "Num2：";
                lblNum3.Text = "Num3：";
                lblNum4.Text = "Num4：";
                lblNum5.Text = "Num5：";
                lblReportNum.Text = "(Report Num)";
                btnSetNum1.ContentStr = "SetNum";
                btnSetNum2.ContentStr = "SetNum";
                btnSetNum3.ContentStr = "SetNum";
                btnSetNum4.ContentStr = "SetNum";
                btnSetNum5.ContentStr = "SetNum";
                btnLoadNum.ContentStr = "LoadNum";
            }
        }

        #region Event
        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both values are restored here because the constructor sets CurrentWnd and the send
            // methods set CommuCmdType.
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            this.Close();
        }
        #endregion

        #region 报警号码设置
        /// <summary>
        /// Asks the device for all alarm numbers in one request: info is '#PWD' + password +
        /// '#ALARM=ALL?', sent to the device name with id 1. AlarmQuery is recorded as the pending
        /// type before SendCmd is called.
        /// </summary>
        public void QueryAlarmNum()
        {
            string _info = "#PWD" + _CurrDev.strPsd + "#ALARM=ALL?";
            string _CmdAlarmInfoQuery = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + _info + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.AlarmQuery;
            BusinessLogic.GetInstance().SendCmd(_CmdAlarmInfoQuery);
        }

        /// <summary>
        /// 加载号码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLoadNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The whole window is disabled while the query is outstanding. The five stored numbers
            // are blanked only after the query has gone out.
            this.IsEnabled = false;
            this.QueryAlarmNum();
            //先清空
            _CurrDev.strComAlarm1 = "";
            _CurrDev.strComAlarm2 = "";
            _CurrDev.strComAlarm3 = "";
            _CurrDev.strComAlarm4 = "";
            _CurrDev.strComAlarm5 = "";
        }

        /// <summary>
        /// 设置报警号码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // One handler serves all five set buttons, and the sender's Name picks the slot.
            // Example: btnSetNum3 with txtNum3 holding 12345 sends '#PWD' + password +
            // '#ALARM03=12345', and strComAlarm3 becomes 12345 at once, before any reply arrives.
            // A sender with any other name sends the bare '#PWD…#ALARM' text. The cast throws
            // InvalidCastException if the sender is not a CommonBtn.
            string _info = "#PWD" + _CurrDev.strPsd + "#ALARM";
            if (((CommonBtn)sender).Name == "btnSetNum1")
            {
                _info = _info + "01=" + txtNum1.Text;
                _CurrDev.strComAlarm1 = txtNum1.Text;
            }
            else if (((CommonBtn)sender).Name == "btnSetNum2")
            {
                _info = _info + "02=" + txtNum2.Text;
                _CurrDev.strComAlarm2 = txtNum2.Text;
            }
            else if (((CommonBtn)sender).Name == "btnSetNum3")
            {
                _info = _info + "03=" + txtNum3.Text;
                _CurrDev.strComAlarm3 = txtNum3.Text;
            }
            else if (((CommonBtn)sender).Name == "btnSetNum4")
            {
                _info = _info + "04=" + txtNum4.Text;
                _CurrDev.strComAlarm4 = txtNum4.Text;
            }
            else if (((CommonBtn)sender).Name == "btnSetNum5")
            {
                _info = _info + "05=" + txtNum5.Text;
                _CurrDev.strComAlarm5 = txtNum5.Text;
            }
            string _CmdAlarmNum = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + EscapeJson(_info) + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(_CmdAlarmNum);
        }

        /// <summary>
        /// Backslashes are doubled before double quotes are escaped, so the backslashes added for
        /// quotes are not doubled again: a"b becomes a\"b and a\b becomes a\\b. Null or empty input
        /// is returned unchanged.
        /// </summary>
        private static string EscapeJson(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
        #endregion
    }
}
