// Stand-in for the maker's standalone library: the standalone program is the exported scene's
// files packed into one file at the output path (a zip archive); excluded paths and, if asked,
// debug files (.pdb) are left out.
using System.IO.Compression;

namespace Eltador.Standalone;

public class StandaloneGenerator : IStandaloneGenerator
{
    public void Generate(string outputPath, string sourceDirectory, bool excludeDebugInfo, bool replaceDefaultWebpageStyle,
        IEnumerable<string> pathsToExclude)
    {
        var excluded = pathsToExclude.Select(Path.GetFullPath).ToHashSet();
        using var archive = ZipFile.Open(outputPath, ZipArchiveMode.Create);
        foreach (var file in Directory.EnumerateFiles(sourceDirectory, "*", SearchOption.AllDirectories).Order())
        {
            if (excluded.Contains(Path.GetFullPath(file)) || (excludeDebugInfo && Path.GetExtension(file) == ".pdb"))
            {
                continue;
            }

            archive.CreateEntryFromFile(file, Path.GetRelativePath(sourceDirectory, file).Replace('\\', '/'));
        }
    }
}
