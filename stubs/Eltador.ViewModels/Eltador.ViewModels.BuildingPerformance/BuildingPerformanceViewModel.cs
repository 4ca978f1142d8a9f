// Stand-in for the maker's view-model library (Windows): panel view model.
namespace Eltador.ViewModels.BuildingPerformance;

public class BuildingPerformanceViewModel;
