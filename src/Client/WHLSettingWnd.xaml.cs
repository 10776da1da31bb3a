/*
 * Shows and edits a device's WHL numbers one group at a time. The window binds a grid to the
 * device's WHLNumMemberData collection and fills it from local text files named after the selected
 * group. It also sends commands to the device through BusinessLogic.SendCmd as JSON with cmd 101
 * and an info string that starts with "#PWD" plus the device password. Before each send it sets
 * BusinessLogic's CommuCmdType to the kind of reply expected, and after most sends it disables the
 * action buttons with EnableButton(false). While open, the window is registered on the device as
 * WHLWnd and on the main window as CurrentWnd; closing restores only CurrentWnd.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Client
{
    /// <summary>
    /// One grid row: UserName holds the WHL serial (such as "WHL001") that the device uses as the
    /// key in its info strings, Num the phone number, ID the displayed row number, and ColorBrush
    /// the row's colour. It raises no property-change notification, so code that wants the grid to
    /// show a changed value replaces the whole instance.
    /// </summary>
    public class WHLNumMember
    {
        public WHLNumMember()
        {
        }

        public string ID { get; set; }
        public string UserName { get; set; }
        public string Num { get; set; }
        public SolidColorBrush ColorBrush { get; set; }
    }

    /// <summary>
    ///     Interaction logic for WHLSettingWnd.xaml
    /// </summary>
    public partial class WHLSettingWnd : Window
    {
        /// <summary>
        /// The device this window edits; its password, name and WHL collection feed every command
        /// and file path below.
        /// </summary>
        private Device _CurrDev;
        /// <summary>
        /// Last row picked in the grid; null until the user selects one, and the edit button does
        /// nothing while it is null.
        /// </summary>
        private WHLNumMember _CurrSelect;
        /// <summary>
        /// Registers this window on the device and as the main window's current window, then fills
        /// the group list and binds the grid.
        /// </summary>
        public WHLSettingWnd(Device currDev)
        {
            InitializeComponent();
            _CurrDev = currDev;
            _CurrDev.WHLWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;
            // Devices whose type string is "000002" get 100 groups and all others get 10; combo
            // index i stands for group i + 1, so index 0 shows "1G".
            var whlGroupCount = 10;
            if (_CurrDev.strDevType == "000002")
            {
                whlGroupCount = 100;
            }
            for (int i = 0; i < whlGroupCount; i++)
            {
                cmbGroup.Items.Add((i + 1) + "G");
            }
            cmbGroup.SelectedIndex = 0;

            dataGrid.ItemsSource = _CurrDev.WHLNumMemberData;
            LanguageChange();
        }

        private void LanguageChange()
        {
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                lblTitle.Text = "WHL 设置";
                lblGroup.Text = "组 别：";
                lblNewNum.Text = "新号码：";
                btnAddNum.ContentStr = "添加号码";
                btnEditNum.ContentStr = "编辑号码";
                btnLoadAll.ContentStr = "加载所有";
                btnLoadLocal.ContentStr = "加载本地";
                btnLoadNum.ContentStr = "加载号码";
                btnProgAll.ContentStr = "下载全部";
                colID.Header = "序号";
                colName.Header = "WHL 号码";
                colNum.Header = "电话号码";
            }
            else
            {
                lblTitle.Text = "WHL Setting";
                lblGroup.Text = "Group:";
                lblNewNum.Text = "New Number:";
                btnAddNum.ContentStr = "AddNum";
                btnEditNum.ContentStr = "EditNum";
                btnLoadAll.ContentStr = "LoadAll";
                btnLoadLocal.ContentStr = "LoadLocal";
                btnLoadNum.ContentStr = "LoadNum";
                btnProgAll.ContentStr = "ProgAll";
                colID.Header = "NO.";
                colName.Header = "WHL Serial";
                colNum.Header = "Phone Number";
            }
        }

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
        /// <summary>
        /// 查询WHL号码信息
        /// </summary>
        public void QueryWHLNum()
        {
            _CurrDev.WHLNumMemberData.Clear();
            string FilePath = AppDomain.CurrentDomain.BaseDirectory +
                                        "\\" +
                                        BusinessLogic.GetInstance().UserName +
                                        "\\" + _CurrDev.strDevName;


            string[] fileNames = Directory.GetFiles(FilePath);
            foreach (string file in fileNames)
            {
                if (file.Contains("WHL" + (cmbGroup.SelectedIndex + 1) + "G"))
                {
                    File.Delete(file);
                }
            }

            _CurrDev.strWHLFileName = FilePath + @"\WHL" + (cmbGroup.SelectedIndex + 1) + @"G-" + txtFileName.Text + ".txt";
            String strInfo = "#PWD" + _CurrDev.strPsd +
                              "#WHL" + (cmbGroup.SelectedIndex + 1) + "G=" +
                              @"ALL?";
            String queryCmdJson = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";

            BusinessLogic.GetInstance().CommuCmdType = CmdType.WHLQuery;
            BusinessLogic.GetInstance().SendCmd(queryCmdJson);
        }

        private void btnLoadNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QueryWHLNum();
            // Buttons stay disabled after the query; nothing in this class enables them again.
            EnableButton(false);
        }

        private void dataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Only the phone-number column (display index 2) can be edited. Any other column, or
            // an edit cancelled with Escape, ends without sending.
            if (e.Column.DisplayIndex != 2 || e.EditAction == DataGridEditAction.Cancel)
            {
                return;
            }
            // The edit has not been committed to the bound item yet, so the new value is read from
            // the editing TextBox rather than from editMember.Num.
            WHLNumMember editMember = e.Row.Item as WHLNumMember;

            foreach (var item in _CurrDev.WHLNumMemberData)
            {
                // Reference comparison: a command is sent only when the edited row is an instance
                // still held in the device's collection.
                if (editMember == item)
                {
                    String strInfo = String.Format("#PWD" + _CurrDev.strPsd + "#{0}",
                                                        editMember.UserName + "=" + ((TextBox)VisualTreeHelper.GetChild(e.EditingElement, 0)).Text);
                    String SetCmdJson = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";
                    BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
                    BusinessLogic.GetInstance().SendCmd(SetCmdJson);
                }
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            // Only the first newly selected row is used; its values are copied into the text boxes
            // so the add and edit buttons start from them.
            _CurrSelect = e.AddedItems[0] as WHLNumMember;
            txtNewNum.Text = _CurrSelect.Num;
            txtNewWHLNum.Text = _CurrSelect.UserName;
        }

        /// <summary>
        /// Rejects a phone number already present in any row, then requires the serial to contain
        /// "WHL" with a number in characters 3 to 5. For example, "WHL012" parses "012" and passes,
        /// while "WHL01" is too short, throws and is reported as a format error. The accepted pair
        /// is sent as "#PWD&lt;password&gt;#WHL012=&lt;number&gt;".
        /// </summary>
        private void btnAddNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            foreach (var item in _CurrDev.WHLNumMemberData)
            {
                if (item.Num == txtNewNum.Text)
                {
                    string strMsg = string.Format("The Same With {0},Please input again！", item.UserName);
                    MessageBox.Show(strMsg);
                    return;
                }
            }
            if(!(txtNewWHLNum.Text.Contains("WHL")))
            {
                MessageBox.Show("Data Format Error！");
                return;
            }
            try
            {
                // The parsed value is discarded; the call only checks that the three characters
                // are an integer.
                int.Parse(txtNewWHLNum.Text.Substring(3, 3));
            }
            catch (Exception)
            {
                MessageBox.Show("Data Format Error！");
                return;
            }
            String Info = "#PWD" + _CurrDev.strPsd +
                          "#" + txtNewWHLNum.Text + "=" + txtNewNum.Text;
            String Cmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + Info + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.WHLAdd;
            BusinessLogic.GetInstance().SendCmd(Cmd);
            EnableButton(false);
        }

        /// <summary>
        /// Sends the selected row's serial with the phone number typed in txtNewNum. The duplicate
        /// check runs over all rows, including the selected one, so resending a row's unchanged
        /// number is rejected.
        /// </summary>
        private void btnEditNum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_CurrSelect == null)
            {
                return;
            }
            foreach (var item in _CurrDev.WHLNumMemberData)
            {
                if (item.Num == txtNewNum.Text)
                {
                    string strMsg = string.Format("The Same With {0},Please input again！", item.UserName);
                    MessageBox.Show(strMsg);
                    return;
                }
            }
            String strInfo = String.Format("#PWD" + _CurrDev.strPsd + "#{0}",
                                                       _CurrSelect.UserName + "=" + txtNewNum.Text);
            String SetCmdJson = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.WHLAdd;
            BusinessLogic.GetInstance().SendCmd(SetCmdJson);
            EnableButton(false);
        }

        /// <summary>
        /// Redraws every row black by putting a fresh copy into each collection slot, then sends
        /// only the first row's serial and number under CmdType.WHLSet. An empty list returns
        /// before anything is sent or disabled.
        /// </summary>
        private void btnProgAll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_CurrDev.WHLNumMemberData.Count == 0)
            {
                return;
            }
            for (int i = 0; i < _CurrDev.WHLNumMemberData.Count; i++)
            {
                string strID = _CurrDev.WHLNumMemberData[i].ID;
                string strName = _CurrDev.WHLNumMemberData[i].UserName;
                string strNum = _CurrDev.WHLNumMemberData[i].Num;
                _CurrDev.WHLNumMemberData[i] = new WHLNumMember { ID = strID,
                    UserName = strName,
                    Num = strNum,
                    ColorBrush = new SolidColorBrush(Color.FromRgb(0,0,0))};
            }

            string strInfo = String.Format("#PWD" + _CurrDev.strPsd + "#{0}",
                                                _CurrDev.WHLNumMemberData[0].UserName + "=" + _CurrDev.WHLNumMemberData[0].Num);
            String strOprCmdJson = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.WHLSet;
            BusinessLogic.GetInstance().SendCmd(strOprCmdJson);
            EnableButton(false);

            
            
            // The "PLEASE WAIT..." box is shown on a separate thread, so this handler returns
            // without waiting for the user to dismiss it.
            System.Threading.Thread thr = new System.Threading.Thread(new System.Threading.ThreadStart(
                    () =>
                    {
                        MessageBox.Show("PLEASE WAIT...");
                    }
            ));
            thr.Start();
        }

        /// <summary>
        /// Switches all six action buttons together. It is public, and in this class it is only
        /// ever called with false.
        /// </summary>
        public void EnableButton(bool IsEnable)
        {
            btnLoadNum.IsEnabled = IsEnable;
            btnAddNum.IsEnabled = IsEnable;
            btnEditNum.IsEnabled = IsEnable;
            btnProgAll.IsEnabled = IsEnable;
            btnLoadLocal.IsEnabled = IsEnable;
            btnLoadAll.IsEnabled = IsEnable;
        }

        /// <summary>
        /// Reads the current group's local file into the grid, one "serial-number" pair per line.
        /// For example, the line "WHL001-13800000000" becomes a row with UserName "WHL001", Num
        /// "13800000000" and an ID one past the current row count.
        /// </summary>
        private void btnLoadLocal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string strWHLPath = "WHL" + (cmbGroup.SelectedIndex + 1) + "G";

            _CurrDev.WHLNumMemberData.Clear();

            string FilePath = AppDomain.CurrentDomain.BaseDirectory +
                                        "\\" +
                                        BusinessLogic.GetInstance().UserName +
                                        "\\" + _CurrDev.strDevName;


            string[] fileNames = Directory.GetFiles(FilePath);
            // If several file names contain the group tag, the last one listed wins. If none does,
            // strWHLPath stays the bare tag such as "WHL1G", and File.Exists checks that name
            // relative to the working directory.
            foreach (string file in fileNames)
            {
                if (file.Contains(strWHLPath))
                {
                    strWHLPath = file;
                }
            }
            if (!File.Exists(strWHLPath))
            {
                return;
            }
            using (StreamReader reader = new StreamReader(strWHLPath))
            {
                string strTemp = string.Empty;
                do
                {
                    strTemp = reader.ReadLine();
                    // The first empty line ends the read, just as end of file (null) does, so any
                    // rows after a blank line are never loaded.
                    if (string.IsNullOrEmpty(strTemp))
                    {
                        break;
                    }

                    // A line missing "WHL" or "-" is reported and skipped without stopping the
                    // read.
                    if (!strTemp.Contains("WHL") ||
                        !strTemp.Contains("-"))
                    {
                        MessageBox.Show("WHL numbers TXT error,please check:" + strTemp);
                        continue;
                    }
                    try
                    {
                        _CurrDev.WHLNumMemberData.Add(new WHLNumMember
                        {
                            ID = (_CurrDev.WHLNumMemberData.Count + 1).ToString(),
                            UserName = strTemp.Split(new char[] { '-' })[0],
                            Num = strTemp.Split(new char[] { '-' })[1],
                            ColorBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0))
                        });
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("WHL numbers TXT format error,please check:" + strTemp);
                    }
                }
                while (true);
                reader.Close();
            }
        }

        /// <summary>
        /// Clears the grid and puts the matching file's name part into txtFileName, so a later
        /// query saves under the same name. For "...\WHL3G-site.txt", strFileName is
        /// "WHL3G-site.txt", the part after '-' is "site.txt", and dropping its last four
        /// characters gives "site". If no file matches, txtFileName keeps its old text.
        /// </summary>
        private void cmbGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strWHLPath = "WHL" + (cmbGroup.SelectedIndex + 1) + "G";

            _CurrDev.WHLNumMemberData.Clear();

            string FilePath = AppDomain.CurrentDomain.BaseDirectory +
                                        "\\" +
                                        BusinessLogic.GetInstance().UserName +
                                        "\\" + _CurrDev.strDevName;


            string[] fileNames = Directory.GetFiles(FilePath);
            foreach (string file in fileNames)
            {
                if (file.Contains(strWHLPath))
                {
                    strWHLPath = file;
                    string strFileName = strWHLPath.Substring(strWHLPath.LastIndexOf('\\') + 1, strWHLPath.Length - strWHLPath.LastIndexOf('\\') - 1);
                    txtFileName.Text = strFileName.Split(new char[] { '-' })[1].Substring(0,strFileName.Split(new char[] { '-' })[1].Length - 4);
                }
            }
        }

        /// <summary>
        /// Queries every group at once and directs the reply into WHLInfo.txt in the device folder.
        /// Unlike QueryWHLNum, it neither clears the grid, deletes files nor disables the buttons.
        /// </summary>
        private void btnLoadAll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _CurrDev.strWHLFileName = AppDomain.CurrentDomain.BaseDirectory +
                                        "\\" +
                                        BusinessLogic.GetInstance().UserName +
                                        "\\" + _CurrDev.strDevName + @"\WHLInfo.txt";
            // Same info layout as the single-group query but with no group number after "#WHL".
            String strInfo = "#PWD" + _CurrDev.strPsd +
                        "#WHL" + Char.ConvertFromUtf32(61) +
                        @"ALL?";
            String queryCmdJson = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strInfo + "\",\"id\":1}";

            BusinessLogic.GetInstance().CommuCmdType = CmdType.WHLQuery;
            BusinessLogic.GetInstance().SendCmd(queryCmdJson);
        }
    }
}
