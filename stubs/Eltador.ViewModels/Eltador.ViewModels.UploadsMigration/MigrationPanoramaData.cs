// Stand-in for the maker's uploads library: a local panorama file uploaded to the older online service.
using Eltador.ViewModels.Panorama;

namespace Eltador.ViewModels.UploadsMigration;

public class MigrationPanoramaData
{
    public required string Filename { get; init; }
    public required PanoramaData Data { get; init; }

    /// <summary>Uploaded to the older online service and linked to no account yet.</summary>
    public bool IsLegacyOnlinePanorama => !string.IsNullOrEmpty(Data.ViewLink) && Data.AccountPanoramaGuid == Guid.Empty;
}
