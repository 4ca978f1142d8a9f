// Stand-in for the maker's view-model library (Windows): dashboard view model.
namespace Eltador.ViewModels.BuildingPerformance;

public class DashboardViewModel;
