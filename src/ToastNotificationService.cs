/*
 * Keeps a queue of toast requests and shows them one at a time, each in an overlay window built
 * for its target window. ShowToast appends a request and calls TryShowNext, which picks the first
 * entry aimed at a plain window, or at a renderer window whose recorded mode matches the current
 * GUI mode. When a toast closes, its callback clears the showing flag and tries the next entry.
 * Class-wide window open and close handlers count open dialogs: while any is open the queue waits
 * and the active toast's auto-close is paused. A GUI mode change closes a renderer toast, and a
 * renderer stop empties the queue and closes the current toast.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Autofac;
using Chaos.Eris.Avalonia;
using Chaos.NotificationManager;
using Eltador.AvaloniaTheme;
using Eltador.RendererApi;
using Eltador.RendererHost.ApplicationState;
using Eltador.ViewModels;
using Eltador.Views;

namespace Eltador.RendererHost
{
    /// <summary>
    /// CanShowNewToast is raised as changed whenever any of its three inputs changes, so bindings
    /// can follow it.
    /// </summary>
    public class ToastNotificationService : ObservableObject, IToastNotificationService
    {
        /// <summary>
        /// Kept in enqueue order; a linked list so TryShowNext and OnWindowClosed can unlink
        /// entries from the middle.
        /// </summary>
        private readonly LinkedList<ToastNotification> _pendingToasts = new();
        /// <summary>
        /// Dialog windows already counted, so a window is counted and uncounted at most once.
        /// </summary>
        private readonly HashSet<Window> _modalWindows = [];
        /// <summary>
        /// Guards _modalWindows and the dialog count together.
        /// </summary>
        private readonly Lock _modalSync = new();
        private bool _isShowing;
        private int _activeModalDialogs;
        private bool _chaosToastActive;
        private readonly ILogger _logger;

        private readonly IGuiApplicationState _applicationState;

        /// <summary>
        /// Non-null while an overlay is up; OnShowToast refuses to build a second one.
        /// </summary>
        private ToastOverlayWindow _activeToastWindow;
        /// <summary>
        /// Holds the default GuiMode value until the first mode change arrives.
        /// </summary>
        private GuiMode _currentGuiMode;
        /// <summary>
        /// The setter raises a change only when the value actually differs.
        /// </summary>
        private bool IsShowing
        {
            get => _isShowing;
            set
            {
                if (_isShowing != value)
                {
                    _isShowing = value;
                    RaisePropertyChanged(nameof(CanShowNewToast));
                }
            }
        }

        private int ActiveModalDialogs
        {
            get => _activeModalDialogs;
            set
            {
                if (_activeModalDialogs != value)
                {
                    _activeModalDialogs = value;
                    RaisePropertyChanged(nameof(CanShowNewToast));
                }
            }
        }

        /// <summary>
        /// With no toast shown but one dialog open (count 1), this is false.
        /// </summary>
        public bool CanShowNewToast =>
            !IsShowing && ActiveModalDialogs == 0 && !_chaosToastActive;

        public ToastNotificationService(ILogger logger, IGuiApplicationState guiApplicationState, IEltadorInstance eltador, IChaosNotifications chaosNotifications)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _applicationState = guiApplicationState;
            ((IApplicationState)_applicationState).GuiModeChanging += WeakEventHandler.Build<GuiModeChangingEventArgs>(ApplicationModeState_OnGuiModeChanging, this, h => ((IApplicationState)_applicationState).GuiModeChanging -= h);

            // Class handlers fire for every Window in the app, including the toast overlays
            // themselves.
            Window.WindowClosedEvent.AddClassHandler<Window>(OnWindowClosed);
            Window.WindowOpenedEvent.AddClassHandler<Window>(OnWindowOpened);

            chaosNotifications.ToastOpened += WeakEventHandler.Build<ToastDisplayEventArgs>(OnChaosToastOpened, this, h => chaosNotifications.ToastOpened -= h);
            chaosNotifications.ToastClosed += WeakEventHandler.Build<ToastDisplayEventArgs>(OnChaosToastClosed, this, h => chaosNotifications.ToastClosed -= h);

            // The queue is cleared first so that the TryShowNext run inside CloseCurrentToast
            // finds nothing to show.
            eltador.EltadorStopped += (s, e) => Dispatcher.UIThread.Post(() =>
            {
                LoggerExtensionMethods.LogInformation(_logger, "Eltador stopped - clearing toast queue.");
                // Clear all pending toasts and close current toast
                _pendingToasts.Clear();
                // Close animation must happen in Toast window Dispatcher -> CloseCurrentToast will handle it.
                CloseCurrentToast();
            });
        }

        private void OnChaosToastOpened(object sender, ToastDisplayEventArgs e)
        {
            _chaosToastActive = true;
            RaisePropertyChanged(nameof(CanShowNewToast));
        }

        private void OnChaosToastClosed(object sender, ToastDisplayEventArgs e)
        {
            _chaosToastActive = false;
            RaisePropertyChanged(nameof(CanShowNewToast));
        }

        /// <summary>
        /// Duration defaults to -1 and is passed unchanged as the control's MinimumDuration.
        /// </summary>
        public void ShowToast(EltadorWindow targetWindow, string message, string header = null, int duration = -1, ErisIcon icon = null, ToastOverlayWindowOptions overlayWindowOptions = null, params ToastControl.ToastActionButton[] buttons)
        {
            LoggerExtensionMethods.LogInformation(_logger, $"Enqueue toast: '{header ?? "No Header"}' - '{message}' (duration: {duration}ms)");

            // The target records the GUI mode at enqueue time, not at display time.
            var target = CreateToastTarget(targetWindow);

            _pendingToasts.AddLast(new ToastNotification(target, header, message, OnToastClosed, duration, buttons, icon, overlayWindowOptions));
            TryShowNext();
        }

        /// <summary>
        /// A renderer window in mode A gives (window, A); any other window gives (window, null) and
        /// is shown regardless of mode.
        /// </summary>
        private ToastTarget CreateToastTarget(EltadorWindow targetWindow) =>
            new(targetWindow, targetWindow is IRendererWindow ? _currentGuiMode : null);

        private record ToastTarget(EltadorWindow TargetWindow, GuiMode? Mode);

        private record ToastNotification(ToastTarget Target, string Header, string Message, Action OnClosed, int Duration, ToastControl.ToastActionButton[] Buttons, ErisIcon Icon = null, ToastOverlayWindowOptions OverlayWindowOptions = null);

        /// <summary>
        /// Example: the queue holds a renderer toast from mode A, then a toast for a plain window,
        /// and the current mode is B; the first is skipped and the second shown, while the renderer
        /// toast waits until the mode is A again.
        /// </summary>
        private void TryShowNext()
        {
            if (_isShowing)
            {
                return;
            }

            if (ActiveModalDialogs > 0)
            {
                LoggerExtensionMethods.LogDebug(_logger, "Modal dialog active; deferring toasts.");
                return;
            }


            LinkedListNode<ToastNotification> notificationNode = _pendingToasts.First;

            while (notificationNode != null)
            {
                var (targetWindow, mode) = notificationNode.Value.Target;

                if (targetWindow is not IRendererWindow)
                {
                    break;
                }

                if (targetWindow is IRendererWindow && _currentGuiMode == mode)
                {
                    break;
                }

                notificationNode = notificationNode.Next;
            }

            // When nothing matches, the queue stays idle until the next enqueue, toast close or
            // window close.
            if (notificationNode == null)
            {
                return;
            }

            // The flag is set before showing, so any re-entrant TryShowNext returns at once.
            IsShowing = true;
            _pendingToasts.Remove(notificationNode);
            OnShowToast(notificationNode.Value.Target.TargetWindow, notificationNode.Value);
        }

        /// <summary>
        /// Passed as the OnClosed callback of every notification, so each closed toast advances the
        /// queue.
        /// </summary>
        private void OnToastClosed()
        {
            LoggerExtensionMethods.LogDebug(_logger, "Toast closed.");
            IsShowing = false;
            TryShowNext();
        }

        /// <summary>
        /// Does nothing when no toast is shown. Otherwise the window close is requested on the UI
        /// thread first, so the next toast can open its own overlay, and then the flag is cleared
        /// and the next entry tried.
        /// </summary>
        private void CloseCurrentToast()
        {
            LoggerExtensionMethods.LogDebug(_logger, "Closing current toast.");
            if (IsShowing)
            {
                OnCloseCurrentToastRequested();
                OnToastClosed();
            }
        }

        /// <summary>
        /// For any closed window other than a toast overlay, pending toasts aimed at it are dropped
        /// because they could never be shown.
        /// </summary>
        private void OnWindowClosed(Window window, EventArgs args)
        {

            if (window is not ToastOverlayWindow)
            {
                LinkedListNode<ToastNotification> node = _pendingToasts.First;
                while (node != null)
                {
                    if (node.Value.Target.TargetWindow == window)
                    {
                        // Next is read before Remove, because a removed node no longer links to
                        // its neighbours.
                        var next = node.Next;
                        _pendingToasts.Remove(node);
                        node = next;
                        continue;
                    }
                    node = node.Next;
                }
            }

            ToastControl toast = null;
            var shouldResume = false;
            using (_modalSync.EnterScope())
            {
                // Remove returns false for windows never counted on open, so only dialogs
                // decrement the count.
                if (_modalWindows.Remove(window))
                {
                    ActiveModalDialogs--;
                    if (ActiveModalDialogs < 0)
                    {
                        LoggerExtensionMethods.LogWarning(_logger, "Active modal count went negative; correcting to 0.");
                        ActiveModalDialogs = 0;
                    }
                    LoggerExtensionMethods.LogDebug(_logger, $"Modal dialog closed. Count={ActiveModalDialogs}");
                }
                // This runs on every window close while no dialog is open, so any close resumes
                // auto-close and retries the queue.
                if (ActiveModalDialogs == 0)
                {
                    // The toast is taken inside the lock, but the call on it happens outside.
                    toast = _activeToastWindow?.Toast as ToastControl;
                    shouldResume = true;
                }
            }

            toast?.ResumeAutoClose();
            if (shouldResume)
            {
                TryShowNext();
            }
        }

        /// <summary>
        /// Only dialog windows count; Add returning false keeps a repeated open event from counting
        /// the same window twice.
        /// </summary>
        private void OnWindowOpened(Window window, EventArgs args)
        {
            // only isModal windows
            if (!window.IsDialog)
            {
                return;
            }

            ToastControl toast;
            using (_modalSync.EnterScope())
            {
                if (_modalWindows.Add(window))
                {
                    ActiveModalDialogs++;
                    LoggerExtensionMethods.LogDebug(_logger, $"Modal dialog opened. Count={ActiveModalDialogs}");
                }
                toast = _activeToastWindow?.Toast as ToastControl;
            }
            // The active toast's countdown stays paused until the dialog count falls back to zero.
            toast?.PauseAutoClose();
        }

        private void ApplicationModeState_OnGuiModeChanging(object sender, GuiModeChangedEventArgs e)
        {
            try
            {
                HandleGuiModeChange(e.OldMode, e.NewMode);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The new mode is stored before closing, so the TryShowNext run from CloseCurrentToast
        /// matches pending toasts against the new mode.
        /// </summary>
        public void HandleGuiModeChange(GuiMode oldMode, GuiMode newMode)
        {
            _currentGuiMode = newMode;
            LoggerExtensionMethods.LogDebug(_logger, $"Handling GUI mode change: {oldMode} -> {newMode}");
            // Only renderer overlays are closed; a toast over any other window outlives a mode
            // change.
            if (IsShowing && _activeToastWindow is RendererToastOverlayWindow)
            {
                CloseCurrentToast();
            }
            else
            {
                TryShowNext();
            }
        }

        private void OnShowToast(EltadorWindow targetWindow, ToastNotification toast)
        {
            LoggerExtensionMethods.LogDebug(_logger, $"Showing toast: '{toast.Header ?? "No Header"}' - '{toast.Message}' (duration: {toast.Duration}ms)");

            if (_activeToastWindow != null)
            {
                LoggerExtensionMethods.LogInformation(_logger, "A toast is already active. Skipping new toast.");
                return;
            }
            _activeToastWindow = CreateToastOverlayWindow(targetWindow);

            var toastControl = new ToastControl()
            {
                Title = toast.Header,
                Message = toast.Message,
                MinimumDuration = toast.Duration,
                Icon = toast.Icon,
                Buttons = toast.Buttons
            };

            // Options override alignment and margin; null leaves the control's defaults.
            ToastOverlayWindowOptions options = toast.OverlayWindowOptions;
            if (options != null)
            {
                toastControl.HorizontalAlignment = options.HorizontalAlignment;
                toastControl.VerticalAlignment = options.VerticalAlignment;
                toastControl.Margin = options.Margin;
            }

            // The field is cleared before OnClosed runs, because OnClosed leads to TryShowNext and
            // OnShowToast, which would skip the next toast while the field was still set.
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
                    toast.OnClosed();
                }
                catch (Exception e)
                {
                    LoggerExtensionMethods.LogException(_logger, e, "Failed to close active toast window or invoke OnClose.");
                }
            };

            _activeToastWindow.SetToast(toastControl);
        }

        /// <summary>
        /// Renderer windows get a RendererToastOverlayWindow, the type HandleGuiModeChange checks
        /// to decide whether to close it.
        /// </summary>
        public ToastOverlayWindow CreateToastOverlayWindow(EltadorWindow window)
        {
            return window is IRendererWindow rendererWindow
                ? new RendererToastOverlayWindow(rendererWindow)
                : new ToastOverlayWindow(window);
        }

        /// <summary>
        /// Called off the UI thread, it re-enters itself through a blocking
        /// Dispatcher.UIThread.Invoke.
        /// </summary>
        private void OnCloseCurrentToastRequested()
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Invoke(OnCloseCurrentToastRequested);
                return;
            }

            LoggerExtensionMethods.LogInformation(_logger, "QueueCleared: Attempting to close toast window.");
            // Close active toast if exists
            if (_activeToastWindow != null)
            {
                LoggerExtensionMethods.LogInformation(_logger, "Active toast window found, closing.");
                var window = _activeToastWindow;
                // Cleared without waiting for CloseAsync, so a following toast is not rejected
                // while the close finishes; the Closed handler then only closes its own window.
                _activeToastWindow = null;
                if (window.Toast is ToastControl toastControl)
                {
                    // With no close animation, the toast is dismissed without the usual animated
                    // exit.
                    toastControl.CloseAnimation = ToastControl.CloseAnimations.None;
                    toastControl.CloseAsync();
                }
            }
            else
            {
                LoggerExtensionMethods.LogInformation(_logger, "No active toast window to close.");
            }
        }
    }
}
