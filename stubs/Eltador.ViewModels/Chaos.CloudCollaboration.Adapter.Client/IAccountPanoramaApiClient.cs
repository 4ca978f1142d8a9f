// Stand-in for the maker's cloud collaboration client: the panoramas of the user's cloud account.
using Chaos.CloudCollaboration.Adapter.Dto;
using Eltador;

namespace Chaos.CloudCollaboration.Adapter.Client;

public interface IAccountPanoramaApiClient
{
    Task<PanoramaUploadResponse> RequestAccountPanoramaUploadAsync();
    Task UploadImageAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken);
    Task<PanoramaResponse> FinishAccountPanoramaUploadAsync(CreatePanoramaRequest request);
    Task<IReadOnlyList<PanoramaResponse>> GetAllAccountPanoramasAsync();
    Task<PanoramaResponse> GetAccountPanoramaAsync(Guid accountViewGuid);
    Task<byte[]> DownloadImageAsync(string url);
}
