// Stand-in for the OpenEXR library: one part of an image, with its header values and channels.
namespace Eltador.OpenExr;

public sealed class ExrPart
{
    public required string Name { get; set; }

    public ExrBox2i DisplayWindow { get; set; }

    public ExrBox2i DataWindow { get; set; }

    public ExrVector2f ScreenWindowCenter { get; set; }

    public float ScreenWindowWidth { get; set; } = 1;

    public float PixelAspectRatio { get; set; } = 1;

    public ExrCompression Compression { get; set; }

    public int CompressionLevel { get; set; }

    public ExrLineOrder LineOrder { get; set; }

    public ExrStorage Storage { get; set; }

    public List<ExrChannel> Channels { get; } = [];

    public List<ExrAttribute> Attributes { get; } = [];
}
