/*
 * Tracks which GUI mode the host is in and moves between modes, each backed by an
 * IApplicationModeState looked up by its GuiMode. Entering or resetting a mode runs
 * GenericStateToggleAsync: it offers to save the current mode, disables the current mode's state,
 * enables or disables the target state, then lets GuiModeChanging listeners veto before GuiMode is
 * committed and GuiModeChanged and PropertyChanged are raised. If the commit is vetoed, the target
 * state is toggled back and the previous mode is re-entered. Changes on the active document
 * observer and the live-updates state can force a reset to None. Only one dialog window is kept
 * open at a time; further requests reuse it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;
using Eltador.RendererApi;
using Eltador.RendererApi.Interactions;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.WorldTransfer;
using Eltador.Views;

namespace Eltador.RendererHost.ApplicationState;

public sealed class ApplicationState : IGuiApplicationState
{
    /// <summary>
    /// Built with ToDictionary, so two states that report the same GuiMode make the constructor
    /// throw ArgumentException.
    /// </summary>
    private readonly Dictionary<GuiMode, IApplicationModeState> _applicationModeStates;

    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly ILiveUpdatesState _liveUpdatesState;

    /// <summary>
    /// Swapped for a new instance and disposed on every committed mode change, so anything tied to
    /// CurrentModeSubscriptionLifetime ends when the mode is left.
    /// </summary>
    private WeakSubscriptionLifetime _currentModeSubscriptionLifetime = new WeakSubscriptionLifetime();
    /// <summary>
    /// Non-null only while GuiModeChanging listeners run and their veto is awaited; lets
    /// ResetGuiModeAsync see that a switch to None is already under way.
    /// </summary>
    private GuiMode? _pendingGuiMode;
    /// <summary>
    /// The open dialog and its result task; while set, GenericStateToggleAsync refuses every mode
    /// change.
    /// </summary>
    private (DialogWindow Window, Task<DialogResult?> ResultTask)? _currentDialog;

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler<GuiModeChangingEventArgs> GuiModeChanging;
    public event EventHandler<GuiModeChangedEventArgs> GuiModeChanged;
    public event EventHandler<GuiModeAvailabilityChangedEventArgs> GuiModeAvailabilityChanged;

    public bool HasExited { get; private set; }
    public GuiMode GuiMode { get; private set; }
    public IWeakSubscriptionLifetime CurrentModeSubscriptionLifetime => _currentModeSubscriptionLifetime;
    /// <summary>
    /// Null when no state is registered for the current GuiMode.
    /// </summary>
    public IApplicationModeState CurrentMode => GetApplicationModeState();

    /// <summary>
    /// Both checks compare with true, so a null IsSourceAccessible or a null Source counts as no
    /// valid document.
    /// </summary>
    private bool IsValidDocumentOpen => _rendererActiveDocumentObserver.IsSourceAccessible == true
                                        && _rendererActiveDocumentObserver.Source?.SupportsEmbeddedData == true;

    private static EltadorWindow ApplicationWindow => EltadorApp.Current.MainWindow;

    public ApplicationState(
        IEnumerable<IApplicationModeState> applicationModeStates,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        ILiveUpdatesState liveUpdatesState)
    {
        // Each state's IsAvailable changes are forwarded as GuiModeAvailabilityChanged through the
        // weak event manager, filtered to that one property.
        foreach (var applicationModeState in applicationModeStates)
        {
            PropertyChangedWeakEventManager.AddHandler(applicationModeState, ApplicationModeState_OnIsModeAvailableChanged, this, [nameof(IApplicationModeState.IsAvailable)]);
        }

        _applicationModeStates = applicationModeStates.ToDictionary(s => s.GuiMode);
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        _liveUpdatesState = liveUpdatesState;
        _rendererActiveDocumentObserver.PropertyChanged += RendererActiveDocumentObserver_PropertyChanged;
        _liveUpdatesState.PropertyChanged += LiveUpdatesState_PropertyChanged;
    }

    /// <summary>
    /// None is always allowed and ExportWebStandalone never is. Because GuiMode != mode is
    /// required, the first clause of CanSetGuiMode is false here, and the answer rests on the
    /// state's IsAvailable.
    /// </summary>
    public bool CanEnterGuiMode(GuiMode mode)
    {
        return mode switch
        {
            GuiMode.None => true,
            GuiMode.ExportWebStandalone => false,
            _ => IsValidDocumentOpen && GuiMode != mode && CanSetGuiMode(mode)
        };
    }

    /// <summary>
    /// Requesting the current mode succeeds with no side effects. Document validity is not checked
    /// on this path; availability is checked later by CanSetGuiMode.
    /// </summary>
    public Task<bool> TryEnterGuiModeAsync(GuiMode mode)
    {
        return GuiMode == mode
            ? Task.FromResult(true)
            : InternalTryEnterGuiModeAsync(mode);
    }

    public Task<bool> ResetGuiModeAsync()
    {
        // A switch to None is already pending inside TrySetGuiModeAsync, so no second toggle is
        // started.
        if (_pendingGuiMode == GuiMode.None)
        {
            return Task.FromResult(true);
        }

        // Resetting disables the current mode's state, and GenericStateToggleAsync then commits
        // None. ExportWebStandalone cannot be left this way, and a mode with no registered state
        // throws.
        return GuiMode switch
        {
            GuiMode.None => Task.FromResult(true),
            GuiMode.ExportWebStandalone => Task.FromResult(false),
            var value when _applicationModeStates.TryGetValue(value, out var mode) => GenericStateToggleAsync(mode, false),
            _ => throw new NotImplementedException()
        };
    }

    public void Exit()
    {
        HasExited = true;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasExited)));
    }

    public async Task<DialogResult> ShowDialogAsync(string title, object content,
        Action<MessageBoxFooterBuilder> footerFactory, Control leftContent = null)
    {
        var window = ApplicationWindow;

        // A second caller replaces the open window's title, content and footer, then awaits the
        // same task as the first caller, so both receive the same result.
        if (_currentDialog is var (existingWindow, resultTask))
        {
            MessageBox.SetWindowContent(existingWindow, title, content, footerFactory, leftContent);
            var existingResult = await resultTask;
            // A null result means the window closed without one, reported as Close.
            return existingResult ?? DialogResult.Close;
        }

        var dialogWindow = MessageBox.Create(window, title, content, footerFactory, leftContent);
        var showDialogAsync = dialogWindow.ShowDialog<DialogResult?>(window);
        _currentDialog = (dialogWindow, showDialogAsync);
        // Clears the field only if it still refers to this window. The continuation runs on the
        // synchronization context that was current when the dialog was shown.
        _ = showDialogAsync.ContinueWith(_ =>
        {
            if (_currentDialog?.Window == dialogWindow)
            {
                _currentDialog = null;
            }
        }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.FromCurrentSynchronizationContext());

        var result = await showDialogAsync;
        return result ?? DialogResult.Close;
    }

    private Task<bool> InternalTryEnterGuiModeAsync(GuiMode mode)
    {
        return mode switch
        {
            GuiMode.None => ResetGuiModeAsync(),
            GuiMode.ExportWebStandalone => Task.FromResult(false),
            var value when _applicationModeStates.TryGetValue(value, out var state) => GenericStateToggleAsync(state, true),
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// The current mode always counts as settable. Otherwise None is allowed, ExportWebStandalone
    /// is not, and a registered mode depends on its state's IsAvailable.
    /// </summary>
    private bool CanSetGuiMode(GuiMode mode)
    {
        return GuiMode == mode
               || mode switch
               {
                   GuiMode.None => true,
                   GuiMode.ExportWebStandalone => false,
                   var value when _applicationModeStates.TryGetValue(value, out var state) => state.IsAvailable,
                   // The toolbar's mode commands ask for every mode on each change; one without a state cannot be set.
                   _ => false
               };
    }

    /// <summary>
    /// Order matters: save prompt, disable current state, toggle target state, then commit. Any
    /// failing step returns false. Example: in AssetLibrary, entering mode X disables AssetLibrary
    /// and enables X; if a GuiModeChanging listener vetoes, X is disabled again and AssetLibrary is
    /// re-entered.
    /// </summary>
    private async Task<bool> GenericStateToggleAsync(IApplicationModeState mode, bool isEnabled)
    {
        if (_currentDialog is null && CanSetGuiMode(mode.GuiMode))
        {
            if (await PromptToSaveChangesAsync()
                && await InternalResetGuiModeAsync()
                && await mode.TrySetEnabledAsync(isEnabled))
            {
                if (await TrySetGuiModeAsync(isEnabled ? mode.GuiMode : GuiMode.None))
                {
                    return true;
                }

                // revert to previous state if the mode change was cancelled
                if (await mode.TrySetEnabledAsync(!isEnabled))
                {
                    // GuiMode still holds the old mode, because TrySetGuiModeAsync returned before
                    // assigning. If that mode was None, this reaches ResetGuiModeAsync, which
                    // returns true at once.
                    await InternalTryEnterGuiModeAsync(GuiMode);
                }
            }
        }

        return false;
    }

    private async Task<bool> PromptToSaveChangesAsync()
    {
        var mode = CurrentMode;

        // Only a mode implementing IPromptSave with SavePromptRequired set is asked. A Close
        // answer aborts the switch, and any other answer lets it continue. A null CurrentMode
        // proceeds.
        if (mode is IPromptSave { SavePromptRequired: true } promptSaveChanges
            && await promptSaveChanges.PromptForUnsavedChangesAsync(true) == DialogResult.Close)
        {
            return false;
        }

        return true;
    }

    private async Task<bool> TrySetGuiModeAsync(GuiMode value)
    {
        if (GuiMode == value)
        {
            return true;
        }

        var oldValue = GuiMode;
        var eventArgs = new GuiModeChangingEventArgs(oldValue, value);

        // The finally clears the pending mode whether the change is vetoed, allowed or throws.
        try
        {
            _pendingGuiMode = value;
            GuiModeChanging?.Invoke(this, eventArgs);

            if (await eventArgs.ShouldCancelAsync())
            {
                return false;
            }
        }
        finally
        {
            _pendingGuiMode = null;
        }

        // The old lifetime is disposed before GuiMode changes, so mode-scoped subscriptions end
        // before GuiModeChanged listeners run.
        Interlocked.Exchange(ref _currentModeSubscriptionLifetime, new WeakSubscriptionLifetime()).Dispose();

        GuiMode = value;
        GuiModeChanged?.Invoke(this, new GuiModeChangedEventArgs(oldValue, value));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GuiMode)));

        return true;
    }

    /// <summary>
    /// Only disables the current state; GuiMode itself is committed later by TrySetGuiModeAsync.
    /// </summary>
    private Task<bool> InternalResetGuiModeAsync()
    {
        switch (GuiMode)
        {
            case GuiMode.None:
                return Task.FromResult(true);
            // This case comes before the ExportWebStandalone case, so that mode would be disabled
            // here if a state were registered for it; otherwise it reaches NotSupportedException.
            case var value when _applicationModeStates.TryGetValue(value, out var state):
                return state.TrySetEnabledAsync(false);
            case GuiMode.ExportWebStandalone:
                throw new NotSupportedException();
            default:
                throw new NotImplementedException();
        }
    }

    private void RendererActiveDocumentObserver_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Resets when the document stops being valid after an IsSourceAccessible change, or on any
        // Source change while in SpecifyLocation.
        if ((e.PropertyName is nameof(IRendererActiveDocumentObserver.IsSourceAccessible) && !IsValidDocumentOpen
             || e.PropertyName is nameof(IRendererActiveDocumentObserver.Source) && CurrentMode?.GuiMode == GuiMode.SpecifyLocation)
            )
        {
            // Queued on the UI thread. The returned task is not awaited, so a refused reset goes
            // unreported here.
            Dispatcher.UIThread.InvokeAsync(ResetGuiModeAsync);
        }
    }

    private void LiveUpdatesState_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Leaves AssetLibrary once CAD blocks live updates, the same condition that makes
        // AssetLibraryModeState unavailable.
        if (e.PropertyName == nameof(ILiveUpdatesState.AreLiveUpdatesBlockedByCad)
            && _liveUpdatesState.AreLiveUpdatesBlockedByCad
            && GuiMode == GuiMode.AssetLibrary)
        {
            Dispatcher.UIThread.InvokeAsync(ResetGuiModeAsync);
        }
    }

    private void ApplicationModeState_OnIsModeAvailableChanged(object sender, PropertyChangedEventArgs e)
    {
        var mode = (IApplicationModeState)sender;

        // The args carry a getter rather than a snapshot, so listeners read IsAvailable at the
        // moment they evaluate it.
        GuiModeAvailabilityChanged?.Invoke(this, new GuiModeAvailabilityChangedEventArgs(mode.GuiMode, () => mode.IsAvailable));
    }

    private IApplicationModeState GetApplicationModeState()
    {
        return _applicationModeStates.GetValueOrDefault(GuiMode);
    }
}
