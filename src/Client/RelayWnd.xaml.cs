/*
 * Shows one relay device's seven outputs in a window and sends text commands to that device when
 * an output is toggled or started with a time. The constructor ties the window to the device: it
 * binds the layout to it, subscribes to its OnOutChange event and syncs the seven on/off controls
 * from its strOut string. Each toggle or start handler builds an "info" command, wraps it in a
 * JSON message addressed to strDevName, sets CommuCmdType on the BusinessLogic singleton, calls
 * SendCmd and then disables the output controls through EnableButton. Closing the window
 * unsubscribes from the device, and the close button resets MainWnd.CurrentWnd and CommuCmdType.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Client;

using System.Windows.Interop;
using System.ComponentModel;
namespace Client
{
    /// <summary>
    /// RelayWnd.xaml 的交互逻辑
    /// </summary>
    public partial class RelayWnd : Window
    {
        /// <summary>
        /// The device this window controls, taken from the constructor argument; its strOut,
        /// strPsd, strDevName and CommunicateCollection drive all display and command building.
        /// </summary>
        private RelayDevice   _CurrDev;
        /// <summary>
        /// Holds the last JSON message built by a handler; each handler overwrites it before
        /// passing it to SendCmd.
        /// </summary>
        private string strSendCmd=string.Empty;
        /// <summary>
        /// Registers this window with the device and the main window, then syncs the controls. The
        /// event handler is attached before RelayWnd_OnOutChange is called by hand, so a change
        /// raised after that point still reaches the window.
        /// </summary>
        public RelayWnd(Device dev)
        {
            InitializeComponent();
            // The cast throws InvalidCastException if dev is not a RelayDevice, so only relay
            // devices can open this window.
            _CurrDev = (RelayDevice)dev;
            _CurrDev.ControlWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;
            // Bindings in the XAML layout resolve against the device object itself.
            this.LayoutRoot.DataContext = _CurrDev;
            this._CurrDev.OnOutChange += new EventHandler(RelayWnd_OnOutChange);
            this.Closing += new CancelEventHandler(RelayWnd_Closing);
            // Calls the handler once with null arguments so the seven controls match the current
            // strOut before any change event arrives.
            this.RelayWnd_OnOutChange(null, null);
            this.LanguageChange();
            // Using the collection as its own lock lets WPF read it while other threads add
            // entries. This call comes before ItemsSource is assigned so the list binds to an
            // already synchronized collection.
            BindingOperations.EnableCollectionSynchronization(_CurrDev.CommunicateCollection, _CurrDev.CommunicateCollection);
            lstCommunicate.ItemsSource = _CurrDev.CommunicateCollection;
        }
        /// <summary>
        /// Any LanguageSelect other than Chinese falls through to English. Each label has a
        /// twin (for example lblOutput and lblOutput1), and both always get the same text.
        /// </summary>
        private void LanguageChange()
        {
            switch (LoginWnd.LanguageSelect)
            {

                case emLanguage.Chinese:
                    this.lblDeviceStatus.Text = "设备状态";
                    this.lblDeviceStatus1.Text = "设备状态";
                    this.lblOutput.Text = "输 出：";
                    this.lblOutput1.Text = "输 出：";
                    this.txtOut1Name.Text = "输出1";
                    this.txtOut1Name1.Text = "输出1";
                    this.txtOut2Name.Text = "输出2";
                    this.txtOut2Name1.Text = "输出2";
                    this.txtOut3Name.Text = "输出3";
                    this.txtOut3Name1.Text = "输出3";
                    this.txtOut4Name.Text = "输出4";
                    this.txtOut4Name1.Text = "输出4";
                    this.txtOut5Name.Text = "输出5";
                    this.txtOut5Name1.Text = "输出5";
                    this.txtOut6Name.Text = "输出6";
                    this.txtOut6Name1.Text = "输出6";
                    this.txtOut7Name.Text = "输出7";
                    this.txtOut7Name1.Text = "输出7";
                    this.lblS1.Text = "秒";
                    this.lblS2.Text = "秒";
                    this.lblS3.Text = "秒";
                    this.lblS4.Text = "秒";
                    this.lblS5.Text = "秒";
                    this.lblS6.Text = "秒";
                    this.lblS7.Text = "秒";
                    this.btnOutput1Start.ContentStr = "开 始";
                    this.btnOutput2Start.ContentStr = "开 始";
                    this.btnOutput3Start.ContentStr = "开 始";
                    this.btnOutput4Start.ContentStr = "开 始";
                    this.btnOutput5Start.ContentStr = "开 始";
                    this.btnOutput6Start.ContentStr = "开 始";
                    this.btnOutput7Start.ContentStr = "开 始";
                    break;
                default:
                    this.lblDeviceStatus.Text = "Device Status";
                    this.lblDeviceStatus1.Text = "Device Status";
                    this.lblOutput.Text = "OUTPUT:";
                    this.lblOutput1.Text = "OUTPUT:";
                    this.txtOut1Name.Text = "Out1";
                    this.txtOut1Name1.Text = "Out1";
                    this.txtOut2Name.Text = "Out2";
                    this.txtOut2Name1.Text = "Out2";
                    this.txtOut3Name.Text = "Out3";
                    this.txtOut3Name1.Text = "Out3";
                    this.txtOut4Name.Text = "Out4";
                    this.txtOut4Name1.Text = "Out4";
                    this.txtOut5Name.Text = "Out5";
                    this.txtOut5Name1.Text = "Out5";
                    this.txtOut6Name.Text = "Out6";
                    this.txtOut6Name1.Text = "Out6";
                    this.txtOut7Name.Text = "Out7";
                    this.txtOut7Name1.Text = "Out7";
                    this.lblS1.Text = "S";
                    this.lblS2.Text = "S";
                    this.lblS3.Text = "S";
                    this.lblS4.Text = "S";
                    this.lblS5.Text = "S";
                    this.lblS6.Text = "S";
                    this.lblS7.Text = "S";
                    this.btnOutput1Start.ContentStr = "Start";
                    this.btnOutput2Start.ContentStr = "Start";
                    this.btnOutput3Start.ContentStr = "Start";
                    this.btnOutput4Start.ContentStr = "Start";
                    this.btnOutput5Start.ContentStr = "Start";
                    this.btnOutput6Start.ContentStr = "Start";
                    this.btnOutput7Start.ContentStr = "Start";
                    break;
            }
        }
        /// <summary>
        /// Removing the handler matters because the device outlives the window. A new EventHandler
        /// over the same method and target compares equal, so this removes the delegate added in
        /// the constructor. Without it, later OnOutChange events would still run against the closed
        /// window.
        /// </summary>
        void RelayWnd_Closing(object sender, CancelEventArgs e)
        {
            this._CurrDev.OnOutChange -= new EventHandler(RelayWnd_OnOutChange);
        }
        /// <summary>
        /// Copies the first seven characters of strOut onto the seven on/off controls, one
        /// character per output. Only the character "1" turns a control on; any other character
        /// turns it off. strOut must hold at least seven characters, or Substring throws
        /// ArgumentOutOfRangeException; a null strOut throws NullReferenceException.
        /// </summary>
        void RelayWnd_OnOutChange(object sender, EventArgs e)
        {
            Action act = () =>
            {
                // Example: strOut "1020000" turns output 1 on and outputs 2 through 7 off, because
                // "2" is not "1".
                if (_CurrDev.strOut.Substring(0, 1) == "1")
                {
                    this.OnOffButtonType1Controler1.onTag = true;
                }
                else
                {
                    this.OnOffButtonType1Controler1.onTag = false;
                }
                if (_CurrDev.strOut.Substring(1, 1) == "1")
                {
                    this.OnOffButtonType1Controler2.onTag = true;
                }
                else
                {
                    this.OnOffButtonType1Controler2.onTag = false;
                }
                if (_CurrDev.strOut.Substring(2, 1) == "1")
                {
                    this.OnOffButtonType1Controler3.onTag = true;
                }
                else
                {
                    this.OnOffButtonType1Controler3.onTag = false;
                }
                if (_CurrDev.strOut.Substring(3, 1) == "1")
                {
                    this.OnOffButtonType1Controler4.onTag = true;
                }
                else
                {
                    this.OnOffButtonType1Controler4.onTag = false;
                }
                if (_CurrDev.strOut.Substring(4, 1) == "1")
                {
                    this.OnOffButtonType1Controler5.onTag = true;
                }
                else
                {
                    this.OnOffButtonType1Controler5.onTag = false;
                }
                if (_CurrDev.strOut.Substring(5, 1) == "1")
                {
                    this.OnOffButtonType1Controler6.onTag = true;
                }
                else
                {
                    this.OnOffButtonType1Controler6.onTag = false;
                }
                if (_CurrDev.strOut.Substring(6, 1) == "1")
                {
                    this.OnOffButtonType1Controler7.onTag = true;
                }
                else
                {
                    this.OnOffButtonType1Controler7.onTag = false;
                }
            };
            // The event may be raised off the UI thread. Dispatcher.Invoke runs the update on the
            // window's thread and blocks the caller until it finishes.
            this.Dispatcher.Invoke(act);
        }
        /// <summary>
        /// DragMove throws unless the left button is down, so the check keeps plain hover movement
        /// from calling it.
        /// </summary>
        private void TitleGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Hands CurrentWnd back to the main window and resets CommuCmdType to None before closing.
        /// Closing then raises Closing, which detaches the device event.
        /// </summary>
        private void CloseBtn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            this.Close();
        }
        /// <summary>
        /// Sets the seven controls from strOut directly on the calling thread, with no dispatcher.
        /// Unlike RelayWnd_OnOutChange, only "0" means off and any other character means on. With
        /// "1020000", this method turns output 3 on, where the event handler turns it off. strOut
        /// needs at least seven characters.
        /// </summary>
        public void SetLight(string strOut)
        {
            this.OnOffButtonType1Controler1.onTag = strOut.Substring(0, 1) == "0" ? false : true;
            this.OnOffButtonType1Controler2.onTag = strOut.Substring(1, 1) == "0" ? false : true;
            this.OnOffButtonType1Controler3.onTag = strOut.Substring(2, 1) == "0" ? false : true;
            this.OnOffButtonType1Controler4.onTag = strOut.Substring(3, 1) == "0" ? false : true;
            this.OnOffButtonType1Controler5.onTag = strOut.Substring(4, 1) == "0" ? false : true;
            this.OnOffButtonType1Controler6.onTag = strOut.Substring(5, 1) == "0" ? false : true;
            this.OnOffButtonType1Controler7.onTag = strOut.Substring(6, 1) == "0" ? false : true;

        }
        /// <summary>
        /// Toggles output 1. Outputs 2 to 7 follow the same steps: flip the control, build "#PWD" +
        /// strPsd + "#OUTn=ON" or "OFF", wrap it in JSON, mark the command type, send it and
        /// disable the controls.
        /// </summary>
        private void onOffCtrl1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#OUT1=";
            // The control flips before anything is sent, so it shows the requested state at once.
            // The next OnOutChange rewrites every control from the state the device reports.
            if (this.OnOffButtonType1Controler1.onTag)
            {
                this.OnOffButtonType1Controler1.onTag = false;
                userCmd += "OFF";
            }
            else
            {
                this.OnOffButtonType1Controler1.onTag = true;
                userCmd += "ON";
            }
            // With strDevName "D1", strPsd "123" and output 1 switching on, this builds
            // {"cmd":"101","sendto":"D1","info":"#PWD123#OUT1=ON","id":1}. Values are joined in as
            // plain text.
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            // CommuCmdType is set before SendCmd, so the command type is already in place when the
            // message goes out.
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            // Disables all fourteen output controls so another command cannot be issued until
            // EnableButton(true) is called.
            this.EnableButton(false);
        }

        /// <summary>
        /// Same as output 1, but uses control 2 and "#OUT2=".
        /// </summary>
        private void onOffCtrl2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#OUT2=";
            if (this.OnOffButtonType1Controler2.onTag)
            {
                this.OnOffButtonType1Controler2.onTag = false;
                userCmd += "OFF";
            }
            else
            {
                this.OnOffButtonType1Controler2.onTag = true;
                userCmd += "ON";
            }
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Same as output 1, but uses control 3 and "#OUT3=".
        /// </summary>
        private void onOffCtrl3_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#OUT3=";
            if (this.OnOffButtonType1Controler3.onTag)
            {
                this.OnOffButtonType1Controler3.onTag = false;
                userCmd += "OFF";
            }
            else
            {
                this.OnOffButtonType1Controler3.onTag = true;
                userCmd += "ON";
            }
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Same as output 1, but uses control 4 and "#OUT4=".
        /// </summary>
        private void onOffCtrl4_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#OUT4=";
            if (this.OnOffButtonType1Controler4.onTag)
            {
                this.OnOffButtonType1Controler4.onTag = false;
                userCmd += "OFF";
            }
            else
            {
                this.OnOffButtonType1Controler4.onTag = true;
                userCmd += "ON";
            }
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Same as output 1, but uses control 5 and "#OUT5=".
        /// </summary>
        private void onOffCtrl5_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#OUT5=";
            if (this.OnOffButtonType1Controler5.onTag)
            {
                this.OnOffButtonType1Controler5.onTag = false;
                userCmd += "OFF";
            }
            else
            {
                this.OnOffButtonType1Controler5.onTag = true;
                userCmd += "ON";
            }
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Same as output 1, but uses control 6 and "#OUT6=".
        /// </summary>
        private void onOffCtrl6_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#OUT6=";
            if (this.OnOffButtonType1Controler6.onTag)
            {
                this.OnOffButtonType1Controler6.onTag = false;
                userCmd += "OFF";
            }
            else
            {
                this.OnOffButtonType1Controler6.onTag = true;
                userCmd += "ON";
            }
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Same as output 1, but uses control 7 and "#OUT7=".
        /// </summary>
        private void onOffCtrl7_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#OUT7=";
            if (this.OnOffButtonType1Controler7.onTag)
            {
                this.OnOffButtonType1Controler7.onTag = false;
                userCmd += "OFF";
            }
            else
            {
                this.OnOffButtonType1Controler7.onTag = true;
                userCmd += "ON";
            }
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Sends a timed command for output 1 with the seconds typed in txtOutput1Time. It does not
        /// change any on/off control; that state only changes when the device reports it. Outputs 2
        /// to 7 repeat this with "#RLYn=" and their own time box.
        /// </summary>
        private void btnOutput1Start_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The text box value is appended exactly as typed: strPsd "123" and time "5" give
            // "#PWD123#RLY1=5", and an empty box gives "#PWD123#RLY1=".
            String userCmd = "#PWD" + _CurrDev.strPsd + "#RLY1=" + this.txtOutput1Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Timed start for output 2, using txtOutput2Time.
        /// </summary>
        private void btnOutput2Start_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#RLY2=" + this.txtOutput2Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Timed start for output 3, using txtOutput3Time.
        /// </summary>
        private void btnOutput3Start_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#RLY3=" + this.txtOutput3Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Timed start for output 4, using txtOutput4Time.
        /// </summary>
        private void btnOutput4Start_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#RLY4=" + this.txtOutput4Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Timed start for output 5, using txtOutput5Time.
        /// </summary>
        private void btnOutput5Start_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#RLY5=" + this.txtOutput5Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Timed start for output 6, using txtOutput6Time.
        /// </summary>
        private void btnOutput6Start_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#RLY6=" + this.txtOutput6Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Timed start for output 7, using txtOutput7Time.
        /// </summary>
        private void btnOutput7Start_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#RLY7=" + this.txtOutput7Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            this.EnableButton(false);
        }

        /// <summary>
        /// Sends "#PWD" + strPsd + "#GPRS=OFF" in the same JSON envelope and with the same
        /// IsSetSuccess command type as the output commands.
        /// </summary>
        private void btnGPRSOFF_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            String userCmd = "#PWD" + _CurrDev.strPsd + "#GPRS=OFF";
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName
                + "\",\"info\":\"" + userCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            // Unlike the output handlers, this one does not call EnableButton(false), so the
            // output controls stay usable after it sends.
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
        }

        /// <summary>
        /// Sets IsEnabled on the seven start buttons and the seven on/off controls together, so
        /// they are always enabled or disabled as a group. It is public so code outside this window
        /// can re-enable them.
        /// </summary>
        public void EnableButton(bool bEnable)
        {
            Action act = () =>
            {
                this.btnOutput1Start.IsEnabled = bEnable;
                this.btnOutput2Start.IsEnabled = bEnable;
                this.btnOutput3Start.IsEnabled = bEnable;
                this.btnOutput4Start.IsEnabled = bEnable;
                this.btnOutput5Start.IsEnabled = bEnable;
                this.btnOutput6Start.IsEnabled = bEnable;
                this.btnOutput7Start.IsEnabled = bEnable;
                this.OnOffButtonType1Controler1.IsEnabled = bEnable;
                this.OnOffButtonType1Controler2.IsEnabled = bEnable;
                this.OnOffButtonType1Controler3.IsEnabled = bEnable;
                this.OnOffButtonType1Controler4.IsEnabled = bEnable;
                this.OnOffButtonType1Controler5.IsEnabled = bEnable;
                this.OnOffButtonType1Controler6.IsEnabled = bEnable;
                this.OnOffButtonType1Controler7.IsEnabled = bEnable;
            };
            // Invoke makes the method safe to call from a non-UI thread; it returns only after the
            // controls have been updated.
            this.Dispatcher.Invoke(act);
        }
    }
}
