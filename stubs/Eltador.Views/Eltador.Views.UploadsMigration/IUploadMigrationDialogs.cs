// Stand-in for the maker's UI library: the dialogs around uploads to the account.
using Avalonia.Controls;

namespace Eltador.Views.UploadsMigration;

public interface IUploadMigrationDialogs
{
    /// <summary>Asks a signed-out user to sign in; true when the upload may go on.</summary>
    Task<bool> ShowPromptToLoginDialogAsync(Window owner, CancellationToken cancellationToken);
}
