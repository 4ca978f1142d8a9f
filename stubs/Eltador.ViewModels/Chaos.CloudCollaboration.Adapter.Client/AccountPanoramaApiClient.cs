// Stand-in for the maker's cloud collaboration client: keeps the account's panoramas in the local
// cloud folder (panoramas/<account id>.json, .jpg and .thumb.jpg); uploads go to uploads/ first.
using Chaos.CloudCollaboration.Adapter.Dto;
using Eltador;
using Eltador.Endpoints;
using Eltador.ViewModels.Panorama;

namespace Chaos.CloudCollaboration.Adapter.Client;

public class AccountPanoramaApiClient(LocalCloudFolder? cloudFolder = null) : IAccountPanoramaApiClient
{
    private readonly LocalCloudFolder _folder = cloudFolder ?? new LocalCloudFolder();

    private string Panoramas => _folder.GetFolder("panoramas");

    public Task<PanoramaUploadResponse> RequestAccountPanoramaUploadAsync()
    {
        var guid = Guid.NewGuid();
        var file = Path.Combine(_folder.GetFolder("uploads"), guid + ".jpg");
        return Task.FromResult(new PanoramaUploadResponse { Guid = guid, ImageUploadUrl = LocalCloudFolder.ToUrl(file) });
    }

    public Task UploadImageAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken) =>
        LocalCloudFolder.UploadAsync(uploadUrl, content, progress, cancellationToken);

    public Task<PanoramaResponse> FinishAccountPanoramaUploadAsync(CreatePanoramaRequest request)
    {
        var upload = Path.Combine(_folder.GetFolder("uploads"), request.PanoramaGuid + ".jpg");
        if (!File.Exists(upload))
        {
            throw new InvalidOperationException($"No image was uploaded for panorama {request.PanoramaGuid}.");
        }

        var response = new PanoramaResponse
        {
            PanoramaGuid = request.PanoramaGuid,
            LicenseId = request.LicenseId,
            UserId = request.UserId,
            Title = request.Title,
            ProjectName = request.ProjectName,
            IsStereo = request.IsStereo,
            Width = request.Width,
            Height = request.Height,
            Camera = request.Camera,
            CreatedAt = request.CreatedAt,
            IsTrial = false,
        };
        var image = File.ReadAllBytes(upload);
        File.Delete(upload);
        return Task.FromResult(Store(response, image, PanoramaUtils.CreateThumbnail(image, 600)));
    }

    public Task<IReadOnlyList<PanoramaResponse>> GetAllAccountPanoramasAsync() =>
        Task.FromResult<IReadOnlyList<PanoramaResponse>>(_folder.ReadAll<PanoramaResponse>("panoramas"));

    public Task<PanoramaResponse> GetAccountPanoramaAsync(Guid accountViewGuid)
    {
        var file = Path.Combine(Panoramas, accountViewGuid + ".json");
        return File.Exists(file)
            ? Task.FromResult(LocalCloudFolder.Read<PanoramaResponse>(file))
            : throw new KeyNotFoundException($"The account holds no panorama {accountViewGuid}.");
    }

    public Task<byte[]> DownloadImageAsync(string url) => File.ReadAllBytesAsync(LocalCloudFolder.ToFile(url));

    /// <summary>Adds a panorama to the account under a new account id, with its image and thumbnail.</summary>
    internal PanoramaResponse Store(PanoramaResponse response, byte[]? image, byte[]? thumbnail)
    {
        response.AccountViewGuid = Guid.NewGuid();
        var path = Path.Combine(Panoramas, response.AccountViewGuid.ToString());
        if (image is not null)
        {
            File.WriteAllBytes(path + ".jpg", image);
            response.ImageDownloadUrl = response.ViewLink = LocalCloudFolder.ToUrl(path + ".jpg");
        }

        if (thumbnail is { Length: > 0 })
        {
            File.WriteAllBytes(path + ".thumb.jpg", thumbnail);
            response.ThumbnailDownloadUrl = LocalCloudFolder.ToUrl(path + ".thumb.jpg");
        }

        LocalCloudFolder.Write(path + ".json", response);
        return response;
    }
}
