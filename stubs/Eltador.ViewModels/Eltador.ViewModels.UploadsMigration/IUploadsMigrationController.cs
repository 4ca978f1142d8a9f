// Stand-in for the maker's uploads library: moves the user's uploads to the account.
using Eltador.Progress;

namespace Eltador.ViewModels.UploadsMigration;

public interface IUploadsMigrationController
{
    Task<UploadsMigrationResult> MigrateUploadsAsync(IProgressInfo progressInfo, CancellationToken ct);
}
