/*
 * Runs the built host executable as a child process and checks its exit code, its raw standard
 * output and the log file it writes. Each run points HOME and XDG_DOCUMENTS_DIR at a per-test
 * temporary folder. RunAsync starts the process, drains both output streams and waits up to 60
 * seconds for it to exit. The GPU test feeds the primary GPU's description from a first run into a
 * second run. The restart test searches the temporary home for the single log the run left behind.
 */
using System.Diagnostics;
using Eltador.RendererApi;

namespace Eltador.RendererHost.Tests.Start;

/// <summary>The program started as its own process, with the arguments its callers pass.</summary>
public class StartTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own home folder, and the log
    /// search below sees only files from its own run.
    /// </summary>
    private readonly string _home = TestEnvironment.NewTempDirectory();

    private async Task<(int ExitCode, byte[] StdOut)> RunAsync(params string[] args)
    {
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Eltador.RendererHost"), args)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Overriding these for the child keeps its per-user folders and logs inside _home instead
        // of the real user folders or the shared home that TestEnvironment sets for the test
        // process.
        start.Environment["HOME"] = _home;
        start.Environment["XDG_DOCUMENTS_DIR"] = Path.Combine(_home, "Documents");
        using var process = Process.Start(start)!;
        using var stdOut = new MemoryStream();
        // Output is copied as raw bytes from the base stream rather than read as text, because the
        // answers are deserialized or compared byte by byte. The copy starts before the wait so
        // that a full pipe cannot stall the child.
        var copy = process.StandardOutput.BaseStream.CopyToAsync(stdOut);
        // Standard error is read and discarded so that its redirected pipe cannot fill up and
        // block the process.
        _ = process.StandardError.ReadToEndAsync();
        // The token only bounds the wait: after 60 seconds WaitForExitAsync throws
        // OperationCanceledException and the test fails.
        await process.WaitForExitAsync(new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);
        // Awaiting the copy after exit ensures all output has been taken before ToArray runs.
        await copy;
        return (process.ExitCode, stdOut.ToArray());
    }

    [Fact]
    public async Task GpuQueries_AnswerOnStandardOutput()
    {
        // Exactly one profile in the list written to standard output must be flagged as the
        // primary GPU.
        var (exitCode, gpus) = await RunAsync(Startup.QueryGpusArgument);
        var primary = Assert.Single(GpuProfile.Deserialize(new MemoryStream(gpus))!, g => g.IsPrimaryGpu);

        // The second run takes the primary GPU's description as the argument after the DLSS query
        // flag. Its whole output must be one zero byte.
        var (_, dlss) = await RunAsync(Startup.QueryDlssArgument, primary.Description);

        Assert.Equal(0, exitCode);
        Assert.Equal("Eltador stand-in GPU", primary.Description);
        Assert.Equal([(byte)0], dlss);
    }

    [Fact]
    public async Task TooManyRestarts_EndTheProcessAtOnce_WithItsLogLine()
    {
        // With restart attempt 11, above the limit of 10 named in the expected log line, the
        // process must log that it gives up and exit with code 0 without ever starting Avalonia.
        var (exitCode, _) = await RunAsync(ApplicationArgs.PortArgument, "1", ApplicationArgs.RestartAttemptArgument, "11");

        Assert.Equal(0, exitCode);
        // Single fails if the run wrote no log or more than one log under the temporary home.
        var log = Directory.GetFiles(_home, "Eltador.RendererHost_*.log", SearchOption.AllDirectories).Single();
        Assert.Contains("Giving up after 10 restart attempts", File.ReadAllText(log));
        Assert.DoesNotContain("Starting Avalonia", File.ReadAllText(log));
    }
}
