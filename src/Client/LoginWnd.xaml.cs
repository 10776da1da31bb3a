/*
 * Drives a login window that loads or creates a ServerInfo.xml file beside the executable, fills
 * the connection and credential boxes from it, and writes them back when the remember box is
 * ticked. Logging in passes the IP, port and credentials to BusinessLogic, then hides this window
 * and blocks on a modal MainWindow, closing itself when that returns. Registering reads the user
 * table, rejects a name that already exists, inserts the new row and sends three fixed bytes over
 * TCP to the login IP and port. Two fold-out panels resize the window and exclude each other, and
 * the static LanguageSelect picks Chinese or English text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using App_S332;
using System.Net.Sockets;
using System.IO;
using System.Data;
using Client.PubBLL;

namespace Client
{
    /// <summary>
    /// LoginWnd.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWnd : Window
    { 
        //Server Info
        public static string strDBIP = string.Empty;
        //SELF
        private string strCfgPath = string.Empty;
        /// <summary>
        /// Static, so every message box and label choice reads one shared value;
        /// ComboBox_SelectionChanged rewrites it, and it stays Chinese until the combo box reports
        /// another index.
        /// </summary>
        public static emLanguage LanguageSelect = emLanguage.Chinese;//default
        /// <summary>
        /// These two flags track which fold-out panel is open; each toggle handler returns early
        /// while the other flag is set, and both start false, so at most one panel is ever
        /// expanded.
        /// </summary>
        private bool bShowRegisterInfo = false;
        private bool bShowServerInfo = false;

        public LoginWnd()
        {
            // The controls must exist before ReadCfgFile writes into the text boxes, so the config
            // is read only after InitializeComponent.
            InitializeComponent();
            
            //检查配置文件
            ReadCfgFile();
        }

        /// <summary>
        /// When the file is missing it writes a default one and returns, leaving the boxes as the
        /// XAML defines them, so the written defaults appear only from the next start.
        /// </summary>
        private void ReadCfgFile()
        {
            // strCfgPath is set here first, and CreateCfgFile and chbRemember_Click both save to
            // it, so they rely on this method having run.
            strCfgPath = AppDomain.CurrentDomain.BaseDirectory + "ServerInfo.xml";
            if (!File.Exists(strCfgPath))
            {
                CreateCfgFile();
                return;
            }
            
            XmlDocument Doc = new XmlDocument();
            Doc.Load(AppDomain.CurrentDomain.BaseDirectory + "ServerInfo.xml");
            XmlElement root = Doc.DocumentElement;
            // Each lookup takes the first matching element anywhere under the root; if a tag is
            // absent the indexer yields null and reading InnerText throws, so a hand-edited file
            // lacking any of the five tags stops the window from being built.
            txtIP.Text = root.GetElementsByTagName("IP")[0].InnerText;
            txtPort.Text = root.GetElementsByTagName("Port")[0].InnerText;
            txtUserName.Text = root.GetElementsByTagName("UserName")[0].InnerText;
            txtPassword.Password = root.GetElementsByTagName("Password")[0].InnerText;

            int nLanguage = 0;
            // A non-numeric Language value leaves nLanguage at 0 and so falls back to Chinese; for
            // example "x" gives index 0, while "1" selects the second entry, which
            // ComboBox_SelectionChanged maps to English.
            int.TryParse(root.GetElementsByTagName("Language")[0].InnerText, out nLanguage);
            cmbLanguage.SelectedIndex = nLanguage;
        }

        /// <summary>
        /// Builds a Server root with IP, Port, UserName, Password and Language children holding
        /// starting values and saves it to strCfgPath; the tag names must match the ones
        /// ReadCfgFile and chbRemember_Click look up.
        /// </summary>
        private void CreateCfgFile()
        {
            XmlDocument Doc = new XmlDocument();
            Doc.CreateXmlDeclaration("1.0", "utf-8", null);
            //创建server节点
            XmlElement root = Doc.CreateElement("Server");
            Doc.AppendChild(root);
            XmlNode xn;
            //创建IP子节点
            xn = Doc.CreateNode(XmlNodeType.Element, "IP", null);
            xn.InnerText = "203.0.113.10";
            root.AppendChild(xn);

            //创建Port子节点
            xn = Doc.CreateNode(XmlNodeType.Element, "Port", null);
            xn.InnerText = "9042";
            root.AppendChild(xn);

            //创建Name子节点
            xn = Doc.CreateNode(XmlNodeType.Element, "UserName", null);
            xn.InnerText = "admin";//默认账户
            root.AppendChild(xn);

            //创建Password子节点
            xn = Doc.CreateNode(XmlNodeType.Element, "Password", null);
            xn.InnerText = "YOUR_PASSWORD";//默认账户密码
            root.AppendChild(xn);

            //创建Language子节点
            xn = Doc.CreateNode(XmlNodeType.Element, "Language", null);
            xn.InnerText = "0";//中文
            root.AppendChild(xn);

            Doc.Save(strCfgPath);
        }
        /// <summary>
        /// Runs on every click but saves only when the box ends up checked; unchecking leaves the
        /// file untouched, so values saved earlier are not removed.
        /// </summary>
        private void chbRemember_Click(object sender, RoutedEventArgs e)
        {
            if(chbRemember.IsChecked.Value ==true)
            {
                //更新配置文件
                XmlDocument Doc = new XmlDocument();
                // Reloads the existing file rather than rebuilding it, so it relies on the file
                // still being there with all five tags; the password is stored as typed.
                Doc.Load(AppDomain.CurrentDomain.BaseDirectory + "ServerInfo.xml");
                XmlElement root = Doc.DocumentElement;
                XmlNode xn = root.GetElementsByTagName("IP")[0];
                xn.InnerText = txtIP.Text;
                xn = root.GetElementsByTagName("Port")[0];
                xn.InnerText = txtPort.Text;
                xn = root.GetElementsByTagName("UserName")[0];
                xn.InnerText = txtUserName.Text;
                xn = root.GetElementsByTagName("Password")[0];
                xn.InnerText = txtPassword.Password;
                xn = root.GetElementsByTagName("Language")[0];
                // The combo box index, not a language name, is stored, matching how ReadCfgFile
                // restores it.
                xn.InnerText = cmbLanguage.SelectedIndex.ToString();
                Doc.Save(strCfgPath);
            }
        }

        private void CloseBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void TitleGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove needs the left button held down, so this check keeps plain hover moves over
            // the title grid from calling it.
            if (e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Toggles the register panel between 480 and the base 250 units of height, swapping the
        /// EOpen and EClose indicators; it does nothing while the server info panel is open.
        /// </summary>
        private void btnRegister_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (bShowServerInfo)
            {
                return;
            }
            if (!bShowRegisterInfo)
            {
                this.Height = 480;
                this.bShowRegisterInfo = true;
                this.gdRegister.Visibility = Visibility.Visible;
                this.gdNetInfo.Visibility = Visibility.Collapsed;
                this.EOpen.Visibility = System.Windows.Visibility.Visible;
                this.EClose.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.Height = 250;
                this.bShowRegisterInfo = false;
                this.gdRegister.Visibility = Visibility.Collapsed;
                this.gdNetInfo.Visibility = Visibility.Collapsed;
                this.EOpen.Visibility = System.Windows.Visibility.Collapsed;
                this.EClose.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// The same toggle for the server info panel at 380 units, using EOpen1 and EClose1; both
        /// collapse paths hide both grids, so closing either panel returns to the plain 250-unit
        /// layout.
        /// </summary>
        private void btnServerMoreInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (bShowRegisterInfo)
            {
                return;
            }
            if (!bShowServerInfo)
            {
                this.Height = 380;
                this.bShowServerInfo = true;
                this.gdRegister.Visibility = Visibility.Collapsed;
                this.gdNetInfo.Visibility = Visibility.Visible;
                this.EOpen1.Visibility = System.Windows.Visibility.Visible;
                this.EClose1.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.Height = 250;
                this.bShowServerInfo = false;
                this.gdRegister.Visibility = Visibility.Collapsed;
                this.gdNetInfo.Visibility = Visibility.Collapsed;
                this.EOpen1.Visibility = System.Windows.Visibility.Collapsed;
                this.EClose1.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Validates the form, then checks the name against every row of the user table before
        /// inserting; the MySqlClient connection is closed on the query failure, duplicate and
        /// completion paths.
        /// </summary>
        private void btnRegister_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string strMsg = string.Empty;

            // Blank means exactly empty: a name made only of spaces passes here, although the
            // duplicate check below trims it.
            if (txtNewUser.Text == "" || txtNewPsd.Text == "")
            {
                if (LanguageSelect == emLanguage.Chinese)
                {
                    strMsg = "用户名或密码不能为空，请重新输入！";
                }
                else
                {
                    strMsg = "User name and password can't be blank，Please input again!";
                }
                MessageBox.Show(strMsg);
                return;
            }
            
            // The confirm box is compared with the new password exactly, so any difference in case
            // or spacing falls through to the mismatch message at the end.
            if (txtNewPsd.Text == txtCfmPsd.Text)
            {
                MySqlClient mClient = MySqlClient.GetInstance();
                string strCmd = "select * from user";
                DataTable dt;
                try
                {
                    // The database is reached at the address in the login IP box, so registration
                    // always targets the same host as the login.
                    mClient.OpenConnect(this.txtIP.Text, "root", "YOUR_DB_PASSWORD");
                    dt = mClient.ExecuteQuery(strCmd);
                }
                catch (Exception)//数据库连接或查询失败
                {
                    mClient.CloseConnect();
                    MessageBox.Show(LanguageSelect == emLanguage.Chinese ? "注册失败！" : "Register failed in Database!");
                    return;
                }
                // Column 1 is compared trimmed and lower-cased on both sides, so an existing
                // "Admin " blocks a new "admin"; the whole table is fetched and scanned in this
                // loop.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i][1].ToString().Trim().ToLower() == txtNewUser.Text.Trim().ToLower())
                    {
                        if (LanguageSelect == emLanguage.Chinese)
                        {
                            strMsg = "该用户已注册！";
                        }
                        else
                        {
                            strMsg = "this user is already exist in database!";
                        }
                        MessageBox.Show(strMsg);
                        mClient.CloseConnect();
                        return;
                    }
                }
                // ID is sent as 0, and each text value passes through MySqlHelper.EscapeString
                // before being quoted into the statement.
                strCmd = "insert into user (ID,UserName,Password,EmailAddr) values(0,'" + global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(txtNewUser.Text)
                    + "','" + global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(txtNewPsd.Text)
                    + "','" + global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(txtEmailAddr.Text) + "')";
                if (mClient.ExecuteNoneQuery(strCmd, MySqlCmdType.Insert))//成功
                {
                    // The server is notified only after the insert succeeds; if NotifyServer
                    // returns false the row has already been written, yet a failure message is
                    // shown.
                    if (NotifyServer())
                    {
                        if (LanguageSelect == emLanguage.Chinese)
                        {
                            strMsg = "注册成功！";
                        }
                        else
                        {
                            strMsg = "Register success!";
                        }
                        MessageBox.Show(strMsg);
                    }
                    else
                    {
                        if (LanguageSelect == emLanguage.Chinese)
                        {
                            strMsg = "注册失败！";
                        }
                        else
                        {
                            strMsg = "Notify server failed!";
                        }
                        MessageBox.Show(strMsg);
                    }
                    
                }
                else//失败
                {
                    if (LanguageSelect == emLanguage.Chinese)
                    {
                        strMsg = "注册失败！";
                    }
                    else
                    {
                        strMsg = "Register failed in Database!";
                    }
                    MessageBox.Show(strMsg);
                }
                mClient.CloseConnect();
            }
            else
            {
                if (LanguageSelect == emLanguage.Chinese)
                {
                    strMsg = "新密码与确认密码不符！";
                }
                else
                {
                    strMsg = "The password is not same with confirm password!";
                }
                MessageBox.Show(strMsg);
            }
        }
        /// <summary>
        /// Opens a fresh TCP connection to the IP and port boxes, writes three fixed bytes and
        /// closes it; it returns true whenever no exception occurs, even when the stream reports it
        /// cannot be written, and false for any exception, including the one int.Parse throws for a
        /// non-numeric port.
        /// </summary>
        private bool NotifyServer()
        {
            TcpClient client = null;
            try
            {
                client = new TcpClient(this.txtIP.Text, int.Parse(this.txtPort.Text));
                NetworkStream ns = client.GetStream();
                if (ns.CanWrite)
                {
                    byte[] buffer = new byte[3];
                    buffer[0] = 0xff;
                    buffer[1] = 0xfe;
                    buffer[2] = 0xfd;//别动
                    ns.Write(buffer, 0, buffer.Length);
                }
                client.Close();
                ns.Close();
                return true;
            }
            catch (Exception ex)
            {
                client?.Close();   //写入失败时也释放连接
                return false;
            }
        }
        /// <summary>
        /// Any exception from parsing the port or from ConnectToServer ends in the generic
        /// cannot-connect message, while a false return shows nothing at all.
        /// </summary>
        private void btnConnect_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (BusinessLogic.GetInstance().ConnectToServer(this.txtIP.Text, int.Parse(this.txtPort.Text),this.txtUserName.Text,this.txtPassword.Password))
                {
                    // This message box has only an OK button, so the test passes whenever it is
                    // dismissed and the switch to MainWindow follows.
                    if (MessageBox.Show(LanguageSelect == emLanguage.Chinese ? "登录成功！" : "Login Success！") == MessageBoxResult.OK)
                    {
                        this.Visibility = Visibility.Hidden;
                        try
                        {
                            MainWindow mw = new MainWindow();
                            mw.SetServerInfo(this.txtUserName.Text, "ON", this.txtIP.Text, this.txtPort.Text);
                            // strDBIP is stored before ShowDialog, which blocks until MainWindow
                            // closes, so code running under MainWindow can already read it; when
                            // ShowDialog returns, this hidden window closes itself.
                            strDBIP = this.txtIP.Text;
                            mw.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            // Errors from building or running MainWindow are shown in full here
                            // and never reach the outer handler, so the Close below still runs.
                            MessageBox.Show(ex.ToString());
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can not connect to server！");
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 selects Chinese and every other index, including -1 when nothing is
            // selected, selects English; each label and its twin with the 1 suffix get the same
            // text so both copies stay in step.
            if (cmbLanguage.SelectedIndex == 0)
            {
                LanguageSelect = emLanguage.Chinese;
                lblUserName.Text = "用 户 名：";
                lblUserName1.Text = "用 户 名：";
                lblPsd.Text = "密    码：";
                lblPsd1.Text = "密    码：";
                btnConnect.ContentStr = "连  接";
                lblServerIP.Text = "服 务 器 IP：";
                lblServerIP1.Text = "服 务 器 IP：";
                lblServerPort.Text = "服 务 器 端 口：";
                lblServerPort1.Text = "服 务 器 端 口：";
                grpRegister.Header = "注 册";
                lblNewUser.Text = "新 用 户 名：";
                lblNewUser1.Text = "新 用 户 名：";
                lblNewPsd.Text = "新 密 码：";
                lblNewPsd1.Text = "新 密 码：";
                lblCfmPsd.Text = "确 认 密 码：";
                lblCfmPsd1.Text = "确 认 密 码：";
                lblEmail.Text = "邮  箱：";
                lblEmail1.Text = "邮  箱：";
                btnRegister.ContentStr = "注  册";
            }
            else
            {
                // Message boxes read LanguageSelect at the moment they are shown, so a change here
                // affects every later message without reopening the window.
                LanguageSelect = emLanguage.English;
                lblUserName.Text = "User Name：";
                lblUserName1.Text = "User Name：";
                lblPsd.Text = "Password：";
                lblPsd1.Text = "Password：";
                btnConnect.ContentStr = "Connect";
                lblServerIP.Text = "Server IP :";
                lblServerIP1.Text = "Server IP :";
                lblServerPort.Text = "Server Port :";
                lblServerPort1.Text = "Server Port :";
                grpRegister.Header = "Register";
                lblNewUser.Text = "New User：";
                lblNewUser1.Text = "New User：";
                lblNewPsd.Text = "New Password：";
                lblNewPsd1.Text = "New Password：";
                lblCfmPsd.Text = "Confirm Password：";
                lblCfmPsd1.Text = "Confirm Password：";
                lblEmail.Text = "Email：";
                lblEmail1.Text = "Email：";
                btnRegister.ContentStr = "Register";
            }
        }
    }
}
