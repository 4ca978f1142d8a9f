// Stand-in for the OpenEXR library: an image of parts; Save always writes UNCOMPRESSED scanlines (NO_COMPRESSION), whatever Compression a part asks for.
using System.Text;

namespace Eltador.OpenExr;

/// <summary>
/// Turns the parts into an OpenEXR scanline file. It checks that there is at least one part, that
/// all parts share the display window and pixel aspect ratio, and that each channel fills its data
/// window. It builds every header in memory, so the offset table can be derived from the header
/// length. It then writes one chunk per scanline, with the channels in ordinal name order. Unlike
/// the OpenEXR library, which writes subsampled channels and attributes of many types, this stub
/// rejects both, and it ignores each part's CompressionLevel and Storage.
/// </summary>
public sealed class ExrImage
{
    private const int MagicNumber = 20000630;
    private const int FormatVersion = 2;
    private const int LongNamesFlag = 0x400;
    private const int MultipartFlag = 0x1000;
    private const int MaxShortNameLength = 31;

    public List<ExrPart> Parts { get; } = [];

    /// <summary>
    /// Writes the image as an OpenEXR file: one part gives a single-part file, several give a
    /// multi-part file. Each chunk holds one scanline, in increasing order.
    /// </summary>
    public void Save(Stream stream)
    {
        if (Parts.Count == 0)
        {
            throw new InvalidOperationException("An EXR image needs at least one part.");
        }

        // The format requires every part of a multi-part file to share these two attributes.
        if (Parts.Any(part => part.DisplayWindow != Parts[0].DisplayWindow || part.PixelAspectRatio != Parts[0].PixelAspectRatio))
        {
            throw new InvalidOperationException("All parts must have the same display window and pixel aspect ratio.");
        }

        bool isMultipart = Parts.Count > 1;
        // The file lists channels sorted by name, and each scanline holds them in that order.
        var partChannels = Parts
            .Select(part => part.Channels.OrderBy(channel => channel.Name, StringComparer.Ordinal).ToList())
            .ToList();
        for (int partIndex = 0; partIndex < Parts.Count; partIndex++)
        {
            CheckChannels(Parts[partIndex], partChannels[partIndex]);
        }

        // The headers are built in memory first, so the chunk offsets are known before writing.
        using var headerStream = new MemoryStream();
        using (var headerWriter = new BinaryWriter(headerStream, Encoding.UTF8, leaveOpen: true))
        {
            headerWriter.Write(MagicNumber);
            headerWriter.Write(FormatVersion | (HasLongNames() ? LongNamesFlag : 0) | (isMultipart ? MultipartFlag : 0));
            for (int partIndex = 0; partIndex < Parts.Count; partIndex++)
            {
                WriteHeader(headerWriter, Parts[partIndex], partChannels[partIndex], isMultipart);
            }

            if (isMultipart)
            {
                // An empty header ends the list of headers.
                headerWriter.Write((byte)0);
            }
        }

        using var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
        writer.Write(headerStream.ToArray());

        // Each part's offset table follows the headers, with one entry per scanline.
        long chunkOffset = headerStream.Length + 8L * Parts.Sum(Height);
        for (int partIndex = 0; partIndex < Parts.Count; partIndex++)
        {
            int chunkSize = (isMultipart ? 4 : 0) + 8 + LineSize(Parts[partIndex], partChannels[partIndex]);
            for (int line = 0; line < Height(Parts[partIndex]); line++)
            {
                writer.Write((ulong)chunkOffset);
                chunkOffset += chunkSize;
            }
        }

        for (int partIndex = 0; partIndex < Parts.Count; partIndex++)
        {
            ExrPart part = Parts[partIndex];
            int width = Width(part);
            int lineSize = LineSize(part, partChannels[partIndex]);
            for (int line = 0; line < Height(part); line++)
            {
                if (isMultipart)
                {
                    writer.Write(partIndex);
                }

                writer.Write(part.DataWindow.YMin + line);
                writer.Write(lineSize);
                foreach (ExrChannel channel in partChannels[partIndex])
                {
                    WriteLine(writer, channel, line * width, width);
                }
            }
        }

        writer.Flush();
    }

    private static void CheckChannels(ExrPart part, List<ExrChannel> channels)
    {
        foreach (ExrChannel channel in channels)
        {
            if (channel.Sampling != new ExrVector2i(1, 1))
            {
                throw new NotSupportedException($"Channel '{channel.Name}' is subsampled; only full-resolution channels are written.");
            }

            if (channel.Pixels.AsSpan<byte>().Length != Width(part) * Height(part) * PixelSize(channel.PixelType))
            {
                throw new InvalidOperationException($"Channel '{channel.Name}' does not hold one value per pixel of part '{part.Name}'.");
            }
        }
    }

    private bool HasLongNames() => Parts.Any(part =>
        part.Channels.Any(channel => Encoding.UTF8.GetByteCount(channel.Name) > MaxShortNameLength) ||
        part.Attributes.Any(attribute => Encoding.UTF8.GetByteCount(attribute.Name) > MaxShortNameLength));

    private static void WriteHeader(BinaryWriter writer, ExrPart part, List<ExrChannel> channels, bool isMultipart)
    {
        // Each channel entry is its name, then pixel type, pLinear, three reserved bytes and the
        // x and y sampling; a null byte ends the list.
        WriteAttributeStart(writer, "channels", "chlist", channels.Sum(channel => Encoding.UTF8.GetByteCount(channel.Name) + 1 + 16) + 1);
        foreach (ExrChannel channel in channels)
        {
            WriteName(writer, channel.Name);
            writer.Write((int)channel.PixelType);
            writer.Write((byte)channel.PerceptualTreatment);
            writer.Write(new byte[3]);
            writer.Write(channel.Sampling.X);
            writer.Write(channel.Sampling.Y);
        }

        writer.Write((byte)0);

        WriteAttributeStart(writer, "compression", "compression", 1);
        writer.Write((byte)ExrCompression.NoCompression);
        WriteBox(writer, "dataWindow", part.DataWindow);
        WriteBox(writer, "displayWindow", part.DisplayWindow);
        WriteAttributeStart(writer, "lineOrder", "lineOrder", 1);
        writer.Write((byte)part.LineOrder);
        WriteAttributeStart(writer, "pixelAspectRatio", "float", 4);
        writer.Write(part.PixelAspectRatio);
        WriteAttributeStart(writer, "screenWindowCenter", "v2f", 8);
        writer.Write(part.ScreenWindowCenter.X);
        writer.Write(part.ScreenWindowCenter.Y);
        WriteAttributeStart(writer, "screenWindowWidth", "float", 4);
        writer.Write(part.ScreenWindowWidth);

        if (isMultipart)
        {
            WriteString(writer, "name", part.Name);
            WriteString(writer, "type", "scanlineimage");
            WriteAttributeStart(writer, "chunkCount", "int", 4);
            writer.Write(Height(part));
        }

        foreach (ExrAttribute attribute in part.Attributes)
        {
            if (attribute is not ExrAttribute<string> { Type: ExrAttributeType.String } text)
            {
                throw new NotSupportedException($"Attribute '{attribute.Name}' is not a string attribute.");
            }

            WriteString(writer, text.Name, text.Value);
        }

        // A null byte ends the header.
        writer.Write((byte)0);
    }

    private static void WriteAttributeStart(BinaryWriter writer, string name, string type, int size)
    {
        WriteName(writer, name);
        WriteName(writer, type);
        writer.Write(size);
    }

    private static void WriteName(BinaryWriter writer, string name)
    {
        writer.Write(Encoding.UTF8.GetBytes(name));
        writer.Write((byte)0);
    }

    private static void WriteString(BinaryWriter writer, string name, string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        WriteAttributeStart(writer, name, "string", bytes.Length);
        writer.Write(bytes);
    }

    private static void WriteBox(BinaryWriter writer, string name, ExrBox2i box)
    {
        WriteAttributeStart(writer, name, "box2i", 16);
        writer.Write(box.XMin);
        writer.Write(box.YMin);
        writer.Write(box.XMax);
        writer.Write(box.YMax);
    }

    // BinaryWriter writes little endian, as the file format requires.
    private static void WriteLine(BinaryWriter writer, ExrChannel channel, int start, int width)
    {
        switch (channel.PixelType)
        {
            case ExrPixelType.Half:
                foreach (Half value in channel.Pixels.AsSpan<Half>().Slice(start, width))
                {
                    writer.Write(value);
                }

                break;
            case ExrPixelType.Float:
                foreach (float value in channel.Pixels.AsSpan<float>().Slice(start, width))
                {
                    writer.Write(value);
                }

                break;
            default:
                foreach (uint value in channel.Pixels.AsSpan<uint>().Slice(start, width))
                {
                    writer.Write(value);
                }

                break;
        }
    }

    private static int Width(ExrPart part) => part.DataWindow.XMax - part.DataWindow.XMin + 1;

    private static int Height(ExrPart part) => part.DataWindow.YMax - part.DataWindow.YMin + 1;

    private static int PixelSize(ExrPixelType pixelType) => pixelType == ExrPixelType.Half ? 2 : 4;

    private static int LineSize(ExrPart part, List<ExrChannel> channels) =>
        Width(part) * channels.Sum(channel => PixelSize(channel.PixelType));
}
