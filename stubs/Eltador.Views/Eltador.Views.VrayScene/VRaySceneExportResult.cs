// Stand-in for the maker's UI library: the outcome of one view's scene export, as the result list shows it.
namespace Eltador.Views.VrayScene;

public record VRaySceneExportResult(string ViewName, string? FilePath, Exception? Error);
