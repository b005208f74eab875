/*
 * Runs a TCP listener on a configurable IPv4 address and port that accepts scanner connections,
 * sends each a short greeting, then reads length-prefixed UTF-8 JSON messages on a separate thread
 * per connection. Each message becomes a ScanWeightData, with dimensions rounded up to whole units
 * and weight rounded up to three decimals, and is passed on a new thread to the callback
 * registered by Start. The listening socket, listener thread, accepted sockets and receive threads
 * are static, so all instances share them. _status and StatusChangeEvent report whether the
 * listener runs, and Stop closes everything so StartService can bind again.
 */
using Core;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;

namespace WeightScanner
{
    [Export(typeof(ScanWeight))]
    public class JPJImpl : ScanWeight
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by StartService once the listener thread runs, and cleared by Stop or by the accept
        /// loop failing on the current listener. StartService refuses to start while it is set.
        /// </summary>
        public static bool _status { get; set; }

        /// <summary>
        /// Static, so each call to Start replaces the callback for every open connection.
        /// </summary>
        public static Action<ScanWeightData> DataReceived { get; set; }

        /// <summary>
        /// Each accepted connection and its receive thread are recorded here so that Stop can close
        /// and abort them.
        /// </summary>
        private static List<Thread> _receiveThreadList = new List<Thread>();
        private static List<Socket> _socketList = new List<Socket>();

        private static Socket _serverSocket;
        private static Thread _listenThread;
        private static string _ip = "127.0.0.1";
        private static int _port = 9999;

        public static Action<bool> StatusChangeEvent { get; set; }

        public string Name { get; } = "计泡机";

        /// <summary>
        /// StartService reads this through IPAddress.Parse outside its try block, so a value that
        /// is not a literal address throws to the caller.
        /// </summary>
        public string IP { get => _ip; set => _ip = value; }
        public int Port { get => _port; set => _port = value; }

        /// <summary>
        /// The callback is stored even when the service is already running, in which case
        /// StartService returns false and that result is discarded.
        /// </summary>
        public void Start(Action<ScanWeightData> dataReceived)
        {
            DataReceived = dataReceived;
            StartService();
        }

        /// <summary>
        /// Returns true once the listener is running. Returns false if it is already running, or if
        /// bind or listen failed, in which case Stop resets all shared state.
        /// </summary>
        public bool StartService()
        {
            if (_status)
                return false;

            IPAddress ip = IPAddress.Parse(_ip);
            _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                _serverSocket.Bind(new IPEndPoint(ip, _port));
                // Up to 10 connections may wait to be accepted.
                _serverSocket.Listen(10);

                // This run's socket is kept so the catch below can tell whether Stop or a restart
                // has since replaced _serverSocket.
                Socket listener = _serverSocket;
                _listenThread = new Thread(() =>
                {
                    while (true)
                    {
                        try
                        {
                            // Blocks until a peer connects. Closing the listener in Stop makes
                            // this throw, which ends the loop.
                            Socket socket = _serverSocket.Accept();
                            //服务端发送信息
                            {
                                byte[] byteArray = Encoding.UTF8.GetBytes("服务端发送信息");
                                // The 4-byte length uses the platform byte order of BitConverter
                                // and is sent after the greeting bytes.
                                byte[] messageLenth = BitConverter.GetBytes(byteArray.Length);
                                try
                                {
                                    socket.Send(byteArray);
                                    socket.Send(messageLenth);
                                }
                                catch (SocketException)
                                {
                                    try
                                    {
                                        socket.Close();
                                    }
                                    catch (Exception) { }
                                    // A peer that cannot take the greeting is dropped without a
                                    // receive thread.
                                    continue;
                                }
                            }

                            // One thread per connection, so one slow peer holds up neither
                            // accepting nor the other peers.
                            Thread thread = new Thread(() => Receive(socket));
                            thread.Start();
                            _receiveThreadList.Add(thread);
                            _socketList.Add(socket);
                        }
                        catch (Exception ex)
                        {
                            string message = ex.Message;
                            _logger.Debug($"监听异常:{message}");
                            // Unless Stop or a restart has replaced the listener, mark the service
                            // stopped so that the next Start listens again.
                            if (listener == _serverSocket)
                            {
                                try { listener.Close(); } catch (Exception) { }
                                _status = false;
                                StatusChangeEvent?.Invoke(false);
                            }
                            break;
                        }
                    }
                });

                _listenThread.Start();
                _status = true;
                StatusChangeEvent?.Invoke(true);
                _logger.Debug($"监听服务已经启动,ip:{_ip} port:{_port}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Debug($"监听异常:{ex.Message}");
                Stop();
                return false;
            }
        }

        private void Receive(Socket socket)
        {
            _logger.Debug("开始接收数据");
            try
            {
                while (true)
                {
                    byte[] RecData;
                    //创建数据接受缓冲数组
                    byte[] byteLenth = new byte[4];
                    int lenthGot = 0;
                    while (lenthGot < byteLenth.Length)
                    {
                        int n = socket.Receive(byteLenth, lenthGot, byteLenth.Length - lenthGot, SocketFlags.None);
                        // A zero-byte read means the peer closed the connection. It is turned into
                        // an exception so the outer catch closes the socket.
                        if (n == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);
                        lenthGot += n;
                    }
                    // A length of zero or less skips the body loop and yields an empty string,
                    // which JObject.Parse rejects in the handler below.
                    int lenth = BitConverter.ToInt32(byteLenth, 0);
                    _logger.Debug("数据长度:" + lenth.ToString());
                    MemoryStream ms = new MemoryStream();
                    //展开缓冲数组
                    byte[] recvData = new byte[8192];
                    while (lenth > 0)
                    {
                        // Never asks for more than the bytes left in this message, so the next
                        // prefix is not consumed. For 10000 bytes, the first read takes at most
                        // 8192 and later reads take the rest.
                        int lenthRes = socket.Receive(recvData, 0, Math.Min(lenth, recvData.Length), SocketFlags.None);
                        if (lenthRes == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);
                        ms.Write(recvData, 0, lenthRes);
                        lenth -= lenthRes;
                    }

                    RecData = ms.ToArray();
                    string msg = Encoding.UTF8.GetString(RecData, 0, RecData.Length);
                    // Without a callback the message is still read in full, which keeps the
                    // framing of later messages aligned.
                    if (DataReceived != null)
                    {
                        try
                        {
                            var data = JObject.Parse(msg);
                            ScanWeightData _data = new ScanWeightData();
                            // A missing key gives a null token, which Convert.ToDecimal turns into
                            // 0. Math.Ceiling rounds 12.1 up to 13.
                            _data.Height = Math.Ceiling(Convert.ToDecimal(data["packageHeight"]));
                            _data.Width = Math.Ceiling(Convert.ToDecimal(data["packageWidth"]));
                            _data.Length = Math.Ceiling(Convert.ToDecimal(data["packageLength"]));
                            _data.Barcode = data["packageNo"].ToString();
                            _data.Image = data["ImageFile"].ToString();
                            // Rounds up to three decimals: 1.2341 becomes 1234.1, then 1235, then
                            // 1.235.
                            _data.Weight = Math.Ceiling(Convert.ToDecimal(data["packageWeight"]) * 1000) / 1000;

                            // The callback runs on its own thread, so messages keep being read
                            // while it works. Callbacks may overlap and are not on the UI thread.
                            new Thread(() => DataReceived(_data)).Start();
                        }
                        catch (Exception ex)
                        {
                            _logger.Info("接收数据报错:" + ex.Message);
                            // MessageBox.Show blocks this receive thread until the box is closed.
                            // The connection stays open and reading resumes afterwards.
                            MessageBox.Show("接收数据报错,请联系技术人员处理");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any socket failure or peer close ends this connection's loop. The socket stays
                // in _socketList until Stop clears it.
                string message = ex.Message;
                _logger.Debug($"异常信息：" + ex.Message);
                try
                {
                    /* 关闭Socket 连接和释放所有关联资源。 */
                    socket.Close();
                    _logger.Debug("关闭Socket 连接和释放所有关联资源。");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Closing the listener first ends the accept loop. Nulling _serverSocket makes that loop
        /// skip its own status change, which is raised once at the end here instead.
        /// </summary>
        public void Stop()
        {
            try
            {
                try
                {
                    if (_serverSocket != null)
                    {
                        _serverSocket.Close();
                        _serverSocket.Dispose();
                        _logger.Debug("释放Socket 类的当前实例所使用的所有资源。");
                    }

                }
                catch (Exception)
                {
                }
            }
            finally
            {
                _serverSocket = null;
            }
            try
            {
                try
                {
                    if (_listenThread != null && _listenThread.IsAlive)
                    {
                        _listenThread.Abort();
                        _logger.Debug("终止主监听线程线程");
                    }

                }
                catch (Exception)
                {
                }
            }
            finally
            {
                _listenThread = null;
            }
            // Closing each accepted socket makes any blocked Receive throw, ending its loop.
            foreach (var socket in _socketList)
            {
                try
                {
                    socket.Close();
                }
                catch (Exception)
                {
                }
            }
            _socketList.Clear();

            foreach (var thread in _receiveThreadList)
            {
                try
                {
                    if (thread.IsAlive)
                    {
                        thread.Abort();
                        _logger.Debug("所有双方通信线程");
                    }
                }
                catch (Exception)
                {
                }
            }
            _receiveThreadList.Clear();
            // The status is cleared and the event raised even when nothing was running.
            _status = false;
            StatusChangeEvent?.Invoke(false);
        }

        public void Send(string isSuccess)
        {
        }
    }
}
