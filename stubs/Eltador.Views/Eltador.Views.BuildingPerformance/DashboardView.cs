// Stand-in for the maker's UI library (Windows): the building performance dashboard.
using Avalonia.Controls;

namespace Eltador.Views.BuildingPerformance;

public class DashboardView : UserControl;
