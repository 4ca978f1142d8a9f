// Stand-in for the CAD link library: the host program's product name and version.
namespace Eltador.Cad;

public record CadVersionInformation(string ProductName, string Version)
{
    /// <summary>Product name and version, e.g. "SketchUp 2024.0.1".</summary>
    public string ToInformationalString() => $"{ProductName} {Version}";

    public string ToSemanticString() => Version;
}
