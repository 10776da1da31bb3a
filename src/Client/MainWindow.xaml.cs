/*
 * Shows the devices held by the BusinessLogic singleton in lstDev and opens a device's dialogs
 * from a double-click or a right-click menu. The list can be switched between all devices, online
 * devices and search results. A Windows Forms tray icon goes with the window: minimizing hides the
 * window into the tray, and PlayDevOnSound sets the tray text and starts a 500 ms timer that swaps
 * between two icons, which Show stops again. SetServerInfo moves connection status onto the UI
 * thread; for the user "null" it greys the title and bottom bars and shows a reconnect menu, which
 * ReConn_Click hides again after a successful reconnect. Interface strings follow
 * LoginWnd.LanguageSelect once, at construction, and closing the window also closes the tracked
 * CurrentWnd and disposes the tray icon.
 */
using App_S332;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Timers;

namespace Client
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Icons[0] is the logo loaded from Res/LOGO.ico and Icons[1] is Res/Blank.ico; the blink
        /// timer alternates between them by index, so the tray icon flashes on and off.
        /// </summary>
        System.Drawing.Icon[] Icons = new System.Drawing.Icon[2];        //系统托盘中的icon
        /// <summary>
        /// A System.Timers.Timer with no SynchronizingObject raises Elapsed on a thread-pool
        /// thread, so tmrIcon_Elapsed changes the tray icon away from the WPF dispatcher thread.
        /// </summary>
        System.Timers.Timer tmrIcon = new System.Timers.Timer();    //系统托盘中的icon跳动时间

        /// <summary>
        /// Created by InitNotifyIcon during construction and disposed in MainWindow_Closing; every
        /// handler that touches it relies on the constructor having run first.
        /// </summary>
        public NotifyIcon notifyIcon;        //系统托盘图标

        /// <summary>
        /// Assigned in the constructor, so it holds the most recently constructed MainWindow.
        /// </summary>
        public static MainWindow MainWnd;    //主窗口

        /// <summary>
        /// Starts as this window; MainWindow_Closing closes whatever other window it refers to.
        /// </summary>
        public Window CurrentWnd;

        public MainWindow()
        {
            // Must run first: every later step uses XAML-named elements such as the resize
            // rectangles, lstDev, TitleGrid and the label text blocks.
            InitializeComponent();
            InitChangeWndSize();

            // Has to run before anything that uses notifyIcon or tmrIcon, including PlayDevOnSound
            // and the tray menu.
            InitNotifyIcon();   //初始化系统托盘

            // Begins on the full collection; the search and online-toggle handlers later replace
            // ItemsSource with other collections.
            lstDev.ItemsSource = BusinessLogic.GetInstance().DevicesCollection;

            MainWnd = this;
            CurrentWnd = this;
            Closing += MainWindow_Closing;


            // Applied once here, so a later change to LoginWnd.LanguageSelect does not relabel
            // this window.
            LanguageChange();

            //添加右键菜单
            System.Windows.Controls.ContextMenu cm = new System.Windows.Controls.ContextMenu();
            //添加二级菜单
            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
            // The title-bar menu holds only this reconnect item; it stays collapsed until
            // SetServerInfo receives the user "null".
            item.Click += ReConn_Click;
            item.Name = "cmReConn";
            // 国际化
            if (LoginWnd.LanguageSelect == emLanguage.English)
            {
                item.Header = "ReConnect";
            }
            else
            {
                item.Header = "重新连接";
            }
            cm.Items.Add(item);
            TitleGrid.ContextMenu = cm;
            // The menu is collapsed rather than detached, so SetServerInfo and ReConn_Click can
            // show and hide it by toggling Visibility.
            TitleGrid.ContextMenu.Visibility = Visibility.Collapsed;
        }


        //重新连接服务器
        private void ReConn_Click(object sender, RoutedEventArgs e)
        {
            // A false result from ReConnect leaves the grey look and the reconnect menu as they
            // are, with no message; only an exception shows the error box.
            try
            {
                Boolean isOK = BusinessLogic.GetInstance().ReConnect();
                if (isOK)
                {
                    // Restores the same bar color that SetServerInfo uses for a logged-in user.
                    txtState.Text = "ON";
                    TitleGrid.Background = new SolidColorBrush(Color.FromArgb(255, 43, 86, 126));
                    BottomGrid.Background= new SolidColorBrush(Color.FromArgb(255, 43, 86, 126));
                    TitleGrid.ContextMenu.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Can not connect to server！");
            }

        }

        //修改语言
        private void LanguageChange()
        {
            // Only Chinese gets the Chinese strings; every other LanguageSelect value falls
            // through to the English branch.
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                txtSeachDevName.Text = "ID/名称";
                lblPort.Text = "端 口:";
                lblStatus.Text = "状 态:";
                lblUser.Text = "用 户:";

                muWHLNum.Header = "WHL 号码";
                muSHLNum.Header = "SHL 号码";
                muPHLNum.Header = "PHL 号码";
                muQHLNum.Header = "QHL 号码";
                muAlarmSeeting.Header = "报警设置";
                muOutputSeeting.Header = "系统设置";
                muLogFile.Header = "日志文件";
                muPsdSet.Header = "设备密码设置";
                muDeleteDev.Header = "删除设备";
                btnOnline.ToolTip = "在线设备/所有设备";
                btnLogin.ToolTip = "登录";

            }
            else
            {
                txtSeachDevName.Text = "ID/Name";
                lblPort.Text = "Port:";
                lblStatus.Text = "Status:";
                lblUser.Text = "User:";

                muWHLNum.Header = "WHL Number";
                muSHLNum.Header = "SHL Number";
                muPHLNum.Header = "PHL Number";
                muQHLNum.Header = "QHL Number";
                muAlarmSeeting.Header = "Alarm Setting";
                muOutputSeeting.Header = "System Setting";
                muLogFile.Header = "Log File";
                muPsdSet.Header = "Device Password Setting";
                muDeleteDev.Header = "Delete Device";
                btnOnline.ToolTip = "Online/All Devices";
                btnLogin.ToolTip = "Login";

            }
        }


        #region 系统托盘相关操作
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // A secondary window tracked in CurrentWnd is closed together with the main window;
            // the type check skips the case where CurrentWnd is this window, which is already
            // closing.
            if (CurrentWnd != null && !(CurrentWnd is MainWindow))
            {
                CurrentWnd.Close();
            }
            // The tray icon and its blinking go with the window, so no stale icon stays behind.
            tmrIcon.Stop();
            notifyIcon.Dispose();
        }

        #region 窗口大小调整
        private void InitChangeWndSize()
        {
            // Eight edge and corner elements become resize handles; the resizer's size event then
            // passes the new width on to the devices.
            WindowResizer rs = new WindowResizer(this);

            rs.addResizerUp(rectTop);

            rs.addResizerDown(rectBottom);

            rs.addResizerLeft(rectLeft);

            rs.addResizerRight(rectRight);

            rs.addResizerLeftUp(leftUp);

            rs.addResizerRightUp(rightUp);

            rs.addResizerLeftDown(leftDown);

            rs.addResizerRightDown(rightDown);

            rs.OnSizeChange += rs_OnSizeChange;

        }

        /// <summary>
        /// Copies the window width into CtrlWidth for each item of DevicesCollection, the full
        /// list, regardless of which collection lstDev currently shows.
        /// </summary>
        private void rs_OnSizeChange(object sender, EventArgs e)
        {
            foreach (var item in BusinessLogic.GetInstance().DevicesCollection)
            {
                item.CtrlWidth = this.Width;
            }

        }
        #endregion

        private void CloseBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The window closes only on Yes, and MainWindow_Closing then does the tray cleanup;
            // unlike the tray Exit item, this path does not call CloseConnect.
            if (System.Windows.MessageBox.Show(LoginWnd.LanguageSelect == emLanguage.Chinese ? "确认退出？" : "Confirm Exit?",
                LoginWnd.LanguageSelect == emLanguage.Chinese ? "提示" : "Tip",
                System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        private void MinBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Minimizing hides the window into the tray instead of using the window state; this
            // handler is the one shown place that sets the tray icon visible.
            notifyIcon.Visible = true;
            this.Visibility = System.Windows.Visibility.Hidden;
        }

        private void TitleGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove needs the left button held, so the window is moved only while it is
                // pressed.
                DragMove();
            }
        }

        private void InitNotifyIcon()
        {

            // BalloonTipText, the balloon and the hover text are set in Chinese whatever language
            // is selected.
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.BalloonTipText = "后台运行中...";
            notifyIcon.ShowBalloonTip(2000);
            notifyIcon.Text = "后台运行中...";
            // Both icon files are read from Res under the application base directory during
            // construction, so the constructor fails if either file is missing.
            Icons[0] = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/LOGO.ico");
            Icons[1] = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Blank.ico");
            // 500 ms per swap gives one full blink cycle per second: logo for half a second, blank
            // for half a second.
            tmrIcon.Interval = 500;
            tmrIcon.Elapsed += tmrIcon_Elapsed;

            // The first tray icon is the executable's associated icon rather than Icons[0]; Show
            // later replaces it with Icons[0].
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            System.Windows.Forms.MenuItem itemOpen = new System.Windows.Forms.MenuItem("Open");
            itemOpen.Click += new EventHandler(Show);
            System.Windows.Forms.MenuItem itemClose = new System.Windows.Forms.MenuItem("Exit");
            itemClose.Click += new EventHandler(Close);
            System.Windows.Forms.MenuItem[] children = new System.Windows.Forms.MenuItem[] { itemOpen, itemClose };

            // Open calls Show; Exit calls the Close(object, EventArgs) overload, which closes the
            // server connection before closing the window.
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(children);
            notifyIcon.MouseDoubleClick += (object o, System.Windows.Forms.MouseEventArgs e) =>
            {
                // Only a left-button double-click restores the window; other buttons are ignored.
                if (e.Button == MouseButtons.Left)
                    Show(o, e);
            };
        }

        //系统托盘闪烁
        private void tmrIcon_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Toggles between 0 and 1: starting from 0, after three ticks (1.5 s) the index is 1
            // and the blank icon shows.
            CurrIndex = CurrIndex == 0 ? 1 : 0;
            notifyIcon.Icon = Icons[CurrIndex];
        }
        /// <summary>
        /// Show does not reset this index, so a restarted blink carries on from the value the last
        /// tick left.
        /// </summary>
        private int CurrIndex = 0;
        private void Show(object sender, EventArgs e)
        {
            // Stopping the timer and then setting Icons[0] makes the tray settle on the logo even
            // if the last tick showed the blank icon.
            tmrIcon.Stop();
            notifyIcon.Icon = Icons[0];
            this.Visibility = System.Windows.Visibility.Visible;
            // Puts back the taskbar entry that Hide clears.
            ShowInTaskbar = true;
            this.Activate();
        }

        private void Hide(object sender, EventArgs e)
        {
            // Unlike MinBtn_MouseUp, this also removes the taskbar entry and does not change the
            // tray icon's visibility.
            ShowInTaskbar = false;
            this.Visibility = System.Windows.Visibility.Hidden;

        }

        private void SmallIconBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each click opens a new LoginWnd and leaves this window open.
            LoginWnd wnd = new LoginWnd();
            wnd.Show();
        }

        #region ON/OFF Sound

        /// <summary>
        /// 播放设备上线和离线的声音
        /// </summary>
        /// <param name="nType">1代表上线声音，2代表离线声音，3代表报警声音</param>
        public void PlayDevOnSound(int nType,string strDevId)
        {
            // nType 1, 2 and 3 choose the online, offline and alarm sound; any other value does
            // nothing. Sound plays only while btnSound.IsOpenSound is set, but the tray text and
            // blinking happen either way, and Stop before Play makes a repeated event start the
            // sound again.
            if (nType==1)
            {
                if (btnSound.IsOpenSound)
                {
                    SoundPlay.Stop();
                    SoundPlay.Play();
                    
                }
                notifyIcon.Text = "Online " + strDevId; 
                // The blinking goes on until Show stops it, so every event leaves the tray
                // flashing until the user reopens the window.
                tmrIcon.Start();
            }
            else if (nType==2)
            {
                if (btnSound.IsOpenSound)
                {
                    SoundPlayMess.Stop();
                    SoundPlayMess.Play();
                    
                }
                notifyIcon.Text = "Offline " + strDevId;
                tmrIcon.Start();
            }
            else if (nType == 3)
            {
                if (btnSound.IsOpenSound)
                {
                    SoundPlayAlarm.Stop();
                    SoundPlayAlarm.Play();
                    
                }
                notifyIcon.Text = "Alarm " + strDevId;
                tmrIcon.Start();
            }
        }
        #endregion

        private void SmallIconSoundBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Flips the flag that PlayDevOnSound reads before playing any sound.
            btnSound.IsOpenSound = !btnSound.IsOpenSound;
        }

        //切换显示在线设备和所有设备
        private void SmallIconONBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Compares the collection references: from the online list it goes back to all
            // devices; from the full list or from search results it goes to the online list.
            if (lstDev.ItemsSource == BusinessLogic.GetInstance().OnLineDevicesCollection)
            {
                lstDev.ItemsSource = BusinessLogic.GetInstance().DevicesCollection;
            }
            else
            {
                lstDev.ItemsSource = BusinessLogic.GetInstance().OnLineDevicesCollection;
            }
        }

        private void Close(object sender, EventArgs e)
        {
            // Tray Exit ends the server connection first; this.Close then raises
            // MainWindow_Closing for the tray cleanup.
            BusinessLogic.GetInstance().CloseConnect();
            this.Close();
        }

        #endregion

        #region 设置服务器对应信息

        /// <summary>
        /// 设置用户信息
        /// </summary>
        /// <param name="strUser">用户</param>
        /// <param name="strState">状态</param>
        /// <param name="strIP">IP</param>
        /// <param name="strPort">端口</param>
        public void SetServerInfo(string strUser,string strState,string strIP,string strPort)
        {
            // Dispatcher.Invoke runs the delegate on the UI thread and blocks the caller until it
            // finishes, so this can be called from a network thread.
            Action dele = new Action(delegate()
            {
                // The literal string "null" marks a session with no user: the bars turn grey and
                // the reconnect menu appears, while the user, IP and port texts keep their last
                // values. The state text is updated in both branches.
                if (strUser == "null")
                {
                    TitleGrid.Background = System.Windows.Media.Brushes.Gray;
                    BottomGrid.Background = System.Windows.Media.Brushes.Gray;
                    TitleGrid.ContextMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    TitleGrid.Background = new SolidColorBrush(Color.FromArgb(255, 43, 86, 126));
                    BottomGrid.Background = new SolidColorBrush(Color.FromArgb(255, 43, 86, 126));
                    txtUser.Text = strUser;
                    txtIP.Text = strIP;
                    txtPort.Text = strPort;
                }                
                txtState.Text = strState;
                      
            });
            this.Dispatcher.Invoke(dele);
        }

        #endregion

        #region 在listbox中双击item打开窗口

        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Climbs the visual tree until the exact type T is found. A subclass of T does not
            // match, and the result is null when the root is passed with no match.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        //设置右击显示的菜单
        private void ListBoxItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The menu is addressed by position: items 0 to 10, with separators at 1, 5, 8 and 10,
            // so this must match the order of lstDev's context menu. Relay and two-relay devices
            // show 0, 1 and 7 to 10; temperature devices hide all eleven; any other device shows
            // all of them.
            var item = VisualUpwardSearch<System.Windows.Controls.ListBoxItem>(e.OriginalSource as DependencyObject) as System.Windows.Controls.ListBoxItem;
            if (item.Content is RelayDevice || item.Content is TwoRelayDevice)//继电器设备隐藏部分菜单
            {
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[0]).Visibility = Visibility.Visible;
                ((Separator)lstDev.ContextMenu.Items[1]).Visibility = Visibility.Visible;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[2]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[3]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[4]).Visibility = Visibility.Collapsed;
                ((Separator)lstDev.ContextMenu.Items[5]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[6]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[7]).Visibility = Visibility.Visible;
                ((Separator)lstDev.ContextMenu.Items[8]).Visibility = Visibility.Visible;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[9]).Visibility = Visibility.Visible;
                ((Separator)lstDev.ContextMenu.Items[10]).Visibility = Visibility.Visible;
                return;
            }
            else if (item.Content is TemperDevice)//温度设备隐藏大部分菜单
            {
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[0]).Visibility = Visibility.Collapsed;
                ((Separator)lstDev.ContextMenu.Items[1]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[2]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[3]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[4]).Visibility = Visibility.Collapsed;
                ((Separator)lstDev.ContextMenu.Items[5]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[6]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[7]).Visibility = Visibility.Collapsed;
                ((Separator)lstDev.ContextMenu.Items[8]).Visibility = Visibility.Collapsed;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[9]).Visibility = Visibility.Collapsed;
                ((Separator)lstDev.ContextMenu.Items[10]).Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[0]).Visibility = Visibility.Visible;
                ((Separator)lstDev.ContextMenu.Items[1]).Visibility = Visibility.Visible;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[2]).Visibility = Visibility.Visible;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[3]).Visibility = Visibility.Visible;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[4]).Visibility = Visibility.Visible;
                ((Separator)lstDev.ContextMenu.Items[5]).Visibility = Visibility.Visible;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[6]).Visibility = Visibility.Visible;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[7]).Visibility = Visibility.Visible;
                ((Separator)lstDev.ContextMenu.Items[8]).Visibility = Visibility.Visible;
                ((System.Windows.Controls.MenuItem)lstDev.ContextMenu.Items[9]).Visibility = Visibility.Visible;
                ((Separator)lstDev.ContextMenu.Items[10]).Visibility = Visibility.Visible;
                return;
            }
        }

        //双击打开设备对应的窗口
        private void lstDev_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click whose source is the ScrollViewer, the list area around the items, is
            // ignored. Device types that none of the branches below match open nothing.
            if (e.OriginalSource.GetType() != typeof(ScrollViewer))
            {
                Device dev = (Device)lstDev.SelectedItem;

                #region 筛选操作
                if (dev is GSMDevice)
                {
                    // Each device window is modal, so the list cannot be used until it closes.
                    GSM_Key wnd = new GSM_Key(dev);
                    wnd.ShowDialog();
                }
                else if (dev is RelayDevice)
                {
                    RelayWnd wnd = new RelayWnd(dev);
                    wnd.ShowDialog();
                }
                else if (dev is TwoRelayDevice)
                {
                    TwoRelayWnd wnd = new TwoRelayWnd(dev);
                    wnd.ShowDialog();
                }
                else if (dev is TemperDevice)//温度传感器
                {
                    TmperShowWnd wnd = new TmperShowWnd(dev);
                    wnd.ShowDialog();
                }
                #endregion
            }
        }

        #endregion

        /// <summary>
        /// 点击设定WHL电话号码
        /// </summary>
        private void muWHLNum_Click(object sender, RoutedEventArgs e)
        {
            // Each settings handler follows this gate: an offline device ("OFF") gets a localized
            // refusal; a device with no stored password gets PsdSettingWnd first, and only an
            // explicit false from it cancels.
            Device dev = (Device)lstDev.SelectedItem;
            if (dev.strStatus == "OFF")
            {
                string strInfo = string.Empty;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strInfo = "设备不在线，不能操作！";
                }
                else
                {
                    strInfo = "Device is offline, cann't be operated!";
                }
                System.Windows.MessageBox.Show(strInfo);
                return;
            }

            if (string.IsNullOrEmpty(dev.strPsd))
            {
                PsdSettingWnd psd = new PsdSettingWnd(dev);
                bool? isOK = psd.ShowDialog();
                if (isOK == false)
                {
                    return;
                }
            }

            // Reached when the device is online and either already had a password or the password
            // dialog did not return false.
            WHLSettingWnd wnd = new WHLSettingWnd(dev);
            wnd.ShowDialog();
        }

        /// <summary>
        /// 点击设定SHL电话号码
        /// </summary>
        private void muSHLNum_Click(object sender, RoutedEventArgs e)
        {
            // Same offline and password gate as muWHLNum_Click, followed by the SHL dialog.
            Device dev = (Device)lstDev.SelectedItem;
            if (dev.strStatus == "OFF")
            {
                string strInfo = string.Empty;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strInfo = "设备不在线，不能操作！";
                }
                else
                {
                    strInfo = "Device is offline, cann't be operated!";
                }
                System.Windows.MessageBox.Show(strInfo);
                return;
            }

            if (string.IsNullOrEmpty(dev.strPsd))
            {
                PsdSettingWnd psd = new PsdSettingWnd(dev);
                bool? isOK = psd.ShowDialog();
                if (isOK == false)
                {
                    return;
                }
            }

            SHLSettingWnd wnd = new SHLSettingWnd(dev);
            wnd.ShowDialog();
        }

        /// <summary>
        /// 点击设定PHL电话号码
        /// </summary>
        private void muPHLNum_Click(object sender, RoutedEventArgs e)
        {
            // Same offline and password gate as muWHLNum_Click, followed by the PHL dialog.
            Device dev = (Device)lstDev.SelectedItem;
            if (dev.strStatus == "OFF")
            {
                string strInfo = string.Empty;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strInfo = "设备不在线，不能操作！";
                }
                else
                {
                    strInfo = "Device is offline, cann't be operated!";
                }
                System.Windows.MessageBox.Show(strInfo);
                return;
            }

            if (string.IsNullOrEmpty(dev.strPsd))
            {
                PsdSettingWnd psd = new PsdSettingWnd(dev);
                bool? isOK = psd.ShowDialog();
                if (isOK == false)
                {
                    return;
                }
            }

            PHLSettingWnd wnd = new PHLSettingWnd(dev);
            wnd.ShowDialog();
        }

        /// <summary>
        /// 点击设定QHL电话号码
        /// </summary>
        private void muQHLNum_Click(object sender, RoutedEventArgs e)
        {
            // Same offline and password gate as muWHLNum_Click, followed by the QHL dialog.
            Device dev = (Device)lstDev.SelectedItem;
            if (dev.strStatus == "OFF")
            {
                string strInfo = string.Empty;
                if(LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strInfo = "设备不在线，不能操作！";
                }
                else
                {
                    strInfo = "Device is offline, cann't be operated!";
                }
                System.Windows.MessageBox.Show(strInfo);
                return;
            }

            if (string.IsNullOrEmpty(dev.strPsd))
            {
                PsdSettingWnd psd = new PsdSettingWnd(dev);
                bool? isOK = psd.ShowDialog();
                if (isOK == false)
                {
                    return;
                }
            }

            QHLSettingWnd wnd = new QHLSettingWnd(dev);
            wnd.ShowDialog();
        }

        /// <summary>
        /// 报警设置，包括输入IO口的报警设置等
        /// </summary>
        private void muAlarmSeeting_Click(object sender, RoutedEventArgs e)
        {
            // Same offline and password gate, followed by the alarm settings dialog for any device
            // type.
            Device dev = (Device)lstDev.SelectedItem;

            if (dev.strStatus == "OFF")
            {
                string strInfo = string.Empty;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strInfo = "设备不在线，不能操作！";
                }
                else
                {
                    strInfo = "Device is offline, cann't be operated!";
                }
                System.Windows.MessageBox.Show(strInfo);
                return;
            }

            if (string.IsNullOrEmpty(dev.strPsd))
            {
                PsdSettingWnd psd = new PsdSettingWnd(dev);
                bool? isOK = psd.ShowDialog();
                if (isOK == false)
                {
                    return;
                }
            }

            AlarmSettingWnd wnd = new AlarmSettingWnd(dev);
            wnd.ShowDialog();
        }

        /// <summary>
        /// GSM设备输出设置，输出IO口时间设置，端口号设置
        /// </summary>
        private void muOutputSeeting_Click(object sender, RoutedEventArgs e)
        {
            // Same offline and password gate as the other settings handlers.
            Device dev = (Device)lstDev.SelectedItem;
            if (dev.strStatus == "OFF")
            {
                string strInfo = string.Empty;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strInfo = "设备不在线，不能操作！";
                }
                else
                {
                    strInfo = "Device is offline, cann't be operated!";
                }
                System.Windows.MessageBox.Show(strInfo);
                return;
            }

            if (string.IsNullOrEmpty(dev.strPsd))
            {
                PsdSettingWnd psd = new PsdSettingWnd(dev);
                bool? isOK = psd.ShowDialog();
                if (isOK == false)
                {
                    return;
                }
            }

            // The output dialog is chosen by device type; a TemperDevice or any other type passes
            // the gate and then opens nothing.
            if (dev is GSMDevice)
            {
                GSMOutputSettingWnd wnd = new GSMOutputSettingWnd(dev);
                wnd.ShowDialog();
            }
            else if (dev is RelayDevice)
            {
                RelayOutputSettingWnd wnd = new RelayOutputSettingWnd(dev);
                wnd.ShowDialog();
            }
            else if (dev is TwoRelayDevice)
            {
                TwoRelayOutputSettingWnd wnd = new TwoRelayOutputSettingWnd(dev);
                wnd.ShowDialog();
            }
        }

        /// <summary>
        /// 点击查看Log日志
        /// </summary>
        private void mumuLogFile_Click(object sender, RoutedEventArgs e)
        {
            // Same offline and password gate, followed by the log dialog.
            Device dev = (Device)lstDev.SelectedItem;

            if (dev.strStatus == "OFF")
            {
                string strInfo = string.Empty;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strInfo = "设备不在线，不能操作！";
                }
                else
                {
                    strInfo = "Device is offline, cann't be operated!";
                }
                System.Windows.MessageBox.Show(strInfo);
                return;
            }

            if (string.IsNullOrEmpty(dev.strPsd))
            {
                PsdSettingWnd psd = new PsdSettingWnd(dev);
                bool? isOK = psd.ShowDialog();
                if (isOK == false)
                {
                    return;
                }
            }

            LOGSettingWnd wnd = new LOGSettingWnd(dev);
            wnd.ShowDialog();
        }

        private void muPsdSet_Click(object sender, RoutedEventArgs e)
        {
            // Only the offline check applies here; the password dialog opens whether or not a
            // password is stored, and its result is not used.
            Device dev = (Device)lstDev.SelectedItem;
            if (dev.strStatus == "OFF")
            {
                string strInfo = string.Empty;
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strInfo = "设备不在线，不能操作！";
                }
                else
                {
                    strInfo = "Device is offline, cann't be operated!";
                }
                System.Windows.MessageBox.Show(strInfo);
                return;
            }

            PsdSettingWnd psd = new PsdSettingWnd(dev);
            psd.ShowDialog();
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        private void muDeleteDev_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation comes first, so cancelling returns before any collection or the server
            // is touched.
            if (System.Windows.MessageBox.Show(LoginWnd.LanguageSelect == emLanguage.Chinese ? "是否删除设备？" : "Delete this device?",
                "Tip", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            Device dev = (Device)lstDev.SelectedItem;

            // The device leaves all three collections before the server is told, so the list loses
            // it whichever collection is bound. Remove on DevicesCollection is unguarded, and the
            // other two are checked with Contains first.
            BusinessLogic.GetInstance().DevicesCollection.Remove(dev);

            if (BusinessLogic.GetInstance().OnLineDevicesCollection.Contains(dev))
            {
                BusinessLogic.GetInstance().OnLineDevicesCollection.Remove(dev);
            }

            if (BusinessLogic.GetInstance().SearchDevicesCollection.Contains(dev))
            {
                BusinessLogic.GetInstance().SearchDevicesCollection.Remove(dev);
            }

            string strInfo = "Delete this device";
            // Built by string concatenation; for device name "A1" it gives
            // {"cmd":"101","sendto":"A1","info":"Delete this device","id":1}.
            string strCmdString = "{\"cmd\":\"101\",\"sendto\":\"" + dev.strDevName
                + "\",\"info\":\"" + strInfo + "\",\"id\":1}";

            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            BusinessLogic.GetInstance().SendCmd(strCmdString);

        }

        /// <summary>
        /// 搜索设备，支持设备搜索，可查看一部分设备，支持模糊查询，会根据名称和ID号来判断
        /// </summary>
        private void btnSearch_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // An empty box restores the full list and the placeholder look; focus moves to txtTest
            // so that the next click into the box raises GotFocus and clears it again.
            if (string.IsNullOrEmpty(txtSeachDevName.Text))
            {
                lstDev.ItemsSource = BusinessLogic.GetInstance().DevicesCollection;
                txtSeachDevName.Foreground = _oldTextBrush;
                txtSeachDevName.Text = "Device ID";
                txtTest.Focus();
            }
            else
            {
                // Rebuilds the search collection on each search. The ID match is a case-sensitive
                // substring test on strDevName, and the name match ignores case by lowering both
                // sides: "ab" matches a name "LAB-1" but only IDs that contain "ab" as typed.
                BusinessLogic.GetInstance().SearchDevicesCollection.Clear();
                foreach (var item in BusinessLogic.GetInstance().DevicesCollection)
                {
                    if (item.strDevName.Contains(txtSeachDevName.Text)
                        || item.strName.ToLower().Contains(txtSeachDevName.Text.ToLower()))
                    {
                        BusinessLogic.GetInstance().SearchDevicesCollection.Add(item);
                    }
                }

                // The results stay bound until another search or the online toggle replaces
                // ItemsSource.
                lstDev.ItemsSource = BusinessLogic.GetInstance().SearchDevicesCollection;
            }

        }

        /// <summary>
        /// The placeholder's foreground, saved on the first focus and used by
        /// btnSearch_MouseLeftButtonUp to bring back the placeholder look.
        /// </summary>
        private Brush _oldTextBrush;
        #region 在搜索框中查找设备名称

        private void txtSeachDevName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Every focus clears the box, including text the user typed before. The placeholder's
            // own brush is kept from the first focus, before the box turns black.
            txtSeachDevName.Text = "";
            _oldTextBrush = _oldTextBrush ?? txtSeachDevName.Foreground;
            txtSeachDevName.Foreground = System.Windows.Media.Brushes.Black;
        }
        #endregion
    }
}
