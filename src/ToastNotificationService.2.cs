using Avalonia.Controls;
using Avalonia.Interactivity;
using Eltador.AvaloniaTheme;
using Eltador.AvaloniaTheme.ToastControl;
using Eltador.RendererApi;
using Eltador.RendererHost.ApplicationState;
using Eltador.ViewModels;
using Eltador.Views;
using System.Collections.Generic;
using Avalonia.Controls.Primitives;
using Avalonia.Styling;
using Avalonia.Threading;

namespace Eltador.RendererHost
{
    /// <summary>
    /// Shows at most one toast at a time, queued in order, held back while modal dialogs are open
    /// and, for renderer windows, until the GUI mode matches the one captured when the toast was
    /// queued.
    /// </summary>
    public class ToastNotificationService : IToastNotificationService
    {
        #region Members
        
        /// <summary>
        /// Wrapper containing metadata about the target window for a toast.
        /// </summary>
        private record ToastTarget(EltadorWindow TargetWindow, GuiMode? Mode);
        
        /// <summary>
        /// Data object containing all information needed to build and display
        /// a ToastControl and store it in the pending queue.
        /// </summary>
        private record ToastNotification(
            ToastTarget Target,
            string Header,
            string Message,
            Action OnClosed,
            int Duration,
            ToastActionButton[] Buttons,
            ControlTheme IconTheme = null,
            ToastOverlayWindowOptions OverlayWindowOptions = null
        );
        
        /// <summary>
        /// Insertion order is display order, except that renderer toasts for another GUI mode are
        /// skipped over until their mode returns.
        /// </summary>
        private readonly LinkedList<ToastNotification> _pendingToasts = [];
        /// <summary>
        /// Tracks which dialogs are counted so a window opened or closed twice changes the count
        /// only once.
        /// </summary>
        private readonly HashSet<Window> _modalWindows = [];
        private readonly Lock _modalSync = new();

        /// <summary>
        /// True from the moment a toast is taken from the queue until its close callback runs;
        /// guards against showing two at once.
        /// </summary>
        private bool _isShowing;
        private int _activeModalDialogs;

        private readonly ILogger _logger;
        private readonly IGuiApplicationState _applicationState;

        private ToastOverlayWindow _activeToastWindow;
        
        private GuiMode _currentGuiMode;
        
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ToastNotificationService"/> class.
        /// </summary>
        /// <param name="logger">Logger used for diagnostics and tracing.</param>
        /// <param name="guiApplicationState">Application state used to determine the current GUI mode.</param>
        /// <param name="eltador">Eltador instance reference used for lifecycle events and cleanup.</param>
        /// <exception cref="ArgumentNullException"><paramref name="logger"/> is null.</exception>
        public ToastNotificationService(ILogger logger, IGuiApplicationState guiApplicationState, IEltadorInstance eltador)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _applicationState = guiApplicationState;
            
            // A weak handler keeps the application state from holding this service alive.
            _applicationState.GuiModeChanging += WeakEventHandler.Build<GuiModeChangingEventArgs>(
                ApplicationModeState_OnGuiModeChanging,
                this,
                h => _applicationState.GuiModeChanging -= h);
            // Class handlers see every window, which is how dialogs are detected without each
            // dialog reporting itself.
            Window.WindowClosedEvent.AddClassHandler<Window>(OnWindowClosed);
            Window.WindowOpenedEvent.AddClassHandler<Window>(OnWindowOpened);
            // On renderer stop, queued toasts are dropped and any visible toast is closed
            // immediately.
            eltador.EltadorStopped += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                _logger.LogInformation("Eltador stopped - clearing toast queue.");
                _pendingToasts.Clear();
                CloseCurrentToast();
            });
        }
        #endregion

        public void ShowToast(EltadorWindow targetWindow, string message, string header = null, int duration = -1,
            ControlTheme iconTheme = null, ToastOverlayWindowOptions overlayWindowOptions = null, params ToastActionButton[] buttons)
        {
            _logger.LogInformation($"Enqueue toast: '{header ?? "No Header"}' - '{message}' (duration: {duration}ms)");

            // The mode is captured now so a toast queued in one mode is not shown after switching
            // to another.
            var target = CreateToastTarget(targetWindow);

            _pendingToasts.AddLast(
                new ToastNotification(
                    target,
                    header,
                    message,
                    OnToastClosed,
                    duration,
                    buttons,
                    iconTheme,
                    overlayWindowOptions
                    )
                );
            
            TryShowNext();
        }
        
        /// <summary>
        /// Wraps the target window and current GUI mode into a ToastTarget to ensure
        /// mode transitions are not applied incorrectly while queued.
        /// </summary>
        /// <param name="targetWindow"></param>
        private ToastTarget CreateToastTarget(EltadorWindow targetWindow) =>
            new ToastTarget(
                targetWindow,
                targetWindow is IRendererWindow ? _currentGuiMode : null
            );

        
        /// <summary>
        /// Attempts to display the next queued toast if eligible.  
        /// For renderer windows, display is allowed only when the target matches the current GUI mode.  
        /// For other windows, the toast may show immediately.
        /// </summary>
        private void TryShowNext()
        {
            // Only one toast is displayed at a time; the next is attempted from OnToastClosed.
            if (_isShowing)
                return;

            using (_modalSync.EnterScope())
            {
                // Toasts stay queued while any modal dialog is open; closing the last dialog
                // retries.
                if (_activeModalDialogs > 0)
                {
                    _logger.LogDebug("Modal dialog active; deferring toasts.");
                    return;
                }
            }
            
            var node = _pendingToasts.First;
            // Finds the first eligible entry, so a non-renderer toast can overtake renderer toasts
            // waiting for their mode.
            while (node != null)
            {
                var target = node.Value.Target;
                if (target.TargetWindow is not IRendererWindow)
                    break;
                if (target.TargetWindow is IRendererWindow && _currentGuiMode == target.Mode)
                    break;
                node = node.Next;
            }

            // Nothing eligible: entries stay queued until a mode change or close event retries.
            if (node is null)
                return;

            // Set before showing so reentrant calls from within display cannot start a second
            // toast.
            _isShowing = true;

            _pendingToasts.Remove(node);
            OnShowToast(node.Value.Target.TargetWindow, node.Value);
        }
        
        #region Toast Window Handling

        /// <summary>
        /// Callback which tries to show the next toast.
        /// </summary>
        private void OnToastClosed()
        {
            _logger.LogDebug("Toast closed.");
            _isShowing = false;
            TryShowNext();
        }
        
        // Force close the currently shown toast. Used when the renderer stops
        // or the GUI mode changes.
        private void CloseCurrentToast()
        {
            _logger.LogDebug("Closing current toast.");
            if (_isShowing)
            {
                // Tears down the old window first so the next toast can open its own overlay.
                OnCloseCurrentToastRequested();
                OnToastClosed();
            }
        }

        /// <summary>
        /// Handles a window-closed event and removes any pending toast queue entries
        /// associated with the closing window instance.
        /// </summary>
        /// <param name="window">The window that was closed.</param>
        /// <param name="args">Window event args.</param>
        private void OnWindowClosed(Window window, EventArgs args)
        {
            // Overlay windows carry no queued entries, so only real target windows purge the
            // queue.
            if (window is not ToastOverlayWindow)
            {
                var node = _pendingToasts.First;
                while (node != null)
                {
                    // Toasts for a closed window are dropped since there is nowhere to show them.
                    if (node.Value.Target.TargetWindow == window)
                    {
                        var next = node.Next;
                        _pendingToasts.Remove(node);
                        node = next;
                    }
                    else
                    {
                        node = node.Next;
                    }
                }
            }
            
            ToastControl toast = null;
            var shouldTryShowNext = false;
            using (_modalSync.EnterScope())
            {
                if (_modalWindows.Remove(window))
                {
                    _activeModalDialogs--;
                    if (_activeModalDialogs < 0)
                    {
                        _logger.LogWarning("Active modal count went negative; correcting to 0.");
                        _activeModalDialogs = 0;
                    }

                    _logger.LogDebug($"Modal dialog closed. Count={_activeModalDialogs}");
                }

                // Runs for any closed window, not just dialogs, so non-dialog closes also resume
                // the current toast and retry the queue.
                if (_activeModalDialogs == 0)
                {
                    toast = _activeToastWindow?.Toast as ToastControl;
                    shouldTryShowNext = true;
                }
            }

            // Resumed outside the lock so toast callbacks never run while it is held.
            toast?.ResumeAutoClose();
            if (shouldTryShowNext)
                TryShowNext();
        }

        /// <summary>
        /// Handles a window-opened event and updates active modal state if the opened window
        /// is a dialog. Pauses any visible toast while a modal dialog is open.
        /// </summary>
        /// <param name="window">The window that was opened.</param>
        /// <param name="args">Window event args.</param>
        private void OnWindowOpened(Window window, EventArgs args)
        {
            if (!window.IsDialog)
                return;

            ToastControl toast;
            using (_modalSync.EnterScope())
            {
                if (_modalWindows.Add(window))
                {
                    _activeModalDialogs++;
                    _logger.LogDebug($"Modal dialog opened. Count={_activeModalDialogs}");
                }

                // Paused even when the dialog was already counted, so an open dialog always halts
                // the auto-close timer.
                toast = _activeToastWindow?.Toast as ToastControl;
            }

            toast?.PauseAutoClose();
        }
        
        #endregion Toast Window Handling

        #region GUI Change Detection

        /// <summary>
        /// Handles GUI mode change events and updates the internal mode state.
        /// Ensures no toast is displayed while the GUI is not in a valid state.
        /// </summary>
        private void ApplicationModeState_OnGuiModeChanging(object sender, GuiModeChangedEventArgs e)
        {
            // Exceptions are swallowed so a toast failure cannot disrupt the mode switch.
            try
            {
                HandleGuiModeChange(e.OldMode, e.NewMode);
            }
            catch (Exception)
            {
                /* NOOP */
            }
        }
        public void HandleGuiModeChange(GuiMode oldMode, GuiMode newMode)
        {
            // Stored before closing so the retry triggered by the close already uses the new mode.
            _currentGuiMode = newMode;
            
            _logger.LogDebug( $"Handling GUI mode change: {oldMode} -> {newMode}");
            
            // Only renderer overlays are tied to a mode; toasts on other windows survive the
            // switch.
            if(_isShowing && _activeToastWindow is RendererToastOverlayWindow)
                CloseCurrentToast();
            else
                TryShowNext();
            
        }
        #endregion

        #region Events

        private void OnShowToast(EltadorWindow targetWindow, ToastNotification toast)
        {
            _logger.LogDebug($"Showing toast: '{toast.Header ?? "No Header"}' - '{toast.Message}' (duration: {toast.Duration}ms)");
            
            // A second overlay is never created; the notification handed in here is then lost
            // because it has already left the queue.
            if (_activeToastWindow is not null)
            {
                _logger.LogInformation("A toast is already active. Skipping new toast.");
                return;
            }
            
            _activeToastWindow = CreateToastOverlayWindow(targetWindow);
            
            var toastControl = new ToastControl
            {
                Title = toast.Header,
                Message = toast.Message,
                MinimumDuration = toast.Duration,
                IconTheme = toast.IconTheme,
                Buttons = toast.Buttons
            };
            
            // Apply overlay option properties
            var options = toast.OverlayWindowOptions;
            if (options is not null)
            {
                toastControl.HorizontalAlignment = options.HorizontalAlignment;
                toastControl.VerticalAlignment = options.VerticalAlignment;
                toastControl.Margin = options.Margin;
            }
            
            var window = _activeToastWindow;
            toastControl.Closed += (_, _) =>
            {
                try
                {
                    window.Close();
                    // A forced close has already cleared the field and reported the close.
                    if (_activeToastWindow != window)
                        return;
                    _activeToastWindow = null;
                    // The window is cleared before OnClosed so the next toast can open its own
                    // overlay.
                    toast.OnClosed();
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, "Failed to close active toast window or invoke OnClose.");
                }
            };
            
            _activeToastWindow.SetToast(toastControl);
        }

        public ToastOverlayWindow CreateToastOverlayWindow(EltadorWindow window)
        {
            if (window is not IRendererWindow rendererWindow)
                return new ToastOverlayWindow(window);
            
            return new RendererToastOverlayWindow(rendererWindow);
        }

        private void OnCloseCurrentToastRequested()
        {
            // Window operations must run on the UI thread; the renderer stop event may arrive on
            // another thread.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Invoke(OnCloseCurrentToastRequested);
                return;
            }

            _logger.LogInformation("QueueCleared: Attempting to close toast window.");
            if (_activeToastWindow is not null)
            {
                _logger.LogInformation("Active toast window found, closing.");
                var window = _activeToastWindow;
                // Cleared right away so a following toast is not rejected while the close
                // finishes; the close handler then only closes its own window.
                _activeToastWindow = null;
                if (window.Toast is ToastControl toast)
                {
                    // Closes instantly so the overlay is gone before the new mode or shutdown
                    // proceeds.
                    toast.CloseAnimation = ToastControl.CloseAnimations.None;
                    toast.CloseAsync();
                }
                
            }
            else
                _logger.LogInformation("No active toast window to close.");
        }

        #endregion Events
    }
}
