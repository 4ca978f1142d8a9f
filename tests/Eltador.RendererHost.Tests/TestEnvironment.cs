using System.Runtime.CompilerServices;

namespace Eltador.RendererHost.Tests;

/// <summary>
/// Points HOME at a fresh folder before any test runs, so the program's per-user folders
/// (ApplicationDirectories, the log collectors' folders) are made under it, not in the real home.
/// </summary>
internal static class TestEnvironment
{
    public static string Home { get; private set; } = "";

    [ModuleInitializer]
    internal static void Initialize()
    {
        Home = Directory.CreateTempSubdirectory("eltador-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(Home, "Documents"));
    }

    public static string NewTempDirectory() => Directory.CreateTempSubdirectory("eltador-test-").FullName;
}

/// <summary>
/// Waits for something the renderer reports from its own thread.
/// </summary>
internal static class Eventually
{
    public static async Task TrueAsync(Func<bool> condition, string what)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, $"Timed out waiting for: {what}");
            await Task.Delay(10);
        }
    }
}
