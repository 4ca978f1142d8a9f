/*
 * Base class for commands that need a signed-in account. EnsureAuthenticatedAsync returns at once
 * when the account is logged in. Otherwise RequestLoginAsync shows a login-required message box
 * whose hyperlink starts the login, and the box closes by itself once the account reaches the
 * logged-in state. Any login failure is logged and reported to the caller as false.
 */
using Avalonia;
using Avalonia.Controls.Documents;
using Eltador.AvaloniaTheme;
using Eltador.Core.Util;
using Eltador.Localization;
using Eltador.ViewModels.AutoQaPerformance;
using Avalonia.Controls;
using System;
using Eltador.Accounts.Services;

namespace Eltador.RendererHost.Commands
{
    public abstract class AuthenticatedEltadorUiCommand : EltadorUiCommand
    {
        private readonly IChaosAccountManager _accountManager;

        protected AuthenticatedEltadorUiCommand(Visual owner, ILogger logger, IAutoQaPerformanceLogger autoQaPerformanceLogger, IChaosAccountManager accountManager)
            : base(owner, logger, autoQaPerformanceLogger)
        {
            _accountManager = accountManager;
        }

        protected bool IsAuthenticated => _accountManager.State == AccountState.LoggedIn;

        /// <summary>
        /// An InvalidOperationException, which RequestLoginAsync throws when the box closes without
        /// a login, is logged as a message only. Any other exception is logged in full. Both cases
        /// return false.
        /// </summary>
        protected async Task<bool> EnsureAuthenticatedAsync()
        {
            if (IsAuthenticated)
            {
                return true;
            }
            try
            {
                await RequestLoginAsync();
                // The state is read again because the box can close without a login, for example
                // when the user dismisses it.
                return IsAuthenticated;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                _logger.LogError(invalidOperationException.Message);
                return false;
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
                return false;
            }
        }

        /// <summary>
        /// Races a wait for the logged-in state against the message box, so a successful login
        /// closes the prompt without any input from the user.
        /// </summary>
        protected async Task RequestLoginAsync()
        {
            var stateCancellationTokenSource = new CancellationTokenSource();
            var messageBoxCancellationTokenSource = new CancellationTokenSource();
            try
            {
                // This is a fire-and-forget continuation. It cancels the message box token only
                // when the wait finishes with the logged-in state, and it shares the state token
                // so that it is skipped once that token is cancelled.
                _ = _accountManager.WaitForStateAsync(AccountState.LoggedIn, stateCancellationTokenSource.Token).ContinueWith(task =>
                {
                    if (task != null && task.IsCompletedSuccessfully && task.Result == AccountState.LoggedIn)
                    {
                        messageBoxCancellationTokenSource.Cancel();
                    }
                }, stateCancellationTokenSource.Token);
                await MessageBox.ShowAsync(Window, Authentication.LoginRequired_Title_Text, CreateLoginRequiredMessageBody(_accountManager),
                    builder => builder.WithCloseButton(), MessageBox.ErrorIcon, ct: messageBoxCancellationTokenSource.Token);
            }
            finally
            {
                // Cancels the background state wait whether the box was closed by the user or by
                // the login.
                await stateCancellationTokenSource.CancelAsync();
            }

            // Closing the box without logging in is reported as an exception, which
            // EnsureAuthenticatedAsync turns into false.
            if (_accountManager.State != AccountState.LoggedIn)
            {
                throw new System.InvalidOperationException("User not logged in.");
            }
        }

        private static Control CreateLoginRequiredMessageBody(IChaosAccountManager accountManager)
        {
            return new FlowingText
            {
                Width = DefaultMessageWidth,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                BaseText = Authentication.LoginRequired_Body_Text,
                Items =
                {
                    new InlineUIContainer
                    {
                        Child = new HyperlinkButton
                        {
                            Content = Authentication.LoginRequired_HyperLink_Text,
                            Command = new RelayCommand(_ => ShowAccountLogin(accountManager)),
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Starts the login without awaiting it, so the hyperlink command returns immediately. The
        /// prompt closes later through the state wait in RequestLoginAsync.
        /// </summary>
        private static void ShowAccountLogin(IChaosAccountManager accountManager)
        {
            accountManager.LoginAsync();
        }
    }
}
