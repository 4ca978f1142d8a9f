using Avalonia;
using Avalonia.Headless;
using Eltador.RendererHost.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApplication))]

namespace Eltador.RendererHost.Tests;

/// <summary>
/// Headless Avalonia application for the tests that need the UI thread: the program's own app,
/// started without a CAD port, so the mode states find the window a test makes its main window.
/// </summary>
public class TestApplication : EltadorRendererApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApplication>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
