// Shared by the stand-ins in stubs/: listens on 127.0.0.1 only and serves each connection in a
// thread of its own until the client closes it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

internal static class Loopback
{
    public static void Listen(string name, string port, Action<NetworkStream> serve)
    {
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
        listener.Start();
        Console.WriteLine(name + " listening on 127.0.0.1 port " + port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() =>
            {
                try
                {
                    using (client)
                        serve(client.GetStream());
                }
                catch (IOException)
                {
                    // the client went away
                }
            }) { IsBackground = true }.Start();
        }
    }
}
