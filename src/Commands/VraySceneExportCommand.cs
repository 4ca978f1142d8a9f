/*
 * Runs in steps that can each end it quietly: a dialog over the CAD views, then a folder picker,
 * then the exporter run between Start and Stop of the shared export state. Availability follows
 * the command state built in the constructor and is refreshed on each change it raises. Any failed
 * views are reported together in one CommandExecutionException.
 */
using Avalonia;
using Avalonia.Platform.Storage;
using Eltador.Cad.Views;
using Eltador.Renderer;
using Eltador.RendererHost.RendererState;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.Views.VrayScene;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

/// <summary>
/// Exports the views the user picks to V-Ray scene files in a folder the user picks, one file per
/// view, and lists the views that failed.
/// </summary>
public sealed class VraySceneExportCommand : EltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly VraySceneExportState _vraySceneExportState;
    private readonly ICadViews _cadViews;
    private readonly ViewVraySceneExporter _viewVraySceneExporter;
    private readonly Func<IStorageProvider> _storageProviderFactory;

    public VraySceneExportCommand(
        Visual owner,
        ILogger logger,
        Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        VraySceneExportState vraySceneExportState,
        ICadViews cadViews,
        ViewVraySceneExporter viewVraySceneExporter,
        Func<IStorageProvider> storageProviderFactory,
        IAutoQaPerformanceLogger autoQaPerformanceLogger)
        : base(owner, logger, autoQaPerformanceLogger)
    {
        // The chain builds one state object whose IsEnabled and ToolTip drive SetAvailability; the
        // command needs a renderer, capture state and a renderer document, and is locked in VR and
        // while site context is edited.
        _commandState = commandStateFactory(this)
            .RequiresRenderer()
            .RequiresApiCaptureState()
            .RequiresRendererDocument(true, true)
            .IsLockedInVR()
            .IsLockedWhileEditingSiteContext();
        _commandState.CommandStateChanged += OnSetAvailability;
        _vraySceneExportState = vraySceneExportState;
        _cadViews = cadViews;
        _viewVraySceneExporter = viewVraySceneExporter;
        _storageProviderFactory = storageProviderFactory;

        Title = Commands.VraySceneExport_Title;
        // Sets the initial state here, before any change event has arrived.
        SetAvailability();
    }

    private void OnSetAvailability(object? sender, EventArgs args)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        IsEnabled = _commandState.IsEnabled;
        // A tooltip from the command state wins; without one the general help text shows.
        ToolTip = _commandState.ToolTip ?? Commands.VraySceneExport_HelpText;
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // Checked again at run time, since the state can change after the button was enabled.
        _commandState.VerifyCanExecute();

        var dialog = new VraySceneExportDialog(await _cadViews.GetViewsAsync());
        // A dialog closed with false or null, or with no view picked, ends the command without an
        // error.
        if (await dialog.ShowDialog<bool?>(Window) != true || dialog.SelectedViews.Count == 0)
        {
            return;
        }

        var folders = await _storageProviderFactory().OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = Commands.VraySceneExport_OutputDir_Title });
        // Anything but exactly one folder with a local path, for example a cancelled picker
        // returning zero folders, ends quietly.
        if (folders.Count != 1 || folders[0].TryGetLocalPath() is not { } targetFolder)
        {
            return;
        }

        VRaySceneExportResult[] results;
        _vraySceneExportState.Start();
        try
        {
            results = await _viewVraySceneExporter.ExportViewsAsync(dialog.SelectedViews, targetFolder);
        }
        finally
        {
            // Stop runs in finally, so the export state is cleared even when the exporter throws.
            _vraySceneExportState.Stop();
        }

        // Each failed view is listed with its error; a view without a file and error was cancelled.
        var failed = results.Where(r => r.Error is not null).Select(r => $"{r.ViewName}: {r.Error!.Message}").ToList();
        // With failures in views A and B, the message body gets "A: message" and "B: message" on
        // separate lines.
        if (failed.Count > 0)
        {
            throw new CommandExecutionException(nameof(VraySceneExportCommand),
                string.Format(Commands.VraySceneExport_Error_Body, string.Join(Environment.NewLine, failed)));
        }
    }
}
