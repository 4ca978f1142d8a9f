// Stand-in for the maker's log-collection library (macOS): the Rhino plug-in's log files.
namespace Eltador.Logging.Collection.Mac;

public class RhinoMacPluginLogFileCollector() : FolderLogFileCollector("Rhino plug-in", Home("Library", "Logs", "Eltador", "Rhino"));
