// Stand-in for the maker's log-collection library (macOS): the SketchUp plug-in's log files.
namespace Eltador.Logging.Collection.Mac;

public class SketchupMacPluginLogFileCollector() : FolderLogFileCollector("SketchUp plug-in", Home("Library", "Logs", "Eltador", "SketchUp"));
