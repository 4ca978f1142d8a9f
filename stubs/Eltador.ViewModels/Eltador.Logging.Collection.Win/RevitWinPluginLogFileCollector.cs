// Stand-in for the maker's log-collection library (Windows): the Revit plug-in's log files.
namespace Eltador.Logging.Collection.Win;

public class RevitWinPluginLogFileCollector() : FolderLogFileCollector("Revit plug-in", LocalAppData("Eltador", "Revit"));
