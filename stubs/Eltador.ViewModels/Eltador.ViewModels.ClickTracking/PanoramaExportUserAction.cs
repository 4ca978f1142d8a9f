// Stand-in for the maker's click-tracking library: a panorama was captured.
namespace Eltador.ViewModels.ClickTracking;

public record PanoramaExportUserAction(RenderingPanoramaData PanoramaData) : IUserAction;
