// Stand-in for the maker's panorama library: keeps each panorama image in the user's Panoramas folder.
using System.IO;
using Eltador.Helper;

namespace Eltador.ViewModels.Panorama;

public class PanoramaCreator(IApplicationDirectories applicationDirectories) : IPanoramaCreator
{
    public string Directory { get; } = Path.Combine(applicationDirectories.UserDocuments, "Panoramas");

    public void CreatePanorama(byte[] imageData, string sceneName, bool isStereo, PanoramaCameraParams cameraParams)
    {
        System.IO.Directory.CreateDirectory(Directory);
        var name = Path.Combine(Directory, $"{sceneName}_{(isStereo ? "stereo" : "mono")}");
        File.WriteAllBytes(NameHelper.GenerateUniqueName(name, n => !File.Exists(n + ".png"), "_") + ".png", imageData);
    }
}
