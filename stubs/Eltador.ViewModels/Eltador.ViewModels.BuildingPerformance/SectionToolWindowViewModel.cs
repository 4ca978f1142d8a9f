// Stand-in for the maker's view-model library (Windows): section tool view model.
namespace Eltador.ViewModels.BuildingPerformance;

public class SectionToolWindowViewModel;
