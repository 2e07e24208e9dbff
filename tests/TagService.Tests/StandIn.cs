/*
 * Gives tests a free loopback port and starts a server's Main on a background thread with the port
 * and a file path as its two arguments, then polls with TCP connects until the server accepts.
 * Start returns only after one connection succeeded.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TagService.Tests
{
    /// <summary>
    /// Starts a stand-in server's Main on a free 127.0.0.1 port and waits until it listens.
    /// </summary>
    public static class StandIn
    {
        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port, which is read and released at once.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void Start(Action<string[]> main, int port, string file)
        {
            new Thread(() => main(new[] { port.ToString(), file })) { IsBackground = true }.Start();
            // 100 tries with 50 ms sleeps give roughly five seconds before the TimeoutException.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            throw new TimeoutException("the stand-in did not start on port " + port);
        }
    }
}
