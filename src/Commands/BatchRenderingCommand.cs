/*
 * Runs a batch render of several CAD views, either as plain renders or as mono or stereo
 * panoramas. The command is enabled only when its command-state requirements pass and the last
 * query of the CAD views provider returned at least one view; that query runs again each time the
 * provider reports a change. On execution it starts the batch capture state, hides other windows
 * and shows a dialog resolved from a child Autofac scope. It then picks the views for the chosen
 * type and hands them to ViewBatchRenderer, after offering to leave a capture mode that would
 * block rendering. A finally block restores the screenshot license requirement, stops the capture
 * state and shows the windows again.
 */
using Autofac;
using Eltador.AvaloniaTheme;
using Eltador.Cad.Views;
using Eltador.License;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.RendererHost.RendererState;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.ClickTracking;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Screenshot;
using Eltador.ViewModels.ViewManagement;
using Eltador.ViewModels.WorldTransfer;
using Eltador.Views.Screenshot;
using EltadorVRayConv;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

public sealed class BatchRenderingCommand : EltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly BatchRenderingCaptureState _batchRenderingCaptureState;
    private readonly IApplicationState _applicationState;
    private readonly CadViewsProvider _cadViews;
    private readonly ViewBatchRenderer _viewBatchRenderer;
    private readonly PanoramaCaptureState _panoramaCaptureState;
    private readonly TaskScheduler _taskScheduler;
    private readonly ILifetimeScope _lifetimeScope;
    /// <summary>
    /// Result of the latest views query, false until the first query completes, so the command
    /// starts out disabled even when its other requirements pass.
    /// </summary>
    private bool _anyCadViews;

    public BatchRenderingCommand(
        Avalonia.Visual owner,
        ILogger logger,
        Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        BatchRenderingCaptureState batchRenderingCaptureState,
        IApplicationState applicationState,
        CadViewsProvider cadViews,
        ViewBatchRenderer viewBatchRenderer,
        PanoramaCaptureState panoramaCaptureState,
        IAutoQaPerformanceLogger autoQaPerformanceLogger,
        ILifetimeScope lifetimeScope)
        : base(owner, logger, autoQaPerformanceLogger)
    {
        // The license requirement set here is swapped for the panorama one during panorama runs
        // and set back in OnExecuteAsync's finally block.
        _commandState = commandStateFactory.Invoke(this)
            .RequiresRenderer(true)
            .RequiresApiCaptureState(true)
            .RequiresRendererDocument(true, true)
            .RequiresLicense(l => l.IsFeatureScreenshotAvailable)
            .IsLockedInVR(true)
            .IsLockedInGuiModes(GuiMode.VideoEditor, GuiMode.AssetEditor)
            .IsLockedWhileEditingSiteContext();
        _commandState.CommandStateChanged += OnSetAvailability;

        _batchRenderingCaptureState = batchRenderingCaptureState;
        _applicationState = applicationState;
        _cadViews = cadViews;
        _viewBatchRenderer = viewBatchRenderer;
        _panoramaCaptureState = panoramaCaptureState;
        // Captured here so continuations in OnCadViewsChanged run on the synchronization context
        // current at construction; this call throws if there is none.
        _taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        _lifetimeScope = lifetimeScope;

        Title = Commands.BatchRendering_Title;
        ToolTip = Commands.BatchRendering_HelpText;

        _cadViews.ViewsChanged += WeakEventHandler.Build<EventArgs>(OnCadViewsChanged, this, h => _cadViews.ViewsChanged -= h);

        // Runs while _anyCadViews is still false, so the command is disabled with the no-views
        // tooltip until the query below finishes.
        SetAvailability();
        OnCadViewsChanged(_cadViews, EventArgs.Empty);
    }

    private void OnCadViewsChanged(object? sender, EventArgs e)
    {
        // A normal GCHandle keeps this command reachable until the continuation runs; each call
        // allocates its own handle and that continuation frees it.
        var thisHandle = System.Runtime.InteropServices.GCHandle.Alloc(this);

        _cadViews.GetViewsAsync(CancellationToken.None).ContinueWith(t =>
        {
            // Faulted or cancelled queries, or a command with no visible window, leave
            // _anyCadViews at its previous value.
            if (t.IsCompletedSuccessfully && thisHandle.Target is BatchRenderingCommand command && command.HasVisibleWindow)
            {
                command._anyCadViews = t.Result.Count > 0;
                command.SetAvailability();
            }

            // Runs on every path through the continuation, so the handle allocated above is always
            // released.
            thisHandle.Free();
        }, _taskScheduler);
    }

    private void OnSetAvailability(object? sender, EventArgs e)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        // For example, with the command state enabled but zero views, the command is disabled and
        // the tooltip names this command in the no-views message.
        IsEnabled = _commandState.IsEnabled
                    && _anyCadViews;
        // A reason from the command state wins over the default help text; the no-views text below
        // overrides both only when the state itself is enabled.
        ToolTip = _commandState.ToolTip ?? Commands.BatchRendering_HelpText;
        if (_commandState.IsEnabled && !_anyCadViews)
            ToolTip = string.Format(Commands.Shared_Locked_NoViews_Body, Title);
    }

    protected override async Task OnExecuteAsync(object parameter)
    {
        // Checks the requirements again at run time, because the enabled flag may be stale.
        _commandState.VerifyCanExecute();

        // The capture state and the hidden windows are undone by the finally block at the end of
        // this method.
        _batchRenderingCaptureState.Start();
        HideOtherWindows();

        // PerspectiveViewsProvider is a single instance within this child scope, so the dialog and
        // the Resolve below get the same object; the scope is disposed when the method returns.
        using var dialogScope = _lifetimeScope.BeginLifetimeScope(builder =>
        {
            builder.RegisterType<PerspectiveViewsProvider>().SingleInstance();
        });

        var dialog = dialogScope.Resolve<BatchRenderingDialog>();
        try
        {
            // Cancel, a result other than true, or no selection ends the run here; the finally
            // block still runs.
            if (await dialog.ShowDialog<bool?>(Window) != true || dialog.SelectedViews == null)
            {
                return;
            }

            PerspectiveViewsProvider perspectiveViews = dialogScope.Resolve<PerspectiveViewsProvider>();

            IEnumerable<ICadView> viewsToRender;
            try
            {
                // Panoramas keep only the selected views that also have a perspective state, and
                // Intersect drops duplicates: selected A, B, C and perspective B, C, D give B, C.
                viewsToRender = dialog.BatchRenderingType switch
                {
                    BatchRenderingType.SelectedViews => dialog.SelectedViews.ToList(),
                    BatchRenderingType.MonoPanoramas or BatchRenderingType.StereoPanoramas => dialog.SelectedViews.Intersect(perspectiveViews.GetViewsWithPerspectiveState()).ToList(),
                    _ => throw new InvalidOperationException($"Unsupported batch rendering type: {dialog.BatchRenderingType}")
                };
            }
            catch (InvalidOperationException ex)
            {
                // Any InvalidOperationException raised while choosing views, including the
                // unsupported-type case, is reported with the no-views message.
                throw new CommandExecutionException(nameof(BatchRenderingCommand), string.Format(Commands.Shared_Locked_NoViews_Body, Commands.BatchRendering_Title), ex);
            }

            switch (dialog.BatchRenderingType)
            {
                case BatchRenderingType.SelectedViews:
                    await ExecuteViewsRenderingAsync(viewsToRender);
                    break;
                case BatchRenderingType.MonoPanoramas:
                    // Switches the license requirement to the panorama feature so that
                    // VerifyLicense in ExecutePanoramasRenderingAsync checks it.
                    _commandState.RequiresLicense(l => l.IsFeaturePanoramaAvailable, Commands.CapturePanorama_Mono_Title);
                    await ExecutePanoramasRenderingAsync(viewsToRender, false);
                    break;
                case BatchRenderingType.StereoPanoramas:
                    _commandState.RequiresLicense(l => l.IsFeaturePanoramaAvailable, Commands.CapturePanorama_Stereo_Title);
                    await ExecutePanoramasRenderingAsync(viewsToRender, true);
                    break;
                default:
                    // Not reachable, because the view selection above already threw for any other
                    // type.
                    break;
            }
        }
        finally
        {
            _commandState.RequiresLicense(l => l.IsFeatureScreenshotAvailable);
            _batchRenderingCaptureState.Stop();
            ShowOtherWindows();
        }
    }

    private async Task ExecutePanoramasRenderingAsync(IEnumerable<ICadView> views, bool isStereo)
    {
        _commandState.VerifyLicense(true);

        var renderType = isStereo
            ? BatchRenderingType.StereoPanoramas
            : BatchRenderingType.MonoPanoramas;
        // Stores stereo or mono on the shared panorama state before the renderer starts.
        _panoramaCaptureState.IsStereo = isStereo;

        // False means the user declined to leave the current mode, or leaving it failed; the run
        // ends without an error.
        if (!await CheckIsBatchCapturePossibleAsync())
            return;

        try
        {
            await _viewBatchRenderer.RenderViewsAsync(Window, views, renderType);
        }
        catch (OperationCanceledException)
        {
        } // Don't allow the cancellation exception to leak to avoid an exception dialog being shown
        catch (Exception ex)
        {
            // The wrapped exception keeps only the message, under the name of the matching
            // panorama command.
            throw new CommandExecutionException(isStereo ? "CapturePanoramaStereoCommand" : "CapturePanoramaMonoCommand", ex.Message);
        }
    }

    private async Task ExecuteViewsRenderingAsync(IEnumerable<ICadView> views)
    {
        if (!await CheckIsBatchCapturePossibleAsync())
            return;

        try
        {
            await _viewBatchRenderer.RenderViewsAsync(Window, views, BatchRenderingType.SelectedViews);
        }
        catch (CaptureStateCouldNotOccupyException ex)
        {
            // An occupied capture state is reported as a capture already in progress, and the
            // renderer's message is included.
            throw new CommandExecutionException(
                nameof(TakeScreenshotCommand),
                string.Format(
                    Commands.Shared_Error_CaptureInProgress_Body, Commands.BatchRendering_Title,
                    ex.Message),
                ex);
        }
        catch (OperationCanceledException)
        {
        } // Don't allow the cancellation exception to leak to avoid an exception dialog being shown
        catch (Exception ex)
        {
            throw new CommandExecutionException(nameof(TakeScreenshotCommand), ex.Message, ex);
        }
    }

    private async Task<bool> CheckIsBatchCapturePossibleAsync()
    {
        // Only these two modes block batch capture; in any other mode rendering goes ahead without
        // asking.
        if (_applicationState.GuiMode is GuiMode.StandardCapture or GuiMode.AutoQa)
        {
            // Ask user if he wants to exit standard screenshot mode
            string modeText = GuiModeTextConverter.ConvertToLocalizedText(_applicationState.GuiMode);
            string titleText = string.Format(Commands.Shared_Error_LeaveModeConfirmation_Title, modeText, Commands.BatchRendering_Title);
            string bodyText = string.Format(Commands.Shared_Error_LeaveModeConfirmation_Body, modeText, Commands.BatchRendering_Title);
            var result = await MessageBox.ShowAsync(
                Window,
                titleText,
                bodyText,
                footer => footer
                    .WithYesButton()
                    .WithNoButton());

            if (result != DialogResult.Yes)
                return false;

            // False means the mode could not be left, so the user sees an error box and nothing is
            // rendered.
            var leavingSucceeded = await _applicationState.ResetGuiModeAsync();
            if (!leavingSucceeded)
            {
                var errorTitle = string.Format(Commands.Shared_Error_LeaveModeFailed_Title, modeText);
                var errorMessage = string.Format(Commands.Shared_Error_LeaveModeFailed_Body, modeText);

                await MessageBox.ShowAsync(Window, errorTitle, errorMessage, footer => footer.WithOkButton());
                return false;
            }
        }

        return true;
    }
}
