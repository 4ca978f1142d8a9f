using System;
using System.Runtime.Versioning;
using System.Threading;
using Eltador.Accounts.Services;
using Eltador.AvaloniaTheme.WindowsInterop;

namespace Eltador.RendererHost
{
    public partial class RendererWindow
    {
        /// <summary>
        /// Set by the first SubscribeToToastServices; a later licence retry that reconnects does
        /// not subscribe twice.
        /// </summary>
        private bool _toastServicesSubscribed;

        /// <summary>
        /// Routes received toasts and renderer key input into the toast queue and connects to the
        /// notification service; the connection ends when the window terminates. Connection
        /// failures are only logged.
        /// </summary>
        private void SubscribeToToastServices()
        {
            if (_toastServicesSubscribed)
            {
                return;
            }
            _toastServicesSubscribed = true;

            _chaosNotifications.ToastReceived += OnToastReceived;
            _keyInputHandler.KeyDown += OnInputReceived;
            Terminated += UnsubscribeFromToastServices;
            _chaosNotifications.ConnectAsync(_windowClosedCancellationToken).ContinueWith(
                t => _logger.LogException(t.Exception!.InnerException!, "Failed to connect to Chaos Notifications", LogLevel.Error),
                CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
        }

        /// <summary>
        /// Signing in can bring a licence, so the licence is engaged again; other account states and
        /// a closed window change nothing.
        /// </summary>
        private void OnAccountStateChanged(object? sender, AccountStateChangedEventArgs e)
        {
            if (_closed || e.State != AccountState.LoggedIn)
            {
                return;
            }

            _ = RetryEngageLicenseAsync();
        }

        /// <summary>
        /// Makes the native window a child-style window (WS_CHILD instead of WS_POPUP) or turns it
        /// back into a top-level popup window.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static void ToggleChildWindowStyle(IntPtr windowHandle, bool isChild)
        {
            var style = (User32.WindowStyles)User32.GetWindowLongPtr(windowHandle, User32.GWL.GWL_STYLE);
            style = isChild
                ? (style | User32.WindowStyles.WS_CHILD) & ~User32.WindowStyles.WS_POPUP
                : (style | User32.WindowStyles.WS_POPUP) & ~User32.WindowStyles.WS_CHILD;
            User32.SetWindowLongPtr(windowHandle, User32.GWL.GWL_STYLE, (IntPtr)(long)style);
        }
    }
}
