/*
 * Parses an OpenEXR header attribute by attribute, collecting the channel list, the data window
 * and the attribute names. It then reads the scanline offset table and checks that the chunks it
 * points to end exactly at the end of the file. The record keeps the first chunk's offset so
 * FirstPixel can seek straight to a channel's first value.
 */
using System.Text;

namespace Eltador.RendererHost.Tests;

/// <summary>
/// Reads the header of a single-part, scanline OpenEXR file and checks that the offset table and
/// the scanline chunks that follow fill the file exactly.
/// </summary>
internal sealed record ExrHeader(IReadOnlyList<string> Channels, (int Width, int Height) Size, IReadOnlyList<string> Attributes,
    long FirstLine)
{
    /// <summary>The value of a half channel in the first pixel of the first scanline.</summary>
    public float FirstPixel(string fileName, string channel)
    {
        using var reader = new BinaryReader(File.OpenRead(fileName));
        // Skips the chunk's 8-byte line header (scanline y and data size), then the channels
        // stored before this one, width values each at two bytes per value. With channels B, G, R
        // and width 4, G starts at FirstLine + 8 + 1 * 4 * 2 = FirstLine + 16.
        reader.BaseStream.Position = FirstLine + 8 + (long)Channels.ToList().IndexOf(channel) * Size.Width * 2;
        return (float)reader.ReadHalf();
    }

    public static ExrHeader Read(string fileName)
    {
        using var reader = new BinaryReader(File.OpenRead(fileName));
        // Checks the OpenEXR magic number, then the version field, whose low byte must be 2.
        Assert.Equal(20000630, reader.ReadInt32());
        Assert.Equal(2, reader.ReadInt32() & 0xFF);
        var channels = new List<(string Name, int Type)>();
        var attributes = new List<string>();
        (int xMin, int yMin, int xMax, int yMax) window = default;
        for (var name = ReadString(reader); name.Length > 0; name = ReadString(reader))
        {
            var type = ReadString(reader);
            var size = reader.ReadInt32();
            // Every attribute's value has a stated size, and the position is reset to its end
            // afterwards, so unread or partly read values are skipped.
            var end = reader.BaseStream.Position + size;
            if (name == "channels")
            {
                for (var channel = ReadString(reader); channel.Length > 0; channel = ReadString(reader))
                {
                    channels.Add((channel, reader.ReadInt32()));
                    // Skips the rest of each channel record: the linear flag, three reserved bytes
                    // and the x and y sampling.
                    reader.ReadBytes(12);
                }
            }
            else if (name == "dataWindow")
            {
                window = (reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            }

            attributes.Add(name);
            reader.BaseStream.Position = end;
        }

        // The data window is inclusive, so xMin 0 and xMax 199 give a width of 200.
        var (width, height) = (window.xMax - window.xMin + 1, window.yMax - window.yMin + 1);
        var offsets = Enumerable.Range(0, height).Select(_ => reader.ReadInt64()).ToArray();
        var lineBytes = width * channels.Sum(c => c.Type == 1 ? 2 : 4);
        Assert.Equal(reader.BaseStream.Position, offsets[0]);
        // The last chunk, its 8-byte header and one uncompressed line must end the file exactly,
        // which holds only for uncompressed single-scanline chunks.
        Assert.Equal(reader.BaseStream.Length, offsets[^1] + 8 + lineBytes);
        return new ExrHeader(channels.Select(c => c.Name).ToArray(), (width, height), attributes, offsets[0]);
    }

    private static string ReadString(BinaryReader reader)
    {
        var bytes = new List<byte>();
        // Strings are null-terminated, and an empty one marks the end of the header.
        for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
        {
            bytes.Add(b);
        }

        return Encoding.UTF8.GetString(bytes.ToArray());
    }
}
