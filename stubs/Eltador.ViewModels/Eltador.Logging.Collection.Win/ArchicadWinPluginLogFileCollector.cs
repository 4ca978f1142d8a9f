// Stand-in for the maker's log-collection library (Windows): the Archicad plug-in's log files.
namespace Eltador.Logging.Collection.Win;

public class ArchicadWinPluginLogFileCollector() : FolderLogFileCollector("Archicad plug-in", LocalAppData("Eltador", "Archicad"));
