/*
 * Shows a device password dialog that works in one of two modes, chosen once in the constructor
 * from whether the device already holds a password. With no password stored, it confirms a typed
 * six-digit password by sending a status query. With one stored, it shows that password read-only
 * and lets the user change it by sending the old, new and repeated passwords. Both requests are
 * JSON text sent through the BusinessLogic singleton after its CommuCmdType is set. The window
 * registers itself on the device and as the main window's current window, and the close handler
 * hands that role back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Client;

namespace Client
{
    public partial class PsdSettingWnd : Window
    {
        Device _CurrDev = null;

        public PsdSettingWnd(Device currDev)
        {
            InitializeComponent();

            _CurrDev = currDev;
            // Stores this window on the device so code holding the device can reach it, for
            // example to call UpdatePsd.
            _CurrDev.PsdWnd = this;

            // Marks this dialog as the main window's current window; CloseBtn_MouseLeftButtonUp
            // restores the main window itself.
            MainWindow.MainWnd.CurrentWnd = this;

            // A null or empty stored password selects confirmation mode: a shorter window with an
            // editable field and the confirm button shown.
            if (string.IsNullOrEmpty(_CurrDev.strPsd))
            {
                Height = 250;
                lblPsdTitle.Text = "Password Confirmation";
                btnConfirmPsd.Visibility = Visibility.Visible;
                txtPsdNum.IsReadOnly = false;
            }
            else
            {
                // A stored password selects setting mode: the taller window makes room for the
                // change-password fields, and the shown password cannot be edited.
                Height = 447;
                lblPsdTitle.Text = "Password Setting";
                btnConfirmPsd.Visibility = Visibility.Collapsed;
                txtPsdNum.IsReadOnly = true;
            }
            // Assigning the text raises txtPsdNum_TextChanged, which writes the same value back to
            // strPsd.
            txtPsdNum.Text = _CurrDev.strPsd;

            // This runs last, so its title text replaces the one chosen above, in the same form.
            LanguageChange();
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        private void LanguageChange()
        {
            // Chinese gets the Chinese texts, and any other language value falls through to
            // English. The title depends on IsReadOnly, so the mode must already be set when this
            // runs.
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                lblPsdTitle.Text = txtPsdNum.IsReadOnly ? "密码设置" : "密码确认";
                lblPsd.Text = "密  码：";
                lblPsd1.Text = "密  码：";
                lblDevPsd.Text = "设备密码";
                grpUnitPsd.Header = "设备密码";
                grpUnitPsd1.Header = "设备密码";

                btnConfirmPsd.ContentStr = "确认密码";
                lblNewPsd.Text = "新密码：";
                lblCfmPsd.Text = "确认密码：";
                btnSetPassword.ContentStr = "设置密码";
            }
            else
            {
                lblPsdTitle.Text = txtPsdNum.IsReadOnly ? "Password Setting" : "Password Confirmation";
                lblPsd.Text = "Password:";
                lblPsd1.Text = "Password:";
                lblDevPsd.Text = "Device Password";
                grpUnitPsd.Header = "Unit Password";
                grpUnitPsd1.Header = "Unit Password";

                btnConfirmPsd.ContentStr = "Confirm";
                lblNewPsd.Text = "New Password:";
                lblCfmPsd.Text = "Confirm Password";
                btnSetPassword.ContentStr = "Set Unit Password";
            }
        }

        /// <summary>
        /// 响应鼠标事件
        /// </summary>
        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Drag the window
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove may only be called while the left button is down, which the check above
                // ensures.
                this.DragMove();
            }
        }

        /// <summary>
        /// CloseBtn_MouseLeftButtonUp
        /// </summary>
        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.MainWnd.CurrentWnd = MainWindow.MainWnd;

            // Clears the pending command type so that no request from this dialog stays marked
            // after it closes.
            BusinessLogic.GetInstance().CommuCmdType = CmdType.None;
            Close();
        }
         
        /// <summary>
        /// btnSetPassword_MouseLeftButtonUp
        /// </summary>
        private void btnSetPassword_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The parse results are discarded. The calls only reject text that is not an
                // integer, including empty text, by throwing into the catch below.
                int.Parse(txtOldPsd.Text);
                int.Parse(txtNewPsd.Text);
                int.Parse(txtCfmPsd.Text);
                // A successful parse is not enough: "12345" parses but has five characters and is
                // rejected.
                if (txtOldPsd.Text.Length != 6 || txtNewPsd.Text.Length != 6 || txtCfmPsd.Text.Length != 6)
                {
                    MessageBox.Show("Please input 6 digital number");
                    return;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Please input 6 digital number");
                return;
            }

            if (txtNewPsd.Text == txtCfmPsd.Text)
            {
                // Example: old 111111 and new 222222 give "#PWD111111#CAP222222#CAP222222".
                string str = "#PWD" + txtOldPsd.Text + "#CAP" + txtNewPsd.Text + "#CAP" + txtCfmPsd.Text;
                // The JSON is built by concatenation, with command 101 addressed by device name
                // and a fixed id of 1.
                string strCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + str + "\",\"id\":1}";

                // The command type is set before SendCmd, in the same order as in
                // btnConfirmPsd_MouseLeftButtonUp.
                BusinessLogic.GetInstance().CommuCmdType = CmdType.SetPsd;
                BusinessLogic.GetInstance().SendCmd(strCmd);
            }
            else
            {
                // On a mismatch nothing is sent and the command type is left as it was.
                MessageBox.Show("New password is not same with confirm password！");
            }
        }

        /// <summary>
        /// txtPsdNum_TextChanged
        /// </summary>
        private void txtPsdNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The guard skips the write-back while no device is held, as when text changes before
            // the constructor assigns _CurrDev.
            if (_CurrDev != null)
            {
                _CurrDev.strPsd = txtPsdNum.Text;
            }
        }

        /// <summary>
        /// btnConfirmPsd_MouseLeftButtonUp
        /// </summary>
        private void btnConfirmPsd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Applies the same six-digit check as the password change, here on the single
                // field.
                int.Parse(txtPsdNum.Text);
                if (txtPsdNum.Text.Length != 6)
                {
                    MessageBox.Show("Please input 6 digital number");
                    return;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Please input 6 digital number");
                return;
            }

            // Example: 123456 gives "#PWD123456#STATUS?", sent inside the same JSON wrapper as the
            // set command.
            string str = "#PWD" + txtPsdNum.Text + "#STATUS?";
            string strCmd = "{\"cmd\":\"101\",\"sendto\":\"" + _CurrDev.strDevName + "\",\"info\":\"" + str + "\",\"id\":1}";

            BusinessLogic.GetInstance().CommuCmdType = CmdType.TestPsd;
            BusinessLogic.GetInstance().SendCmd(strCmd);
            // Disabled after sending so that further clicks cannot resend the query.
            btnConfirmPsd.IsEnabled = false;

        }

        /// <summary>
        /// Update Unit Password
        /// </summary>
        public void UpdatePsd()
        {
            // Setting this text already updates strPsd through txtPsdNum_TextChanged; the next
            // line writes the same value directly.
            txtPsdNum.Text = txtNewPsd.Text;
            _CurrDev.strPsd = txtNewPsd.Text;
        }
    }
}
