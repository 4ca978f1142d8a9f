// Stand-in for the maker's click-tracking library: passes finished exports on to the tracker.
namespace Eltador.ViewModels.ClickTracking;

public static class ExportObserver
{
    public static event EventHandler<IUserAction>? ExportCompleted;

    public static void OnExportComplete(IUserAction action) => ExportCompleted?.Invoke(null, action);
}
