// Stand-in for the maker's UI library (Windows): the room comfort report.
using Avalonia.Controls;

namespace Eltador.Views.BuildingPerformance;

public class RoomComfortReportPanel : UserControl;
