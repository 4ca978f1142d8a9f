using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac.Core;
using Eltador.RendererApi;
using Eltador.RendererHost.ClickTracking;
using GlmSharp;
using NativeLibrary = System.Runtime.InteropServices.NativeLibrary;

namespace Eltador.RendererHost;

public static class Startup
{
    public const string QueryGpusArgument = "--queryGpus";
    
    public const string QueryDlssArgument = "--queryDlss";
    
    public const string MaterialPreviewArgument = "--materialPreview";

    /// <summary>
    /// Code executed by eltador-renderer-error-reporter.
    /// </summary>
    public const string ReportModulesArgument = "--reportModules";

    [STAThread]
    private static void Main(string[] args)
    {
        // The resolver is registered before anything else so that the query and preview subprocess
        // paths can already load the native Eltador libraries.
        RegisterDllImportResolver();

        // Query modes write their result to stdout and exit without starting the GUI.
        if (TryProcessGpuQueryArguments(args))
            return;
        
        // subprocess start
        if (args.Length == 4 && args[0].Equals(MaterialPreviewArgument, StringComparison.InvariantCultureIgnoreCase))
        {
            // Expected form is "--materialPreview <parentPid> <width> <height>"; a non-numeric
            // value throws FormatException here.
            var parentPid = int.Parse(args[1]);
            var size = new ivec2(int.Parse(args[2]), int.Parse(args[3]));
            MaterialPreviewSubprocessProvider.SubprocessMainLoop(parentPid, size);
            return;
        }
        
        try
        {
            // Run class constructor of EltadorRendererApp explicitly
            // to catch errors in EltadorRendererApp static ctor code
            // by this try-catch block.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(
                typeof(EltadorRendererApp).TypeHandle);
        }
        catch (TypeInitializationException e)
            when (e.InnerException?.Data.Contains("EltadorRendererApp_StartupErrorLogged") is true)
        {
            // Since we cannot run code in EltadorRendererApp ctor and catch it gracefully,
            // we instead check for known errors here and try to show a nice error message.
            //
            // go to innermost exception
            var innermost = e.InnerException;
            // Dependency resolution failures wrap the real cause, so unwrap them to report the
            // error that actually stopped startup.
            while (innermost is DependencyResolutionException)
                innermost = innermost.InnerException;
            EltadorStartupErrorReporterApp.Main(args, innermost);
            return;
        }

        EltadorRendererApp.Main(args);
    }

    public static void RegisterDllImportResolver()
    {
        NativeLibrary.SetDllImportResolver(typeof(IEltadorApiNative).Assembly, ResolveEltadorLibraries);
    }
    
    /// <summary>
    /// Platform-independent dll name resolving when loading Eltador dlls.
    /// </summary>
    private static IntPtr ResolveEltadorLibraries(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
        // Only names starting with "Eltador" are redirected; everything else falls through to the
        // default probing.
        if (libraryName.StartsWith("Eltador"))
        {
            if (OperatingSystem.IsMacOS())
                libraryName = $"lib{libraryName}.dylib";
            else if (OperatingSystem.IsWindows())
                libraryName = $"{libraryName}.dll";
            else
                throw new PlatformNotSupportedException();
            
            // Loads from the renderer binaries directory rather than relying on the system search
            // path.
            return NativeLibrary.Load(Path.Combine(ApplicationDirectories.RendererBinaries, libraryName), assembly, searchPath);
        }

        // Returning zero tells the runtime to continue with its default resolution.
        return 0;
    }

    public static bool TryProcessGpuQueryArguments(string[] args)
    {
        // Created on every call, including when no query argument matches and the method returns
        // false.
        var tempFile = Path.GetTempFileName();

        if (args.Length >= 1 && args[0].Equals(QueryGpusArgument, StringComparison.InvariantCultureIgnoreCase))
        {
            // eltador-renderer-gpu-query
            using var stdoutStream = Console.OpenStandardOutput();
            using var instance = new EltadorInstance(
                EltadorNativeApi.DefaultInterface,
                new NullLogger(),
                tempFile
            );
            // The GPU list is serialized as binary to stdout, so nothing else may be written to
            // stdout in this mode.
            GpuProfile.Serialize(stdoutStream, GpuProfileProvider.QueryGpus(instance));
        }
        else if (args.Length >= 2 && args[0].Equals(QueryDlssArgument, StringComparison.InvariantCultureIgnoreCase))
        {
            // eltador-renderer-gpu-query
            using var stdoutStream = Console.OpenStandardOutput();
            using var instance = new EltadorInstance(
                EltadorNativeApi.DefaultInterface,
                new NullLogger(),
                tempFile
            );
            // A single byte, 1 or 0, is the whole answer; args[1] is passed to the DLSS check as
            // given.
            stdoutStream.WriteByte((byte) (GpuProfileProvider.GetIsDlssSupported(instance, args[1]) ? 1 : 0));
        }
        else
        {
            File.Delete(tempFile);
            return false;
        }

        // Diagnostics go to stderr to keep stdout reserved for the query result.
        if (args.Contains(ReportModulesArgument))
        {
            // report all loaded dlls/modules including full paths
            using var stderrStream = new StreamWriter(Console.OpenStandardError());
            stderrStream.WriteLine("Process modules:");
            foreach (var module in Process.GetCurrentProcess().Modules.Cast<ProcessModule>().OrderBy(m => m.FileName))
                stderrStream.WriteLine(module.FileName);
        }
        
        // The instance was given this file as its log target; its contents are forwarded to stderr
        // so the calling process can see them.
        if (File.Exists(tempFile))
        {
            using var stderrStream = new StreamWriter(Console.OpenStandardError());
            foreach (var line in File.ReadAllText(tempFile).ReplaceLineEndings()
                         .Split(Environment.NewLine))
                stderrStream.WriteLine(line);
        }
        
        File.Delete(tempFile);
        return true;
    }

    /// <summary>
    /// Query mode has no logging pipeline, so all renderer log output is discarded.
    /// </summary>
    private class NullLogger : IRendererLogger
    {
        private class DummyDisposable : IDisposable
        {
            public void Dispose()
            {
            }
        }

        public IDisposable BeginScope(string textBegin, string textEnd) => new DummyDisposable();

        public void Log(RendererLogLevel level, string text)
        {
        }
    }
}
