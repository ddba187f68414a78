using FrontHost;
using Stubs.BackOffice;
using Stubs.LotteryApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        private readonly int _operatorPort;

        public Terminal(string salePlace = "SP-7701", string backOfficeSeed = "backoffice-seed.json")
        {
            Operator = new LotteryApiServer(Path.Combine(Bin, "lottery-seed.json"));
            BackOffice = new BackOfficeServer(Path.Combine(Bin, backOfficeSeed));
            int operatorPort = _operatorPort = FreePort(), backOfficePort = FreePort();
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

        /// <summary>
        /// Starts the plug-in in the host, types the script's lines and returns all the host wrote.
        /// A line "@name" is not typed: it runs the hook of that name, between two cashier steps.
        /// </summary>
        public string Run(string script, params (string name, Action action)[] hooks)
        {
            var output = new StringWriter();
            Host.Serve(PluginPath, DataDirectory, new ScriptReader(script, hooks), output);
            return output.ToString();
        }

        /// <summary>The text of a file the plug-in keeps in its data storage folder.</summary>
        public string Data(string file) => File.ReadAllText(Path.Combine(DataDirectory, file));

        public void RestartOperator()
        {
            Operator.Dispose();
            Operator.Start(_operatorPort);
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

    /// <summary>Types a script's lines; the host reads it from the plug-in's domain, and hooks run here.</summary>
    public class ScriptReader : TextReader
    {
        private readonly Queue<string> _lines;
        private readonly (string name, Action action)[] _hooks;

        public ScriptReader(string script, (string name, Action action)[] hooks)
        {
            _lines = new Queue<string>(script.Replace("\r", "").Split('\n'));
            _hooks = hooks;
        }

        public override string ReadLine()
        {
            while (_lines.Count > 0 && _lines.Peek().StartsWith("@"))
            {
                var name = _lines.Dequeue().Substring(1);
                _hooks.First(x => x.name == name).action();
            }
            return _lines.Count > 0 ? _lines.Dequeue() : null;
        }
    }
}
