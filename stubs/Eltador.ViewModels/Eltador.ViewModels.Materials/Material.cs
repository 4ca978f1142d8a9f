// Stand-in for the maker's material model: the material a preview is rendered of (sent as JSON
// to the preview subprocess).
using GlmSharp;

namespace Eltador.ViewModels.Materials;

public class Material
{
    public string? Name;

    /// <summary>The base colour, red, green and blue from 0 to 1.</summary>
    public vec3 BaseColor;
}
