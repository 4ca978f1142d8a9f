// Stand-in for the maker's view-model library (Windows): report snapshots.
namespace Eltador.ViewModels.BuildingPerformance;

public interface IReportExportSnapshotProvider;
