// Stand-in for the maker's uploads library: how moving one upload went.
using Eltador.Panorama.Dto;
using Eltador.ViewModels.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.ViewModels.UploadsMigration;

public class MigrationResult(PanoramaData? failedPanorama = null, PanoramaTour? failedGallery = null,
    UserIdentifiedPackageDetails? failedStandalone = null, bool success = false)
{
    public static MigrationResult Succeeded { get; } = new(success: true);

    public bool Success { get; } = success;
    public PanoramaData? FailedPanorama { get; } = failedPanorama;
    public PanoramaTour? FailedGallery { get; } = failedGallery;
    public UserIdentifiedPackageDetails? FailedStandalone { get; } = failedStandalone;
}
