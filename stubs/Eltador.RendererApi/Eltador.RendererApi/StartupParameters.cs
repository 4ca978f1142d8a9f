// Stand-in for the renderer API: how an embedded renderer was started, handed to the API instance that attaches to it.
namespace Eltador.RendererApi;

public class StartupParameters
{
    public bool EnableRpc { get; set; }

    public bool SetWorkingDirectory { get; set; }

    public bool Standalone { get; set; }

    public List<string>? PreInitCommands { get; set; }
}
