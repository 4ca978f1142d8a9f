// Stand-in for the maker's standalone library: builds the standalone program of an exported scene.
namespace Eltador.Standalone;

public interface IStandaloneGenerator
{
    void Generate(string outputPath, string sourceDirectory, bool excludeDebugInfo, bool replaceDefaultWebpageStyle,
        IEnumerable<string> pathsToExclude);
}
