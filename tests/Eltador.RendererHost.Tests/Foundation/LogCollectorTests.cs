/*
 * Exercises the log file collectors. The renderer host collector scans every logs folder. Other
 * collectors merge an outside program's log files into one new file and queue it for deletion. The
 * installer collector reads from the system temp folder. The merging collectors read from folders
 * under TestEnvironment.Home or the temp folder, which are shared, so the class joins the renderer
 * collection and the installer test removes its files in finally.
 */
using Eltador.Core;
using Eltador.FileSystem;
using Eltador.Logging.Collection;
using Eltador.RendererHost.LogCollection;
using Eltador.RendererHost.Tests.Renderer;

namespace Eltador.RendererHost.Tests.Foundation;

// The unified login collector writes one merged file per process, which the feedback test's
// collectors write too, so the two do not run at once.
[Collection(RendererCollection.Name)]
public class LogCollectorTests
{
    private readonly NativeFileSystemProvider _fileSystem = new();

    [Fact]
    public void ApplicationCollectors_FindTheirLogsInEveryLogsFolder()
    {
        // Each logs folder gets three files, and only the first has both an underscore and the
        // .log extension; each decoy breaks one of those two rules.
        var directories = new TestDirectories(TestEnvironment.NewTempDirectory());
        foreach (var root in directories.GetLogsDirectories())
        {
            var folder = Directory.CreateDirectory(Path.Combine(root, "Eltador.RendererHost")).FullName;
            File.WriteAllText(Path.Combine(folder, "Eltador.RendererHost_1.log"), "x");
            File.WriteAllText(Path.Combine(folder, "Eltador.RendererHost.log"), "no underscore");
            File.WriteAllText(Path.Combine(folder, "Eltador.RendererHost_2.txt"), "wrong type");
        }

        var files = new RendererHostLogFileCollector(_fileSystem, directories).GetAvailableLogFiles().ToList();

        // Two results, one per logs folder, show the collector searches every folder from
        // GetLogsDirectories; the renderer collector finds nothing because none of its files were
        // written.
        Assert.Equal(2, files.Count);
        Assert.All(files, f => Assert.Equal("Eltador.RendererHost_1.log", f.File.Name));
        Assert.All(files, f => Assert.Equal(LogFileCategory.Basic, f.Category));
        Assert.Empty(new RendererLogFileCollector(_fileSystem, directories).GetAvailableLogFiles());
    }

    [Fact]
    public void CloudClientCollector_MergesRecentLogsOldestFirst()
    {
        var logDir = Directory.CreateDirectory(Path.Combine(TestEnvironment.Home, "Library", "Application Support", "Chaos", "ccloud", "log")).FullName;
        File.WriteAllText(Path.Combine(logDir, "a.log"), "first\n");
        // The creation times put a.log before b.log, so the merge follows creation time, and the
        // blank line inside b.log is expected to be left out of the merged file.
        File.SetCreationTimeUtc(Path.Combine(logDir, "a.log"), DateTime.UtcNow.AddMinutes(-5));
        File.WriteAllText(Path.Combine(logDir, "b.log"), "second\n\nthird\n");
        File.SetCreationTimeUtc(Path.Combine(logDir, "b.log"), DateTime.UtcNow.AddMinutes(-1));
        var queue = new DeletionQueue();

        // Assert.Single proves the two source files become one result; because that file is queued
        // for deletion, DeleteAll is expected to remove it.
        var merged = Assert.Single(new ChaosCloudClientLogFileCollector(_fileSystem, queue, new ListLogger()).GetAvailableLogFiles());

        Assert.Equal("ChaosCloudClient.log", merged.File.Name);
        Assert.Equal(["first", "second", "third"], File.ReadAllLines(merged.File.FullName));
        queue.DeleteAll();
        Assert.False(File.Exists(merged.File.FullName));
    }

    [Fact]
    public void UnifiedLoginCollector_DropsOldAndNoiseEntries()
    {
        // Four lines: one a month old, one GetActiveAccount error, one current entry and one line
        // that is not JSON. Only the current entry and the plain line are expected to remain, so
        // lines that are not JSON pass through while old and noise entries are dropped.
        var logDir = Directory.CreateDirectory(Path.Combine(TestEnvironment.Home, ".Chaos", "UnifiedLogin", "logs")).FullName;
        var now = DateTime.Now.ToString("o");
        File.WriteAllLines(Path.Combine(logDir, "ula1.log"),
        [
            $$"""{"timestamp":"{{DateTime.Now.AddDays(-30):o}}","msg":"too old"}""",
            $$"""{"timestamp":"{{now}}","method":"GetActiveAccount","error":"no such account"}""",
            $$"""{"timestamp":"{{now}}","msg":"kept"}""",
            "plain text line",
        ]);

        var files = new ChaosUlaLogFileCollector(_fileSystem, new DeletionQueue(), new ListLogger()).GetAvailableLogFiles().ToList();

        var ula = Assert.Single(files);
        var lines = File.ReadAllLines(ula.File.FullName);
        Assert.Equal(2, lines.Length);
        Assert.Contains("kept", lines[0]);
        Assert.Equal("plain text line", lines[1]);
    }

    [Fact]
    public void InstallerCollector_ReportsDebugLogsAndMergesCommandLogs()
    {
        var temp = TempPath.GetTempPath();
        // The current time in the files' stamp pattern, so both names carry a present-day stamp of
        // the form the collector is expected to match.
        var stamp = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
        var debugLog = Path.Combine(temp, $"installer_debug_{stamp}.log");
        var commandsLog = Path.Combine(temp, $"installer_commands_{stamp}.log");
        File.WriteAllText(debugLog, "debug");
        File.WriteAllText(commandsLog, "install --silent");
        try
        {
            var directories = new TestDirectories(TestEnvironment.NewTempDirectory());
            var files = new InstallerLogFileCollector(_fileSystem, directories, new DeletionQueue(), new ListLogger())
                .GetAvailableLogFiles().ToList();

            // The debug log is reported where it is, by full path, while the command logs are
            // merged into one new file with a fixed name.
            Assert.Contains(files, f => f.File.FullName == debugLog);
            var merged = Assert.Single(files, f => f.File.Name == "EltadorInstaller_commands.log");
            Assert.Contains("install --silent", File.ReadAllText(merged.File.FullName));
        }
        finally
        {
            // These files are in the shared temp folder, not the per-test folder, so they are
            // deleted even when an assertion fails.
            File.Delete(debugLog);
            File.Delete(commandsLog);
        }
    }
}
