// Stand-in for the maker's view-model library: links to the product's online documentation.
using Eltador.Cad;

namespace Eltador.ViewModels;

public static class ExternalLinks
{
    private const string DocsRoot = "https://docs.eltador.com";

    public static string EltadorStoreToolbar(HostCad hostCad) => $"https://store.eltador.com/?source=toolbar&host={hostCad.ToString().ToLowerInvariant()}";

    public static string DocsEltadorErrorOnWindows(HostCad hostCad)
        => $"{DocsRoot}/{hostCad.ToString().ToLowerInvariant()}/error-on-windows";

    public static string DocsPerformanceAndMemoryConsiderations(HostCad hostCad)
        => $"{DocsRoot}/{hostCad.ToString().ToLowerInvariant()}/performance-and-memory-considerations";
}
