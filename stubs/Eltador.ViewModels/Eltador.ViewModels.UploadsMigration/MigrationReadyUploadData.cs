// Stand-in for the maker's uploads library: the uploads still to be moved, by kind.
using Eltador.Panorama.Dto;
using Eltador.ViewModels.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.ViewModels.UploadsMigration;

public class MigrationReadyUploadData
{
    /// <summary>Local panoramas uploaded to the older online service.</summary>
    public List<MigrationPanoramaData> Panoramas { get; init; } = [];
    /// <summary>Older online uploads that the account already holds.</summary>
    public List<MigrationPanoramaConflictData> ConflictingPanoramas { get; init; } = [];
    public List<PanoramaData> EltadorAccountPanoramas { get; init; } = [];
    public List<PanoramaTour> EltadorAccountGalleries { get; init; } = [];
    public List<UserIdentifiedPackageDetails> Standalones { get; init; } = [];
    public List<PackageDetails> EltadorAccountStandalones { get; init; } = [];

    public int AllMigrationItemsCount => Panoramas.Count + ConflictingPanoramas.Count + EltadorAccountPanoramas.Count
        + EltadorAccountGalleries.Count + Standalones.Count + EltadorAccountStandalones.Count;

    public bool HasData => AllMigrationItemsCount > 0;
}
