// Stand-in for the maker's material editor: what starts the scenes its material previews come from.
using Avalonia;
using Eltador.ViewModels.Materials;

namespace Eltador.Views.Materials;

public interface IMaterialPreviewSceneProvider
{
    IMaterialPreviewScene StartNewScene(PixelSize size, SkyboxProvider.Skybox skybox);
}
