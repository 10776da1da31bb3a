/*
 * Shows, loads, adds and edits the SHL entries of one device, where each entry is a phone number
 * with a daily time window and a set of weekdays. The constructor fills the device's
 * SHLNumMemberData from a per-user, per-device text file when that list is empty, then binds the
 * list to the grid. Selecting a row copies it into the editor fields. The Load, Add and Edit
 * buttons build a "#PWD<password>#..." command and wrap it in a JSON envelope with cmd 101. They
 * set BusinessLogic's CommuCmdType before calling SendCmd, then disable the buttons until
 * EnableButton(true) is called.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Client
{
    /// <summary>
    /// SHLSettingWnd.xaml 的交互逻辑
    /// </summary>
    public partial class SHLSettingWnd : Window
    {
        /// <summary>
        /// The device whose list the grid shows; the grid is bound to that list, so entries stay on
        /// the device object after this window closes.
        /// </summary>
        Device _CurrDev = null;
        /// <summary>
        /// The last row selected in the grid; it stays null until the first selection, and while it
        /// is null the Edit button does nothing.
        /// </summary>
        SHLNumMember _CurrSelect = null;
        public SHLSettingWnd(Device currDev)
        {
            InitializeComponent();
            _CurrDev = currDev;
            // Storing the window on the device lets code that holds the device reach this window,
            // for example to call QuerySHLNum or EnableButton.
            _CurrDev.SHLWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;

            // The file is read only when the list is empty, so entries already present from an
            // earlier load or query are not added twice.
            if (_CurrDev.SHLNumMemberData.Count == 0)
            {
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + _CurrDev.strDevName + "\\SHLInfo.txt"))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + _CurrDev.strDevName + "\\SHLInfo.txt"))
                    {
                        string strInfo = string.Empty;
                        // Reading stops at the first empty line as well as at end of file
                        // (ReadLine returns null there), so any lines after a blank line are
                        // ignored.
                        while (true)
                        {
                            strInfo = sr.ReadLine();
                            if (string.IsNullOrEmpty(strInfo))
                            {
                                break;
                            }
                            else
                            {
                                // Each line is split on '-' into name, number, start time, end
                                // time and weekday digits. For example
                                // "SHL001-5551234-08:00-18:00-135" gives Mon, Wed and Fri. A line
                                // with fewer than five fields throws, and ID is the entry's
                                // 1-based position.
                                _CurrDev.SHLNumMemberData.Add(new SHLNumMember()
                                {
                                    ID = (_CurrDev.SHLNumMemberData.Count+1).ToString(),
                                    UserName = strInfo.Split('-')[0],
                                    Num = strInfo.Split('-')[1],
                                    StartTime = strInfo.Split('-')[2],
                                    EndTime = strInfo.Split('-')[3],
                                    IsMon = strInfo.Split('-')[4].Contains("1"),
                                    IsTue = strInfo.Split('-')[4].Contains("2"),
                                    IsWed = strInfo.Split('-')[4].Contains("3"),
                                    IsThu = strInfo.Split('-')[4].Contains("4"),
                                    IsFri = strInfo.Split('-')[4].Contains("5"),
                                    IsSat = strInfo.Split('-')[4].Contains("6"),
                                    IsSun = strInfo.Split('-')[4].Contains("7")
                                });
                            }



                        }
                        sr.Close();
                    }
                }
            }

            dataGrid.ItemsSource = _CurrDev.SHLNumMemberData;


            // The labels are set after the data binding, so both language branches only change
            // text and headers.
            LanguageChange();
        }

        /// <summary>
        /// Any LanguageSelect value other than Chinese gets the English texts.
        /// </summary>
        private void LanguageChange()
        {
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                lblTitle.Text = "SHL 设置";
                lblNewNum.Text = "新号码：";
                lblStartTime.Text = "起始时间：";
                lblEndTime.Text = "终止时间：";
                lblWeek.Text = "星期：";
                chbMon.Content = "一";
                chbTue.Content = "二";
                chbWed.Content = "三";
                chbThu.Content = "四";
                chbFri.Content = "五";
                chbSat.Content = "六";
                chbSun.Content = "日";
                btnAddNum.ContentStr = "添加号码";
                btnLoadNum.ContentStr = "加载号码";
                btnSetNum.ContentStr = "编辑号码";

                col1.Header = "一";
                col2.Header = "二";
                col3.Header = "三";
                col4.Header = "四";
                col5.Header = "五";
                col6.Header = "六";
                col7.Header = "日";
                colID.Header = "序号";
                colName.Header = "SHL 号码";
                colNum.Header = "电话号码";
                colStartTime.Header = "起始时间";
                colEndTime.Header = "终止时间";
            }
            else
            {
                lblTitle.Text = "SHL Setting";
                lblNewNum.Text = "New Number:";
                lblStartTime.Text = "StartTime:";
                lblEndTime.Text = "EndTime:";
                lblWeek.Text = "Weekday:";
                chbMon.Content = "Mon.";
                chbTue.Content = "Tue.";
                chbWed.Content = "Wed.";
                chbThu.Content = "Thu.";
                chbFri.Content = "Fri.";
                chbSat.Content = "Sat.";
                chbSun.Content = "Sun.";
                btnAddNum.ContentStr = "AddNum";
                btnLoadNum.ContentStr = "LoadNum";
                btnSetNum.ContentStr = "EditNum";

                col1.Header = "Mon";
                col2.Header = "Tue";
                col3.Header = "Wed";
                col4.Header = "Thu";
                col5.Header = "Fri";
                col6.Header = "Sat";
                col7.Header = "Sun";
                colID.Header = "NO.";
                colName.Header = "SHL Serial";
                colNum.Header = "Phone Number";
                colStartTime.Header = "StartTime";
                colEndTime.Header = "EndTime";
            }
        }

        /// <summary>
        /// Holding the left button while moving over the title area drags the whole window.
        /// </summary>
        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hands the current-window role back to the main window and resets the command type
            // set by this window's buttons to None.
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            this.Close();
        }

        /// <summary>
        /// Clears the list first, and because the grid is bound to it the grid empties at once. It
        /// then sends "#SHL=ALL?" with the SHLQuery command type. Nothing in this method refills
        /// the list.
        /// </summary>
        public void QuerySHLNum()
        {
            _CurrDev.SHLNumMemberData.Clear();
            string strCmd = "#PWD" + _CurrDev.strPsd + "#SHL=ALL?";
            // The envelope is built by concatenation, and JsonEscape keeps quotes or backslashes
            // in the device name or command from ending the JSON strings early, e.g.
            // {"cmd":"101","sendto":"Dev1","info":"#PWD1234#SHL=ALL?","id":1}.
            string strSend = "{\"cmd\":\"101\",\"sendto\":\"" + JsonEscape(_CurrDev.strDevName) + "\",\"info\":\"" + JsonEscape(strCmd) + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.SHLQuery;
            BusinessLogic.GetInstance().SendCmd(strSend);

        }


        private void btnLoadNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QuerySHLNum();
            EnableButton(false);
        }

        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
           
        }

        /// <summary>
        /// A cleared selection has no added items, so _CurrSelect keeps the previous row.
        /// DateTime.Parse throws if a stored time is not parseable.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            _CurrSelect = (SHLNumMember)e.AddedItems[0];


            txtNewNum.Text = _CurrSelect.Num;
            dtpTimeStart.Value =  DateTime.Parse(_CurrSelect.StartTime);
            dtpTimeEnd.Value = DateTime.Parse(_CurrSelect.EndTime);
            chbMon.IsChecked = _CurrSelect.IsMon;
            chbTue.IsChecked = _CurrSelect.IsTue;
            chbWed.IsChecked = _CurrSelect.IsWed;
            chbThu.IsChecked = _CurrSelect.IsThu;
            chbFri.IsChecked = _CurrSelect.IsFri;
            chbSat.IsChecked = _CurrSelect.IsSat;
            chbSun.IsChecked = _CurrSelect.IsSun;

        }

        private void btnAddNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A number that already exists is rejected by exact string match, and the message
            // names the entry that holds it.
            foreach (SHLNumMember item in _CurrDev.SHLNumMemberData)
            {
                if (item.Num == txtNewNum.Text)
                {
                    string strMsg = string.Format("与{0}重复，请重新输入！", item.UserName);
                    MessageBox.Show(strMsg);
                    return;
                }
            }
            // Finds the lowest free slot by comparing each UserName's digits after its first three
            // characters with 1, 2, 3, and so on, stopping at the first mismatch. For example
            // SHL001, SHL002, SHL004 gives 3, and a gap-free list gives Count+1. The list must be
            // in ascending slot order, and names shorter than four characters or with non-numeric
            // suffixes make Parse throw.
            int iNum = 1;
            foreach (SHLNumMember item in _CurrDev.SHLNumMemberData)
            {
                int iInfoNum = Int32.Parse(item.UserName.Substring(3, item.UserName.Length - 3));
                if (iNum != iInfoNum)
                {
                    break;
                }
                iNum++;
            }
            
            // Pads the slot to three digits, so 3 becomes "003" and 42 becomes "042". A slot of
            // 1000 or more leaves the string empty.
            string iNumStr = string.Empty;
            if (iNum > 0 && iNum < 10)
            {
                iNumStr = "00" + iNum.ToString();
            }
            else if (iNum >= 10 && iNum < 100)
            {
                iNumStr = "0" + iNum.ToString();
            }
            else if (iNum >= 100 && iNum < 1000)
            {
                iNumStr = iNum.ToString();
            }
            // Each checked day adds its digit, from Mon=1 to Sun=7, and unchecked days add
            // nothing, so Mon and Fri give "15". This is the same encoding the file loader reads
            // with Contains.
            string[] strWeekDay = new String[7];
            strWeekDay[0] = chbMon.IsChecked == true ? "1" : "";
            strWeekDay[1] = chbTue.IsChecked == true ? "2" : "";
            strWeekDay[2] = chbWed.IsChecked == true ? "3" : "";
            strWeekDay[3] = chbThu.IsChecked == true ? "4" : "";
            strWeekDay[4] = chbFri.IsChecked == true ? "5" : "";
            strWeekDay[5] = chbSat.IsChecked == true ? "6" : "";
            strWeekDay[6] = chbSun.IsChecked == true ? "7" : "";
            string strWeekDays = string.Concat(strWeekDay);
            // {0} is filled next with slot and number, giving for example
            // "#PWD<password>#SHL003=5551234:15(08:00-18:00)".
            string strInfo = "#PWD" + _CurrDev.strPsd + "#SHL{0}:" + strWeekDays + "(" + dtpTimeStart.Value.ToString("HH:mm") + "-" + dtpTimeEnd.Value.ToString("HH:mm") + ")";
            string strCmd = string.Format(strInfo, iNumStr + "=" + txtNewNum.Text);
            string strSend = "{\"cmd\":\"101\",\"sendto\":\"" + JsonEscape(_CurrDev.strDevName) + "\",\"info\":\"" + JsonEscape(strCmd) + "\",\"id\":1}";
            // Add and Edit both send with the SHLAdd command type.
            BusinessLogic.GetInstance().CommuCmdType = CmdType.SHLAdd;
            BusinessLogic.GetInstance().SendCmd(strSend);
            EnableButton(false);

        }

        private void btnSetNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Editing needs a selected row; without one the click is ignored.
            if (_CurrSelect == null)
            {
                return;
            }
            string[] strWeekDay = new String[7];
            strWeekDay[0] = chbMon.IsChecked == true ? "1" : "";
            strWeekDay[1] = chbTue.IsChecked == true ? "2" : "";
            strWeekDay[2] = chbWed.IsChecked == true ? "3" : "";
            strWeekDay[3] = chbThu.IsChecked == true ? "4" : "";
            strWeekDay[4] = chbFri.IsChecked == true ? "5" : "";
            strWeekDay[5] = chbSat.IsChecked == true ? "6" : "";
            strWeekDay[6] = chbSun.IsChecked == true ? "7" : "";
            string strWeekDays = string.Concat(strWeekDay);
            string strInfo = "#PWD" + _CurrDev.strPsd + "#{0}:" + strWeekDays + "(" + dtpTimeStart.Value.ToString("HH:mm") + "-" + dtpTimeEnd.Value.ToString("HH:mm") + ")";
            // The selected entry's UserName is inserted whole, where Add writes "SHL" plus a
            // padded number. The slot therefore stays the same, while the number, times and days
            // come from the editor.
            string strCmd = string.Format(strInfo, _CurrSelect.UserName + "=" +txtNewNum.Text);
            string strSend = "{\"cmd\":\"101\",\"sendto\":\"" + JsonEscape(_CurrDev.strDevName) + "\",\"info\":\"" + JsonEscape(strCmd) + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.SHLAdd;
            BusinessLogic.GetInstance().SendCmd(strSend);
            EnableButton(false);
        }

        internal static string JsonEscape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Enables or disables all three action buttons together, so the buttons cannot be left
        /// partly enabled.
        /// </summary>
        public void EnableButton(bool IsEnable)
        {
            btnLoadNum.IsEnabled = IsEnable;
            btnAddNum.IsEnabled = IsEnable;
            btnSetNum.IsEnabled = IsEnable;
        }
    }

    /// <summary>
    /// One grid row. ID is the display position, and UserName is the slot name whose characters
    /// after the third are parsed as the slot number. StartTime and EndTime are kept as text and
    /// parsed with DateTime.Parse on selection, and the seven flags are the weekdays.
    /// </summary>
    public class SHLNumMember
    {
        public string ID { get; set; }
        public string UserName { get; set; }
        public string Num { get; set; }//电话
        public string StartTime { get; set; }//开始时间
        public string EndTime { get; set; }//结束时间
        public bool IsMon { get; set; }//星期一
        public bool IsTue { get; set; }//星期二
        public bool IsWed { get; set; }//星期三
        public bool IsThu { get; set; }//星期四
        public bool IsFri { get; set; }//星期五
        public bool IsSat { get; set; }//星期六
        public bool IsSun { get; set; }//星期日
    }
}
