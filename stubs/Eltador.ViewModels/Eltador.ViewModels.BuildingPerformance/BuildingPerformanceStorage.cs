// Stand-in for the maker's view-model library (Windows): building performance data store.
namespace Eltador.ViewModels.BuildingPerformance;

public class BuildingPerformanceStorage;
