// Stand-in for the maker's panorama library: the panoramas uploaded to the user's account.
namespace Eltador.ViewModels.Panorama;

public interface IAccountPanoramaProvider
{
    bool SupportsModification { get; }

    Task<byte[]> GetPanoramaImageAsync(Guid accountViewId);
    Task UploadAsync(PanoramaData panorama, IProgress<ByteCountProgress> progress);
    /// <summary>Links the local panoramas (by key) to the account's and adds those only online.</summary>
    Task AdjustForUploadedPanoramasAsync(IDictionary<string, PanoramaData> panoramas);
    Task DownloadThumbnailsAsync(IDictionary<string, PanoramaData> panoramas, Action<PanoramaReadEventArgs> onFinished);
    Task DeleteAsync(PanoramaData panorama);
    Task<PanoramaData> ReplaceAsync(PanoramaData sourcePanoramaData, IProgress<ByteCountProgress> progress, Guid targetId);
}
