// Stand-in for the maker's UI library (Windows): the report export dialog.
using Eltador.AvaloniaTheme;

namespace Eltador.Views.BuildingPerformance;

public class ReportExportDialog : EltadorWindow;
