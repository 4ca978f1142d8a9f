// Stand-in for the maker's click-tracking library: one image of a batch.
namespace Eltador.ViewModels.ClickTracking;

public record BatchRenderingImageData(bool HasLinkedSettings, bool IsFavoriteView, RenderingImageData ImageData);
