// Stand-in for the maker's extension library: Windows-style file filters as Avalonia picker types.
using Avalonia.Platform.Storage;

namespace Eltador.ExtensionMethods;

public static class FilePickerExtensions
{
    /// <summary>"Name (*.a)|*.a|Other|*.b;*.c" gives one picker type per name and pattern pair.</summary>
    public static List<FilePickerFileType> GetFilePickerTypesList(this string filter)
    {
        var parts = filter.Split('|');
        return Enumerable.Range(0, parts.Length / 2)
            .Select(i => new FilePickerFileType(parts[2 * i]) { Patterns = parts[2 * i + 1].Split(';') })
            .ToList();
    }

    /// <summary>"*.a;*.b" and a name give one picker type of that name with those patterns.</summary>
    public static List<FilePickerFileType> GetFilePickerTypesList(this string patterns, string name) =>
        [new FilePickerFileType(name) { Patterns = patterns.Split(';') }];
}
