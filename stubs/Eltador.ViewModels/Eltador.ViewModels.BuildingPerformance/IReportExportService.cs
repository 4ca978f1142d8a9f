// Stand-in for the maker's view-model library (Windows): report export.
namespace Eltador.ViewModels.BuildingPerformance;

public interface IReportExportService;
