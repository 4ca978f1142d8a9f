// Stand-in for the maker's log-collection library (Windows): the SketchUp plug-in's log files.
namespace Eltador.Logging.Collection.Win;

public class SketchupWinPluginLogFileCollector() : FolderLogFileCollector("SketchUp plug-in", LocalAppData("Eltador", "SketchUp"));
