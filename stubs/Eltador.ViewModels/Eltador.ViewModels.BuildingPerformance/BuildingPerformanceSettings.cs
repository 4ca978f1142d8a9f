// Stand-in for the maker's view-model library (Windows): building performance settings.
namespace Eltador.ViewModels.BuildingPerformance;

public class BuildingPerformanceSettings;
