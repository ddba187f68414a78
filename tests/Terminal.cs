using FrontHost;
using Stubs.BackOffice;
using Stubs.LotteryApi;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace VelvoLia.Tests
{
    /// <summary>
    /// One cashier terminal for a test: fresh operator and back-office stand-ins on free 127.0.0.1
    /// ports, and a plug-in folder (DLL, run config pointed at those ports, lotteryConfig.json,
    /// client certificate) that the host stand-in serves behind its licence check.
    /// </summary>
    public sealed class Terminal : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _root = Path.Combine(Path.GetTempPath(), "velvolia-" + Guid.NewGuid().ToString("N"));

        public Terminal(string salePlace = "SP-7701", string backOfficeSeed = "backoffice-seed.json")
        {
            Operator = new LotteryApiServer(Path.Combine(Bin, "lottery-seed.json"));
            BackOffice = new BackOfficeServer(Path.Combine(Bin, backOfficeSeed));
            int operatorPort = FreePort(), backOfficePort = FreePort();
            Operator.Start(operatorPort);
            BackOffice.Start(backOfficePort);
            Directory.CreateDirectory(PluginDirectory);
            Directory.CreateDirectory(DataDirectory);
            foreach (var file in new[] { "LormeDor.Front.VelvoLia.dll", "lotteryConfig.json", "cert-and-key.pfx" })
                File.Copy(Path.Combine(Bin, file), Path.Combine(PluginDirectory, file));
            File.WriteAllText(PluginPath + ".config", File.ReadAllText(Path.Combine(Bin, "run.config"))
                .Replace("127.0.0.1:5081", "127.0.0.1:" + operatorPort)
                .Replace("127.0.0.1:5082", "127.0.0.1:" + backOfficePort)
                .Replace("SP-7701", salePlace));
        }

        public LotteryApiServer Operator { get; }
        public BackOfficeServer BackOffice { get; }
        public string PluginDirectory => Path.Combine(_root, "plugin");
        public string PluginPath => Path.Combine(PluginDirectory, "LormeDor.Front.VelvoLia.dll");
        public string DataDirectory => Path.Combine(_root, "data");

        /// <summary>Starts the plug-in in the host, types the script's lines and returns all the host wrote.</summary>
        public string Run(string script)
        {
            var output = new StringWriter();
            Host.Serve(PluginPath, DataDirectory, new StringReader(script.Replace("\r", "")), output);
            return output.ToString();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Operator.Dispose();
            BackOffice.Dispose();
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
