// Stand-in for the maker's UI library: a signed-in user goes on at once; a signed-out one is asked
// to sign in, and goes on once signed in.
using Avalonia.Controls;
using Eltador.Accounts.Services;
using Eltador.AvaloniaTheme;
using Eltador.ViewModels;

namespace Eltador.Views.UploadsMigration;

public class UploadMigrationDialogs(IChaosAccountManager accountManager) : IUploadMigrationDialogs
{
    public async Task<bool> ShowPromptToLoginDialogAsync(Window owner, CancellationToken cancellationToken)
    {
        if (accountManager.State == AccountState.LoggedIn)
        {
            return true;
        }

        var answer = await MessageBox.ShowAsync(owner, "Sign in", "Uploads are kept in your account. Sign in now?",
            footer => footer.WithYesButton().WithNoButton(), ct: cancellationToken);
        if (answer == DialogResult.Yes)
        {
            await accountManager.LoginAsync();
        }

        return accountManager.State == AccountState.LoggedIn;
    }
}
