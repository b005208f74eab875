/*
 * Checks reachability with a plain TCP connect to the URL's host and port, giving up after five
 * seconds; no HTTP request is sent.
 */
using System;
using System.Net.Sockets;

namespace Main.Utils
{
    /// <summary>
    /// Tells whether the backend at a URL accepts connections before the login is posted.
    /// </summary>
    public class NetWorkUtils
    {
        public static bool IsConnected(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.BeginConnect(uri.Host, uri.Port, null, null);
                    bool done = connect.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                    if (done)
                    {
                        // EndConnect is called only when the wait ended in time. If the connect
                        // was refused it throws SocketException, which the catch turns into false.
                        client.EndConnect(connect);
                    }
                    return done && client.Connected;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
