// Stand-in for the maker's click-tracking library: a batch was rendered.
namespace Eltador.ViewModels.ClickTracking;

public record BatchRenderingExportUserAction(IReadOnlyList<BatchRenderingImageData> Images, IReadOnlyList<RenderingPanoramaData> Panoramas)
    : IUserAction;
