/*
 * A WPF dialog that shows and edits a device's list of QHL entries, each a serial name, a phone
 * number and a count. The constructor binds the grid to the device's shared QHLNumMemberData list.
 * When that list is empty it first fills it from a per-user, per-device text file. It also
 * registers itself as the device's QHLWnd and as the main window's current window. The load, add
 * and edit actions each build a JSON command around a "#PWD"-prefixed info string, set the shared
 * CommuCmdType to the matching kind, send it and disable the buttons, which this file never
 * re-enables itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.IO;

namespace Client
{
    /// <summary>
    /// QHLSettingWnd.xaml 的交互逻辑
    /// </summary>
    public partial class QHLSettingWnd : Window
    {
        /// <summary>
        /// The device whose entries this window shows and edits.
        /// </summary>
        private Device _CurrDev;
        /// <summary>
        /// The row last selected in the grid; null until the first selection, and btnSetNum does
        /// nothing while it is null.
        /// </summary>
        private QHLNumMember _CurrSelect;

        public QHLSettingWnd(Device currDev)
        {
            this.InitializeComponent();
            this._CurrDev = currDev;
            this._CurrDev.QHLWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;

            // The file is read only when the list is empty, so reopening the window for the same
            // device reuses rows already held instead of appending them again.
            if (this._CurrDev.QHLNumMemberData.Count == 0)
            {
                // The path is base directory, then user name, then device name, then QHLInfo.txt.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + this._CurrDev.strDevName + @"\QHLInfo.txt"))
                {
                    using (StreamReader sr = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + @"\" + BusinessLogic.GetInstance().UserName + @"\" + this._CurrDev.strDevName + @"\QHLInfo.txt"))
                    {
                        string strTmp = string.Empty;
                        while ((strTmp = sr.ReadLine()) != null)
                        {
                            // A blank line ends reading, so any lines after it are ignored.
                            if (string.IsNullOrEmpty(strTmp))
                            {
                                break;
                            }
                            // Each line is split on '-' into name, number and count;
                            // "QHL001-12345-3" gives UserName QHL001, Num 12345 and Times 3. A
                            // line with fewer than three parts throws IndexOutOfRangeException. ID
                            // is the 1-based position in the list.
                            this._CurrDev.QHLNumMemberData.Add(new QHLNumMember
                            {
                                ID = (this._CurrDev.QHLNumMemberData.Count + 1).ToString(),
                                UserName = strTmp.Split('-')[0],
                                Num = strTmp.Split('-')[1],
                                Times = strTmp.Split('-')[2]
                            });
                        }
                        sr.Close();
                    }
                }
            }

            this.dataGrid.ItemsSource = this._CurrDev.QHLNumMemberData;
            this.LanguageChange();
        }

        /// <summary>
        /// LoginWnd.LanguageSelect set to Chinese gives Chinese texts; any other value gives
        /// English.
        /// </summary>
        private void LanguageChange()
        {
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                this.lblNewNum.Text = "新号码";
                this.lblNums.Text = "个数";
                this.btnAddNum.ContentStr = "添加号码";
                this.btnLoadNum.ContentStr = "加载号码";
                this.btnSetNum.ContentStr = "编辑号码";
                this.colID.Header = "序号";
                this.colName.Header = "QHL 号码";
                this.colNum.Header = "电话号码";
                this.colTimes.Header = "个数";
            }
            else
            {
                this.lblNewNum.Text = "New Number:";
                this.lblNums.Text = "Numbers:";
                this.btnAddNum.ContentStr = "AddNum";
                this.btnLoadNum.ContentStr = "LoadNum";
                this.btnSetNum.ContentStr = "EditNum";
                this.colID.Header = "NO.";
                this.colName.Header = "QHL Serial";
                this.colNum.Header = "Phone Number";
                this.colTimes.Header = "Numbers";
            }
        }

        private void TitleGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Hands the current-window role back to the main window and clears the pending command
        /// type before closing.
        /// </summary>
        private void CloseBtn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            Close();
        }

        /// <summary>
        /// Empties the local list before asking the device for every entry with "QHL=ALL?", so the
        /// list then holds only what the reply adds.
        /// </summary>
        public void QueryQHLNum()
        {
            this._CurrDev.QHLNumMemberData.Clear();
            string strInfo = "#PWD" + this._CurrDev.strPsd + "#QHL=ALL?";
            string str = "{\"cmd\":\"101\",\"sendto\":\"" + this._CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.QHLQuery;
            BusinessLogic.GetInstance().SendCmd(str);
        }

        private void btnLoadNum_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.QueryQHLNum();
            this.EnableButton(false);
        }

        /// <summary>
        /// Sends the edited value to the device as soon as a cell edit is committed, with
        /// CommuCmdType IsSetSuccess.
        /// </summary>
        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // An edit cancelled with Escape sends nothing.
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                return;
            }
            QHLNumMember m = (QHLNumMember)e.Row.Item;
            foreach (QHLNumMember item in this._CurrDev.QHLNumMemberData)
            {
                // Matching is by reference, so only a row that is in the device's list is sent.
                if (m == item)
                {
                    string strNum = m.Num;
                    string strTimes = m.Times;
                    // CellEditEnding fires before the binding writes back, so the new text is read
                    // from the editing TextBox. Display index 2 takes the number and 3 takes the
                    // count; any other column sends the stored values unchanged.
                    if (e.Column.DisplayIndex == 2)
                    {
                        strNum = ((TextBox)(e.EditingElement)).Text;
                    }
                    else if (e.Column.DisplayIndex == 3)
                    {
                        strTimes = ((TextBox)(e.EditingElement)).Text;
                    }

                    // For UserName QHL002, number 555 and count 4 this gives "#PWD" + password +
                    // "#QHL002=555:4".
                    string strInfo = "#PWD" + this._CurrDev.strPsd + "#" + string.Format("{0}:{1}", m.UserName + "=" + strNum, strTimes);
                    string str = "{\"cmd\":\"101\",\"sendto\":\"" + this._CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";
                    BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
                    BusinessLogic.GetInstance().SendCmd(str);
                }
            }
        }

        /// <summary>
        /// Events that only deselect are ignored, so _CurrSelect keeps the previous row.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // Copies the row's number and count into the text boxes, so Edit resends them unless
            // they are changed.
            this._CurrSelect = (QHLNumMember)e.AddedItems[0];
            this.txtNewNum.Text = this._CurrSelect.Num;
            this.txtCnt.Text = this._CurrSelect.Times;
        }

        private void btnAddNum_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Rejects a number that is already present and names the entry that holds it.
            foreach (QHLNumMember numMember in this._CurrDev.QHLNumMemberData)
            {
                if (numMember.Num == this.txtNewNum.Text)
                {
                    string strWrongInfo = string.Format(@"与{0}重复，请重新输入！", numMember.UserName);
                    MessageBox.Show(strWrongInfo);
                    return;
                }
            }

            // Finds the first free serial by walking entries while the numeric part after the
            // first three characters equals 1, 2, 3 and so on. QHL001, QHL002, QHL004 stops at 3;
            // a fully consecutive list gives count + 1. Gaps are found only when the list is in
            // ascending order, and a name that is too short or has a non-numeric suffix throws.
            int iID = 1;
            int iInfoNum=0;
            foreach (QHLNumMember numMember in this._CurrDev.QHLNumMemberData)
            {
                iInfoNum = int.Parse(numMember.UserName.Substring(3, numMember.UserName.Length - 3));
                if (iID != iInfoNum)
                {
                    break;
                }
                iID++;
            }

            string strName = string.Empty;
            // Pads to three digits: 3 becomes "003" and 42 becomes "042". At 1000 or more, strName
            // stays empty.
            if (iID > 0 && iID < 10)
            {
                strName = "00" + iID.ToString();
            }
            else if (iID >= 10 && iID < 100)
            {
                strName = "0" + iID.ToString();
            }
            else if (iID >= 100 && iID < 1000)
            {
                strName = iID.ToString();
            }

            // The text box contents are sent as typed, for example "#PWD" + password + "#QHL003="
            // + number + ":" + count.
            string strInfo = "#PWD" + this._CurrDev.strPsd + "#" + string.Format("QHL{0}:{1}", strName + "=" + this.txtNewNum.Text, this.txtCnt.Text);
            string str = "{\"cmd\":\"101\",\"sendto\":\"" + this._CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.QHLAdd;
            BusinessLogic.GetInstance().SendCmd(str);
            this.EnableButton(false);
        }

        /// <summary>
        /// Overwrites the selected entry's number and count with the text box contents, using the
        /// same QHLAdd command type as adding.
        /// </summary>
        private void btnSetNum_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this._CurrSelect == null)
            {
                return;
            }
            string strInfo = "#PWD" + this._CurrDev.strPsd + "#" + string.Format("{0}:{1}", this._CurrSelect.UserName + "=" + this.txtNewNum.Text, this.txtCnt.Text);
            string str = "{\"cmd\":\"101\",\"sendto\":\"" + this._CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.QHLAdd;
            BusinessLogic.GetInstance().SendCmd(str);
            this.EnableButton(false);
        }

        /// <summary>
        /// Enables or disables the three action buttons together.
        /// </summary>
        public void EnableButton(bool IsEnable)
        {
            this.btnLoadNum.IsEnabled = IsEnable;
            this.btnAddNum.IsEnabled = IsEnable;
            this.btnSetNum.IsEnabled = IsEnable;
        }
    }

    /// <summary>
    /// One grid row. All four properties are strings, kept exactly as read from the file or as
    /// entered.
    /// </summary>
    public class QHLNumMember
    {
        public string ID { get; set; }
        public string UserName { get; set; }
        public string Num { get; set; }
        public string Times { get; set; }

        public QHLNumMember()
        { }
    }
}
