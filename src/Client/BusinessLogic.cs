/*
 * Logs a user in to a device server over TCP, builds the user's device lists from the login reply,
 * then uses a background thread to route each later server packet to the matching Device object or
 * settings window. ConnectToServer sends a JSON login, parses the device list from the reply and
 * starts RecvThreadFunc. Each packet read there goes to AnalyseRecvData. That method reads the
 * last CmdType stored in CommuCmdType to decide how to interpret a reply, so a command's type must
 * be set before the command is sent. Changes to the observable collections and message boxes are
 * marshalled to the UI thread through Dispatcher.Invoke. When the link drops, ClientDisConnect
 * marks every device offline and offers to reconnect with the credentials saved at the last
 * successful login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Client.PubBLL;
using System.Windows;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace Client
{
    /// <summary>
    /// 通过TCP方式与服务器相连的方式
    /// </summary>
    public class BusinessLogic
    {

        #region 成员变量定义
        /// <summary>
        /// The live connection. ConnectToServer replaces it, CloseConnect sets it to null, and the
        /// receive thread also clears it when it exits. The receive thread compares against this
        /// field to tell whether its own connection is still the current one.
        /// </summary>
        private TcpClient _TcpClient;
        private Thread _RecvThread;
        /// <summary>
        /// Shared 1024-byte buffer, so no single read returns more than 1024 bytes. The login read
        /// in ConnectToServer fills it before the receive thread starts, and after that only the
        /// receive thread uses it.
        /// </summary>
        private byte[] _RecvData = new byte[1024];
        /// <summary>
        /// The only thing that tells AnalyseRecvData what kind of reply to expect. Replies carry no
        /// type of their own, so a packet is handled as an answer to whatever CmdType was stored
        /// last.
        /// </summary>
        public CmdType CommuCmdType;   //通信命令类型
        /// <summary>
        /// Single shared instance, created lazily by GetInstance. The constructor is public, so
        /// other instances can still be built directly.
        /// </summary>
        private static BusinessLogic _businessLogic;    //单位实例
        public ObservableCollection<Device> DevicesCollection = new ObservableCollection<Device>(); //存储客户的所有设备集合
        /// <summary>
        /// Subset of DevicesCollection whose status is ON. Devices are added here at login, on a
        /// new-device packet or on the first heartbeat from an offline device, and removed on an
        /// OffLine reply or a disconnect.
        /// </summary>
        public ObservableCollection<Device> OnLineDevicesCollection = new ObservableCollection<Device>(); //当前客户拥有的在线设备
        public ObservableCollection<Device> SearchDevicesCollection = new ObservableCollection<Device>();  //搜索命中的设备
        /// <summary>
        /// ServerIP, ServerPort, UserName and Password are written only after a login succeeds.
        /// ReConnect and ClientDisConnect reuse them to log in again.
        /// </summary>
        public string ServerIP = string.Empty;  //当前连接的服务器IP
        public int ServerPort = 9042;       //当前连接的服务器端口
        public string UserName = string.Empty;  //当前用户名
        public string Password = string.Empty;  //当前密码
        /// <summary>
        /// Set on the UI thread when the server reports a command error or a duplicated text. The
        /// next IsSetSuccess reply clears it and re-enables the device's buttons instead of
        /// applying that reply's data.
        /// </summary>
        private bool eException;            //命令响应异常


        #endregion

        #region 构造函数
        public BusinessLogic()
        {
        }

        /// <summary>
        /// 获取当前业务逻辑实例
        /// </summary>
        /// <returns>当前实例</returns>
        public static BusinessLogic GetInstance()
        {
            // The null check and creation are not locked, so the first call is expected to come
            // from a single thread.
            if (_businessLogic == null)
            {
                _businessLogic = new BusinessLogic();
            }

            return _businessLogic;            
        }
        #endregion

        #region 私有方法
        /// <summary>
        ///使用二进制的方式实现KeepAlive和SingleSpeed
        /// </summary>
        /// <returns>返回二进制字节流</returns>
        private byte[] GetKeepAliveByte()
        {
            // Builds the Windows tcp_keepalive structure for SIO_KEEPALIVE_VALS: three 4-byte
            // unsigned fields, 12 bytes in all. The fields are on/off = 1, 5000 ms idle before the
            // first probe, and 2000 ms between probes. A dead peer is then detected even when no
            // data is flowing.
            uint dummy = 0;
            byte[] inOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 3];
            BitConverter.GetBytes((uint)1).CopyTo(inOptionValues, 0);
            BitConverter.GetBytes((uint)5000).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy));
            BitConverter.GetBytes((uint)2000).CopyTo(inOptionValues, System.Runtime.InteropServices.Marshal.SizeOf(dummy) * 2);

            return inOptionValues;
        }


        #endregion

        #region 共有方法
        /// <summary>
        /// 与服务器建立连接
        /// </summary>
        /// <param name="strServerIP">需要连接的服务器IP</param>
        /// <param name="nServerPort">需要连接的服务器端口</param>
        /// <param name="strUserName">自动的用户名</param>
        /// <param name="strPsd">用户密码</param>
        /// <returns>连接是否成功</returns>
        public bool ConnectToServer(String strServerIP,int nServerPort,string strUserName,string strPsd)
        {
            // Aborts any previous receive thread and closes the old socket before the new one is
            // stored. An old thread still reading would otherwise race the login read for the
            // shared buffer.
            if (_TcpClient != null)
            {
                CloseConnect();
            }
            // This TcpClient constructor resolves and connects synchronously, and throws a
            // SocketException if the server can't be reached. The exception is not caught here, so
            // callers see it.
            _TcpClient = new TcpClient(strServerIP, nServerPort);
            // Applies the keep-alive timings from GetKeepAliveByte to the underlying socket.
            _TcpClient.Client.IOControl(IOControlCode.KeepAliveValues, GetKeepAliveByte(), null);  //keepalive测试
            _TcpClient.SendBufferSize = int.MaxValue;
            _TcpClient.ReceiveBufferSize = int.MaxValue;
            // Disables Nagle batching, so short command strings go out at once instead of waiting
            // to be merged.
            _TcpClient.NoDelay = true;
            NetworkStream ns = _TcpClient.GetStream();
            if (ns.CanWrite)   //往TCP服务发送当前用户名登陆请求
            {
                // The login request is command 100 with the user name and password, both passed
                // through JsonEscape and sent as ASCII. Any non-ASCII character becomes '?'.
                string sendString = "{\"cmd\":\"100\",\"username\":\"" + SHLSettingWnd.JsonEscape(strUserName) + "\",\"password\":\"" + SHLSettingWnd.JsonEscape(strPsd) + "\",\"id\":1}";
                Byte[] sendBytes = Encoding.ASCII.GetBytes(sendString);
                ns.Write(sendBytes, 0, sendBytes.Length);

                //用户登陆成功后可以收到当前用户的所有设备；回复可能分几次到达或超过缓冲区，读到'}'为止
                string strRecvCmd = string.Empty;
                int num;
                // Keeps reading until the reply contains a closing brace, because it may arrive in
                // several pieces or exceed 1024 bytes. If the first read has no '{' at all, or the
                // server closes the connection (0 bytes), the loop stops after that read.
                do
                {
                    num = ns.Read(_RecvData, 0, _RecvData.Length);
                    strRecvCmd += Encoding.ASCII.GetString(_RecvData, 0, num);
                } while (num > 0 && strRecvCmd.Contains("{") && !strRecvCmd.Contains("}"));
                // "success" is checked first, then "failed" and "online". Any other reply,
                // including an empty one, is reported as an unknown user, and every non-success
                // path ends in CloseConnect.
                if (strRecvCmd.Contains("success"))
                {
                    // Keeps only the first {...} object, so anything read past its closing brace
                    // is dropped.
                    int startIndex = strRecvCmd.IndexOf('{');
                    int endIndex = strRecvCmd.IndexOf('}', startIndex + 1);

                    strRecvCmd = strRecvCmd.Substring(startIndex, endIndex - startIndex + 1);
                    // The +10 skips the seven letters of devices plus the three characters ":" and
                    // lands on the first character of the list. The last comma in the object sits
                    // just before the final field, so the substring below stops one character
                    // earlier to drop the closing quote. Example:
                    // {"cmd":"100","result":"success","devices":"A1-000001-on,B2-000004-off","id":1}
                    // yields A1-000001-on,B2-000004-off.
                    int indexDeviceStart = strRecvCmd.IndexOf("devices") + 10;
                    int indexDeviceEnd = strRecvCmd.LastIndexOf(',');
                    //连接成功后，然后根据返回的命令初始化设备列表
                    if (indexDeviceEnd > indexDeviceStart + 1)
                    {
                        // Each comma-separated entry has the form name-type-status. When the
                        // device list is too short to pass the length check, DevicesCollection is
                        // left as it was.
                        string[] strDevices = strRecvCmd.Substring(indexDeviceStart, indexDeviceEnd - indexDeviceStart - 1).Split(',');
                        // Only the full list is rebuilt here. The online list was already emptied
                        // by ClientDisConnect before any reconnect.
                        DevicesCollection.Clear();
                        for (int i = 0; i < strDevices.Length; i++)
                        {
                            // The type code in the middle field chooses the Device subclass. An
                            // entry without at least three dash-separated parts throws here.
                            string strType = strDevices[i].Split('-')[1];
                            Device devTmp = null;
                            if (strType == "000001" || strType == "000002" || strType == "000041")
                            {
                                string strDevName= strDevices[i].Split('-')[0];
                                devTmp = new GSMDevice(strDevName, strType, strDevices[i].Split('-')[2]);
                            }
                            else if (strType == "000004")
                            {
                                string strDevName = strDevices[i].Split('-')[0];
                                devTmp = new RelayDevice(strDevName, strType, strDevices[i].Split('-')[2]);
                            }
                            else if (strType == "000003" || strType == "000021")
                            {
                                string strDevName = strDevices[i].Split('-')[0];
                                devTmp = new TwoRelayDevice(strDevName, strType, strDevices[i].Split('-')[2]);
                            }
                            else if (strType == "000010")
                            {
                                string strDevName = strDevices[i].Split('-')[0];
                                devTmp = new TemperDevice(strDevName, strType, strDevices[i].Split('-')[2]);
                            }
                            else
                            {
                                // Entries with a type code not listed above are left out of every
                                // collection.
                                continue;
                            }
                            DevicesCollection.Add(devTmp);
                            // The status field is compared without regard to case, so "on", "ON"
                            // and "On" all mark the device online.
                            if (strDevices[i].Split('-')[2].ToLower() == "on")
                            {
                                OnLineDevicesCollection.Add(devTmp);
                            }
                        }
                    }
                    // The thread starts only after the login reply has been fully read and parsed.
                    // It is a background thread, so it does not keep the process alive on exit.
                    _RecvThread = new Thread(new ThreadStart(RecvThreadFunc));
                    _RecvThread.IsBackground = true;
                    _RecvThread.Start();     //启动接受服务器响应包的线程
                    // Saved only on success, so ReConnect always retries the last working server
                    // and account.
                    ServerIP = strServerIP;
                    ServerPort = nServerPort;
                    UserName = strUserName;
                    Password = strPsd;
                    return true;
                }
                else if (strRecvCmd.Contains("failed"))
                {
                    MessageBox.Show("Error Password，Please input again！");
                }
                else if(strRecvCmd.Contains("online"))     //用户在线检查，服务器端只接受一个并发用户
                {
                    MessageBox.Show("This user is online！");
                }
                else
                {
                    MessageBox.Show("This user is not exist！");
                }
            }
            // Also reached when the stream can't be written, which leaves the method with no
            // socket open.
            CloseConnect();   //登录失败，释放连接
            return false;
        }

        /// <summary>
        /// 重新建立连接
        /// </summary>
        /// <returns>是否重连成功</returns>
        public bool ReConnect()
        {
            // Repeats the full login. The device list is rebuilt and a new receive thread is
            // started.
            return ConnectToServer(ServerIP,ServerPort,UserName,Password);
        } 

        /// <summary>
        /// 关闭所有连接
        /// </summary>
        public void CloseConnect()
        {
            // Stops the receive thread first, so it is not still reading from a socket that is
            // about to be closed.
            if (_RecvThread != null && _RecvThread.IsAlive)
            {
                _RecvThread.Abort();
                _RecvThread = null;
            }

            if (_TcpClient != null)
            {
                // Closing the TcpClient also closes its stream, which ends any read still pending
                // on it.
                _TcpClient.Close();
                _TcpClient = null;
            }
        }

        /// <summary>
        /// 接受服务器德恩相应的响应命令线程
        /// </summary>
        private void RecvThreadFunc()
        {
            // Holds a reference to this thread's own connection. After a reconnect _TcpClient
            // points at a new client, the loop condition fails, and this thread exits without
            // touching the new connection.
            TcpClient tcp = _TcpClient;   //本线程的连接，重连后_TcpClient已是新的连接
            NetworkStream ns = tcp.GetStream();
            // Loops while this connection is still the current one and the socket still reports a
            // connection.
            while (_TcpClient == tcp && tcp.Connected)
            {
                // Zeroes the buffer so bytes from a longer previous packet don't linger past this
                // read's length.
                Array.Clear(_RecvData, 0, _RecvData.Length);
                int num = 0;
                IAsyncResult ar;
                try
                {
                    // BeginRead followed by an untimed WaitOne behaves as a blocking read. The
                    // else branch below would only run if the wait returned false.
                    ar = ns.BeginRead(_RecvData, 0, _RecvData.Length, null, null);  //以异步方式读取流数据

                    if (ar.AsyncWaitHandle.WaitOne())
                    {
                        num = ns.EndRead(ar);
                    }
                    else
                    {
                        break;
                    }
                    // A read of 0 bytes means the server closed the connection gracefully. It is
                    // handled the same way as a network error.
                    if (num == 0)
                    {
                        ClientDisConnect();
                        break;
                    }
                }
                catch (ThreadAbortException)      //客户端主动关闭连接（CloseConnect），不提示重连
                {
                    // Rethrown so that an abort from CloseConnect ends the thread without showing
                    // the disconnect prompt.
                    throw;
                }
                catch (Exception)      //连接断开，则该线程抛异常退出
                {
                    // Any other read failure is treated as a lost connection and ends this thread
                    // after the user has answered the prompt.
                    ClientDisConnect();
                    break;
                }

                // Passes on only the bytes actually read. Each read is analysed as one packet, so
                // a message split across reads or two messages in one read are not re-framed.
                Byte[] recvBytes = new Byte[num];
                Array.Copy(_RecvData, recvBytes, recvBytes.Length);

                AnalyseRecvData(recvBytes);    //分析服务器发送回来的命令
            }

            // Clears _TcpClient only if it still holds this thread's connection, and closes the
            // socket only then. If a reconnect has already stored a new client, that client is
            // left untouched.
            if (Interlocked.CompareExchange(ref _TcpClient, null, tcp) == tcp)
            {
                tcp.Close();
                ns.Close();
            }
        }
        
        /// <summary>
        /// 线程中客户端与服务器断开连接的UI处理
        /// </summary>
        private void ClientDisConnect()
        {
            // Runs entirely on the UI thread because it changes bound collections and shows
            // dialogs.
            Action action = () =>
            {
                foreach (Device d in DevicesCollection)  //断线后将在线集合清空，所有设备改变成离线状态，方便重连后重新集合在线设备
                {
                    // Every device is marked OFF so that its next heartbeat (cmd 003) moves it
                    // back into the online list after a reconnect.
                    d.strStatus = "OFF";
                }
                OnLineDevicesCollection.Clear();
                SearchDevicesCollection.Clear();
                string strCmd = string.Empty;
                // Only this prompt follows the language chosen in LoginWnd. The other messages in
                // this class are always in English.
                if (LoginWnd.LanguageSelect == emLanguage.Chinese)
                {
                    strCmd = "客户端断线，是否重新连接？";
                }
                else
                {
                    strCmd = "Client disconnect,Do you want to conect again?";
                }
                // On Yes the method logs in again in place. If ConnectToServer throws, the server
                // info is reset and an error is shown. A rejected login returns false without
                // throwing, and ConnectToServer shows its own message box in that case.
                if(MessageBox.Show(strCmd,"Tip",MessageBoxButton.YesNo,MessageBoxImage.Question)==MessageBoxResult.Yes)   //重新连接，若重连失败则再次提示断线信息
                {  
                    try
                    {
                        // Aborts the previous receive thread, if it is still alive, and closes the
                        // old socket before the new login.
                        CloseConnect();
                        ConnectToServer(ServerIP,ServerPort,UserName,Password);                                           
                    }
                    catch
                    {
                        // These four values reset the server status shown in the main window to an
                        // offline state.
                        MainWindow.MainWnd.SetServerInfo("null","OFF","null","null");
                        MessageBox.Show("Can not connect to server！");
                    }
                }
                else
                {
                    MainWindow.MainWnd.SetServerInfo("null", "OFF", "null", "null");
                }
            };
            // Invoke is synchronous, so the receive thread waits here until the user has answered
            // the prompt and any reconnect has finished.
            MainWindow.MainWnd.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// 发送命令到指定设备
        /// </summary>
        /// <param name="strCmd">需要发送的命令</param>
        public void SendCmd(string strCmd)
        {
            // Does nothing when there is no connection, so the command is neither sent nor logged.
            if (_TcpClient != null && _TcpClient.Connected)
            {
                Byte[] sendBytes = Encoding.ASCII.GetBytes(strCmd);
                NetworkStream ns = _TcpClient.GetStream();
                if (ns.CanWrite)
                {
                    ns.Write(sendBytes, 0, sendBytes.Length);
                    // Pushes the command out at once. NoDelay is also set on the socket for the
                    // same reason.
                    ns.Flush();   //强制将缓冲区中的数据发送出去
                }

                //将所有的发送命令记录进通讯框中
                    string strDevName = strCmd.Split(',')[1];
                    // The device name is read from the second comma-separated field,
                    // "key":"value". The +2 skips the colon and the opening quote, and the length
                    // drops the closing quote. Example: "k":"A1" has length 8 with ':' at index 3,
                    // so Substring(5, 8-3-2-1 = 2) gives A1.
                    string strID = strDevName.Substring(strDevName.IndexOf(':') + 2, strDevName.Length - strDevName.IndexOf(':') - 2 - 1);
                    foreach (Device d in DevicesCollection)
                    {
                        if (d.strDevName == strID)
                        {
                            // Drops the oldest entry once the log holds more than 100 items, which
                            // keeps each device's log at no more than 101 lines.
                            if (d.CommunicateCollection.Count > 100)
                            {
                                d.CommunicateCollection.RemoveAt(0);
                            }
                            d.CommunicateCollection.Add("Send:" + strCmd);
                        }
                    }
            }
        }

        /// <summary>
        /// 分析服务器端返回的响应数据包
        /// </summary>
        /// <param name="HeartData">响应数据包</param>
        private void AnalyseRecvData(Byte[] HeartData)
        {
            // The packet is decoded as ASCII, and all matching below is done on plain substrings
            // of this text.
            string strRecvData = Encoding.ASCII.GetString(HeartData);
            // The error packets and the new-device packet below do not return, so the same text
            // still goes on to the device routing further down.
            if(strRecvData.Contains("COMMAND ERROR"))
            {
                Action Eaction = () =>    //通信指示灯显示信息
                {
                    eException=true;
                    MessageBox.Show("Command Error");
                };
                // Runs on the dispatcher of the currently active window so that the message box
                // belongs to that window.
                MainWindow.MainWnd.CurrentWnd.Dispatcher.Invoke(Eaction);   //在UI线程中处理结果响应
            }
            else if (strRecvData.Contains("Text defined is duplicated,please change it"))
            {
                Action Eaction = () =>    //通信指示灯显示信息
                {
                    eException = true;
                    MessageBox.Show("Text defined is duplicated,please change it");
                };
                MainWindow.MainWnd.CurrentWnd.Dispatcher.Invoke(Eaction);   //在UI线程中处理结果响应
            }
            else if (strRecvData.Contains("new device"))  //新增设备
            {
                // The new device's entry is read from between the first '(' and the first ')', in
                // the same name-type form as at login. The device starts as ON.
                string strAddType = strRecvData.Substring(strRecvData.IndexOf('(') + 1, strRecvData.IndexOf(')') - strRecvData.IndexOf('(') - 1);
                Device devTmp = null;
                string strDevType = strAddType.Split('-')[1];
                if (strDevType == "000001" || strDevType == "000002" || strDevType == "000041")
                {
                    devTmp = new GSMDevice(strAddType.Split('-')[0], strAddType.Split('-')[1], "ON");
                }
                else if (strDevType == "000003" || strDevType == "000021")
                {
                    devTmp = new TwoRelayDevice(strAddType.Split('-')[0], strAddType.Split('-')[1], "ON");
                }
                else if (strDevType == "000004")
                {
                    devTmp = new RelayDevice(strAddType.Split('-')[0], strAddType.Split('-')[1], "ON");
                }
                else if (strDevType == "000010")
                {
                    devTmp = new TemperDevice(strAddType.Split('-')[0], strAddType.Split('-')[1], "ON");
                }
                else
                {
                    // An unknown type code ends processing here, so the packet is never routed to
                    // a device.
                    return;
                }
                // Both collections are bound to the UI, so they are changed on the UI thread.
                Action Eaction = () =>
                {
                    DevicesCollection.Add(devTmp);
                    OnLineDevicesCollection.Add(devTmp);
                };
                MainWindow.MainWnd.Dispatcher.Invoke(Eaction);
            }

            // Every packet, including heartbeats, names its device in the second comma field. The
            // name is extracted exactly as in SendCmd.
            string strDevName = strRecvData.Split(',')[1];   //根据接受的数据路由到相应的设备做相应的操作
            string strDevID = strDevName.Substring(strDevName.IndexOf(':') + 2, strDevName.Length - strDevName.IndexOf(':') - 2 - 1);
            foreach (Device d in DevicesCollection)
            {
                // Names are matched after trimming and lower-casing both sides. Only the first
                // matching device handles the packet, because every path below ends in break or
                // return.
                if (d.strDevName.Trim().ToLower() == strDevID.Trim().ToLower())
                {
                    #region 特殊命令处理
                    // The special packets below are checked in this order, before the packet's
                    // command code is read or CommuCmdType is considered.
                    if (strRecvData.Contains("Error Old Password"))     //旧密码错误
                    {
                        d.ErrorOldPsd();
                        break;
                    }
                    // Command 002 is always consumed here. The device is removed only when the
                    // text says the related user changed.
                    if (strRecvData.Contains("\"cmd\":\"002\""))
                    {
                        if (strRecvData.Contains("change relate user"))
                        {
                            Action Daction = () =>
                            {
                                DevicesCollection.Remove(d);
                                if (OnLineDevicesCollection.Contains(d))
                                {
                                    OnLineDevicesCollection.Remove(d);
                                }                                
                            };
                            MainWindow.MainWnd.Dispatcher.Invoke(Daction);
                        }
                        // The break comes straight after the synchronous removal, so the foreach
                        // never moves on over the changed DevicesCollection.
                        break;
                    }
                    // A heartbeat from an OFF device brings it online, plays sound 1 and adds it
                    // to the online list before the device parses the heartbeat itself.
                    if (strRecvData.Contains("\"cmd\":\"003\""))    //设备心跳包
                    {
                        if (d.strStatus == "OFF")
                        {
                            Action action = () =>    
                            {
                                d.strStatus = "ON";
                                MainWindow.MainWnd.PlayDevOnSound(1,strDevID);
                                OnLineDevicesCollection.Add(d);
                            };
                            MainWindow.MainWnd.Dispatcher.Invoke(action);
                        }
                        d.AnalyseHeartData(strRecvData);
                        break;
                    }
                    // Command 007 replies need no client-side handling and are dropped.
                    if(strRecvData.Contains("\"cmd\":\"007\""))    //设置跟用户关联设备
                    {
                        break;
                    }
                    // A command 100 packet that contains "OffLine" takes the device offline and
                    // plays sound 2. Other command 100 packets are ignored.
                    if (strRecvData.Contains("\"cmd\":\"100\""))   //发送给服务器端清除用户索引命令的响应
                    {
                        if (strRecvData.Contains("OffLine"))
                        {
                            Action Fendaction = () =>
                            {
                                d.strStatus = "OFF";
                                MainWindow.MainWnd.PlayDevOnSound(2, strDevID);
                                OnLineDevicesCollection.Remove(d);
                            };
                            MainWindow.MainWnd.Dispatcher.Invoke(Fendaction);
                        }
                        break;
                    }           
                    #endregion
                    // The command code is the three characters after ':' and the opening quote in
                    // the first field. Example: {"cmd":"104" has ':' at index 6, so Substring(8,
                    // 3) gives 104.
                    int iCmdStart = strRecvData.Split(',')[0].IndexOf(':') + 2;   //截取命令编码
                    string strCmdCode = strRecvData.Split(',')[0].Substring(iCmdStart, 3);
                    // While no whitelist query is pending, whitelist (WHL) packets with a code
                    // above 103 are dropped without any handling.
                    if (CommuCmdType != CmdType.WHLQuery && strRecvData.Contains("WHL") && (Int32.Parse(strCmdCode)) > 103)  //防止JXB设备的CSD锁定报不同的号码，此处加入一个接受命令的条件判断
                    {
                        return;
                    }

                    // Every branch below answers according to CommuCmdType, which holds the type
                    // of the last command sent, and not according to the packet itself.
                    if (CommuCmdType == CmdType.IsSetSuccess)   //检查命令响应是否成功
                    {
                        Action Eaction = () =>    //通信指示灯显示信息
                        {
                            MessageBox.Show("Set Success");
                        };
                        MainWindow.MainWnd.CurrentWnd.Dispatcher.Invoke(Eaction);   //在UI线程中处理结果响应

                        // A pending error flag takes precedence: the reply only re-enables the
                        // buttons and its data is not applied.
                        if (eException)
                        {
                            eException = false;
                            d.EnableAllButton(true);
                        }
                        else
                        {
                            // A "GPRS=OFF OKAY" reply has its own handler. All other set replies
                            // go to DeviceDataSet.
                            if (strRecvData.Contains("GPRS=OFF OKAY"))
                            {
                                d.GPRSOFF();
                            }
                            else
                            {
                                d.DeviceDataSet(strRecvData);  //所有命令先走的这里，在这里对设备各自的参数进行改变
                            }
                        }
                    }
                    else if (CommuCmdType == CmdType.WHLSet)   //设置白名单关联号码
                    {
                        // The whitelist, blind-call, block, limit, alarm and log branches each
                        // hand the raw text to the device's own parser for that command.
                        d.WHLNumSet(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.WHLQuery)   //查询白名单号码关联
                    {
                        d.WHLQuery(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.WHLAdd)   //增加一个白名单号码关联
                    {

                        d.WHLNumAdd(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.SHLQuery)    //查询盲呼名单号码关联
                    {
                        d.SHLQuery(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.SHLAdd)    //增加一个盲呼号码关系
                    {
                        d.SHLNumAdd(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.PHLQuery)    //查询屏蔽名单
                    {
                        d.PHLQuery(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.PHLAdd)    //增加屏蔽号码关系
                    {
                        d.PHLNumAdd(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.QHLQuery)    //查询限呼名单
                    {
                        d.QHLNumQuery(strRecvData); 
                    }
                    else if (CommuCmdType == CmdType.QHLAdd)    //增加限呼号码
                    {
                        d.QHLNumAdd(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.AlarmQuery)   //查询报警名单
                    {
                        d.AlarmNumQuery(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.LOGQuery)    //查询开关量报警
                    {
                        d.LogQuery(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetSysStatus)     //获取系统状态
                    {
                        d.RecvSysStatus(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetUnitName)   //获取设备名称
                    {
                        d.RecvUnitName(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetUnitTime)     //获取定时通讯时间
                    {
                        d.RecvUnitTime(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetACM)      //获取报警关系
                    {
                        d.RecvACM(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetReport)    //获取报警报警信息
                    {
                        d.RecvReport(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetReply)   //获取报警回复信息
                    {
                        d.RecvReply(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetAlarmText)    //获取开关量报警开启和关闭文本
                    {
                        // Only a GSMDevice's settings window has the alarm-text handlers, so it is
                        // cast to GSMOutputSettingWnd. Other device types ignore this reply.
                        if (d is GSMDevice)
                        {
                            ((GSMOutputSettingWnd)(d.SystemSetWnd)).RecvAlarmText(strRecvData);
                        }
                    }
                    else if (CommuCmdType == CmdType.GetMode)   //获取继电器命令模式
                    {
                        d.RecvMode(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetGot)     //获取继电器GOT文本
                    {
                        d.RecvGotDelay(strRecvData);
                    }
                    else if (CommuCmdType == CmdType.GetText1)     //获取报警输出1的开启和关闭文本
                    {
                        if (d is GSMDevice)
                        {
                            ((GSMOutputSettingWnd)(d.SystemSetWnd)).RecvGet1Text(strRecvData);
                        }
                    }
                    else if (CommuCmdType == CmdType.GetText2)     //获取报警输出2的开启和关闭文本
                    {
                        if (d is GSMDevice)
                        {
                            ((GSMOutputSettingWnd)(d.SystemSetWnd)).RecvGet2Text(strRecvData);
                        }
                    }
                    else if (CommuCmdType == CmdType.SetOpen1Text)    //设置报警输出1的开启文本
                    {
                        // The set-text replies form a chain: each confirmation calls the window's
                        // next step, Open1 → Close1 → Trig1 for output 1 and Open2 → Close2 →
                        // Trig2 for output 2.
                        if (d is GSMDevice)
                        {
                            ((GSMOutputSettingWnd)(d.SystemSetWnd)).SetClose1Text();
                        }
                    }
                    else if (CommuCmdType == CmdType.SetClose1Text)     //设置报警输出1的关闭文本
                    {
                        if (d is GSMDevice)
                        {
                            ((GSMOutputSettingWnd)(d.SystemSetWnd)).SetTrig1Text();
                        }
                    }
                    else if (CommuCmdType == CmdType.SetOpen2Text)      //设置报警输出2的开启文本
                    {
                        if (d is GSMDevice)
                        {
                            ((GSMOutputSettingWnd)(d.SystemSetWnd)).SetClose2Text();
                        }
                    }
                    else if (CommuCmdType == CmdType.SetClose2Text)      //设置报警输出2的关闭文本
                    {
                        if (d is GSMDevice)
                        {
                            ((GSMOutputSettingWnd)(d.SystemSetWnd)).SetTrig2Text();
                        }
                    }                    
                    else if (CommuCmdType == CmdType.GetOutOnOffText)      //获取继电器设备的开关量控制文本
                    {
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).RecvOutOnOffText(strRecvData);
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).RecvOutOnOffText(strRecvData);
                        }
                        
                    }
                    else if (CommuCmdType == CmdType.GetOutOnOffReplyText)     //获取继电器设备的开关量控制回复文本
                    {
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).RecvOutOnOffReplyText(strRecvData);
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).RecvOutOnOffReplyText(strRecvData);
                        }
                    }
                    else if (CommuCmdType == CmdType.GetOutOnOffRlyText)     //获取继电器设备的开关量报价回复文本
                    {
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).RecvOutOnOffRlyText(strRecvData);
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).RecvOutOnOffRlyText(strRecvData);
                        }
                    }
                    else if (CommuCmdType == CmdType.SetOutOnText)    //设置继电器设备的开关量控制开启文本
                    {
                        // Relay text settings also advance one step per reply: OutOn → OutOff →
                        // OutOnReply → OutOffReply → OutRLY → OutRLYReply. The last reply shows
                        // "Set Success".
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).SetOutOffText();
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).SetOutOffText();
                        }
                    }
                    else if (CommuCmdType == CmdType.SetOutOffText)    //设置继电器设备的开关量控制关闭文本
                    {
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).SetOutOnReplyText();
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).SetOutOnReplyText();
                        }
                    }
                    else if (CommuCmdType == CmdType.SetOutOnReplyText)     //设置继电器设备的开关量控制开启回复文本
                    {
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).SetOutOffReplyText();
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).SetOutOffReplyText();
                        }
                    }
                    else if (CommuCmdType == CmdType.RelayGotUnitSet)     //设置报价回复单位
                    {
                        // The settings window type is picked by device class. A device that is
                        // neither relay type ignores these replies.
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).SetGotDelayUnit();
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).SetGotDelayUnit();
                        }
                    }
                    else if (CommuCmdType == CmdType.SetOutOffReplyText)      //设置报价回复时间值
                    {
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).SetOutRLYText();
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).SetOutRLYText();
                        }
                    }
                    else if (CommuCmdType == CmdType.SetOutRlyText)      //设置开关量控制报价文本
                    {
                        if (d is RelayDevice)
                        {
                            ((RelayOutputSettingWnd)(d.SystemSetWnd)).SetOutRLYReplyText();
                        }
                        else if (d is TwoRelayDevice)
                        {
                            ((TwoRelayOutputSettingWnd)(d.SystemSetWnd)).SetOutRLYReplyText();
                        }
                    }
                    else if (CommuCmdType == CmdType.SetOutRlyReplyText)       //设置开关量控制报价回复文本
                    {
                        // The final step of the relay text chain, so only the success message
                        // remains to show.
                        Action action = () =>
                        {
                            MessageBox.Show("Set Success");
                        };
                        MainWindow.MainWnd.CurrentWnd.Dispatcher.Invoke(action);
                    }
                    else if (CommuCmdType == CmdType.SetPsd)    //设置密码
                    {
                        Action action = () =>
                        {
                            // The password window updates itself before confirming, and both run
                            // on the current window's UI thread.
                            d.PsdWnd.UpdatePsd();
                            MessageBox.Show("Set Success");
                        };
                        MainWindow.MainWnd.CurrentWnd.Dispatcher.Invoke(action);
                    }
                    else if (CommuCmdType == CmdType.TestPsd)  //测试密码
                    {
                        Action action = () =>
                        {
                            // The password typed in the dialog is kept on the device only after
                            // the device confirms it. The dialog is then closed and its reference
                            // cleared.
                            d.strPsd = d.PsdWnd.txtPsdNum.Text;     //本地存储密码
                            MessageBox.Show("Confirm Success");
                            d.PsdWnd.DialogResult = true;
                            d.PsdWnd.Close();
                            d.PsdWnd = null;
                        };
                        // Invoked on the password dialog's own dispatcher, since the action closes
                        // that dialog.
                        d.PsdWnd.Dispatcher.Invoke(action);
                    }
                    // Ends the device search once the matching device has handled the packet.
                    break;
                    
                }
            }
        }
        #endregion
        
    }
}
