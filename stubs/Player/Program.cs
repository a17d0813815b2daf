// Stand-in for the client program that runs one Android instance. It runs no Android: it holds the
// instance's lock, listens on a free 127.0.0.1 port kept in the instance's ClientPort, prints and logs
// each request, answers 200, and quits on "quit".
namespace BrilaLix.Player
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using BrilaLix.Common;

    public static class Program
    {
        public static int Main(string[] args)
        {
            string vmName = args[0];
            bool owned;
            using (Mutex clientLock = new Mutex(true, Strings.GetClientInstanceLockName(vmName), out owned))
            {
                if (!owned)
                {
                    Logger.Warning(vmName + " is running already");
                    return 1;
                }
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                RegistryManager.Instance.Guest[vmName].ClientPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                using (EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.AutoReset, Utils.GetMultiInstanceEventName(vmName)))
                {
                    handle.Set();
                }
                Logger.Info(vmName + " started");
                string route = null;
                while (route != "quit")
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        route = reader.ReadLine().Split(' ')[1].Trim('/');
                        List<string> headers = new List<string>();
                        for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            int colon = line.IndexOf(':');
                            headers.Add(line.Substring(0, colon) + "=" + line.Substring(colon + 1).Trim());
                        }
                        string message = string.Format("{0}: {1} {2}", vmName, route, string.Join(" ", headers));
                        Console.WriteLine(message);
                        Logger.Info(message);
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                listener.Stop();
                clientLock.ReleaseMutex();
                Logger.Info(vmName + " quit");
            }
            return 0;
        }
    }
}
