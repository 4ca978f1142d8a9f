// Stand-in for the renderer API: the settings of a continuous frame stream.
namespace Eltador.RendererApi;

public struct EltadorStreamingConfig
{
    public EltadorStreamingMode Mode { get; set; }

    public EltadorStreamingOutputFormat OutputFormat { get; set; }

    public EltadorStreamingTransport Transport { get; set; }
}
