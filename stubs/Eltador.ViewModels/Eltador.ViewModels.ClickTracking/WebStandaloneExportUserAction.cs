// Stand-in for the maker's click-tracking library: a web standalone was exported (zip size in bytes).
namespace Eltador.ViewModels.ClickTracking;

public record WebStandaloneExportUserAction(long Size) : IUserAction;
