// Stand-in for the maker's click-tracking library: an image was rendered.
namespace Eltador.ViewModels.ClickTracking;

public record SingleRenderingExportUserAction(RenderingImageData ImageData) : IUserAction;
