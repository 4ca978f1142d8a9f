// Stand-in for the maker's macOS interop library: the sysctl values the program reads, answered
// from .NET's portable runtime information instead of the macOS kernel.
using System.Runtime.InteropServices;

namespace Eltador.MacInterop;

public static class Sysctl
{
    public static ulong? MemSize => (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

    public static string? OsProductVersion => Environment.OSVersion.Version.ToString();

    public static string? CpuVendor => null;

    public static string? CpuBrandString => RuntimeInformation.ProcessArchitecture.ToString();

    public static int? CpuCoreCount => Environment.ProcessorCount;

    public static long? MaxCpuFrequency => null;

    public static long? CpuFrequency => null;
}
