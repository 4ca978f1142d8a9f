// Stand-in for the maker's log-collection library (Windows): the Vectorworks plug-in's log files.
namespace Eltador.Logging.Collection.Win;

public class VectorworksWinPluginLogFileCollector() : FolderLogFileCollector("Vectorworks plug-in", LocalAppData("Eltador", "Vectorworks"));
