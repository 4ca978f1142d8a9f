// Stand-in for the maker's panorama library: makes a panorama of a captured equirectangular image.
namespace Eltador.ViewModels.Panorama;

public interface IPanoramaCreator
{
    void CreatePanorama(byte[] imageData, string sceneName, bool isStereo, PanoramaCameraParams cameraParams);
}
