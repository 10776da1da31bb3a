/*
 * A WPF window that shows and drives one device with two outputs and two inputs. The constructor
 * binds the window to the device and subscribes to its output and alarm events. It then paints the
 * current state, sets the language texts, and lets custom port names from a per-user, per-device
 * XML file override those texts. Each click handler builds a "#PWD<password>#..." text and wraps
 * it in a JSON message with cmd 101. It sets CommuCmdType to IsSetSuccess and sends the message
 * through the BusinessLogic singleton. Closing the window removes the event subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.IO;

using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Threading;

namespace Client
{
    public partial class GSM_Key : Window
    {
        /// <summary>
        /// Device cast from the constructor argument. It is the layout's DataContext and the source
        /// of strOut, strAlarm, strPsd and strDevName.
        /// </summary>
        private GSMDevice _CurrDev;

        public Thread tdCheckData = null;
        private Thread _tdMessThread = null;
        /// <summary>
        /// Holds the last JSON command built by any send handler; each click overwrites it.
        /// </summary>
        private string strSendCmd = string.Empty;

        public GSM_Key(Device dev)
        {
            InitializeComponent();
            // The window registers itself as both the device's control window and the main
            // window's current window before any state is painted.
            dev.ControlWnd = this;
            MainWindow.MainWnd.CurrentWnd = this;
            _CurrDev = (GSMDevice)dev;
            LayoutRoot.DataContext = _CurrDev;
            _CurrDev.OnOutChange += new EventHandler(GSM_Key_OnOutChange);
            _CurrDev.OnAlarmChange += new EventHandler(_CurrDev_OnAlarmChange);
            // Both handlers are called directly with null arguments, which they ignore, so the
            // toggles and input indicators match the device as soon as the window opens.
            GSM_Key_OnOutChange(null, null);
            _CurrDev_OnAlarmChange(null, null);
            this.Closing += new System.ComponentModel.CancelEventHandler(GSM_Key_Closing);
            //载入语言
            LanguageChange();
            // 载入输出输入口名称（在语言文字之后，自定义名称才不会被覆盖）
            InitOutInPutName();
            // The collection itself serves as the lock object, so code on other threads that locks
            // it can add entries while lstCommunicate displays them.
            BindingOperations.EnableCollectionSynchronization(_CurrDev.CommunicateCollection, _CurrDev.CommunicateCollection);
            lstCommunicate.ItemsSource = _CurrDev.CommunicateCollection;
        }

        /// <summary>
        /// Sets the default text of each label in both of its copies (names with and without the
        /// trailing "1"), and of both Start buttons.
        /// </summary>
        private void LanguageChange()
        { 
            // Any LanguageSelect other than Chinese gives the English texts.
            if(LoginWnd.LanguageSelect==emLanguage.Chinese)
            {
                lblOutput.Text = "输  出";
                lblOutput1.Text = "输  出";
                lblS.Text = "秒";
                lblS1.Text = "秒";
                txtOut1Name.Text = "输出1";
                txtOut1Name1.Text = "输出1";
                txtOut2Name.Text = "输出2";
                txtOut2Name1.Text = "输出2";

                this.btnOutput1Start.ContentStr = "开 始";
                this.btnOutput2Start.ContentStr = "开 始";

                lblInput.Text = "输  入";
                lblInput1.Text = "输  入";
                txtIn1Name.Text = "输入1";
                txtIn1Name1.Text = "输入1";

                txtIn2Name.Text = "输入2";
                txtIn2Name1.Text = "输入2";

                lblDeviceStatus.Text = "设备状态";
                lblDeviceStatus1.Text = "设备状态";

            }
            else
            {
                lblOutput.Text = "Output";
                lblOutput1.Text = "Output";
                lblS.Text = "S";
                lblS1.Text = "S";

                txtOut1Name.Text ="Out1";
                txtOut1Name1.Text = "Out1";
                txtOut2Name.Text ="Out2";
                txtOut2Name1.Text = "Out2";
                this.btnOutput1Start.ContentStr = "Start";
                this.btnOutput2Start.ContentStr = "Start";

                lblInput.Text = "Input";
                lblInput1.Text = "Input";
                txtIn1Name.Text = "Input1";
                txtIn1Name1.Text = "Input1";

                txtIn2Name.Text = "Input2";
                txtIn2Name1.Text = "Input2";

                lblDeviceStatus.Text ="Device Status";
                lblDeviceStatus1.Text = "Device Status";
            }
        }
        private void InitOutInPutName()
        {
            string strPath = AppDomain.CurrentDomain.BaseDirectory + "\\" + BusinessLogic.GetInstance().UserName + "\\" + this._CurrDev.strDevName +"\\SystemInfo.xml";
            if (File.Exists(strPath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs or entities that the file references are not
                // fetched during Load.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(strPath);
                XmlElement root = xmlDoc.DocumentElement;
                string Output1 = root.GetElementsByTagName("Output1")[0].InnerText;
                // The match ignores case. Any spelling of the default name, such as "Out1", shows
                // "OUT1" and hides txtOut1Name1. A custom name such as "Pump" is shown as given
                // and makes txtOut1Name1 visible.
                if (Output1.ToLower() == "out1")
                {
                    this.txtOut1Name.Text = "OUT1";
                    txtOut1Name1.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.txtOut1Name.Text = Output1;
                    txtOut1Name1.Visibility = System.Windows.Visibility.Visible;
                }
                string Output2 = root.GetElementsByTagName("Output2")[0].InnerText;
                if (Output2.ToLower() == "out2")
                {
                    this.txtOut2Name.Text = "OUT2";
                    txtOut2Name1.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.txtOut2Name.Text = Output2;
                    txtOut2Name1.Visibility = System.Windows.Visibility.Visible;
                }
                // The inputs follow the same rule as the outputs, but the default is shown as
                // "Input1" or "Input2" rather than in upper case.
                string Input1 = root.GetElementsByTagName("Input1")[0].InnerText;
                if (Input1.ToLower() == "input1")
                {
                    txtIn1Name.Text = "Input1";
                    txtIn1Name1.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    txtIn1Name.Text = Input1;
                    txtIn1Name1.Visibility = System.Windows.Visibility.Visible;
                }
                string Input2 = root.GetElementsByTagName("Input2")[0].InnerText;
                if (Input2.ToLower() == "input2")
                {
                    txtIn2Name.Text = "Input2";
                    txtIn2Name1.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    txtIn2Name.Text = Input2;
                    txtIn2Name1.Visibility = System.Windows.Visibility.Visible;
                }
              

            }
        }
        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal when their
        /// target and method match, so the device no longer calls into this window.
        /// </summary>
        private void GSM_Key_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _CurrDev.OnOutChange -= new EventHandler(GSM_Key_OnOutChange);
            _CurrDev.OnAlarmChange -= new EventHandler(_CurrDev_OnAlarmChange);
            if (tdCheckData != null)
                tdCheckData.Abort();
        }

        /// <summary>
        /// Character 0 of strAlarm drives the eInput1/eInput2 pair and character 1 drives the _Copy
        /// pair. A "1" shows the first ellipse of a pair; anything else shows the second. For
        /// example, "10" shows eInput1 and eInput2_Copy.
        /// </summary>
        void _CurrDev_OnAlarmChange(object sender, EventArgs e)
        {
            if (_CurrDev.strAlarm.Substring(0, 1) == "1")
            {
                eInput1.Visibility = System.Windows.Visibility.Visible;
                eInput2.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                eInput1.Visibility = System.Windows.Visibility.Collapsed;
                eInput2.Visibility = System.Windows.Visibility.Visible;
            }
            
            if (_CurrDev.strAlarm.Substring(1, 1) == "1")
            {
                eInput1_Copy.Visibility = System.Windows.Visibility.Visible;
                eInput2_Copy.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                eInput1_Copy.Visibility = System.Windows.Visibility.Collapsed;
                eInput2_Copy.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Character 0 of strOut sets the OUT1 toggle and character 1 sets the OUT2 toggle. For
        /// example, "01" turns OUT1 off and OUT2 on.
        /// </summary>
        private void GSM_Key_OnOutChange(object sender, EventArgs e)
        {
            Action uiProgress = delegate()
            {
                if (_CurrDev.strOut.Substring(1, 1) == "1")
                {
                    OnOffButtonType1Controler2.onTag = true;
                }
                else
                {
                    OnOffButtonType1Controler2.onTag = false;
                }
                if (_CurrDev.strOut.Substring(0, 1) == "1")
                {
                    OnOffButtonType1Controler1.onTag = true;
                }
                else
                {
                    OnOffButtonType1Controler1.onTag = false;
                }
            };
            //放置到DISPATCHER中执行
            this.Dispatcher.Invoke(uiProgress, new object[] { });

        }
       
        #region button Events
        /// <summary>
        /// The window is dragged by its title grid only while the left mouse button is held down.
        /// </summary>
        private void TitleGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
           
            // Focus returns to the main window and the pending command type is reset to None
            // before Close, which then triggers GSM_Key_Closing.
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            Close();
        }

        /// <summary>
        /// Enables or disables all four output controls together through the Dispatcher, so it can
        /// be called from any thread.
        /// </summary>
        public void EnableButton(bool bEnable)
        {
            Action uiProgress = delegate()
            {
                btnOutput1Start.IsEnabled = bEnable;
                btnOutput2Start.IsEnabled = bEnable;
                OnOffButtonType1Controler1.IsEnabled = bEnable;
                OnOffButtonType1Controler2.IsEnabled = bEnable;
            };
            //放置到DISPATCHER中执行
            this.Dispatcher.Invoke(uiProgress, new object[] { });

        }
        #endregion

        #region 开出
        //OUT1
        private void onOffCtrl1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The toggle flips before the device answers, and the new state decides the command.
            // With password "1234" and OUT1 currently off, strContent becomes "#PWD1234#OUT1=ON".
            // A later OnOutChange overwrites the toggle with the state the device reports.
            EnableButton(false);
            string strContent = "#PWD" + _CurrDev.strPsd + "#OUT1=";
            if (OnOffButtonType1Controler1.onTag == true)
            {
                OnOffButtonType1Controler1.onTag = false;
                strContent += "OFF";
            }
            else
            {
                OnOffButtonType1Controler1.onTag = true;
                strContent += "ON";
            }
            // For device "d" this gives
            // {"cmd":"101","sendto":"d","info":"#PWD1234#OUT1=ON","id":1}. CommuCmdType is set
            // before SendCmd so the reply is handled as the result of a set command.
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strContent + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
        }
        //OUT2
        private void onOffCtrl2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            // Same sequence as for OUT1, but it reads and flips OnOffButtonType1Controler2 and
            // sends OUT2.
            string strContent = "#PWD" + _CurrDev.strPsd + "#OUT2=";
            if (OnOffButtonType1Controler2.onTag == true)
            {
                OnOffButtonType1Controler2.onTag = false;
                strContent += "OFF";
            }
            else
            {
                OnOffButtonType1Controler2.onTag = true;
                strContent += "ON";
            }
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strContent + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
        }
         #endregion

        #region 初始化及更新控件
       
        private void CheckDataThread()
        {
           
        }
      

       
        #endregion
        
        //输出1可设
        private void btnOutput1Start_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            // The time box text is sent exactly as typed. For example, "5" with password "1234"
            // gives "#PWD1234#RLY1=5"; the adjoining label shows the unit as seconds.
            string strContent = "#PWD" + _CurrDev.strPsd + "#RLY1=" + this.txtOutput1Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strContent + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
        }

        //输出2可设
        private void btnOutput2Start_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnableButton(false);
            // Same as the Output1 handler, but it reads txtOutput2Time and sends RLY2.
            string strContent = "#PWD" + _CurrDev.strPsd + "#RLY2=" + this.txtOutput2Time.Text;
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strContent + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
        }

        private void btnGPRSOFF_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike the output handlers, this one sends "#PWD<password>#GPRS=OFF" without
            // disabling the buttons first.
            string strContent = "#PWD" + _CurrDev.strPsd + "#GPRS=OFF";
            strSendCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + strContent + "\",\"id\":1}";
            BusinessLogic.GetInstance().CommuCmdType = CmdType.IsSetSuccess;
            BusinessLogic.GetInstance().SendCmd(strSendCmd);
        }
    }
}
