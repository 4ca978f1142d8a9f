// Stand-in for the maker's panorama library: the panoramas kept on this computer, one file each.
namespace Eltador.ViewModels.Panorama;

public interface ILocalPanoramaProvider
{
    ICollection<string> GetPanoramaFiles();
    bool PanoramaExists(string file);
    Task<PanoramaData> ReadPanoramaAsync(string panoramaFile);
    Task<PanoramaData> ReadPanoramaMetaDataAsync(string panoramaFile);
    Task<byte[]> ReadPanoramaThumbnailAsync(string panoramaFile);
    Task<byte[]> ReadPanoramaImageAsync(string panoramaFile);
    void Save(string file, PanoramaData panorama);
    void Delete(string file);
    /// <summary>Stores a new panorama; returns its file, or null when no name is free.</summary>
    string? Add(PanoramaData panorama);
}
