// Stand-in for the renderer API: a GPU profile, and the binary list format the --queryGpus subprocess writes to its parent.
using System.Buffers.Binary;
using System.Text;
using Eltador.ViewModels;

namespace Eltador.RendererApi;

public class GpuProfile : IGpuProfile
{
    /// <summary>
    /// "EGPU" then the format version; a stream that starts otherwise is not a profile list.
    /// </summary>
    private const uint Magic = 0x55504745;
    private const int FormatVersion = 1;

    public GpuProfile(GpuInformation gpu, bool isPrimaryGpu)
        : this(isPrimaryGpu, gpu.Description, gpu.Vendor, gpu.DriverVersion, gpu.DedicatedVideoMemory,
            gpu.IsHardwareRaytracingSupported, gpu.IsVrSupported)
    {
    }

    private GpuProfile(bool isPrimaryGpu, string description, string manufacturer, string driverVersion,
        ulong dedicatedVideoMemory, bool isHardwareRaytracingSupported, bool isVrSupported)
    {
        IsPrimaryGpu = isPrimaryGpu;
        Description = description;
        Manufacturer = manufacturer;
        DriverVersion = driverVersion;
        DedicatedVideoMemory = dedicatedVideoMemory;
        IsHardwareRaytracingSupported = isHardwareRaytracingSupported;
        IsVrSupported = isVrSupported;
    }

    public bool IsPrimaryGpu { get; }

    public string Description { get; }

    public string Manufacturer { get; }

    public string DriverVersion { get; }

    /// <summary>
    /// Bytes of video memory.
    /// </summary>
    public ulong DedicatedVideoMemory { get; }

    public bool IsHardwareRaytracingSupported { get; }

    public bool IsVrSupported { get; }

    /// <summary>By video memory: 8 GB or more is High, 4 GB Medium, less Low.</summary>
    public BasicTypes.RenderQuality DefaultQualityLevel => (DedicatedVideoMemory >> 30) switch
    {
        >= 8 => BasicTypes.RenderQuality.High,
        >= 4 => BasicTypes.RenderQuality.Medium,
        _ => BasicTypes.RenderQuality.Low,
    };

    public override string ToString() => $"{Manufacturer} | {Description} | {DriverVersion}";

    /// <summary>
    /// Writes <paramref name="profiles"/> as a binary list; null writes nothing, which
    /// <see cref="Deserialize"/> reads back as null. The stream stays open.
    /// </summary>
    public static void Serialize(Stream stream, GpuProfile[]? profiles)
    {
        if (profiles is null)
        {
            return;
        }

        using var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
        writer.Write(Magic);
        writer.Write(FormatVersion);
        writer.Write(profiles.Length);
        foreach (GpuProfile profile in profiles)
        {
            writer.Write(profile.IsPrimaryGpu);
            writer.Write(profile.Description);
            writer.Write(profile.Manufacturer);
            writer.Write(profile.DriverVersion);
            writer.Write(profile.DedicatedVideoMemory);
            writer.Write(profile.IsHardwareRaytracingSupported);
            writer.Write(profile.IsVrSupported);
        }

        writer.Flush();
    }

    /// <summary>
    /// Reads a list written by <see cref="Serialize"/> from the stream's position; null when the
    /// stream holds nothing more. Throws InvalidDataException or EndOfStreamException for other
    /// bytes.
    /// </summary>
    public static GpuProfile[]? Deserialize(Stream stream)
    {
        Span<byte> magic = stackalloc byte[sizeof(uint)];
        int read = stream.ReadAtLeast(magic, magic.Length, throwOnEndOfStream: false);
        if (read == 0)
        {
            return null;
        }

        if (read < magic.Length || BinaryPrimitives.ReadUInt32LittleEndian(magic) != Magic)
        {
            throw new InvalidDataException("The data is not a GPU profile list.");
        }

        using var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
        int version = reader.ReadInt32();
        if (version != FormatVersion)
        {
            throw new InvalidDataException($"Unknown GPU profile list version {version}.");
        }

        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException($"Invalid GPU profile count {count}.");
        }

        var profiles = new GpuProfile[count];
        for (int i = 0; i < count; i++)
        {
            profiles[i] = new GpuProfile(
                isPrimaryGpu: reader.ReadBoolean(),
                description: reader.ReadString(),
                manufacturer: reader.ReadString(),
                driverVersion: reader.ReadString(),
                dedicatedVideoMemory: reader.ReadUInt64(),
                isHardwareRaytracingSupported: reader.ReadBoolean(),
                isVrSupported: reader.ReadBoolean());
        }

        return profiles;
    }
}
