// Stand-in for the maker's view-model library (Windows): settings view model.
namespace Eltador.ViewModels.BuildingPerformance;

public class BuildingPerformanceSettingsViewModel;
