/*
 * Keeps this macOS process's Avalonia windows in step with its parent process, the host
 * application, by showing, hiding and raising them as the host or this process is activated,
 * hidden or unhidden. Setup looks up the parent process as a running application and, if one is
 * found, creates a single BehaviorLifetime. That object subscribes to workspace app-status
 * notifications and to class-wide window events. Three flags shared between the handlers break
 * feedback loops: activating the renderer window first activates the host, and the host's
 * activation notification then reactivates this process. The utility extensions compute the
 * desired visibility and topmost state for each window kind, show a window without activating it,
 * and collect its child windows.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;
using Eltador.MacInterop;
using Eltador.MacInterop.AppKit;
using Eltador.MacInterop.Foundation;
using NSWindow = Eltador.MacInterop.AppKit.Window;
using Window = Avalonia.Controls.Window;

namespace Eltador.RendererHost;

[SupportedOSPlatform("macos")]
public static class MacApplicationBehavior
{
    /// <summary>
    /// Holds the single behavior instance. It stays null when the parent process is not a running
    /// application, so in that case a later Setup call does not throw.
    /// </summary>
    private static BehaviorLifetime? _instance;

    public static void Setup(IClassicDesktopStyleApplicationLifetime applicationLifetime, ILogger logger)
    {
        if (_instance != null)
            throw new InvalidOperationException("Behaviour already started.");

        // If the parent process is not found as a running application, no handlers are registered
        // and windows keep their default behavior.
        var parentProcessId = LibC.GetParentProcessId();
        if (RunningApplication.RunningApplicationWithProcessIdentifier(parentProcessId) is { } app)
            _instance = new BehaviorLifetime(applicationLifetime, app, logger);
    }

    private class BehaviorLifetime
    {
        private readonly IClassicDesktopStyleApplicationLifetime _applicationLifetime;
        private readonly RunningApplication                      _hostApplication;
        private readonly ILogger                                 _logger;
        private readonly WorkspaceObserver                       _workspaceObserver;

        /// <summary>
        /// Set while a renderer-window activation is being handed to the host. It is cleared once
        /// the host's activation notification has been processed.
        /// </summary>
        private bool _activatingRendererWindow;
        /// <summary>
        /// Set for the duration of OnAppStatusChanged, so window activations caused by that
        /// processing are not treated as user activations.
        /// </summary>
        private bool _processingAppStatusChange;
        /// <summary>
        /// Set while UpdateWindowStates runs, so the Opened and Activated handlers ignore changes
        /// it makes itself.
        /// </summary>
        private bool _updatingWindowStates;

        public BehaviorLifetime(
            IClassicDesktopStyleApplicationLifetime applicationLifetime,
            RunningApplication                      hostApp,
            ILogger                                 logger)
        {
            _applicationLifetime               = applicationLifetime;
            _hostApplication                   = hostApp;
            _logger                            = logger;
            _workspaceObserver                 = WorkspaceObserver.GetObserver();
            _workspaceObserver.AppStatusChanged += OnAppStatusChanged;

            // These class handlers cover every Window instance, including windows created later,
            // and are never removed.
            Window.LoadedEvent.AddClassHandler<Window>(OnWindowLoaded, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            Window.WindowOpenedEvent.AddClassHandler<Window>(OnWindowOpened, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            Window.WindowClosedEvent.AddClassHandler<Window>(OnWindowClosed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            InputElement.KeyDownEvent.AddClassHandler<Window>(OnWindowKeyDown, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }

        /// <summary>
        /// A hide or unhide notification fixes the host's hidden state directly. Any other name,
        /// including the empty string passed from OnWindowOpened, falls back to querying IsHidden.
        /// </summary>
        private (bool IsVisible, bool Topmost) GetStateForWindow(Window window, string notificationName)
        {
            var stageManagerEnabled = UserDefaults.IsStageManagerEnabled();
            var owningApplication   = Workspace.MenuBarOwningApplication;
            // True when the menu bar belongs to this process or to the host.
            var isCurrentOrHostApp  = owningApplication == RunningApplication.Current || owningApplication == _hostApplication;

            bool hostApplicationHidden = notificationName switch
            {
                "NSWorkspaceDidHideApplicationNotification" => true,
                "NSWorkspaceDidUnhideApplicationNotification" => false,
                _ => _hostApplication.IsHidden
            };

            Log($"GetStateForWindow {window.GetType().Name} with {{ stageManagerEnabled: {stageManagerEnabled}, isCurrentOrHostApp: {isCurrentOrHostApp}, hostApplicationHidden: {hostApplicationHidden} }}");
            return window.GetStateForWindow(stageManagerEnabled, isCurrentOrHostApp, hostApplicationHidden);
        }

        private void OnAppStatusChanged(object? sender, Notification e)
        {
            _processingAppStatusChange = true;

            var notificationName  = e.Name;
            // The sending application may be null, which the null-conditional in the log below
            // allows for; a null sender matches neither comparison.
            var sendingApplication = RunningApplication.FromPointer(e.UserInfo.GetValueHandle("NSWorkspaceApplicationKey"));
            var self              = RunningApplication.Current;

            Log($"begin OnAppStatusChanged -> {notificationName}. Sender is {{ BundleIdentifier: '{sendingApplication?.BundleIdentifier}', IsEltador: {sendingApplication == self}, IsHostApp: {sendingApplication == _hostApplication} }}.");

            if (sendingApplication == _hostApplication || sendingApplication == self)
            {
                // Invoke runs synchronously on the UI thread, so the window updates finish before
                // the activation check below and before the flag is cleared.
                Dispatcher.UIThread.Invoke(() => UpdateWindowStates(notificationName));

                // Completes the handoff started in OnRendererWindowActivated. Once the host
                // reports it is active, this process is activated on top of it. The flag is then
                // cleared, so later host activations do not reactivate this process.
                if (_activatingRendererWindow && sendingApplication == _hostApplication &&
                    notificationName == "NSWorkspaceDidActivateApplicationNotification")
                {
                    Log($"Activate Eltador application '{self.BundleIdentifier}'");
                    self.ActivateWithOptions(RunningApplication.ActivationOptions.ActivateIgnoringOtherApps);
                    _activatingRendererWindow = false;
                }
            }

            Log("end AppStatusChanged");
            _processingAppStatusChange = false;
        }

        private void UpdateWindowStates(string notificationName)
        {
            // While a handoff is pending, updates are skipped. This includes the host activation
            // notification that completes the handoff, because the flag is only cleared after the
            // Invoke call.
            if (_activatingRendererWindow)
                return;

            _updatingWindowStates = true;

            // Update all windows that don't have an owner and are not RendererWindows.
            var toolWindows = _applicationLifetime.Windows
                                                  .Where(w => !(w is RendererWindow) && w.Owner == null &&
                                                              !(w is EltadorWindow { OriginalOwner: not null }))
                                                  .ToList();
            foreach (var toolWindow in toolWindows)
            {
                var (isVisible, isTopmost) = GetStateForWindow(toolWindow, notificationName);
                var visibilityChanged      = toolWindow.IsVisible != isVisible;
                Log($"Configuring '{toolWindow.GetType().Name}' in response to '{notificationName}'. Desired state: {{ IsVisible: {isVisible}, Topmost: {isTopmost} }}. Current window state: {{ IsVisible: {toolWindow.IsVisible}, Topmost: {toolWindow.Topmost} }}");

                // Topmost and child windows are only touched when visibility actually changes. A
                // tool window whose visibility already matches keeps its current Topmost even if
                // the desired value differs.
                if (visibilityChanged)
                {
                    toolWindow.SetVisibility(isVisible);
                    toolWindow.Topmost = isTopmost;
                    _applicationLifetime.ChildrenOf(toolWindow)
                                        .ForEach(x =>
                                        {
                                            Log($"Configuring child window '{x.GetType().Name}' in response to '{notificationName}'. Desired state: {{ IsVisible: {isVisible}, Topmost: {isTopmost} }}. Current window state: {{ IsVisible: {x.IsVisible}, Topmost: {x.Topmost} }}");
                                            x.SetVisibility(isVisible);
                                            x.Topmost = isTopmost;
                                        });
                }

                Log($"Finished configuring '{toolWindow.GetType().Name}'.");
            }


            // At most one RendererWindow is expected; SingleOrDefault throws if two exist.
            var rendererWindow = _applicationLifetime.Windows.OfType<RendererWindow>().SingleOrDefault();
            if (rendererWindow != null)
            {
                var (isVisible, isTopmost) = GetStateForWindow(rendererWindow, notificationName);
                Log($"Configuring RendererWindow in response to '{notificationName}'. Desired state: {{ IsVisible: {isVisible}, Topmost: {isTopmost} }}. Current window state: {{ IsVisible: {rendererWindow.IsVisible}, Topmost: {rendererWindow.Topmost} }}");
                rendererWindow.SetVisibility(isVisible);
                rendererWindow.Topmost = isTopmost;
                // Raises the native window even when this process is not the active application.
                if (isTopmost)
                    rendererWindow.OrderFrontRegardless();
                _applicationLifetime.ChildrenOf(rendererWindow)
                                    .ForEach(x =>
                                    {
                                        // Renderer children are shown only when the renderer is
                                        // both visible and topmost. Children with
                                        // PreventActivation are always hidden and not topmost. For
                                        // example, if the renderer is visible but not topmost,
                                        // every child is hidden.
                                        bool globalIsVisible   = isVisible && isTopmost && !(x is EltadorWindow { PreventActivation: true });
                                        bool globalIsTopmost = isTopmost && !(x is EltadorWindow { PreventActivation: true });
                                        Log($"Configuring child window '{x.GetType().Name}' in response to '{notificationName}'. Desired state: {{ IsVisible: {globalIsVisible}, Topmost: {globalIsTopmost} }}. Current window state: {{ IsVisible: {x.IsVisible}, Topmost: {x.Topmost} }}");
                                        x.SetVisibility(globalIsVisible);
                                        x.Topmost = globalIsTopmost;
                                        if (globalIsTopmost)
                                            x.OrderFrontRegardless();
                                    });
                Log("Finished configuring RendererWindow.");
            }

            _updatingWindowStates = false;
        }

        private void OnWindowLoaded(Window? window, RoutedEventArgs args)
        {
            // Renderer activations start the handoff to the host.
            if (window is RendererWindow rw)
            {
                rw.Activated += OnRendererWindowActivated;
            }

            // Eltador windows and fixed-size windows are excluded from full screen and managed by
            // Spaces like ordinary document windows.
            if (window is EltadorWindow || !window!.CanResize)
            {
                // Without a platform handle, the collection behavior is left unchanged.
                var windowPlatformHandle = window.TryGetPlatformHandle();
                if (windowPlatformHandle != null)
                {
                    var nsWindow = NSWindow.FromPointer(windowPlatformHandle.Handle);
                    nsWindow.CollectionBehavior = WindowCollectionBehavior.Managed |
                                                  WindowCollectionBehavior.FullScreenNone;
                }
            }
        }

        private void OnRendererWindowActivated(object? sender, EventArgs args)
        {
            // Nothing to hand off if the host already owns the menu bar, or if the activation came
            // from this class's own status processing or window updates.
            if (Workspace.MenuBarOwningApplication == _hostApplication ||
                _processingAppStatusChange                             ||
                _updatingWindowStates)
                return;

            _activatingRendererWindow = true;
            Log($"MacApplicationBehavior:OnRendererWindowActivated. Activate host application '{_hostApplication.BundleIdentifier}'");
            _hostApplication.ActivateWithOptions(RunningApplication.ActivationOptions.ActivateIgnoringOtherApps);
        }

        private void OnWindowOpened(Window? window, EventArgs args)
        {
            // Windows shown during UpdateWindowStates keep the Topmost value it assigned.
            if (_updatingWindowStates)
                return;

            // Only Topmost is applied on open; visibility is left to the window itself.
            var (_, isTopmost) = GetStateForWindow(window!, string.Empty);
            window!.Topmost    = isTopmost;
            Log($"MacApplicationBehavior :: OnWindowOpened. Configuring {window.GetType().Name} to be topmost: {isTopmost}. Window state: {{ IsVisible: {window.IsVisible}, Topmost: {window.Topmost} }}");
        }

        private void OnWindowClosed(Window? window, EventArgs args)
        {
            // Closing a top-level window returns focus to the host. This applies to an
            // EltadorWindow not marked as a child, whatever its owner, and to any other window
            // without an owner.
            if ((window is EltadorWindow { IsChildWindow: false } || !(window is EltadorWindow) && window!.Owner == null))
            {
                Log($"MacApplicationBehavior:OnWindowClosed {window.GetType().Name}. Activate host application '{_hostApplication.BundleIdentifier}'");
                _hostApplication.ActivateWithOptions(RunningApplication.ActivationOptions.ActivateIgnoringOtherApps);
            }
        }

        private void OnWindowKeyDown(Window? window, KeyEventArgs args)
        {
            // Only bare Command combinations are handled; Command with Shift or Option, or an
            // event already handled, passes through.
            if (args.Handled || (args.KeyModifiers != KeyModifiers.Meta))
                return;

            switch (args.Key)
            {
                case Key.Q:
                    // Cmd+Q terminates the host rather than this process, and Cmd+H hides the
                    // host. Cmd+W closes only the window the key reached.
                    _hostApplication.Terminate();
                    break;
                case Key.W:
                    window!.Close();
                    break;
                case Key.H:
                    _hostApplication.Hide();
                    break;
                default:
                    // Other keys return early, leaving the event unhandled.
                    return;
            }

            args.Handled = true;
        }
        
        private void Log(string message) => _logger.LogDebug(message);
    }
}

internal static class MacApplicationBehaviorUtils
{
    /// <summary>
    /// For example, with Stage Manager off, the host not hidden, the menu bar owned by another app,
    /// and a non-minimized RendererWindow without KeepTopmost, the result is visible but not
    /// topmost. With Stage Manager on, the same renderer becomes hidden. An EltadorWindow always
    /// gets identical values for both flags.
    /// </summary>
    public static (bool IsVisible, bool Topmost) GetStateForWindow(this Window window, bool stageManagerEnabled, bool isCurrentOrHostApp, bool hostApplicationHidden)
    {
        switch (window)
        {
            case RendererWindow rw:
                // When neither Stage Manager nor a hidden host applies, the ternary yields true,
                // so the renderer stays visible behind other apps.
                var isVisible = (rw.WindowState != WindowState.Minimized && (rw.KeepTopmost || ((stageManagerEnabled || hostApplicationHidden) ? (isCurrentOrHostApp && !hostApplicationHidden) : true)));
                return (isVisible, rw.WindowState != WindowState.Minimized && (rw.KeepTopmost || (isCurrentOrHostApp && !hostApplicationHidden)));
            case EltadorWindow ew:
                return (ew.WindowState != WindowState.Minimized && (ew.KeepTopmost || (isCurrentOrHostApp && !hostApplicationHidden && !ew.PreventActivation)),
                    ew.WindowState != WindowState.Minimized && (ew.KeepTopmost || (isCurrentOrHostApp && !hostApplicationHidden && !ew.PreventActivation)));
            default:
                // Windows of other kinds are visible and topmost exactly when this process or the
                // host owns the menu bar and the host is not hidden.
                return (isCurrentOrHostApp && !hostApplicationHidden, isCurrentOrHostApp && !hostApplicationHidden);
        }
    }
    
    [SupportedOSPlatform("macos")]
    public static void OrderFrontRegardless(this Window window)
    {
        if (window.TryGetPlatformHandle()?.Handle is { } pwindow)
            NSWindow.FromPointer(pwindow)?.OrderFrontRegardless();
    }
    
    public static void SetVisibility(this Window window, bool visible)
    {
        if (visible)
        {
            // ShowActivated is turned off only while showing, so the window appears without taking
            // focus and without firing the renderer activation handoff. The caller's setting is
            // then restored.
            var oldShowActivated = window.ShowActivated;
            window.ShowActivated = false;
            window.IsVisible     = true;
            window.ShowActivated = oldShowActivated;
        }
        else
        {
            window.Hide();
        }
    }

    public static ImmutableList<Window> ChildrenOf(
        this IClassicDesktopStyleApplicationLifetime lifetime,
        Window                                       window) =>
        lifetime.Windows.Where(c => c.Owner == window || (c is EltadorWindow { OriginalOwner: { } } ew && ew.OriginalOwner == window)).ToImmutableList();
}
