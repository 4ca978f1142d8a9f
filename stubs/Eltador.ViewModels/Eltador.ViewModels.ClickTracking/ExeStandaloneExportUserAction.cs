// Stand-in for the maker's click-tracking library: a standalone program was exported (size in bytes).
namespace Eltador.ViewModels.ClickTracking;

public record ExeStandaloneExportUserAction(long Size) : IUserAction;
