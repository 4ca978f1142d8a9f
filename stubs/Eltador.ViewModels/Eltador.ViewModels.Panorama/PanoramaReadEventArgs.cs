// Stand-in for the maker's panorama library: a panorama whose data has been read, by its key.
namespace Eltador.ViewModels.Panorama;

public class PanoramaReadEventArgs(string fileName, PanoramaData data) : EventArgs
{
    public string FileName { get; } = fileName;
    public PanoramaData Data { get; } = data;
}
