/*
 * Window that shows a device's log entries in a grid bound to the device's LOGNumMemberData
 * collection. On opening it registers itself as the device's log window and as the main window's
 * current window. It fills the collection from a per-user, per-device LOGInfo.txt only when the
 * collection is empty. Pressing the load button disables the button and sends a query for all log
 * entries; replies are handled outside this window, and EnableButton is public so the button can
 * be re-enabled. Closing hands current-window status back to the main window and resets the
 * pending command type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Client;
using System.IO;

namespace Client
{
    public partial class LOGSettingWnd : Window
    {
        Device _CurrDev;

        public LOGSettingWnd(Device currDev)
        {
            InitializeComponent();
            this._CurrDev = currDev;
            // Registering on the device and on the main window lets code outside this window reach
            // it while it is open.
            this._CurrDev.LOGWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;

            if (this._CurrDev.LOGNumMemberData.Count == 0)
            {//如果数据表现只有标题，就加载信息文件，否则不加载
                // The path is made of the base directory, the user name, the device name and
                // LOGInfo.txt.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + this._CurrDev.strDevName + @"\LOGInfo.txt"))
                {
                    StreamReader sr = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + this._CurrDev.strDevName + @"\LOGInfo.txt");
                    try
                    {
                        string line = string.Empty;
                        while (true)
                        {
                            line = sr.ReadLine();
                            // Reading stops at end of file or at the first empty line, so entries
                            // after a blank line are not loaded.
                            if (string.IsNullOrEmpty(line))
                            {
                                break;
                            }
                            // Each line is split on '-' into user name, number and time, and IDs
                            // count up from 1. For "Q1-12345-08:30" the fields are "Q1", "12345"
                            // and "08:30". A line with fewer than two dashes throws, and any parts
                            // after a third dash are dropped.
                            this._CurrDev.LOGNumMemberData.Add(new LOGNumMember { ID = (this._CurrDev.LOGNumMemberData.Count + 1).ToString(), UserName = line.Split('-')[0], Num = line.Split('-')[1], Time = line.Split('-')[2] });
                        }

                        sr.Close();
                    }
                    finally { if (sr != null) { sr.Dispose(); } }
                }
            }
            dataGrid.ItemsSource = _CurrDev.LOGNumMemberData;

            LanguageChange();
        }

        private void LanguageChange()
        {
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                lblTitle.Text = "日  志";
                btnLoadNum.ContentStr = "加载号码";
                colID.Header = "序号";
                colName.Header = "QHL号码";
                colNum.Header = "电话号码";
                colTime.Header = "时间";
            }
            else
            {
                lblTitle.Text = "Log Date";
                btnLoadNum.ContentStr = "LoadNum";
                colID.Header = "NO.";
                colName.Header = "QHL Serial";
                colNum.Header = "Phone number";
                colTime.Header = "Time Stamp";
            }
        }

        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            this.Close();
        }

        /// <summary>
        /// 查询LOG日志号码命令
        /// </summary>
        public void QueryLOGNum()
        {
            this._CurrDev.LOGNumMemberData.Clear();
            // The command text is prefixed with the device password and wrapped in a JSON message
            // with cmd 101, addressed to the device by name.
            string strCmd = "#PWD" + this._CurrDev.strPsd + "#LOG=ALL?";
            string strSend = "{\"cmd\":\"101\",\"sendto\":\"" + this._CurrDev.strDevName + "\",\"info\":\"" + strCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.LOGQuery;
            BusinessLogic.GetInstance().SendCmd(strSend);
        }

        private void btnLoadNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.EnableButton(false);
            QueryLOGNum();
        }

        public void EnableButton(bool bEnable)
        {
            btnLoadNum.IsEnabled = bEnable;
        }

        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnAddNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
