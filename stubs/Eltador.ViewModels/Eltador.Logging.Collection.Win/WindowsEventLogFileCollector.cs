// Stand-in for the maker's log-collection library (Windows): the Windows event log's log files.
namespace Eltador.Logging.Collection.Win;

public class WindowsEventLogFileCollector() : FolderLogFileCollector("Windows event log", LocalAppData("Eltador", "EventLog"));
