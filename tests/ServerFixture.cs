using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace BelroVex.Tests
{
    /// <summary>
    /// The wallet server stand-in, started in this process on a free loopback port when the test
    /// assembly loads, with BELROVEX_SERVER_URL pointing the request layer at it.
    /// </summary>
    public static class ServerFixture
    {
        public static WalletServer.Server Server { get; private set; }
        public static string Url { get; private set; }

        [ModuleInitializer]
        internal static void Start()
        {
            var port = FreePort();
            Server = new WalletServer.Server();
            Server.Start(port);
            Url = "http://127.0.0.1:" + port + "/acct/m/";
            Environment.SetEnvironmentVariable("BELROVEX_SERVER_URL", Url);
            Environment.SetEnvironmentVariable("BELROVEX_ERRORS_URL", "http://127.0.0.1:" + port + "/Error/Add-Json");
            var data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "belrovex-tests-" + port);
            Environment.SetEnvironmentVariable("BELROVEX_DATA", data);
            // ErrorStorage keeps an unsent error report in the home folder.
            Environment.SetEnvironmentVariable("HOME", data);
        }

        /// <summary>A loopback port nothing listens on.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The rest of the last line the server printed that starts with prefix.
        /// </summary>
        public static string Printed(string prefix)
        {
            lock (Server.Printed)
                return Server.Printed.Last(line => line.StartsWith(prefix)).Substring(prefix.Length);
        }
    }
}
