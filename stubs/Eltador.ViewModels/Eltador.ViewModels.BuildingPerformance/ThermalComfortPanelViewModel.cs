// Stand-in for the maker's view-model library (Windows): thermal comfort view model.
namespace Eltador.ViewModels.BuildingPerformance;

public class ThermalComfortPanelViewModel;
