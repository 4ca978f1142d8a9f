using Avalonia;
using Avalonia.Headless;
using Eltador.RendererHost.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApplication))]

namespace Eltador.RendererHost.Tests;

/// <summary>
/// Headless Avalonia application for the tests that need the UI thread, on the theme's application base as the program is.
/// </summary>
public class TestApplication : Eltador.AvaloniaTheme.EltadorApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApplication>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
