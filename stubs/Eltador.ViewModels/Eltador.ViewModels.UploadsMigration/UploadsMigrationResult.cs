// Stand-in for the maker's uploads library: the uploads that could not be moved.
using Eltador.Panorama.Dto;
using Eltador.ViewModels.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.ViewModels.UploadsMigration;

public record UploadsMigrationResult(
    IReadOnlyList<PanoramaData> FailedPanoramas,
    IReadOnlyList<PanoramaTour> FailedGalleries,
    IReadOnlyList<UserIdentifiedPackageDetails> FailedStandalones);
