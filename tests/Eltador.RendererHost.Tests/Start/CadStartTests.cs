/*
 * Runs the built program as a separate process, started by the CadStandIn host under xvfb-run with
 * HOME and the documents folder inside a fresh temporary directory. Each test writes commands to
 * the host's standard input and waits for the host to print matching lines. Those lines are
 * gathered into _cadOutput by the output handler and polled by WaitForAsync. After "quit" and the
 * process exit, assertions read both the collected output and the program's single log file under
 * the temporary home. ClickAsync clicks inside the program's windows with xdotool on the same X
 * display the host announces first.
 */
using System.Diagnostics;

namespace Eltador.RendererHost.Tests.Start;

/// <summary>
/// The program started by the CAD host stand-in (stubs/CadStandIn) as the plug-in starts it, on an
/// X server of its own (xvfb-run), driven by the stand-in's typed commands.
/// </summary>
public class CadStartTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets an empty home folder of
    /// its own.
    /// </summary>
    private readonly string _home = TestEnvironment.NewTempDirectory();
    private readonly List<string> _cadOutput = [];

    /// <summary>
    /// Walks up from the test's output folder until it finds the solution file; if none exists, the
    /// loop reaches a null parent and throws.
    /// </summary>
    private static string RepositoryRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory!.FullName, "Eltador.RendererHost.sln")))
        {
            directory = directory.Parent;
        }

        return directory.FullName;
    }

    /// <summary>The user accepted the licence agreement before (tests begin behind that check).</summary>
    private string AcceptLicence()
    {
        // Because HOME is set to _home, the program looks for the licence marker under this
        // folder.
        var localData = Directory.CreateDirectory(Path.Combine(_home, "Library", "Application Support", "Eltador")).FullName;
        File.WriteAllText(Path.Combine(localData, "LicenseAccepted"), "accepted");
        return localData;
    }

    private Process StartCad()
    {
        var cadStandIn = Path.Combine(RepositoryRoot(), "stubs", "CadStandIn", "bin", "Debug", "net10.0", "CadStandIn.dll");
        // The stand-in first says which display it runs on, for the clicks of ClickAsync.
        var start = new ProcessStartInfo("xvfb-run", ["-a", "-s", "-screen 0 1280x1024x24", "sh", "-c", "echo \"display $DISPLAY $XAUTHORITY\"; exec dotnet \"$0\" \"$@\"",
            cadStandIn, "--program", Path.Combine(AppContext.BaseDirectory, "Eltador.RendererHost")])
        {
            WorkingDirectory = _home,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Points the home and documents folders into the temporary directory, so nothing outside
        // it is read or written.
        start.Environment["HOME"] = _home;
        start.Environment["XDG_DOCUMENTS_DIR"] = Path.Combine(_home, "Documents");
        var process = Process.Start(start)!;
        // Appends under the same lock WaitForAsync uses; a null line, sent at end of stream, is
        // stored as an empty string.
        process.OutputDataReceived += (_, e) =>
        {
            lock (_cadOutput)
            {
                _cadOutput.Add(e.Data ?? "");
            }
        };
        process.BeginOutputReadLine();
        // Standard error is read and discarded, so the pipe cannot fill up.
        process.BeginErrorReadLine();
        return process;
    }

    /// <summary>
    /// Polls every 100 ms until at least count lines start with the given prefix, then returns the
    /// number of lines collected so far. It fails after 60 seconds and reports all output. For
    /// example, count 2 waits for a second "start: done".
    /// </summary>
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

    /// <summary>
    /// Single requires exactly one log file anywhere under the home folder.
    /// </summary>
    private string Log() => File.ReadAllText(Directory.GetFiles(_home, "Eltador.RendererHost_*.log", SearchOption.AllDirectories).Single());

    [Fact]
    public async Task StartedByCad_ConnectsAndOpensTheWindowBehindTheLicence_AndShutsDownWhenCadCloses()
    {
        AcceptLicence();
        using var cad = StartCad();

        await WaitForAsync("program: Environment.ExecuteNop");
        await cad.StandardInput.WriteLineAsync("start");
        await WaitForAsync("start: done");
        // A second start must find the existing window; the log is later checked for "Activating
        // existing renderer window".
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
        AcceptLicence();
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

    /// <summary>The user clicks in the window of that title, at a point from its bottom-right corner.</summary>
    private async Task ClickAsync(string title, int fromRight, int fromBottom)
    {
        string[] display;
        lock (_cadOutput)
        {
            // The host's first line has the form "display DISPLAY XAUTHORITY", so index 1 is the
            // display and index 2 is the authority file.
            display = _cadOutput.First(l => l.StartsWith("display ", StringComparison.Ordinal)).Split(' ');
        }

        // Waits for a window whose name matches the title, pauses two seconds, reads its WIDTH and
        // HEIGHT, then moves the pointer to the given offset from the bottom-right corner and
        // left-clicks. For example, 138 and 23 on a 600 by 400 window gives the point 462, 377.
        var script = $"w=$(xdotool search --sync --name '{title}' | head -1); sleep 2; eval $(xdotool getwindowgeometry --shell $w); " +
                     $"xdotool mousemove --window $w $((WIDTH-{fromRight})) $((HEIGHT-{fromBottom})); xdotool click 1";
        var xdotool = Process.Start(new ProcessStartInfo("sh", ["-c", script]) { Environment = { ["DISPLAY"] = display[1], ["XAUTHORITY"] = display[2] } })!;
        await xdotool.WaitForExitAsync();
    }

    [Fact]
    public async Task SaveNativeObject_AsksWhereInTheSavePicker_CallsCadsSave_AndRemembersTheFolder()
    {
        var localData = AcceptLicence();
        using var cad = StartCad();
        await WaitForAsync("program: Environment.ExecuteNop");

        await cad.StandardInput.WriteLineAsync("savenative obj1");
        // The picker opens in the program's working folder, with the object's name; the user
        // clicks its OK button.
        await ClickAsync("external document", 138, 23);
        await WaitForAsync("savenative: done");
        await cad.StandardInput.WriteLineAsync("quit");
        await cad.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);

        // The saved file lands in _home because the picker opens in the program's working folder.
        Assert.Contains($"object obj1 saved as {Path.Combine(_home, "obj1.skp")} (1 saved so far)", _cadOutput);
        // The config file must contain the home folder, which shows the chosen folder was
        // remembered.
        Assert.Contains(_home, File.ReadAllText(Path.Combine(localData, "Eltador.config")));
    }

    [Fact]
    public async Task AStartWhoseRegistrationsFail_ReportsTheErrorOnCadsRequests()
    {
        // The documents folder cannot be created: a file stands where it belongs.
        File.WriteAllText(Path.Combine(_home, "Documents"), "");
        using var cad = StartCad();

        // Waits for the version message rather than the nop call that the other tests wait for.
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

        // Exactly one dialog line, so later requests did not open a second error dialog.
        Assert.Single(_cadOutput, l => l.StartsWith("dialog: "));
        Assert.Contains("RendererHostModule startup failure", Log());
        Assert.DoesNotContain("Avalonia startup complete", Log());
        Assert.Contains("The program exited with code 0.", _cadOutput);
    }
}
