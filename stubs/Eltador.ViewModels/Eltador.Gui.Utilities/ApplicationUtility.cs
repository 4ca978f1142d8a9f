// Stand-in for the maker's UI utilities: application-wide switches.
namespace Eltador.Gui.Utilities;

public static class ApplicationUtility
{
    /// <summary>Set when the program runs slowly on purpose (e.g. under a debugger), so waits are longer.</summary>
    public static bool AskLongQuestions { get; set; }
}
