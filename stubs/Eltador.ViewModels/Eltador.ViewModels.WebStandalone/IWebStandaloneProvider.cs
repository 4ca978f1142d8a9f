// Stand-in for the maker's web standalone library: uploads zipped web standalones.
using Eltador.WebStandalone.Dto;

namespace Eltador.ViewModels.WebStandalone;

public interface IWebStandaloneProvider
{
    Task<UploadResult> UploadAsync(UploadPackageData data, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken);
}
