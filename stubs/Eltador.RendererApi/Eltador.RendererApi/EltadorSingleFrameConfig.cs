// Stand-in for the renderer API: the settings of a one-frame capture.
namespace Eltador.RendererApi;

public struct EltadorSingleFrameConfig
{
    public EltadorStreamingMode Mode { get; set; }

    public EltadorStreamingOutputFormat OutputFormat { get; set; }

    public EltadorStreamingTransport Transport { get; set; }
}
