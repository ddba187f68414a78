// Stand-in for the POS front program: the host's part behind its licence check. Serve loads the
// plug-in in an application domain of its own that reads the plug-in's configuration file
// (<dll>.config), as a front gives each plug-in its own settings, and serves cashier commands.
using Resto.Front.Api;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FrontHost
{
    public static class Host
    {
        internal const string SessionKey = "FrontHost.Session";

        /// <summary>Runs the plug-in on commands read from input, writing everything the cashier sees to output.</summary>
        public static int Serve(string pluginPath, string dataDirectory, TextReader input, TextWriter output)
        {
            return Enter(pluginPath, dataDirectory, input, output, null);
        }

        /// <summary>Runs a public static method in the plug-in's domain, with PluginContext set up but no plug-in constructed.</summary>
        public static void Invoke(string pluginPath, string dataDirectory, TextWriter output, MethodInfo action)
        {
            Enter(pluginPath, dataDirectory, new StringReader(""), output, action);
        }

        private static int Enter(string pluginPath, string dataDirectory, TextReader input, TextWriter output, MethodInfo action)
        {
            pluginPath = Path.GetFullPath(pluginPath);
            // Mono's settings provider reads "<entry assembly>.config", not the domain's
            // configuration file, so the domain is entered through a copy of this host that sits
            // beside a copy of the plug-in's config.
            var entryDirectory = Path.Combine(Path.GetTempPath(), "fronthost-" + Guid.NewGuid().ToString("N"));
            var entry = Path.Combine(entryDirectory, "FrontHost.exe");
            Directory.CreateDirectory(entryDirectory);
            File.Copy(typeof(Host).Assembly.Location, entry);
            File.Copy(pluginPath + ".config", entry + ".config");
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(typeof(Host).Assembly.Location),
                ConfigurationFile = pluginPath + ".config"
            };
            var domain = AppDomain.CreateDomain("plug-in", null, setup);
            try
            {
                // Only framework types cross over, so the copy is the first of this host loaded there.
                domain.SetData(SessionKey, new object[] { pluginPath, Path.GetFullPath(dataDirectory), TextReader.Synchronized(input), TextWriter.Synchronized(output),
                    action?.DeclaringType.AssemblyQualifiedName, action?.Name });
                return domain.ExecuteAssembly(entry);
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(entryDirectory, true);
            }
        }
    }

    /// <summary>Runs in the plug-in's domain: sets up PluginContext, constructs the plug-in and serves commands.</summary>
    public class Session
    {
        private readonly string _pluginPath;
        private readonly string _dataDirectory;
        private readonly TextReader _input;
        private readonly TextWriter _output;

        private readonly string _actionType;
        private readonly string _actionName;

        public Session(string pluginPath, string dataDirectory, TextReader input, TextWriter output, string actionType, string actionName)
        {
            _actionType = actionType;
            _actionName = actionName;
            _pluginPath = pluginPath;
            _dataDirectory = dataDirectory;
            _input = input;
            _output = output;
        }

        public int Run()
        {
            var front = new Front(_dataDirectory, _input, _output);
            PluginContext.Initialize(front, front, front, front);
            if (_actionType != null)
            {
                Type.GetType(_actionType).GetMethod(_actionName).Invoke(null, null);
                return 0;
            }
            var pluginType = Assembly.LoadFrom(_pluginPath).GetTypes().First(x => typeof(IFrontPlugin).IsAssignableFrom(x) && !x.IsAbstract);
            IFrontPlugin plugin;
            try
            {
                plugin = (IFrontPlugin)Activator.CreateInstance(pluginType);
            }
            catch (TargetInvocationException ex)
            {
                _output.WriteLine($"[plug-in failed to start] {ex.InnerException}");
                return 1;
            }
            front.Serve(plugin);
            return 0;
        }
    }
}
