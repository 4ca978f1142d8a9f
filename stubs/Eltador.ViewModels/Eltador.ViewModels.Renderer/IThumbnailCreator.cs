// Stand-in for the maker's view-model library: a JPEG of the current view.
namespace Eltador.ViewModels.Renderer;

public interface IThumbnailCreator
{
    Task<byte[]> CreateViewportScreenshotAsync();
}
