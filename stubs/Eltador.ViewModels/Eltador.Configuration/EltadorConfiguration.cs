// Stand-in for the maker's configuration library: the renderer folders from EltadorSettings.json.
namespace Eltador.Configuration;

public class EltadorConfiguration
{
    public RendererConfiguration Renderer { get; set; } = new();

    public class RendererConfiguration
    {
        public string? RootDir { get; set; }
        public string? BinariesDir { get; set; }
        public string? TexturesDir { get; set; }
    }
}
