/*
 * Opens the CAD-requested windows headlessly from a renderer container built over a TestCad, which
 * records its calls as strings. The container uses a fresh temporary folder set unless a test
 * passes its own. Show resolves the window's single-instance manager, runs an optional activation
 * callback and returns the window with a task that ends when it closes. Tests act on controls
 * found in the logical tree and check the effects: export calls on the CAD, a feedback report in
 * the local cloud folder, a rendered material preview, or the listed settings.
 */
using System.Text.Json;
using Autofac;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media.Imaging;
using Eltador.Accounts.Services;
using Eltador.Cad.Materials;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Endpoints;
using Eltador.Feedback.Client;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.Views;
using Eltador.Views.GeneralSettings;
using Eltador.Views.Materials;

namespace Eltador.RendererHost.Tests.Cad;

/// <summary>
/// The windows the CAD requests open, shown as EltadorRendererApp shows them, doing their jobs
/// through the program's classes.
/// </summary>
public class CadWindowsTests
{
    /// <summary>
    /// Each test gets a new TestCad, and the documents opened on it are the ones the document panel
    /// offers.
    /// </summary>
    private readonly TestCad _cad = new();

    [AvaloniaFact]
    public async Task DocumentPanel_RunsTheRendererActionFirst_ThenHasCadExportTheChosenDocument()
    {
        _cad.Open(new TestCad.Document("house"));
        _cad.Open(new TestCad.Document("garden"));
        await using var session = new RendererSession();
        await using var container = Build(session);
        var agree = false;
        var asked = 0;
        // The action counts its calls and returns whatever agree holds at that moment, so the same
        // button can be clicked once to refuse and once to accept.
        var (window, closed) = Show<DocumentSelectWindow>(container, w => w.RendererAction = () =>
        {
            asked++;
            return Task.FromResult(agree);
        });
        var garden = window.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == "garden");

        garden.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Eventually.TrueAsync(() => asked == 1, "the renderer action was asked");
        Assert.DoesNotContain("export garden", _cad.Calls);
        Assert.False(closed.IsCompleted);

        // The second click runs the action again, and this time it agrees, so the panel asks CAD
        // to export only the clicked document and then closes.
        agree = true;
        garden.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The ten-second bound keeps a window that never closes from hanging the test.
        await closed.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(2, asked);
        Assert.Contains("export garden", _cad.Calls);
        Assert.DoesNotContain("export house", _cad.Calls);
    }

    [AvaloniaFact]
    public async Task DocumentPanel_WithoutARenderer_OnlyRunsTheRendererActionAndCloses()
    {
        _cad.Open(new TestCad.Document("house"));
        await using var session = new RendererSession();
        // The program's session lookup, which finds no renderer window here.
        await using var container = Build(session, configure: builder => builder.Register<Func<Eltador.Cad.RenderingSync.ICadRenderingSession>>(c =>
        {
            var scope = c.Resolve<ILifetimeScope>();
            return () => scope.Resolve<Eltador.Cad.RenderingSync.ICadRenderingSession>();
        }));
        var asked = false;
        var (window, closed) = Show<DocumentSelectWindow>(container, w => w.RendererAction = () => Task.FromResult(asked = true));

        // The single open document gives the panel exactly one button.
        window.GetLogicalDescendants().OfType<Button>().Single().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await closed.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(asked);
        Assert.DoesNotContain("export house", _cad.Calls);
    }

    [AvaloniaFact]
    public async Task Feedback_SendsTheMessageWithTheProgramsDataAndLogs_ToTheFeedbackFolder()
    {
        var directories = new TestDirectories(TestEnvironment.NewTempDirectory());
        // Puts a log file in the host's log folder; the report must carry its content along.
        var hostLogs = Directory.CreateDirectory(Path.Combine(directories.Logs, "Eltador.RendererHost")).FullName;
        File.WriteAllText(Path.Combine(hostLogs, "Eltador.RendererHost_1.log"), "started");
        await using var session = new RendererSession();
        await using var container = Build(session, directories);
        // Initializing the account manager first lets the form prefill the email with the local
        // user.
        await container.Resolve<IChaosAccountManager>().EnsureInitializedAsync();
        // The Guid makes the message unique, so the search below finds this run's report among any
        // others in the feedback folder.
        var message = $"The lamp is too dark {Guid.NewGuid()}";
        var (window, closed) = Show<FeedbackWindow>(container);
        // The boxes are told apart by their watermarks, and ToDictionary throws if two share one.
        var boxes = window.GetLogicalDescendants().OfType<TextBox>().ToDictionary(b => (string)b.Watermark!);
        Assert.Equal($"{Environment.UserName}@localhost", boxes["Email"].Text);

        boxes["Name"].Text = "Ada";
        boxes["Subject"].Text = "Lighting";
        boxes["Message"].Text = message;
        window.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == "Send").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await closed.WaitAsync(TimeSpan.FromSeconds(30));

        // Single also fails if more than one report holds the message.
        var report = Directory.GetFiles(Path.Combine(new LocalCloudFolder().Root, "Feedback"), "feedback.json", SearchOption.AllDirectories)
            .Single(f => File.ReadAllText(f).Contains(message));
        var data = JsonSerializer.Deserialize<FeedbackData>(File.ReadAllText(report))!;
        Assert.Equal(("Ada", "Lighting", "Rhino 8.0", "1.0.0.1"), (data.CustomerName, data.Subject, data.ProgramVersion, data.EltadorVersion));
        // The log is copied next to feedback.json under its own file name.
        Assert.Equal("started", File.ReadAllText(Path.Combine(Path.GetDirectoryName(report)!, "Eltador.RendererHost_1.log")));
    }

    [AvaloniaFact]
    public async Task MaterialEditor_ShowsThePreselectedMaterial_WithItsPreviewFromThePreviewSubprocess()
    {
        await using var session = new RendererSession();
        await using var container = Build(session);
        var (window, _) = Show<MaterialEditorWindow>(container, w => w.SetInitiallySelectedMaterial(new CadMaterial("Oak")));
        var preview = window.GetLogicalDescendants().OfType<Image>().Single();

        // Waiting also ends on a Preview failed line, so a failed preview shows up in the
        // assertion below rather than as a timeout.
        await Eventually.TrueAsync(() => preview.Source is not null || Texts(window).Any(t => t.StartsWith("Preview failed")), "the preview came back");
        Assert.Equal(["Material Oak", "Preview 200x160"], Texts(window));
        Assert.IsType<Bitmap>(preview.Source);
        window.Close();
    }

    [AvaloniaFact]
    public async Task GeneralSettings_ListTheCurrentGeneralSettings()
    {
        await using var session = new RendererSession();
        await using var container = Build(session);
        // The value is set before the window opens, so its listing has to show jpg.
        container.Resolve<ISettingsDataProvider>().CurrentSettingsData.SetValue<ScreenshotDefaultExtension, string>("jpg");

        var (window, _) = Show<GeneralSettingsWindow>(container);

        var lines = Texts(window);
        // The window shows one text line per setting of the General group.
        Assert.Equal(SettingsGroups.General.Count, lines.Count);
        Assert.Contains("ScreenshotDefaultExtension: jpg", lines);
        window.Close();
    }

    /// <summary>
    /// Builds the renderer container over the test's CAD and either the given folder set or a new
    /// one, and passes configure through to the registrations. It then makes the container the
    /// current Avalonia context.
    /// </summary>
    private IContainer Build(RendererSession session, TestDirectories? directories = null, Action<ContainerBuilder>? configure = null)
    {
        var container = RendererContainer.Build(session, _cad, directories ?? new TestDirectories(TestEnvironment.NewTempDirectory()), configure);
        AvaloniaContext.Current = AvaloniaContext.FromScope(container);
        return container;
    }

    /// <summary>Shows the window as EltadorRendererApp does; the task ends when it closes.</summary>
    private static (T Window, Task Closed) Show<T>(IContainer container, Action<T>? onActivated = null) where T : Eltador.AvaloniaTheme.EltadorWindow
    {
        var manager = container.Resolve<SingleInstanceWindowManager<T>>();
        var closed = manager.ShowAsync(null, onActivated);
        return (manager.Window!, closed);
    }

    /// <summary>
    /// Lines are TextBlocks directly inside a StackPanel, in logical-tree order.
    /// </summary>
    private static List<string> Texts(Window window) =>
        window.GetLogicalDescendants().OfType<TextBlock>().Where(t => t.Parent is StackPanel).Select(t => t.Text!).ToList();

    /// <summary>
    /// A named material to preselect in the editor.
    /// </summary>
    private sealed record CadMaterial(string Name) : ICadMaterial;
}
