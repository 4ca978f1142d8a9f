// Stand-in for the maker's view-model library: file names of rendered images.
using System.IO;

namespace Eltador.ViewModels.Screenshot;

public static class RenderImageFileHelper
{
    private const string ViewNamePlaceholder = "{view}";

    /// <summary>The longest full path Windows accepts without long-path support.</summary>
    private const int MaxPathLength = 259;

    public static string GetFilePattern(string targetFolder, string extension) =>
        Path.Combine(targetFolder, ViewNamePlaceholder + "." + extension.TrimStart('.'));

    /// <summary>The pattern with the view's name, its characters that files cannot hold replaced.</summary>
    public static string GetFileName(string viewName, string pattern)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var safeName = new string(viewName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        return pattern.Replace(ViewNamePlaceholder, safeName);
    }

    public static bool FileNameHasValidLength(string fileName) => fileName.Length <= MaxPathLength;
}
