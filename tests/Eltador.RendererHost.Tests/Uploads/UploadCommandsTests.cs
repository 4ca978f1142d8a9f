/*
 * Drives the three upload and export commands end to end on the headless UI thread, against a
 * renderer container whose cloud is a folder under the test's temporary root. StartAsync adds the
 * commands and their dependencies to the container. It also swaps process launching for a recorder
 * and the storage provider for a proxy whose save picker returns a fixed path. It then signs in,
 * shows the House document and opens a window to own the dialogs. Each test runs one command and
 * checks the files, listings, started processes and enabled state it leaves behind.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using Autofac;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using Eltador.Accounts.Services;
using Eltador.AvaloniaTheme;
using Eltador.Execution;
using Eltador.Integration;
using Eltador.License;
using Eltador.Progress;
using Eltador.Renderer;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.Progress;
using Eltador.RendererHost.Tests.Commands;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.Standalone;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.WebStandalone;
using Eltador.Views.CloudCollaboration;
using Eltador.Views.Settings;
using Eltador.Views.UploadsMigration;

namespace Eltador.RendererHost.Tests.Uploads;

/// <summary>
/// Tests in the same xUnit collection do not run in parallel with one another.
/// </summary>
[Collection(RendererCollection.Name)]
public class UploadCommandsTests
{
    private readonly TestDirectories _directories = new(TestEnvironment.NewTempDirectory());
    private readonly TestCad _cad = new();
    /// <summary>
    /// Filled by RecordingProcesses in place of real process launches, so a test can assert what
    /// would have been opened.
    /// </summary>
    private readonly List<ProcessStartInfo> _started = [];

    [AvaloniaFact]
    public async Task WebExport_UploadsTheZippedScene_ToTheCloudFolder_WhereItIsListed()
    {
        var (session, container, window) = await StartAsync();
        // Using declarations are disposed in reverse order, so the container is disposed before
        // the session.
        await using var _ = session;
        using var __ = container;

        // The window is passed as the Visual the command uses as its owner. The command parameter
        // itself is null.
        await container.Resolve<StandaloneWebExportCommand>(new TypedParameter(typeof(Visual), window)).ExecuteAsync(null!);

        var package = Assert.Single(await container.Resolve<IAccountWebStandaloneProvider>().GetAllAsync());
        Assert.Equal("House", package.ProjectName);
        // The view link is a file URI, and its local path is the zip, which must lie under the
        // Cloud folder registered in StartAsync.
        var zipFile = new Uri(package.ViewLink).LocalPath;
        Assert.StartsWith(Path.Combine(_directories.Root, "Cloud"), zipFile);
        using (var zip = ZipFile.OpenRead(zipFile))
        {
            // Entry names are sorted before comparing, so the order the exporter writes them in
            // does not matter.
            Assert.Equal(["index.html", "model/scene.json"], zip.Entries.Select(e => e.FullName).Order());
        }

        // Opening the result goes through IProcessProvider exactly once, with the link's absolute
        // URI as the file name.
        Assert.Equal(new Uri(package.ViewLink).AbsoluteUri, Assert.Single(_started).FileName);
        Assert.False(container.Resolve<StandaloneExportState>().IsRunning);
    }

    [AvaloniaFact]
    public async Task StandaloneExport_WritesTheProgramFile()
    {
        // The save picker proxy hands this path back to the command as the file the user chose.
        var target = Path.Combine(_directories.Root, "House.exe");
        var (session, container, window) = await StartAsync(target);
        await using var _ = session;
        using var __ = container;

        await container.Resolve<StandaloneExportCommand>(new TypedParameter(typeof(Visual), window)).ExecuteAsync(null!);

        using var program = ZipFile.OpenRead(target);
        // The program file is read as a zip with one entry: scene.json inside a folder named House
        // followed by eight lowercase hex digits.
        Assert.Matches("^House[0-9a-f]{8}/scene.json$", Assert.Single(program.Entries).FullName);
        Assert.False(container.Resolve<StandaloneExportState>().IsRunning);
    }

    [AvaloniaFact]
    public async Task UploadScene_OpensTheUploadDialog_AndStaysDisabledUntilItCloses()
    {
        var (session, container, window) = await StartAsync();
        await using var _ = session;
        using var __ = container;
        var command = container.Resolve<UploadSceneCommand>(new TypedParameter(typeof(Visual), window));

        // Not awaited: the command is still running while its dialog is open, which lets the test
        // check its state mid-run.
        var run = command.ExecuteAsync(null!);

        var dialog = Assert.IsType<SceneUploadDialog>(Assert.Single(window.OwnedWindows));
        Assert.False(command.IsEnabled);
        dialog.Close();
        // Closing the dialog lets the command finish, and only then is it enabled again.
        await run;
        Assert.True(command.IsEnabled);
    }

    /// <summary>The renderer started with the House document shown, signed in, and a window to own the commands.</summary>
    private async Task<(RendererSession Session, IContainer Container, EltadorWindow Window)> StartAsync(string? saveTo = null)
    {
        // The callback adds these registrations to the ones RendererContainer.StartAsync already
        // makes.
        var (session, container) = await RendererContainer.StartAsync(_cad, _directories, builder =>
        {
            builder.RegisterInstance(new AllowingLicenseLogic()).As<ILicenseLogic>();
            UploadsRegistrations.Register(builder, Path.Combine(_directories.Root, "Cloud"));
            // Resolving IWebStandaloneProvider is forwarded to IAccountWebStandaloneProvider, the
            // provider the web export test lists packages from.
            builder.Register<IWebStandaloneProvider>(c => c.Resolve<IAccountWebStandaloneProvider>());
            // SingleInstance lets the commands and the test's IsRunning check see the same export
            // state.
            builder.RegisterType<StandaloneExportState>().SingleInstance();
            builder.RegisterType<StandaloneExporter>().As<IStandaloneExporter>();
            builder.RegisterType<StandaloneGenerator>().As<IStandaloneGenerator>();
            builder.RegisterType<UploadMigrationDialogs>().As<IUploadMigrationDialogs>();
            builder.RegisterType<ProgressInfo>().As<IProgressInfo>();
            builder.RegisterType<ProgressWindow>();
            builder.RegisterType<RendererProgressOverlay>().As<IRendererProgressOverlay>().SingleInstance();
            builder.RegisterType<VersionReader>().As<IVersionReader>();
            builder.RegisterType<SettingsExportFailedView>();
            builder.RegisterType<SceneUploadDialog>();
            builder.RegisterInstance(new RecordingProcesses(_started)).As<IProcessProvider>();
            // DispatchProxy.Create returns an object that both implements IStorageProvider and
            // derives from SavePicker. The cast through object reaches Target. Target stays null
            // when a test passes no saveTo.
            var picker = DispatchProxy.Create<IStorageProvider, SavePicker>();
            ((SavePicker)(object)picker).Target = saveTo;
            builder.RegisterInstance(picker).As<IStorageProvider>();
            builder.RegisterType<StandaloneWebExportCommand>();
            builder.RegisterType<StandaloneExportCommand>();
            builder.RegisterType<UploadSceneCommand>();
        });
        // Signs in before any command runs, since the commands work with the signed-in account.
        await container.Resolve<IChaosAccountManager>().EnsureInitializedAsync();
        var house = new TestCad.Document("House");
        container.Resolve<IViewportContextProvider>().Context = new ViewportContext(house, null);
        // The renderer takes up the new context on its own thread, so this polls for up to 10
        // seconds until the observer shows the House document.
        await Eventually.TrueAsync(() => container.Resolve<IRendererActiveDocumentObserver>().Source == house, "the House document shown");
        var window = new EltadorWindow();
        window.Show();
        return (session, container, window);
    }

    private sealed class RecordingProcesses(List<ProcessStartInfo> started) : IProcessProvider
    {
        public Process? Start(ProcessStartInfo startInfo)
        {
            started.Add(startInfo);
            // Returning null means nothing is launched; only the start info is kept.
            return null;
        }
    }

    /// <summary>A storage provider whose save picker picks the target file.</summary>
    public class SavePicker : DispatchProxy
    {
        public string? Target { get; set; }

        /// <summary>
        /// Only SaveFilePickerAsync is answered, with the file at Target. Any other member of
        /// IStorageProvider throws NotSupportedException naming the method.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method?.Name == nameof(IStorageProvider.SaveFilePickerAsync)
            ? Task.FromResult<IStorageFile?>(PickedFile.Of(Target!))
            : throw new NotSupportedException(method?.Name);
    }

    /// <summary>The picked file: its name and path.</summary>
    public class PickedFile : DispatchProxy
    {
        private string _path = "";

        public static IStorageFile Of(string path)
        {
            // The proxy is created first and its path is set afterwards, because DispatchProxy
            // builds the instance itself with no way to pass arguments.
            var file = DispatchProxy.Create<IStorageFile, PickedFile>();
            ((PickedFile)(object)file)._path = path;
            return file;
        }

        /// <summary>
        /// Property reads arrive as their getter methods. For /tmp/x/House.exe, Name gives
        /// House.exe and Path gives a URI built from the full path. Any other member throws.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method?.Name switch
        {
            "get_Name" => Path.GetFileName(_path),
            "get_Path" => new Uri(_path),
            _ => throw new NotSupportedException(method?.Name),
        };
    }
}
