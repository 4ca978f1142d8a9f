// Stand-in for the maker's uploads library: what of the user's uploads is still to be moved to the account.
using Eltador.ViewModels.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.ViewModels.UploadsMigration;

public interface IUploadsMigrationDataProvider
{
    event EventHandler MigrationDataChanged;

    Task<MigrationReadyUploadData> GetAllMigrationDataAsync();
    void Reset();
    int GetCurrentMigrationReadyItemsCount();
    bool GetProjectContainsMigrationReadyContent(string projectName);
    (bool ShouldMigrate, bool UploadedDirectly) CheckMigrationRequired(PanoramaData panorama);
    bool CheckMigrationRequired(UserIdentifiedPackageDetails standalonePackage);
}
