// Stand-in for the maker's log-collection library (Windows): the Eltador boot errors's log files.
namespace Eltador.Logging.Collection.Win;

public class LegacyBootErrorLogFileCollector() : FolderLogFileCollector("Eltador boot errors", LocalAppData("Eltador", "BootErrors"));
