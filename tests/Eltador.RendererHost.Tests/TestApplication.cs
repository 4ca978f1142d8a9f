using Avalonia;
using Avalonia.Headless;
using Eltador.RendererHost.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApplication))]

namespace Eltador.RendererHost.Tests;

/// <summary>
/// Headless Avalonia application for the tests that need the UI thread.
/// </summary>
public class TestApplication : Application
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApplication>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>The program's theme, which gives the controls their templates.</summary>
    public override void Initialize() => Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
}
