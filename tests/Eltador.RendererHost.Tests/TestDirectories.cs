/*
 * Maps every path of IApplicationDirectories to a fixed name under one root, so a test can point
 * the program at a throwaway folder and find its output by the same names. Paths are computed on
 * each access, and nothing here creates a folder.
 */
namespace Eltador.RendererHost.Tests;

/// <summary>
/// IApplicationDirectories rooted in one temporary folder.
/// </summary>
internal sealed class TestDirectories(string root) : IApplicationDirectories
{
    public string Root { get; } = root;
    public string RendererRoot => Path.Combine(Root, "Renderer");
    /// <summary>
    /// Nested paths build on each other: a root of /t gives /t/Renderer/Binaries, and the converter
    /// below becomes /t/Renderer/Binaries/AssetConverterglTF.
    /// </summary>
    public string RendererBinaries => Path.Combine(RendererRoot, "Binaries");
    public string RendererTextures => Path.Combine(RendererRoot, "Textures");
    public string RendererWriteable => Path.Combine(Root, "RendererWriteable");
    public string Logs => Path.Combine(Root, "Logs");
    public string LocalUserData => Path.Combine(Root, "Local");
    public string RoamingUserData => Path.Combine(Root, "Roaming");
    public string ChaosUserData => Path.Combine(Root, "Chaos");
    public string UserDocuments => Path.Combine(Root, "Documents");
    public string Temporary => Path.Combine(Root, "Temp");
    public string Cache => Path.Combine(Root, "Cache");
    public string UserFolder => Path.Combine(Root, "User");
    public string AssetConverterGltfExe => Path.Combine(RendererBinaries, "AssetConverterglTF");
    public string CustomAssetEditorLauncherExe => Path.Combine(Root, "CustomAssetEditor");
    public string AppSettingsJson => Path.Combine(Root, "EltadorSettings.json");
    /// <summary>
    /// Same file name as AppSettingsJson, but under LocalUserData, so the application and user
    /// settings never share a path.
    /// </summary>
    public string UserSettingsJson => Path.Combine(LocalUserData, "EltadorSettings.json");

    /// <summary>
    /// Two log folders are reported: Logs at the root and a Logs folder inside Temporary.
    /// </summary>
    public IEnumerable<string> GetLogsDirectories() => [Logs, Path.Combine(Temporary, "Logs")];
}
