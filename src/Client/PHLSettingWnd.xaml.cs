/*
 * Shows and edits a device's list of numbered phone entries, each with a time-of-day window and a
 * date range. On first open it fills the device's shared list from a per-user, per-device text
 * file, binds the grid to that list and sets captions for the login language. The load, add and
 * edit actions each build a JSON command carrying the device name and password, set the shared
 * command type on BusinessLogic, send it and disable the three buttons. The buttons stay disabled
 * until EnableButton(true) is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App_S332;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Windows.Threading;
namespace Client
{
    /// <summary>
    /// Interaction logic for PHLSettingWnd.xaml
    /// </summary>
    public partial class PHLSettingWnd : Window
    {
        /// <summary>
        /// The device whose PHLNumMemberData list this window shows and edits; the constructor also
        /// stores this window on it as PHLWnd.
        /// </summary>
        private Device _CurrDev = null;

        ///当前窗口所在的设备
        private PHLNumMember _CurrSelect = null;

        ///当前窗口选中的对象

        public PHLSettingWnd(Device currDev)
        {
            InitializeComponent();
            this._CurrDev = currDev;
            // Registering the window on the device and as MainWnd.CurrentWnd exposes it outside
            // this class; closing hands CurrentWnd back to the main window.
            this._CurrDev.PHLWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;

            // Both pickers default to today because the add handler reads SelectedDate.Value even
            // when no row has been selected.
            dpStartDate.SelectedDate = DateTime.Now;
            dpEndDate.SelectedDate = DateTime.Now;
            //第一次选择设备
            if (_CurrDev.PHLNumMemberData.Count == 0)
            {
                // The file is read only when the list is empty, so reopening the window keeps the
                // list already in memory. Its path is the base directory, then the user name, then
                // the device name, then PHLInfo.txt.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + _CurrDev.strDevName + "\\PHLInfo.txt"))
                {
                    StreamReader reader = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + _CurrDev.strDevName + "\\PHLInfo.txt");
                    try
                    {
                        string strRead = string.Empty;
                        while ((strRead = reader.ReadLine()) != null)
                        {
                            // Reading stops at the first empty line, so any lines after a blank
                            // one are not loaded.
                            if (strRead == string.Empty || String.IsNullOrEmpty(strRead))
                                break;
                            // Each line is split on '-' into six parts: user name, number, start
                            // time, end time, start date and end date. ID is the 1-based position
                            // in the list. A line with fewer than six parts throws
                            // IndexOutOfRangeException.
                            _CurrDev.PHLNumMemberData.Add(new PHLNumMember()
                            {

                                ID = (_CurrDev.PHLNumMemberData.Count + 1).ToString(),
                                UserName = strRead.Split('-')[0],
                                Num = strRead.Split('-')[1],
                                StartTime = strRead.Split('-')[2],
                                EndTime = strRead.Split('-')[3],
                                StartDate = strRead.Split('-')[4],
                                EndDate = strRead.Split('-')[5],
                            });
                        }
                        reader.Close();
                    }
                    finally
                    {
                        // Because this runs in finally, the reader is disposed even when a
                        // malformed line throws partway through the loop.
                        if (reader != null)
                            reader.Dispose();
                    }
                }
            }


            // The grid is given the device's own list object rather than a copy.
            dataGrid.ItemsSource = _CurrDev.PHLNumMemberData;
            LanguageChange();

        }
        private void LanguageChange()
        {
            // Chinese captions are used only for that login choice; every other language gets the
            // English captions.
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                this.colID.Header = "序号";
                this.colName.Header = "PHL号码";
                this.colNum.Header = "电话号码";
                this.colStartTime.Header = "起始时间";
                this.colEndTime.Header = "终止时间";
                this.colStartDate.Header = "起始日期";
                this.colEndDate.Header = "终止日期";



                this.lblNewNum.Text = "新号码：";
                this.lblStartTime.Text = "起始时间：";
                this.lblEndTime.Text = "终止时间：";
                this.lblStartDate.Text = "起始日期：";
                this.lblEndDate.Text = "终止日期：";

                this.btnLoadNum.ContentStr = "加载号码";
                this.btnAddNum.ContentStr = "添加号码";
                this.btnSetNum.ContentStr = "编辑号码";

                this.lblTitle.Text = "PHL 设置";
            }
            else
            {
                this.colID.Header = "NO.";
                this.colName.Header = "SHL Serial";
                this.colNum.Header = "Phone Number";
                this.colStartTime.Header = "Start Time";
                this.colEndTime.Header = "End Time";
                this.colStartDate.Header = "Start Date";
                this.colEndDate.Header = "End Date";



                this.lblNewNum.Text = "New Number:";
                this.lblStartTime.Text = "Start Time:";
                this.lblEndTime.Text = "End Time:";
                this.lblStartDate.Text = "Start Date:";
                this.lblEndDate.Text = "End Date:";

                this.btnLoadNum.ContentStr = "LoadNum";
                this.btnAddNum.ContentStr = "AddNum";
                this.btnSetNum.ContentStr = "EditNum";

                this.lblTitle.Text = "PHL Setting";

            }
        }

        /// <summary>
        /// 鼠标拖拽窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void TitleGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // DragMove is called only while the left button is held, because WPF's DragMove throws
            // otherwise.
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Closing undoes the constructor's CurrentWnd assignment and resets the command type
            // that the send handlers set.
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            this.Close();
        }
        public void QueryPHLNum()
        {
            // The list is emptied before the query is sent, so the grid stays empty until the
            // reply refills it.
            _CurrDev.PHLNumMemberData.Clear();
            // The query text is the device password followed by PHL=ALL?. It is wrapped in a JSON
            // object with cmd 101, sendto set to the device name, and id 1.
            string info = "#PWD" + _CurrDev.strPsd + "#PHL=ALL?";
            string sendData = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\""
                                           + ",\"info\":\"" + info + "\",\"id\":1}";
            // The command type is set before SendCmd so that it is already in place when the send
            // happens.
            BusinessLogic.GetInstance().CommuCmdType = CmdType.PHLQuery;
            BusinessLogic.GetInstance().SendCmd(sendData);
        }

        private void btnLoadNum_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            QueryPHLNum();
            this.EnableButton(false);
        }




        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {

        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events that only remove a selection have no added items, so they leave _CurrSelect
            // and the editor fields unchanged.
            if (e.AddedItems.Count == 0) return;
            _CurrSelect = ((PHLNumMember)e.AddedItems[0]);
            txtNewNum.Text = _CurrSelect.Num;
            // StartTime and EndTime are parsed with DateTime.Parse, so "08:00" becomes today at
            // 08:00.
            dtpTimeStart.Value = DateTime.Parse(_CurrSelect.StartTime);
            dtpTimeEnd.Value = DateTime.Parse(_CurrSelect.EndTime);


            // Stored dates are six-digit yyMMdd strings. The code adds a "20" prefix and inserts
            // hyphens between the digit pairs before parsing.
            dpStartDate.SelectedDate = DateTime.Parse("20" + _CurrSelect.StartDate.Substring(0, 2) + "-" + _CurrSelect.StartDate.Substring(2, 2) + "-" + _CurrSelect.StartDate.Substring(4, 2));
            dpEndDate.SelectedDate = DateTime.Parse("20" + _CurrSelect.EndDate.Substring(0, 2) + "-" + _CurrSelect.EndDate.Substring(2, 2) + "-" + _CurrSelect.EndDate.Substring(4, 2));

        }

        private void btnAddNum_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            foreach (PHLNumMember pnm in _CurrDev.PHLNumMemberData)
            {
                // The new number must not exactly match any existing Num. On a match, the entry's
                // user name is shown and nothing is sent.
                if (pnm.Num == txtNewNum.Text)
                {
                    string displayStr = string.Empty;
                    if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                    {
                        displayStr = string.Format("与{0}重复，请重新输入！", pnm.UserName);
                    }
                    else
                    {
                        displayStr = string.Format("The same with {0}，Please input again！", pnm.UserName);
                    }
                    MessageBox.Show(displayStr);
                    return;
                }
            }
            int iNum = 1;
            // This finds the first gap in the numbering, assuming the list is in ascending order
            // of suffix. For suffixes 1, 2 and 4, iNum stops at 3; if there is no gap it ends at
            // Count + 1.
            foreach (PHLNumMember pnm in _CurrDev.PHLNumMemberData)
            {
                // The digits after the first three characters of UserName are parsed as the index.
                // A name of three or fewer characters, or one with non-numeric digits, throws
                // here.
                int intNo = int.Parse(pnm.UserName.Substring(3, pnm.UserName.Length - 3));
                if (iNum != intNo)
                {
                    break;
                }
                else
                    iNum++;
            }
            string strUsername = string.Empty;
            // Pads the index to three digits: 3 becomes "003", 42 becomes "042" and 123 stays
            // "123". At 1000 or more no branch matches, so strUsername stays empty.
            if (iNum > 0 && iNum < 10)
                strUsername = "00" + iNum.ToString();
            else if (iNum >= 10 && iNum < 100)
                strUsername = "0" + iNum.ToString();
            else if (iNum >= 100 && iNum < 1000)
                strUsername = iNum.ToString();

            //发送到服务器端
            string sDate=dpStartDate.SelectedDate.Value.ToString("yyyyMMdd").Substring(2, 6);
            // Formatting as yyyyMMdd and taking Substring(2, 6) drops the century, giving the
            // yyMMdd form that the selection handler reads back.
            string eDate=dpEndDate.SelectedDate.Value.ToString("yyyyMMdd").Substring(2, 6);
            // {0} becomes the padded index, "=" and the escaped number. The result looks like
            // "#PWD<password>#PHL003=<number>:<sDate>-<eDate>(<HH:mm>-<HH:mm>)", using 24-hour
            // times. Only the number is escaped.
            string info = string.Format("#PWD" + _CurrDev.strPsd + "#PHL{0}:"
                 +sDate+"-"+eDate+"("
                + dtpTimeStart.Value.ToString("HH:mm") + "-"
                + dtpTimeEnd.Value.ToString("HH:mm")+")",
                strUsername + "=" + EscapeJson(txtNewNum.Text));

            // The JSON envelope is built by concatenation, and info is inserted as it stands.
            string sendData = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\""
                                             + ",\"info\":\"" + info + "\",\"id\":1}";
            // Add and edit both send their commands as CmdType.PHLAdd.
            BusinessLogic.GetInstance().CommuCmdType = CmdType.PHLAdd;
            BusinessLogic.GetInstance().SendCmd(sendData);
            this.EnableButton(false);
        }

        private void btnSetNum_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_CurrSelect == null) return;
            string sDate = dpStartDate.SelectedDate.Value.ToString("yyyyMMdd").Substring(2, 6);
            string eDate = dpEndDate.SelectedDate.Value.ToString("yyyyMMdd").Substring(2, 6);
            // Unlike add, no "PHL" literal precedes {0}. Instead, {0} starts with the selected
            // row's UserName exactly as stored, followed by "=" and the escaped number.
            string info = string.Format("#PWD" + _CurrDev.strPsd + "#{0}:"
                + sDate + "-" + eDate + "("
               + dtpTimeStart.Value.ToString("HH:mm") + "-"
               + dtpTimeEnd.Value.ToString("HH:mm") + ")",
                _CurrSelect.UserName + "=" + EscapeJson(txtNewNum.Text));


            string sendData = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\""
                                             + ",\"info\":\"" + info + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.PHLAdd;
            BusinessLogic.GetInstance().SendCmd(sendData);
            this.EnableButton(false);
        }
        /// <summary>
        /// 转义JSON字符串中的引号和反斜杠
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeJson(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value)) return value;
            // Backslashes are doubled before quotes are escaped. Reversing the order would also
            // double the backslash added for each quote. For example, a"b becomes a\"b.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
        /// <summary>
        /// 等待平台返回控制
        /// </summary>
        /// <param name="IsEnable"></param>
        public void EnableButton(bool IsEnable)
        {
            // All three buttons are switched together, so no second command can be started from
            // this window while they are off.
            btnAddNum.IsEnabled = IsEnable;
            btnSetNum.IsEnabled = IsEnable;
            btnLoadNum.IsEnabled = IsEnable;
        }
    }
    /// <summary>
    /// 电话号码对象
    /// </summary>
    public class PHLNumMember
    {
        //序号
        public string ID { get; set; }
        //用户名
        public string UserName { get; set; }
        //号码
        public string Num { get; set; }
        //起始时间
        public string StartTime { get; set; }
        //终止时间
        public string EndTime { get; set; }
        //起始日期
        public string StartDate { get; set; }
        //终止日期
        public string EndDate { get; set; }
        /// <summary>
        /// This is the parameterless constructor that the object initializer in the load loop uses.
        /// Every property is a string and stays null until it is set.
        /// </summary>
        public PHLNumMember() { }
    }
}
