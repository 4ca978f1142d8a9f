// Stand-in for the maker's UI library (Windows): the thermal comfort panel.
using Avalonia.Controls;

namespace Eltador.Views.BuildingPerformance;

public class ThermalComfortPanel : UserControl;
