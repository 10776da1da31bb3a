/*
 * Drives the control window for a two-output relay device, mirroring each output's on/off state in
 * a toggle light and sending user commands to the device. The constructor binds the window to the
 * device, registers it as the device's ControlWnd and as the main window's CurrentWnd, and
 * subscribes to the device's output-change event. Each action builds a password-prefixed command,
 * wraps it in a JSON message addressed to the device name and sends it through the BusinessLogic
 * singleton.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MySql.Data.MySqlClient;
using App_S332;

namespace Client
{
    public partial class TwoRelayWnd : Window
    {
        /// <summary>
        /// Holds the last JSON message sent; each command handler overwrites it.
        /// </summary>
        string strSendCmd = string.Empty;
        TwoRelayDevice _CurrDev;
        public TwoRelayWnd(Device dev)
        {
            InitializeComponent();
            // dev must be a TwoRelayDevice; otherwise the as-cast yields null and the next line
            // throws.
            _CurrDev = dev as TwoRelayDevice;
            _CurrDev.ControlWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;
            this.LayoutRoot.DataContext = _CurrDev;

            _CurrDev.OnOutChange += new EventHandler(TwoRelayWnd_OnOutChange);
            this.Closing += new System.ComponentModel.CancelEventHandler(TwoRelayWnd_Closing);

            // Runs the handler once directly so the lights match the device's current strOut
            // before any change event arrives.
            TwoRelayWnd_OnOutChange(null, null);

            LanguageChange();

            // The collection is its own lock object, so WPF locks on it while reading; code that
            // changes it off the UI thread must lock the same object.
            BindingOperations.EnableCollectionSynchronization(_CurrDev.CommunicateCollection, _CurrDev.CommunicateCollection);
            lstCommunicate.ItemsSource = _CurrDev.CommunicateCollection;
        }

        private void LanguageChange()
        {
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                lblDeviceStatus.Text = "设备状态";
                lblDeviceStatus1.Text = "设备状态";
                lblOutput.Text = "输  出：";
                lblOutput1.Text = "输  出：";
                txtOut1Name.Text = "输  出1";
                txtOut1Name1.Text = "输  出1";

                txtOut2Name.Text = "输  出2";
                txtOut2Name1.Text = "输  出2";

                lblS.Text = "秒";
                lblS1.Text = "秒";

                btnOutput1Start.ContentStr = "开 始";
                btnOutput2Start.ContentStr = "开 始";

            }
            else
            {
                lblDeviceStatus.Text = "Device Status";
                lblDeviceStatus1.Text = "Device Status";
                lblOutput.Text = "OUTPUT:";
                lblOutput1.Text = "OUTPUT:";
                txtOut1Name.Text = "Out1";
                txtOut1Name1.Text = "Out1";

                txtOut2Name.Text = "Out2";
                txtOut2Name1.Text = "Out2";

                lblS.Text = "S";
                lblS1.Text = "S";

                btnOutput1Start.ContentStr = "Start";
                btnOutput2Start.ContentStr = "Start";
            }
        }

        private void TwoRelayWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A fresh delegate still unsubscribes, because delegate equality compares target and
            // method. Without this the device would keep calling into the closed window.
            _CurrDev.OnOutChange -= new EventHandler(TwoRelayWnd_OnOutChange);
        }

        private void TwoRelayWnd_OnOutChange(object sender, EventArgs e)
        {
            // strOut needs at least two characters: the first is output 1 and the second is output
            // 2, and only "1" counts as on. Dispatcher.Invoke runs the update on the UI thread and
            // waits for it, so the event may be raised from any thread.
            Action a = () =>
            {
                //输出指示灯状态
                if (_CurrDev.strOut.Substring(0, 1) == "1")
                {
                    OnOffButtonType1Controler1.onTag = true;
                }
                else
                {
                    OnOffButtonType1Controler1.onTag = false;
                }

                if (_CurrDev.strOut.Substring(1, 1) == "1")
                {
                    OnOffButtonType1Controler2.onTag = true;
                }
                else
                {
                    OnOffButtonType1Controler2.onTag = false;
                }
            };

            Dispatcher.Invoke(a);
        }

        /// <summary>
        /// Dragging the title area with the left button held moves the borderless window.
        /// </summary>
        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only this close path hands CurrentWnd back and resets CommuCmdType; the Closing
            // handler only unsubscribes.
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            this.Close();
        }

        /// <summary>
        /// Unlike the change handler, any character other than "0" counts as on, so "10" lights
        /// output 1 and clears output 2.
        /// </summary>
        public void SetLight(string strOut)
        {
            OnOffButtonType1Controler1.onTag = strOut.Substring(0, 1) == "0" ? false : true;
            OnOffButtonType1Controler2.onTag = strOut.Substring(1, 1) == "0" ? false : true;
        }

        /// <summary>
        /// The light is flipped before the command is sent, based on its current state. For
        /// example, with strPsd "p" and the light off, info is "#PWDp#OUT1=ON".
        /// </summary>
        private void onOffCtrl1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCmd = "#PWD" + _CurrDev.strPsd + "#OUT1=";

            if (OnOffButtonType1Controler1.onTag)
            {
                OnOffButtonType1Controler1.onTag = false;
                strCmd += "OFF";
            }
            else
            {
                OnOffButtonType1Controler1.onTag = true;
                strCmd += "ON";
            }

            // The message looks like {"cmd":"101","sendto":<device name>,"info":<command>,"id":1},
            // built by plain concatenation.
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strCmd + "\",\"id\":1}";
            // The command type is recorded before SendCmd is called.
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            // This disables both start buttons and both toggles; nothing in this window calls
            // EnableButton(true).
            EnableButton(false);

        }

        private void onOffCtrl2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCmd = "#PWD" + _CurrDev.strPsd + "#OUT2=";

            if (OnOffButtonType1Controler2.onTag)
            {
                OnOffButtonType1Controler2.onTag = false;
                strCmd += "OFF";
            }
            else
            {
                OnOffButtonType1Controler2.onTag = true;
                strCmd += "ON";
            }

            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strCmd + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            EnableButton(false);
        }

        private void btnOutput1Start_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The duration is appended exactly as typed, so "5" gives "#PWDp#RLY1=5" for strPsd
            // "p"; the label beside the box shows seconds.
            string strCmd = "#PWD" + _CurrDev.strPsd + "#RLY1=" + txtOutput1Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strCmd + "\",\"id\":1}";

            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            EnableButton(false);
        }

        private void btnOutput2Start_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCmd = "#PWD" + _CurrDev.strPsd + "#RLY2=" + txtOutput2Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strCmd + "\",\"id\":1}";

            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
            EnableButton(false);
        }

        /// <summary>
        /// Unlike the other commands, this one leaves the controls enabled.
        /// </summary>
        private void btnGPRSOFF_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCmd = "#PWD" + _CurrDev.strPsd + "#GPRS=OFF";

            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strCmd + "\",\"id\":1}";

            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
        }
        public void EnableButton(bool bEnable)
        {
            Action a = () =>
            {
                btnOutput1Start.IsEnabled = bEnable;
                btnOutput2Start.IsEnabled = bEnable;
                OnOffButtonType1Controler1.IsEnabled = bEnable;
                OnOffButtonType1Controler2.IsEnabled = bEnable;
            };

            // Marshals to the UI thread, so outside code on any thread can re-enable the controls.
            Dispatcher.Invoke(a);
        }
    }
}
