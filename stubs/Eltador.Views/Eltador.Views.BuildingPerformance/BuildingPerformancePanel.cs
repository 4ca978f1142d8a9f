// Stand-in for the maker's UI library (Windows): the building performance panel.
using Avalonia.Controls;

namespace Eltador.Views.BuildingPerformance;

public class BuildingPerformancePanel : UserControl;
