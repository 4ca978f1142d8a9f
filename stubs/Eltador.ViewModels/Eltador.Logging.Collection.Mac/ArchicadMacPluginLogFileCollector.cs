// Stand-in for the maker's log-collection library (macOS): the Archicad plug-in's log files.
namespace Eltador.Logging.Collection.Mac;

public class ArchicadMacPluginLogFileCollector() : FolderLogFileCollector("Archicad plug-in", Home("Library", "Logs", "Eltador", "Archicad"));
