// Stand-in for the maker's UI theme: makes error texts wrap in message boxes.
namespace Eltador.AvaloniaTheme;

public static class ExceptionFormatter
{
    private const int MaxWordLength = 40;

    /// <summary>Breaks words longer than 40 characters (paths, stack frames) with zero-width spaces.</summary>
    public static string SplitLongWords(string text) =>
        string.Join(' ', text.Split(' ').Select(word => word.Length <= MaxWordLength
            ? word
            : string.Join('\u200B', word.Chunk(MaxWordLength).Select(chunk => new string(chunk)))));
}
