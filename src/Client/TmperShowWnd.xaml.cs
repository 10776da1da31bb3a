/*
 * Shows one temperature device in a window: a live chart and thermometer bound to the device's
 * value lists, a communication log, and a history tab that loads stored readings for a chosen span
 * of at most 24 hours. The constructor links the device and this window, restores a Y range saved
 * per user and device in a text file, and schedules the limit lines to be drawn once layout gives
 * the chart grids their heights. Each limit line is placed by a top margin computed from its axis
 * range and its grid's ActualHeight, so the lines are redrawn when a reading arrives through
 * SetCurrT or the live range is set. The history query opens its database connection on a worker
 * thread, then runs the query and fills the lists on the UI thread through the Dispatcher. Chart
 * images are written to a SaveImg folder under the application directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization.Charting;
using System.Data;
using MySql.Data.MySqlClient;
using Client.PubBLL;
using System.IO;
using System.Diagnostics;

namespace Client
{
    /// <summary>
    /// TmperShowWnd.xaml 的交互逻辑
    /// </summary>
    public partial class TmperShowWnd : Window
    {
        /// <summary>
        /// The device shown here; its value lists are the chart sources, and the constructor sets
        /// its ControlWnd back to this window.
        /// </summary>
        private TemperDevice _CurrDev;
        /// <summary>
        /// Holds the last JSON command built by the GPRS button before it is passed to SendCmd.
        /// </summary>
        private string strSendCmd = string.Empty;

        /// <summary>
        /// The device must be a TemperDevice, or the cast below throws InvalidCastException.
        /// </summary>
        public TmperShowWnd(Device dev)
        {
            InitializeComponent();
            // InitControl only builds the chart context menus from the language setting, so it can
            // run before _CurrDev is set.
            InitControl();
            _CurrDev = (TemperDevice)dev;
            _CurrDev.ControlWnd = this;
            // CloseBtn_MouseLeftButtonUp hands CurrentWnd back to the main window.
            MainWindow.MainWnd.CurrentWnd = this;

            this.gdStatus.DataContext = _CurrDev;
            this.TitleGrid.DataContext = _CurrDev;
            // Passing the collection itself as the lock lets WPF read the bound collection while
            // it changes on another thread; code that writes to it from another thread must lock
            // on this same object.
            BindingOperations.EnableCollectionSynchronization(_CurrDev.CommunicateCollection, _CurrDev.CommunicateCollection);
            this.lstCommunicate.ItemsSource = _CurrDev.CommunicateCollection;

            this.chartSeries1.ItemsSource = _CurrDev.ValueList1;
            this.chartSeriesHis1.ItemsSource = _CurrDev.ValueList1His;
            this.chartSeriesHis2.ItemsSource = _CurrDev.ValueList2His;
            // The history query defaults to the day before now through now.
            this.dtStartDate.SelectedDate = DateTime.Now.AddDays(-1);
            this.dtEndDate.SelectedDate = DateTime.Now;

            (this.lineChart.LegendItems[1] as LegendItem).Visibility = System.Windows.Visibility.Hidden;
            (this.lineChart.LegendItems[2] as LegendItem).Visibility = System.Windows.Visibility.Hidden;
            (this.lineChart.LegendItems[3] as LegendItem).Visibility = System.Windows.Visibility.Hidden;
            (this.lineChart.LegendItems[4] as LegendItem).Visibility = System.Windows.Visibility.Hidden;

            (this.lineChart_History.LegendItems[1] as LegendItem).Visibility = System.Windows.Visibility.Hidden;
            (this.lineChart_History.LegendItems[2] as LegendItem).Visibility = System.Windows.Visibility.Hidden;
            (this.lineChart_History.LegendItems[3] as LegendItem).Visibility = System.Windows.Visibility.Hidden;
            (this.lineChart_History.LegendItems[4] as LegendItem).Visibility = System.Windows.Visibility.Hidden;

            // The file sits at BaseDirectory\UserName\DevName\YRange.txt and holds one line
            // "max,min", as btnSetAxis writes it. An empty file, or a line that is not two numbers
            // separated by a comma, makes the parse throw; the finally only closes the reader, so
            // the exception leaves the constructor.
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + this._CurrDev.strDevName + "\\YRange.txt"))
            {
                StreamReader sr = new StreamReader(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + this._CurrDev.strDevName + "\\YRange.txt");
                try
                {
                    string strLine = sr.ReadLine();
                    // The saved pair goes to the live axis, both history axes and both sets of
                    // text boxes; for "60,-10" every axis runs from −10 to 60.
                    this.YAxis.Maximum = double.Parse(strLine.Split(',')[0]);
                    this.YAxis.Minimum = double.Parse(strLine.Split(',')[1]);
                    this.txtMaxY.Text = strLine.Split(',')[0];
                    this.txtMinY.Text = strLine.Split(',')[1];

                    this.YAxisHis.Maximum = double.Parse(strLine.Split(',')[0]);
                    this.YAxisHis.Minimum = double.Parse(strLine.Split(',')[1]);
                    this.YAxisHis1.Maximum = double.Parse(strLine.Split(',')[0]);
                    this.YAxisHis1.Minimum = double.Parse(strLine.Split(',')[1]);
                    this.txtMaxYHis.Text = strLine.Split(',')[0];
                    this.txtMinYHis.Text = strLine.Split(',')[1];
                }
                finally
                {
                    // Runs even when parsing fails, so the file is not held open.
                    sr.Close();
                }
            }
            else
            {
                // If there is no saved file, the live and the history axes get the default range of
                // −20 to 50, which matches the XAML text box defaults; DrawRangeLine reads all three.
                this.YAxis.Minimum = -20;
                this.YAxis.Maximum = 50;
                this.YAxisHis.Minimum = -20;
                this.YAxisHis.Maximum = 50;
                this.YAxisHis1.Minimum = -20;
                this.YAxisHis1.Maximum = 50;
            }

            //设置参考线
            if (_CurrDev.strMin1 != "0" || _CurrDev.strMax1 != "0")
            {
                // Both limits equal to "0" means the device has no limits. A limit that is not a
                // number keeps the 0 that TryParse leaves in its out value.
                double dLow = 0;
                double dHigh = 0;
                double.TryParse(_CurrDev.strMin1, out dLow);
                double.TryParse(_CurrDev.strMax1, out dHigh);
                // The grids have their heights only once the window is laid out.
                this.Loaded += delegate { DrawRangeLine(dLow, dHigh); };
            }
            else
            {
                // With no limits, all six limit lines stay hidden for the life of the window.
                HAxisHigh.Visibility = Visibility.Hidden;
                HAxisLow.Visibility = Visibility.Hidden;
                HAxisHigh1.Visibility = Visibility.Hidden;
                HAxisLow1.Visibility = Visibility.Hidden;
                HAxisHigh2.Visibility = Visibility.Hidden;
                HAxisLow2.Visibility = Visibility.Hidden;
            }

            // If readings already exist, the thermometer shows the newest one at once.
            if (_CurrDev.ValueList1.Count > 0)
            {
                // SetCurrT also calls DrawRangeLine here, before layout: with a grid height of 0,
                // each margin is (max − value) × 0 ÷ range = 0, so the lines sit at the top until
                // the Loaded handler draws them again.
                SetCurrT(1, _CurrDev.ValueList1[_CurrDev.ValueList1.Count - 1].Value);
            }

            // Sets the device title and every caption in one pass; any language other than Chinese
            // gets the English texts.
            LanguageChange();
        }

        private void LanguageChange()
        {
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                // strTitle is set on the device object, not on a control of this window.
                this._CurrDev.strTitle = "温度设备";
                this.lineChart.Title = "温 度 曲 线";
                this.XAxis.Title = "时 间(小时:分钟)";
                this.YAxis.Title = "温 度(℃)";
                btnSetAxis.ContentStr = "设 置";
                this.grpYValueRange.Header = "Y轴范围";
                this.lblYMax.Text = "最大值：";
                this.lblYMin.Text = "最小值：";
                this.tabItem1.Header = "实时数据";
                this.tabItem2.Header = "历史数据";

                this.lineChart_History.Title = "温 度 曲 线";
                this.lineChart_History_Img.Title = "温 度 曲 线";
                this.XAxisHis.Title = "时 间(小时:分钟)";
                this.YAxisHis.Title = "温 度(℃)";
                this.XAxisHis1.Title = "数据记录时间(小时:分钟)";
                this.YAxisHis1.Title = "温 度(℃)";
                this.btnQueryHistory.ContentStr = "查询";
                this.btnGenerateImg.ContentStr = "生成图片";
                this.btnSetAxisHis.ContentStr = "设 置";
                this.grpYValueRange1.Header = "Y轴范围";
                this.lblYMax1.Text = "最大值：";
                this.lblYMin1.Text = "最小值：";
                this.lblStartDate.Text = "起始日期：";
                this.lblEndDate.Text = "终止日期：";
                this.lblStartTime.Text = "起始时间：";
                this.lblEndTime.Text = "终止时间：";
                this.lblDevStatus.Text = "设备状态";
                this.lblDevStatus1.Text = "设备状态";
                this.lblTip.Text = "查询中，请等待...";
            }
            else
            {
                this._CurrDev.strTitle = "Temperature";
                this.lineChart.Title = "Temperature Line Series";
                this.XAxis.Title = "Time(Hour:Minute)";
                this.YAxis.Title = "Temperature(℃)";
                btnSetAxis.ContentStr = "Set";
                this.grpYValueRange.Header = "Y Value Range";
                this.lblYMax.Text = "Max：";
                this.lblYMin.Text = "Min：";
                this.tabItem1.Header = "Real-Time";
                this.tabItem2.Header = "History";

                this.lineChart_History.Title = "Temperature Line Series";
                this.lineChart_History_Img.Title = "Temperature Line Series";
                this.XAxisHis.Title = "Time(Hour:Minute)";
                this.YAxisHis.Title = "Temperature(℃)";
                this.XAxisHis1.Title = "Data Record Time(Hour:Minute)";
                this.YAxisHis1.Title = "Temperature(℃)";
                this.btnQueryHistory.ContentStr = "Query";
                this.btnGenerateImg.ContentStr = "Image";
                this.btnSetAxisHis.ContentStr = "Set";
                this.grpYValueRange1.Header = "Y Value Range";
                this.lblYMax1.Text = "Max：";
                this.lblYMin1.Text = "Min：";
                this.lblStartDate.Text = "Start Date:";
                this.lblEndDate.Text = "End Date:";
                this.lblStartTime.Text = "Start Time:";
                this.lblEndTime.Text = "End Time:";
                this.lblDevStatus.Text = "Device Status";
                this.lblDevStatus1.Text = "Device Status";
                this.lblTip.Text = "Querying,Please watting...";
            }
        }

        /// <summary>
        /// Draws the limit lines at the device's current limits; as in the constructor, a limit that
        /// is not a number draws its line at 0.
        /// </summary>
        private void DrawRangeLine()
        {
            double dLow = 0;
            double dHigh = 0;
            double.TryParse(_CurrDev.strMin1, out dLow);
            double.TryParse(_CurrDev.strMax1, out dHigh);
            DrawRangeLine(dLow, dHigh);
        }

        /// <summary>
        /// Each line's top margin is (axis max − value) × grid height ÷ (axis max − axis min). For
        /// a range of −20 to 50 on a 350-pixel grid, high = 30 gives (50 − 30) × 350 ÷ 70 = 100 px
        /// and low = 0 gives 250 px. A limit outside the axis range gives a margin that is negative
        /// or larger than the grid.
        /// </summary>
        private void DrawRangeLine(double low, double high)
        {
            this.HAxisHigh.Visibility = Visibility.Visible;
            this.HAxisLow.Visibility = Visibility.Visible;
            this.HAxisHigh2.Visibility = Visibility.Visible;
            this.HAxisLow2.Visibility = Visibility.Visible;

            // The live chart's lines use the live axis YAxis.
            double axisHeight = this.AxisGrid.ActualHeight;
            this.HAxisHigh.Margin = new Thickness(0, (this.YAxis.Maximum.Value - high) * axisHeight / (this.YAxis.Maximum.Value - this.YAxis.Minimum.Value), 0, 0);
            this.HAxisLow.Margin = new Thickness(0, (this.YAxis.Maximum.Value - low) * axisHeight / (this.YAxis.Maximum.Value - this.YAxis.Minimum.Value), 0, 0);

            axisHeight = this.AxisGrid1.ActualHeight;
            // A grid that has not been laid out has a height of 0; its lines are then neither
            // shown nor moved and keep their earlier state.
            if (axisHeight != 0)
            {
                this.HAxisHigh1.Visibility = Visibility.Visible;
                this.HAxisLow1.Visibility = Visibility.Visible;
                this.HAxisHigh1.Margin = new Thickness(0, (this.YAxisHis.Maximum.Value - high) * axisHeight / (this.YAxisHis.Maximum.Value - this.YAxisHis.Minimum.Value), 0, 0);
                this.HAxisLow1.Margin = new Thickness(0, (this.YAxisHis.Maximum.Value - low) * axisHeight / (this.YAxisHis.Maximum.Value - this.YAxisHis.Minimum.Value), 0, 0);
            }

            axisHeight = this.AxisGrid2.ActualHeight;
            this.HAxisHigh2.Margin = new Thickness(0, (this.YAxisHis1.Maximum.Value - high) * axisHeight / (this.YAxisHis1.Maximum.Value - this.YAxisHis1.Minimum.Value) + 1, 0, 0);
            this.HAxisLow2.Margin = new Thickness(0, (this.YAxisHis1.Maximum.Value - low) * axisHeight / (this.YAxisHis1.Maximum.Value - this.YAxisHis1.Minimum.Value) - 3, 0, 0);
        }

        /// <summary>
        /// Redraws the limit lines first, so they follow any change of range or layout. Then fills
        /// the thermometer from the reading fT.
        /// </summary>
        public void SetCurrT(int index, double fT)
        {
            if (_CurrDev.strMin1 != "0" || _CurrDev.strMax1 != "0")
            {
                DrawRangeLine();
            }

            if (fT < 0)
            {
                // Any reading below zero gives a red bar of the same fixed 10-pixel height,
                // however cold it is.
                this.elliTmper1.Fill = Brushes.Red;
                this.rectTmper1.Fill = Brushes.Red;
                this.rectTmper1.Height = 10;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    this.TmperMeter1.ToolTip = "当前温度：" + fT.ToString() + "℃";
                }
                else
                {
                    this.TmperMeter1.ToolTip = "Current Temperature:" + fT.ToString() + "℃";
                }
            }
            else
            {
                this.elliTmper1.Fill = Brushes.Orange;
                this.rectTmper1.Fill = Brushes.Orange;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    this.TmperMeter1.ToolTip = "当前温度：" + fT.ToString() + "℃";
                }
                else
                {
                    this.TmperMeter1.ToolTip = "Current Temperature:" + fT.ToString() + "℃";
                }
                // The bar is 20 px at 0 °C and grows 1.7 px per degree: 25 °C gives 25 × 170 ÷ 100
                // + 20 = 62.5 px.
                rectTmper1.Height = fT * 170 / 100 + 20;
            }
        }

        #region "Event"

        /// <summary>
        /// DragMove throws unless the left button is down, so the check keeps plain mouse moves
        /// from reaching it.
        /// </summary>
        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Clears the pending command type along with handing CurrentWnd back before the window
        /// closes.
        /// </summary>
        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            this.Close();
        }

        private void btnGPRSOFF_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The instruction is the device password and GPRS=OFF, each after a '#'.
            string strInfo = "#PWD" + _CurrDev.strPsd + "#GPRS=OFF";
            // The password and the GPRS=OFF instruction are sent inside the "info" field of
            // command 101, addressed to this device by name, both escaped for JSON.
            this.strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + SHLSettingWnd.JsonEscape(_CurrDev.strDevName) + "\",\"info\":\"" + SHLSettingWnd.JsonEscape(strInfo) + "\",\"id\":1}";
            // Marks the outgoing command as a setting command; closing the window resets this to
            // None.
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(this.strSendCmd);
        }

        /// <summary>
        /// Sets the live Y range from the two text boxes, saves it for this user and device, and
        /// redraws the limit lines. A value that is not a whole number, or max ≤ min, shows a
        /// message and keeps the old range.
        /// </summary>
        private void btnSetAxis_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int iMaxValue;
            int iMinValue;
            try
            {
                iMaxValue = int.Parse(this.txtMaxY.Text);
                iMinValue = int.Parse(this.txtMinY.Text);
                // Both values must be whole numbers, and max must be strictly greater than min.
                if (iMaxValue <= iMinValue)
                {
                    MessageBox.Show("Error Value!");
                    return;
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show("Error Value!");
                return;
            }

            // Only the live axis changes now; the history axes get the saved range the next time
            // the window opens.
            this.YAxis.Maximum = iMaxValue;
            this.YAxis.Minimum = iMinValue;

            // One folder per user and device, which the constructor reads back.
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + this._CurrDev.strDevName))
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + this._CurrDev.strDevName);
            }

            // Passing false overwrites the file, so it always holds only the latest pair; 50 and
            // −20 are written as "50,-20".
            StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + this._CurrDev.strDevName + "\\YRange.txt", false);
            try
            {
                sw.WriteLine(iMaxValue.ToString() + "," + iMinValue.ToString());
                sw.Close();
            }
            finally
            {
                sw.Close();
            }

            //设置参考线
            if (_CurrDev.strMin1 != "0" || _CurrDev.strMax1 != "0")
            {
                // The margins depend on YAxis, so the lines must be placed again after the range
                // changes.
                DrawRangeLine();
            }
        }

        private void btnQueryHistory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // SelectedDate holds the date at midnight, and the picker's time of day is added on
            // top of it. Both dates must be selected.
            if (this.dtStartDate.SelectedDate == null || this.dtEndDate.SelectedDate == null)
            {
                MessageBox.Show(LoginWnd.LanguageSelect == emLanguage.Chinese ? "请选择起始日期和终止日期！" : "Please select the start date and the end date!");
                return;
            }
            // A picked date at midnight plus a picker time of 08:30:00 gives 08:30:00 on that
            // date.
            DateTime dtStart = this.dtStartDate.SelectedDate.Value;
            dtStart = dtStart.AddHours(this.dtpTimeStart.Value.Hour);
            dtStart = dtStart.AddMinutes(this.dtpTimeStart.Value.Minute);
            dtStart = dtStart.AddSeconds(this.dtpTimeStart.Value.Second);
            DateTime dtEnd = this.dtEndDate.SelectedDate.Value;
            dtEnd = dtEnd.AddHours(this.dtpTimeEnd.Value.Hour);
            dtEnd = dtEnd.AddMinutes(this.dtpTimeEnd.Value.Minute);
            dtEnd = dtEnd.AddSeconds(this.dtpTimeEnd.Value.Second);
            // Equal start and end times are accepted.
            if (dtStart > dtEnd)
            {
                MessageBox.Show("Start time is later than end time,please select again!");
                return;
            }
            TimeSpan timespan = dtEnd - dtStart;
            // Exactly 24 hours (86400 s) passes; one second more is rejected.
            if (timespan.TotalSeconds > 86400)//24小时=86400秒
            {
                string strShow = string.Empty;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strShow = "搜索的最大时间间隔为24小时，请调整后重新搜索";
                }
                else
                {
                    strShow = "The max value of search time interval is 24 hours,please search again after adjusting time!";
                }
                MessageBox.Show(strShow);
                return;
            }
            // The image chart's title carries the queried span.
            this.lineChart_History_Img.Title = this.lineChart_History.Title + " (" + dtStart.ToString() + " - " + dtEnd.ToString() + ")";

            // The button stays disabled until the query succeeds or fails, so only one query runs
            // at a time.
            this.btnQueryHistory.IsEnabled = false;
            // The history lists are emptied before the worker starts, so the chart shows nothing
            // until the rows arrive, and no gap of an earlier query stays drawn.
            this._CurrDev.ValueList1His.Clear();
            this._CurrDev.ValueList2His.Clear();
            // Shows the "querying" overlay, which both the success and the failure path hide
            // again.
            this.TipGrid.Visibility = Visibility.Visible;

            // The worker thread only opens the connection; the Dispatcher.Invoke below runs the
            // query and the list changes on the UI thread, where the bound chart lists may be
            // changed.
            System.Threading.Thread thr = new System.Threading.Thread(() =>
                {
                    // The start time of the thread is the basis for the three-second minimum
                    // below.
                    DateTime startTime = DateTime.Now;
                    MySqlClient _mySqlClient = MySqlClient.GetInstance();
                    try
                    {
                        // Connects to the server address chosen at login.
                        _mySqlClient.OpenConnect(LoginWnd.strDBIP, "root", "YOUR_DB_PASSWORD");
                        // Invoke waits for the block, and an exception thrown inside it comes back
                        // on this thread, so the catch below also covers failures in the query and
                        // the rows.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // The device name is escaped for MySQL, and both time bounds are
                            // inclusive, in the database's yyyy-MM-dd HH:mm:ss form; only the T1
                            // and Time columns are used.
                            string ssql = "select * from tmperhistory where DeviceID='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(this._CurrDev.strDevName) + "' and Time >= '" + dtStart.ToString("yyyy-MM-dd HH:mm:ss") + "' and Time <='" + dtEnd.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                            DataTable dt = _mySqlClient.ExecuteQuery(ssql);
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                double value1 = double.Parse(dt.Rows[i]["T1"].ToString());
                                // A row whose T1 equals the last kept value is skipped, so only
                                // changes are plotted: 20.1, 20.1, 20.3 keeps the first and the
                                // third.
                                if (this._CurrDev.ValueList1His.Count > 0)
                                {
                                    if (value1 == this._CurrDev.ValueList1His[this._CurrDev.ValueList1His.Count - 1].Value)
                                    {
                                        continue;
                                    }
                                }
                                this._CurrDev.ValueList1His.Add(new KeyValuePair<DateTime, double>(DateTime.Parse(dt.Rows[i]["Time"].ToString()), value1));
                                // The new point is compared with the previously kept point, not
                                // the previous row, so a long run of unchanged values also counts
                                // as a gap.
                                if (this._CurrDev.ValueList1His.Count > 1)
                                {
                                    // A gap of more than one hour replaces ValueList2His with the
                                    // two points around it; points kept at 10:00 and 11:30 differ
                                    // by 1.5 h and become that pair. Only the last gap in the span
                                    // stays.
                                    if ((this._CurrDev.ValueList1His[this._CurrDev.ValueList1His.Count - 1].Key - this._CurrDev.ValueList1His[this._CurrDev.ValueList1His.Count - 2].Key).TotalHours > 1)
                                    {
                                        this._CurrDev.ValueList2His.Clear();
                                        this._CurrDev.ValueList2His.Add(this._CurrDev.ValueList1His[this._CurrDev.ValueList1His.Count - 2]);
                                        this._CurrDev.ValueList2His.Add(this._CurrDev.ValueList1His[this._CurrDev.ValueList1His.Count - 1]);
                                    }
                                }
                            }
                            // Closed on the UI thread once every row has been read.
                            _mySqlClient.CloseConnect();
                            this.btnQueryHistory.IsEnabled = true;

                            // Keeps the overlay up for at least three seconds from thread start:
                            // after 1.2 s it sleeps another 1.8 s.
                            double interval = (DateTime.Now - startTime).TotalSeconds;
                            if (interval < 3)
                            {
                                System.Threading.Thread.Sleep((int)((3 - interval) * 1000));
                            }
                            this.TipGrid.Visibility = Visibility.Hidden;
                        }));
                    }
                    catch (Exception)
                    {
                        // A connection, query or row that fails ends the query with a message, and the
                        // button and the overlay come back as after a query.
                        _mySqlClient.CloseConnect();
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.btnQueryHistory.IsEnabled = true;
                            this.TipGrid.Visibility = Visibility.Hidden;
                            MessageBox.Show(LoginWnd.LanguageSelect == emLanguage.Chinese ? "查询失败！" : "Query failed!");
                        }));
                    }
                });
            thr.Start();
        }

        /// <summary>
        /// Sets both history axes from the history text boxes with the same checks as the live Set
        /// button. The range is not written to YRange.txt, so it lasts only while the window is
        /// open.
        /// </summary>
        private void btnSetAxisHis_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int iMaxValue;
            int iMinValue;
            try
            {
                iMaxValue = int.Parse(this.txtMaxYHis.Text);
                iMinValue = int.Parse(this.txtMinYHis.Text);
                if (iMaxValue <= iMinValue)
                {
                    MessageBox.Show("Error Value!");
                    return;
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show("Error Value!");
                return;
            }

            this.YAxisHis.Maximum = iMaxValue;
            this.YAxisHis.Minimum = iMinValue;
            this.YAxisHis1.Maximum = iMaxValue;
            this.YAxisHis1.Minimum = iMinValue;
        }

        /// <summary>
        /// Renders the history chart at its set Width and at its Height plus 50 px, then offers to
        /// open the file.
        /// </summary>
        private void btnGenerateImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string strSavePath = string.Empty;
            try
            {
                string strPath = AppDomain.CurrentDomain.BaseDirectory + "SaveImg";
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                // The name has one-second resolution, and FileMode.Create overwrites, so two
                // images made in the same second share one file.
                strSavePath = strPath + "\\" + DateTime.Now.ToString("yyyy_MM_dd HH_mm_ss") + ".bmp";
                FileStream fs = new FileStream(strSavePath, FileMode.Create);
                RenderTargetBitmap rtbitmap = new RenderTargetBitmap((int)this.lineChart_History.Width, (int)this.lineChart_History.Height + 50, 96, 96, PixelFormats.Pbgra32);
                rtbitmap.Render(this.lineChart_History);
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtbitmap));
                encoder.Save(fs);
                fs.Close();
            }
            catch (Exception e1)
            {
                MessageBox.Show("Generate Image Failed");
                return;
            }

            if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show("Generate Image Successfully,Do you scan image?", "Question", System.Windows.Forms.MessageBoxButtons.YesNo))
            {
                // Opens the file with the program the shell links to its extension.
                Process.Start(strSavePath);
            }
        }

        /// <summary>
        /// Gives every Line using this handler a violet dashed stroke: 2 units drawn and 4 left
        /// blank, in multiples of the stroke thickness.
        /// </summary>
        private void LineX_Loaded(object sender, RoutedEventArgs e)
        {
            Line line = sender as Line;
            DoubleCollection collection = new DoubleCollection();
            collection.Add(2);
            collection.Add(4);
            line.StrokeDashArray = collection;
            line.Stroke = new SolidColorBrush(Colors.BlueViolet);
        }

        /// <summary>
        /// Highlights the data point under the mouse; the sender must be a DataPoint.
        /// </summary>
        private void lineChart_MouseEnter(object sender, MouseEventArgs e)
        {
            DataPoint dp = sender as DataPoint;
            dp.Background = new SolidColorBrush(Colors.LightGreen);
        }

        private void lineChart_MouseLeave(object sender, MouseEventArgs e)
        {
            DataPoint dp = sender as DataPoint;
            // The point takes the series background again when the mouse leaves it.
            dp.Background = this.chartSeries1.Background;
        }

        /// <summary>
        /// Gives the live and the history chart each a one-item context menu. Here only English
        /// gives English text and any other language gets Chinese.
        /// </summary>
        private void InitControl()
        {
            ContextMenu cm = new ContextMenu();
            MenuItem mi = new MenuItem();
            mi.Click += new RoutedEventHandler(this.ExportPNG_Click);
            mi.Name = "cmExport";
            if (LoginWnd.LanguageSelect == emLanguage.English)
            {
                mi.Header = "Export Image";
            }
            else
            {
                mi.Header = "生成曲线图";
            }
            cm.Items.Add(mi);
            lineChart.ContextMenu = cm;

            ContextMenu cm1 = new ContextMenu();
            MenuItem mi1 = new MenuItem();
            mi1.Click += new RoutedEventHandler(this.ExportPNGHis_Click);
            mi1.Name = "cmExport";
            if (LoginWnd.LanguageSelect == emLanguage.English)
            {
                mi1.Header = "Export Image";
            }
            else
            {
                mi1.Header = "生成曲线图";
            }
            cm1.Items.Add(mi1);
            lineChart_History.ContextMenu = cm1;
        }

        /// <summary>
        /// Both menu items export gdChart2, whose series follows the selected tab through
        /// TabControl_SelectionChanged.
        /// </summary>
        private void ExportPNGHis_Click(object sender, RoutedEventArgs e)
        {
            this.gdChart2.Visibility = Visibility.Visible;
            ExportImage(this.gdChart2);
        }

        private void ExportPNG_Click(object sender, RoutedEventArgs e)
        {
            this.gdChart2.Visibility = Visibility.Visible;
            ExportImage(this.gdChart2);
        }

        /// <summary>
        /// Renders the element at its laid-out size, saves it under SaveImg with a time-based name,
        /// hides gdChart2 again and offers to open the file. If anything fails, a message is shown
        /// and gdChart2 stays visible.
        /// </summary>
        private void ExportImage(FrameworkElement fe)
        {
            string strPath;
            string strSavePath = string.Empty;
            try
            {
                strPath = AppDomain.CurrentDomain.BaseDirectory + "SaveImg";
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                strSavePath = strPath + "\\" + DateTime.Now.ToString("yyyy_MM_dd HH_mm_ss") + ".bmp";
                // A zero width or height makes RenderTargetBitmap throw, and the catch below turns
                // that into the failure message; the file is opened only once the image is made.
                RenderTargetBitmap rtbitmap = new RenderTargetBitmap((int)fe.ActualWidth, (int)fe.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                rtbitmap.Render(fe);
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtbitmap));
                FileStream fs = new FileStream(strSavePath, FileMode.Create);
                encoder.Save(fs);
                fs.Close();
                this.gdChart2.Visibility = Visibility.Hidden;
            }
            catch (Exception e1)
            {
                MessageBox.Show("Generate Image Failed");
                return;
            }
            // The success message gives the full path; English text appears only when English is
            // selected.
            string strShow = string.Empty;
            if (LoginWnd.LanguageSelect == emLanguage.English)
            {
                strShow = "Generate Image Successfully,Locate at '【" + strSavePath + "】',Do you scan image?";
            }
            else
            {
                strShow = "生成图片成功,路径为'【" + strSavePath + "】',是否浏览图片?";
            }
            if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(strShow, "Question", System.Windows.Forms.MessageBoxButtons.YesNo))
            {
                Process.Start(strSavePath);
            }
        }

        /// <summary>
        /// The image chart's series follows the tab: the live list for tabItem1, the history list
        /// for tabItem2.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems[0] as TabItem).Name == "tabItem1")
            {
                this.chartSeriesHisImg.ItemsSource = _CurrDev.ValueList1;
            }
            else if ((e.AddedItems[0] as TabItem).Name == "tabItem2")
            {
                this.chartSeriesHisImg.ItemsSource = _CurrDev.ValueList1His;
            }
        }
        #endregion
    }
}
