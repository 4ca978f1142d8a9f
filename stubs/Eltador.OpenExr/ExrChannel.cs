// Stand-in for the OpenEXR library: one channel of a part, with its pixels in row order.
namespace Eltador.OpenExr;

public sealed class ExrChannel
{
    public required string Name { get; set; }

    public ExrPixelType PixelType { get; set; }

    public ExrPerceptualTreatment PerceptualTreatment { get; set; }

    public ExrVector2i Sampling { get; set; } = new(1, 1);

    public required ExrPixels Pixels { get; set; }
}
