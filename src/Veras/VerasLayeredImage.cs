/*
 * Holds the raw bytes of one layered capture, one array per layer; each array starts empty, so a
 * layer that was never loaded reads as zero bytes rather than null.
 */
namespace Eltador.RendererHost.Veras
{
    public class VerasLayeredImage
    {
        public byte[] ColorMap { get; set; } = Array.Empty<byte>();
        public byte[] EdgeMap { get; set; } = Array.Empty<byte>();
        public byte[] DepthMap { get; set; } = Array.Empty<byte>();
        public byte[] AlphaMap { get; set; } = Array.Empty<byte>();
        public byte[] ObjectMap { get; set; } = Array.Empty<byte>();
        public byte[] MaterialMap { get; set; } = Array.Empty<byte>();
    }
}
