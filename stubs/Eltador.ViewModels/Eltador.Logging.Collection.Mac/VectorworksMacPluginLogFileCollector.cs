// Stand-in for the maker's log-collection library (macOS): the Vectorworks plug-in's log files.
namespace Eltador.Logging.Collection.Mac;

public class VectorworksMacPluginLogFileCollector() : FolderLogFileCollector("Vectorworks plug-in", Home("Library", "Logs", "Eltador", "Vectorworks"));
