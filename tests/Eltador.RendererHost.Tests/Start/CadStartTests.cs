using System.Diagnostics;

namespace Eltador.RendererHost.Tests.Start;

/// <summary>
/// The program started by the CAD host stand-in (stubs/CadStandIn) as the plug-in starts it, on an
/// X server of its own (xvfb-run), driven by the stand-in's typed commands.
/// </summary>
public class CadStartTests
{
    private readonly string _home = TestEnvironment.NewTempDirectory();
    private readonly List<string> _cadOutput = [];

    private static string RepositoryRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory!.FullName, "Eltador.RendererHost.sln")))
        {
            directory = directory.Parent;
        }

        return directory.FullName;
    }

    private Process StartCad()
    {
        var cadStandIn = Path.Combine(RepositoryRoot(), "stubs", "CadStandIn", "bin", "Debug", "net10.0", "CadStandIn.dll");
        var start = new ProcessStartInfo("xvfb-run", ["-a", "dotnet", cadStandIn, "--program", Path.Combine(AppContext.BaseDirectory, "Eltador.RendererHost")])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["HOME"] = _home;
        start.Environment["XDG_DOCUMENTS_DIR"] = Path.Combine(_home, "Documents");
        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, e) =>
        {
            lock (_cadOutput)
            {
                _cadOutput.Add(e.Data ?? "");
            }
        };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    private async Task<int> WaitForAsync(string line, int count = 1)
    {
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            lock (_cadOutput)
            {
                if (_cadOutput.Count(l => l.StartsWith(line, StringComparison.Ordinal)) >= count)
                {
                    return _cadOutput.Count;
                }
            }

            Assert.True(DateTime.UtcNow < deadline, $"CAD never printed '{line}': {string.Join(" / ", _cadOutput)}");
            await Task.Delay(100);
        }
    }

    private string Log() => File.ReadAllText(Directory.GetFiles(_home, "Eltador.RendererHost_*.log", SearchOption.AllDirectories).Single());

    [Fact]
    public async Task StartedByCad_ConnectsAndOpensTheWindowBehindTheLicence_AndShutsDownWhenCadCloses()
    {
        // The user accepted the licence agreement before (tests begin behind that check).
        var localData = Directory.CreateDirectory(Path.Combine(_home, "Library", "Application Support", "Eltador")).FullName;
        File.WriteAllText(Path.Combine(localData, "LicenseAccepted"), "accepted");
        using var cad = StartCad();

        await WaitForAsync("program: Environment.ExecuteNop");
        await cad.StandardInput.WriteLineAsync("start");
        await WaitForAsync("start: done");
        await cad.StandardInput.WriteLineAsync("start");
        await WaitForAsync("start: done", 2);
        await cad.StandardInput.WriteLineAsync("quit");
        await cad.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);

        Assert.Contains("program: Environment.SetEltadorVersion {\"version\":\"1.0.0.1\"}", _cadOutput);
        var log = Log();
        Assert.Contains("Avalonia startup complete", log);
        Assert.Contains("User action collection started.", log);
        Assert.Contains("No license when opening renderer window", log);
        Assert.Contains("Activating existing renderer window", log);
        Assert.Contains("CAD connection lost. Reason: ClosedByCad", log);
        Assert.Contains("Shutting down logging system", log);
        Assert.Contains("The program exited with code 0.", _cadOutput);
    }

    [Fact]
    public async Task CadsRequests_OpenTheirWindows_AndAnswerCad()
    {
        var localData = Directory.CreateDirectory(Path.Combine(_home, "Library", "Application Support", "Eltador")).FullName;
        File.WriteAllText(Path.Combine(localData, "LicenseAccepted"), "accepted");
        using var cad = StartCad();
        await WaitForAsync("program: Environment.ExecuteNop");

        var windows = new Dictionary<string, string>
        {
            ["documents"] = "window: Documents",
            ["about"] = "window: About Eltador: Eltador 1.0.0.1",
            ["feedback"] = "window: Feedback",
            ["userarea"] = "window: Account",
            ["materialeditor Brick"] = "window: Material editor",
            ["materiallibrary"] = "window: Material library",
            ["settings"] = "window: General settings",
            ["assetlibrary"] = "window: Asset library",
            ["linkasset Oak Family1 Family2"] = "window: Link asset to family",
            ["customobjects"] = "window: Custom objects",
        };
        foreach (var (command, window) in windows)
        {
            await cad.StandardInput.WriteLineAsync(command);
            await WaitForAsync(window);
        }

        // The store link goes to the system's handler; the view panel is wired on Windows only; a
        // screenshot into the document needs the renderer, which the refused licence never starts.
        foreach (var command in new[] { "store", "viewpanel", "start", "screenshot" })
        {
            await cad.StandardInput.WriteLineAsync(command);
            await WaitForAsync(command + ":");
        }

        await cad.StandardInput.WriteLineAsync("quit");
        await cad.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);

        Assert.Contains("Open with the system's handler: https://store.eltador.com/?source=toolbar&host=sketchup", Log());
        Assert.Contains("viewpanel: done ", _cadOutput);
        Assert.Contains("screenshot: failed: Eltador has not finished loading.", _cadOutput);
    }

    [Fact]
    public async Task AStartWhoseRegistrationsFail_ReportsTheErrorOnCadsRequests()
    {
        // The documents folder cannot be created: a file stands where it belongs.
        File.WriteAllText(Path.Combine(_home, "Documents"), "");
        using var cad = StartCad();

        await WaitForAsync("program: Environment.SetEltadorVersion");
        // The first request shows the error and waits for it to be closed; each later one brings
        // the same error dialog forward and returns.
        await cad.StandardInput.WriteLineAsync("about");
        await WaitForAsync("dialog: Startup error: Failed to create Eltador directory 'UserDocuments'.");
        foreach (var command in new[] { "start", "feedback", "settings", "uploads", "screenshot" })
        {
            await cad.StandardInput.WriteLineAsync(command);
            await WaitForAsync(command + ": done");
        }

        await cad.StandardInput.WriteLineAsync("quit");
        await cad.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);

        Assert.Single(_cadOutput, l => l.StartsWith("dialog: "));
        Assert.Contains("RendererHostModule startup failure", Log());
        Assert.DoesNotContain("Avalonia startup complete", Log());
        Assert.Contains("The program exited with code 0.", _cadOutput);
    }
}
