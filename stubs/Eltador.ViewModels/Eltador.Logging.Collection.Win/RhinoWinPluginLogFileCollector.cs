// Stand-in for the maker's log-collection library (Windows): the Rhino plug-in's log files.
namespace Eltador.Logging.Collection.Win;

public class RhinoWinPluginLogFileCollector() : FolderLogFileCollector("Rhino plug-in", LocalAppData("Eltador", "Rhino"));
