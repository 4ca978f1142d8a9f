// Stand-in for the licence library's helpers: a version as major.minor.patch.
namespace Eltador.License.Utils;

public static class SemanticVersionExtensions
{
    public static string ToSemanticString(this Version version) =>
        $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}";
}
