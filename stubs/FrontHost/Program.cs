// Stand-in for the POS front program: loads the plug-in DLL given on the command line. Licensing
// is the host's; this stand-in's licence check always refuses, so Main never starts the plug-in.
// Tests and tries start behind that gate, through Host.Serve.
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FrontHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Inside the plug-in's domain that Host.Serve made: serve its session.
            if (AppDomain.CurrentDomain.GetData(Host.SessionKey) is object[] session)
                return new Session((string)session[0], (string)session[1], (TextReader)session[2], (TextWriter)session[3], (string)session[4], (string)session[5]).Run();
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: FrontHost.exe <plug-in DLL>");
                return 2;
            }
            var pluginType = Assembly.LoadFrom(args[0]).GetTypes().First(x => typeof(IFrontPlugin).IsAssignableFrom(x) && !x.IsAbstract);
            var moduleId = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>()?.ModuleId;
            if (!Licensing.IsModuleLicensed(moduleId))
            {
                Console.Error.WriteLine($"{pluginType.FullName}: licence module {moduleId} is not licensed on this terminal; the plug-in is not loaded.");
                return 1;
            }
            return Host.Serve(args[0], Path.GetDirectoryName(Path.GetFullPath(args[0])), Console.In, Console.Out);
        }
    }

    /// <summary>The host's licence check. The stand-in has no licence server, so it always refuses.</summary>
    public static class Licensing
    {
        public static bool IsModuleLicensed(int? moduleId)
        {
            return false;
        }
    }
}
