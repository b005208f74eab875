/*
 * Runs a static TCP server that receives length-prefixed UTF-8 JSON messages from clients and
 * passes each parsed SizeCountingData to DataReceived. Start binds to IP and Port. A listen thread
 * then accepts clients, sends each a greeting and starts one Receive thread per client. Stop
 * closes the listener and every recorded client socket, aborts the threads and clears the lists.
 * All state is static, so there is one server per process, and IP and Port take effect only at the
 * next Start.
 */
using NLog;
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Core.Proxy;
using System.Runtime.CompilerServices;

namespace Core.Utils
{
    public class SizeCountingHelper
    {
        #region 成员变量
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private static Socket _serverSocket;
        private static Thread _listenThread;
        private static List<Thread> _receiveThreadList = new List<Thread>();
        private static List<Socket> _socketList = new List<Socket>();
        /// <summary>
        /// Backs IsStarted and IsStoped; Start sets it only after the listen thread is running, and
        /// Stop always clears it.
        /// </summary>
        public static bool _status { get; set; }

        private static string _ip = "127.0.0.1";
        private static int _port = 11211;

        #endregion

        #region 数据回调
        /// <summary>
        /// 数据通知
        /// </summary>
        public static Action<SizeCountingData> DataReceived { get; set; }
        /// <summary>
        /// 状态变化通知
        /// </summary>
        public static Action<bool> StatusChangeEvent { get; set; }
        #endregion

        #region 属性
        /// <summary>
        /// 监听状态
        /// </summary>
        public static bool IsStarted
        {
            get
            {
                return _status;
            }
        }

        /// <summary>
        /// 停止状态
        /// </summary>
        public static bool IsStoped
        {
            get
            {
                return !_status;
            }
        }
        /// <summary>
        /// 监听IP
        /// </summary>
        public static string IP
        {
            get
            {
                return _ip;
            }
            set
            {
                _ip = value;
            }
        }
        /// <summary>
        /// 监听端口
        /// </summary>
        public static int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }
        #endregion

        #region 启停
        /// <summary>
        /// 启动监听
        /// </summary>
        /// <returns></returns>
        public static bool Start()
        {
            // A second Start while the server is running returns false without binding again.
            if (_status == true) return false;

            // A malformed IP throws here, before the try, so the exception reaches the caller
            // instead of a false return.
            IPAddress ipAddress = System.Net.IPAddress.Parse(IP);

            //定义一个Socket监听 
            _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                _serverSocket.Bind(new IPEndPoint(ipAddress, Port));
                //最大监听数10
                _serverSocket.Listen(10);

                //定义一个线程监听
                _listenThread = new Thread(() =>
                {
                    while (true)
                    {
                        try
                        {
                            // Accept blocks until a client connects; when Stop closes the
                            // listener, Accept throws and the catch below ends this loop and the
                            // thread.
                            Socket socket = _serverSocket.Accept();

                            //让客户端显示"连接成功的"的信息
                            string sendmsg = "服务端发送信息";
                            byte[] arrSendMsg = Encoding.UTF8.GetBytes(sendmsg);
                            // The greeting bytes are sent first, followed by their length as four
                            // bytes in machine byte order.
                            byte[] buffer = BitConverter.GetBytes(arrSendMsg.Length);
                            try
                            {
                                socket.Send(arrSendMsg);
                                socket.Send(buffer);
                            }
                            catch (SocketException)
                            {
                                try
                                {
                                    socket.Close();
                                }
                                catch (Exception) { }
                                // A client that cannot receive the greeting is dropped without
                                // being recorded or given a Receive thread.
                                continue;
                            }

                            //定义接收客户端消息的线程
                            Thread thread = new Thread(() =>
                            {
                                // socket is declared inside the loop, so each thread captures its
                                // own client.
                                Receive(socket);
                            });
                            thread.Start();

                            //记录客户端信息
                            _receiveThreadList.Add(thread);
                            // Recorded so Stop can close and abort them; entries stay until Stop,
                            // even after a client disconnects.
                            _socketList.Add(socket);
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                });
                _listenThread.Start();
                _status = true;

                if (StatusChangeEvent != null) StatusChangeEvent(true);

                // Every log call in this class runs only when LogSetting.IsOpen is true.
                if (LogSetting.IsOpen)
                    _logger.Debug("监听服务已经启动");
                return true;
            }
            catch (Exception ex)
            {
                if (LogSetting.IsOpen)
                    _logger.Debug("监听异常:" + ex.Message);
                // Stop releases the partly created listener and also raises
                // StatusChangeEvent(false).
                Stop();
                return false;
            }
        }
        /// <summary>
        /// 停止
        /// </summary>
        public static void Stop()
        {
            try
            {
                if (_serverSocket != null)
                {
                    // Closing the listener makes the pending Accept throw, which ends the listen
                    // loop.
                    _serverSocket.Close();
                    _serverSocket.Dispose();
                }
            }
            catch (Exception) { }
            finally
            {
                _serverSocket = null;
            }

            try
            {
                if (_listenThread != null && _listenThread.IsAlive)
                {
                    // Exceptions from Abort are swallowed like those of every other step, so Stop
                    // always runs to the end.
                    _listenThread.Abort();
                }
            }
            catch (Exception) { }
            finally
            {
                _listenThread = null;
            }

            foreach (Socket socket in _socketList)
            {
                try
                {
                    // Closing a client socket makes its blocked Receive throw, which ends that
                    // client's Receive loop.
                    socket.Close();
                }
                catch (Exception) { }
            }

            _socketList.Clear();

            foreach (Thread thread in _receiveThreadList)
            {
                try
                {
                    if (thread.IsAlive) thread.Abort();
                }
                catch (Exception) { }
            }

            _receiveThreadList.Clear();

            _status = false;
            // Raised even when nothing was running, so a failed Start also reports false.
            if (StatusChangeEvent != null) StatusChangeEvent(false);
        }
        #endregion

        #region 数据接收
        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="socket"></param>
        private static void Receive(Socket socket)
        {
            if (LogSetting.IsOpen)
                _logger.Debug("新客户端接入，开始接收数据");

            try
            {
                while (true)
                {
                    //1、客户端发过来数据的长度
                    byte[] buffer = new byte[4];
                    // A read of zero bytes means the client closed the connection; the thrown
                    // error goes to the outer catch, which closes the socket.
                    if (socket.Receive(buffer) == 0)
                        throw new SocketException((int)SocketError.ConnectionReset);
                    // The prefix is read in machine byte order, so on a little-endian machine the
                    // bytes 0x10 0x00 0x00 0x00 give a length of 16.
                    int contentLength = BitConverter.ToInt32(buffer, 0);

                    if (LogSetting.IsOpen)
                        _logger.Debug("数据长度:" + contentLength.ToString());

                    #region 读取数据方式2
                    //模拟cache.dll中间件接听监听端口客户端发过来的数据流
                    //              客户端发送的数据不是一次就发送完了的，第一次发送了多少数据，根据第一次发送数据长度不停的再发送。
                    List<Byte> listByte = new List<byte>();
                    byte[] bytesRead = new byte[8192];
                    while (contentLength > 0)
                    {
                        // Each read is capped at the number of bytes still owed, so it never takes
                        // bytes of the next message; a 20000-byte body is read as 8192, 8192 and
                        // 3616 when each read fills.
                        int receiveContentLength = socket.Receive(bytesRead, 0, Math.Min(contentLength, bytesRead.Length), SocketFlags.None);
                        if (receiveContentLength == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);
                        for (int i = 0; i < receiveContentLength; i++)
                        {
                            listByte.Add(bytesRead[i]);
                        }
                        contentLength -= receiveContentLength;
                    }
                    byte[] ReceiveData = listByte.ToArray();
                    // The body is decoded only after all of its bytes have arrived, so a
                    // multi-byte UTF-8 character split across reads stays intact.
                    string strContent = Encoding.UTF8.GetString(ReceiveData, 0, ReceiveData.Length);

                    #endregion

                    if (LogSetting.IsOpen)
                        _logger.Debug("接收客户端数据:" + strContent);
                    if (DataReceived != null)
                    {
                        try
                        {
                            // When logging is on, the message is parsed twice; SizeCountingData
                            // has no ToString override, so only its type name is logged.
                            if (LogSetting.IsOpen)
                                _logger.Debug("转viewModel:" + JSON.Deserialize<SizeCountingData>(strContent)?.ToString());

                            SizeCountingData sizeCountingData = JSON.Deserialize<SizeCountingData>(strContent);
                            // The callback runs on a new thread so that a slow handler does not
                            // delay the next read; handlers may therefore overlap.
                            new Thread(() =>
                            {
                                DataReceived(sizeCountingData);
                            }).Start();
                        }
                        catch (Exception ex)
                        {
                            // A message that fails to parse is logged and skipped, and the
                            // connection keeps reading.
                            if (LogSetting.IsOpen)
                                _logger.Info(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read failure or disconnect ends this client's loop; the socket stays in
                // _socketList until Stop.
                if (LogSetting.IsOpen)
                    _logger.Debug("释放当前客户端连接异常信息：" + ex.Message);
                try
                {
                    socket.Close();
                }
                catch (Exception) { }
            }
        }
        #endregion
    }
}
