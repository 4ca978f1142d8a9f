/*
 * Tests the logging pieces: the file logger factory and its level filter, removal of old log
 * files, and Autofac registration that names each logger after the type that asks for it. It also
 * covers the Avalonia log sink's formatting and filters, and the wrapper that changes CAD host log
 * levels. RecordingFactory hands out one shared ListLogger and records each requested name. That
 * lets tests check both which names were asked for and which levels arrived.
 */
using Autofac;
using Avalonia.Logging;
using Eltador.RendererHost.LogCollection;

namespace Eltador.RendererHost.Tests.Foundation;

public class LoggingTests
{
    [Fact]
    public void LoggerFactory_WritesTheLogFile_AtTheGlobalLevel()
    {
        string file;
        // Named after the test assembly, so the program's own log file of this process (which
        // EltadorRendererApp's static constructor, reached by other tests, may write in the same
        // second) is another file.
        using (var factory = new LoggerFactory("LogTest-" + Guid.NewGuid(), typeof(LoggingTests).Assembly))
        {
            // The information line is written and the debug line is not, so the level in force
            // lies above Debug and at or below Information.
            var logger = factory.CreateLogger("Tests");
            logger.LogInformation("visible line");
            logger.LogDebug("hidden line");
            using (logger.BeginScope("scope begins", "scope ends"))
            {
            }

            // The folder and file take the name of the assembly passed in, not the factory name,
            // and the file name ends with the process id.
            file = Assert.Single(Directory.GetFiles(factory.Directory, $"Eltador.RendererHost.Tests_*_{Environment.ProcessId}.log"));
            Assert.Equal(Path.Combine(ApplicationDirectories.Logs, "Eltador.RendererHost.Tests"), factory.Directory);
        }

        // The file is read only after the using block has disposed the factory; the scope's end
        // text is expected there, and its begin text is not checked.
        var text = File.ReadAllText(file);
        Assert.Contains("| INFO | Tests | visible line", text);
        Assert.Contains("scope ends", text);
        Assert.DoesNotContain("hidden line", text);
    }

    [Fact]
    public void LogFileCleaner_DeletesOnlyOldLogFiles()
    {
        var folder = TestEnvironment.NewTempDirectory();
        var old = Path.Combine(folder, "old.log");
        var recent = Path.Combine(folder, "recent.log");
        var other = Path.Combine(folder, "old.txt");
        foreach (var file in new[] { old, recent, other })
        {
            File.WriteAllText(file, "x");
        }

        // Both files are aged, but only the .log file is removed, so the cleaner filters by
        // extension as well as by age.
        File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-30));
        File.SetLastWriteTimeUtc(other, DateTime.UtcNow.AddDays(-30));

        LogFileCleaner.DeleteOldFiles(folder);

        Assert.False(File.Exists(old));
        Assert.True(File.Exists(recent));
        Assert.True(File.Exists(other));
    }

    [Fact]
    public void NamedLoggers_TakeTheNameOfTheComponentThatAsks()
    {
        var factory = new RecordingFactory();
        var builder = new ContainerBuilder();
        // The module wraps the given factory: resolving NeedsLogger should ask it for a logger
        // named after that class, and ResolveLogger for one with the explicit name.
        builder.RegisterModule(new NamedLoggerFactoryModule(factory));
        builder.RegisterType<NeedsLogger>();
        using var container = builder.Build();

        container.Resolve<NeedsLogger>();
        container.ResolveLogger("Explicit");

        Assert.Equal(["NeedsLogger", "Explicit"], factory.Names);
        // A bare ILogger has no requesting component to name it after, so Autofac's resolution
        // exception wraps an InvalidOperationException.
        var error = Assert.ThrowsAny<Exception>(() => container.Resolve<ILogger>());
        Assert.IsType<InvalidOperationException>(error.InnerException);
    }

    [Fact]
    public void AvaloniaLogger_FormatsTemplates_AndDropsNullBindingSpam()
    {
        // Holes are filled in order and quoted; a hole with no matching argument becomes empty
        // quotes, and a null first argument is accepted.
        var message = AvaloniaLogger.FormatLogMessage(null, "Set {A} to {B}", [5]);
        Assert.Equal("Set '5' to ''", message);

        const string binding = "An error occurred binding {Property} to {Expression} at {ExpressionErrorPoint}: {Message}";
        // Only the binding template together with the exact message "Value is null." counts as
        // spam; any other message is kept.
        Assert.True(AvaloniaLogger.IsNullRefSpam(binding, ["p", "e", "x", "Value is null."]));
        Assert.False(AvaloniaLogger.IsNullRefSpam(binding, ["p", "e", "x", "Other"]));

        // At a global level of Warning, Information is off and Error is on for Binding, but Fatal
        // is off for Layout, so the sink filters by area as well as by level.
        var factory = new RecordingFactory { GlobalLogLevel = LogLevel.Warning };
        var sink = new AvaloniaLogger(factory);
        Assert.False(sink.IsEnabled(LogEventLevel.Information, LogArea.Binding));
        Assert.True(sink.IsEnabled(LogEventLevel.Error, LogArea.Binding));
        Assert.False(sink.IsEnabled(LogEventLevel.Fatal, LogArea.Layout));
    }

    [Fact]
    public void CadRemoteLoggers_PassInfoAsDebugAndEverythingElseAsInfo()
    {
        var inner = new RecordingFactory();
        // Each level is remapped: Information becomes Debug, Fatal becomes Information and Debug
        // stays Debug, as the shared recording logger shows in call order.
        var logger = new CadRemoteLoggerFactory(inner).CreateLogger("Cad");

        logger.Log(LogLevel.Information, "a");
        logger.Log(LogLevel.Fatal, "b");
        logger.Log(LogLevel.Debug, "c");

        Assert.Equal([LogLevel.Debug, LogLevel.Information, LogLevel.Debug], inner.Logger.Lines.Select(l => l.Level));
    }

    private sealed class NeedsLogger(ILogger logger)
    {
        public ILogger Logger { get; } = logger;
    }

    private sealed class RecordingFactory : ILoggerFactory
    {
        public List<string> Names { get; } = [];
        public ListLogger Logger { get; } = new();
        public LogLevel GlobalLogLevel { get; set; }

        public ILogger CreateLogger(string name)
        {
            Names.Add(name);
            return Logger;
        }
    }
}
