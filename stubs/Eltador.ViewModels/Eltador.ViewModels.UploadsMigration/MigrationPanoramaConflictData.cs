// Stand-in for the maker's uploads library: an older online upload that the account already holds.
using Eltador.ViewModels.Panorama;

namespace Eltador.ViewModels.UploadsMigration;

public class MigrationPanoramaConflictData
{
    public required PanoramaData OldOnlinePanoramaData { get; init; }
    public Guid AccountPanoramaId { get; init; }
}
