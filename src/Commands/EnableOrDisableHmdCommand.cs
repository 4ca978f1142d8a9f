using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Utilities;
using Eltador.Cad.Documents;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using static Eltador.Localization.Commands;

namespace Eltador.RendererHost.Commands;

/// <summary>
/// Toggles the HMD mode.
/// </summary>
public sealed class EnableOrDisableHmdCommand : EltadorUiCommand
{
    private readonly ICommandState _commandState;
    private readonly IHmdState _hmdState;
    private readonly Task<bool> _primaryGpuVrSupportTask;
    private readonly ICadDocuments _documents;

    /// <summary>
    /// Reports unsupported until the probe finishes, so VR cannot be enabled while support is still
    /// being determined.
    /// </summary>
    private bool IsVrSupported
    {
        get
        {
            if (!_primaryGpuVrSupportTask.IsCompletedSuccessfully)
            {
                return false;
            }

            return _primaryGpuVrSupportTask.Result;
        }
    }

    /// <inheritdoc cref="EnableOrDisableHmdCommand"/>
    public EnableOrDisableHmdCommand(
        Visual owner,
        ILogger logger,
        Func<IEltadorUiCommand, ICommandState> commandStateFactory,
        IHmdState hmdState,
        IGpuProfileProvider gpuProfileProvider,
        ICadDocuments documents,
        IAutoQaPerformanceLogger autoQaPerformanceLogger)
        : base(owner, logger, autoQaPerformanceLogger)
    {
        // Every GUI mode except VR and the default (no mode) is locked, so switching is allowed
        // only outside the other modes, as long as a capture is not in progress and artistic mode
        // is off.
        _commandState = commandStateFactory(this)
            .RequiresApiCaptureState(true)
            .IsLockedInGuiModes(Enum.GetValues<GuiMode>().Where(m => m != GuiMode.Vr && m != GuiMode.None).ToArray())
            .IsLockedInArtisticMode(true);
        _commandState.CommandStateChanged += OnSetAvailability;
        _hmdState = hmdState;
        // The continuation reads the exception so a failed GPU query is observed rather than left
        // unhandled, and it treats a failure as no VR support. This continuation therefore always
        // completes successfully.
        _primaryGpuVrSupportTask = gpuProfileProvider.GetPrimaryGpuProfileAsync().ContinueWith(t =>
            {
                _ = t.Exception; // Observe exception
                return t.IsCompletedSuccessfully && t.Result.IsVrSupported;
            });
        _documents = documents;

        Title = Hmd_Title;
        ToolTip = Hmd_HelpText;

        // Disabling the command while the task is running might be a better
        // UX, but it would also leave the button disabled if for some reason
        // in the future a task never completes (progress reports, checkpoints,
        // zombie task, /cat)
        _primaryGpuVrSupportTask.ContinueWith(
                task => SetAvailability(),
                TaskScheduler.FromCurrentSynchronizationContext());

        PropertyChangedWeakEventManager.AddHandler(_hmdState, OnSetAvailability, this);
        WeakEventHandlerManager.Subscribe<ICadDocuments, ActiveDocumentChangedEventArgs, EnableOrDisableHmdCommand>(
            _documents,
            nameof(_documents.ActiveDocumentChanged),
            OnSetAvailability);
    }

    private void OnSetAvailability(object? sender, EventArgs e)
    {
        SetAvailability();
    }

    private void SetAvailability()
    {
        // While the headset is on, the command stays enabled even if the command state would lock
        // it, so VR can always be turned off. Hardware support and an active document are required
        // in both directions.
        IsEnabled = (_commandState.IsEnabled || _hmdState.IsEnabled) && IsVrSupported && _documents.ActiveDocument is not null;
        IsActive = _hmdState.IsEnabled;
        ToolTip = _commandState.ToolTip ??
                  (_hmdState.IsEnabled
                      ? Hmd_Disable_HelpText
                      : Hmd_Enable_HelpText);

        // Incompatible hardware overrides any other tooltip, including lock reasons.
        if (!IsVrSupported)
        {
            ToolTip = Hmd_Incompatible_HelpText;
        }
    }

    #region Command members

    protected override Task OnExecuteAsync(object? parameter)
    {
        // Lock checks apply only when turning VR on, so leaving VR is never blocked by them.
        if (!_hmdState.IsEnabled)
        {
            _commandState.VerifyCanExecute();
        }

        // The hardware check runs after the lock checks, so a locked command reports its lock
        // reason before any hardware incompatibility.
        if (!IsVrSupported)
        {
            throw new CommandExecutionException(nameof(EnableOrDisableHmdCommand), Hmd_Incompatible_HelpText);
        }

        _hmdState.IsEnabled = !_hmdState.IsEnabled;

        return Task.CompletedTask;
    }

    #endregion
}
