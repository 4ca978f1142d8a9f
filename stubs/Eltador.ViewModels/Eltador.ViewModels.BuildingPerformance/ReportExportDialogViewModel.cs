// Stand-in for the maker's view-model library (Windows): report export view model.
namespace Eltador.ViewModels.BuildingPerformance;

public class ReportExportDialogViewModel;
