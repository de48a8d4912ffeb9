// SQL Server stand-in for this machine: a small server that speaks enough TDS 7.4 over TCP for
// System.Data.SqlClient (PRELOGIN without encryption, LOGIN7 checked against its configuration,
// SQL batches of the statements the library sends) and answers the SQL Server Browser request on
// UDP 1434. It listens on the loopback addresses only.
// Usage: mono SqlServerStandIn.exe [--port 1433] [--config standin.conf] [--browser-port 1434, 0 for none]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] aArgs)
        {
            int lPort = 1433, lBrowserPort = 1434;
            string lConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin.conf");
            for (int i = 0; i + 1 < aArgs.Length; i += 2)
            {
                if (aArgs[i] == "--port") lPort = int.Parse(aArgs[i + 1]);
                else if (aArgs[i] == "--config") lConfigPath = aArgs[i + 1];
                else if (aArgs[i] == "--browser-port") lBrowserPort = int.Parse(aArgs[i + 1]);
                else { Console.Error.WriteLine("usage: SqlServerStandIn.exe [--port N] [--config FILE] [--browser-port N]"); return 2; }
            }
            Config lConfig = Config.Load(lConfigPath);

            int lListening = 0;
            foreach (IPAddress lAddress in new[] { IPAddress.Loopback, IPAddress.IPv6Loopback })
            {
                try
                {
                    TcpListener lListener = new TcpListener(lAddress, lPort);
                    lListener.Start();
                    lListening++;
                    new Thread(() => Accept(lListener, lConfig)) { IsBackground = true }.Start();
                }
                catch (SocketException) when (lAddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                }
                try
                {
                    if (lBrowserPort == 0) continue;
                    UdpClient lBrowser = new UdpClient(new IPEndPoint(lAddress, lBrowserPort));
                    new Thread(() => AnswerBrowser(lBrowser, lConfig, lPort)) { IsBackground = true }.Start();
                }
                catch (SocketException ex)
                {
                    Console.Error.WriteLine("browser on {0} not answered: {1}", lAddress, ex.Message);
                }
            }
            Console.WriteLine("SQL Server stand-in '{0}' version {1} listening on port {2} ({3} addresses)", lConfig.ServerName, lConfig.Version, lPort, lListening);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void Accept(TcpListener aListener, Config aConfig)
        {
            while (true)
            {
                TcpClient lClient = aListener.AcceptTcpClient();
                new Thread(() =>
                {
                    try
                    {
                        using (lClient)
                        {
                            new TdsSession(lClient.GetStream(), aConfig).Run();
                        }
                    }
                    catch (IOException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers any browser request (0x02, 0x03 or 0x04) with SVR_RESP: 0x05, the length, then
        /// the instance's name;value pairs.
        /// </summary>
        private static void AnswerBrowser(UdpClient aSocket, Config aConfig, int aPort)
        {
            while (true)
            {
                IPEndPoint lFrom = null;
                byte[] lRequest = aSocket.Receive(ref lFrom);
                if (lRequest.Length == 0 || lRequest[0] < 0x02 || lRequest[0] > 0x04)
                {
                    continue;
                }
                // The instance name that a 0x04 request carries is not compared, so every request
                // gets this one instance described. The Browser service answers only for an
                // instance it hosts.
                byte[] lText = Encoding.ASCII.GetBytes(string.Format("ServerName;{0};InstanceName;{1};IsClustered;No;Version;{2};tcp;{3};;",
                    aConfig.ServerName, aConfig.InstanceName, aConfig.Version, aPort));
                byte[] lReply = new byte[3 + lText.Length];
                lReply[0] = 0x05;
                lReply[1] = (byte)lText.Length;
                lReply[2] = (byte)(lText.Length >> 8);
                Array.Copy(lText, 0, lReply, 3, lText.Length);
                aSocket.Send(lReply, lReply.Length, lFrom);
            }
        }
    }
}
