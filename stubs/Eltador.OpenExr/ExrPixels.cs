// Stand-in for the OpenEXR library: the pixel values of one channel, held as raw bytes.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Eltador.OpenExr;

public sealed class ExrPixels
{
    private readonly byte[] _bytes;

    private ExrPixels(byte[] bytes)
    {
        _bytes = bytes;
    }

    public static ExrPixels Create<T>(int count) where T : unmanaged => new(new byte[count * Unsafe.SizeOf<T>()]);

    public Span<T> AsSpan<T>() where T : unmanaged => MemoryMarshal.Cast<byte, T>(_bytes.AsSpan());
}
