// Stand-in for the maker's core library: the folders the application uses.
namespace Eltador;

public interface IApplicationDirectories
{
    string RendererRoot { get; }
    string RendererBinaries { get; }
    string RendererTextures { get; }
    string RendererWriteable { get; }
    string Logs { get; }
    string LocalUserData { get; }
    string RoamingUserData { get; }
    string ChaosUserData { get; }
    string UserDocuments { get; }
    string Temporary { get; }
    string Cache { get; }
    string UserFolder { get; }
    string AssetConverterGltfExe { get; }
    string CustomAssetEditorLauncherExe { get; }
    string AppSettingsJson { get; }
    string UserSettingsJson { get; }

    IEnumerable<string> GetLogsDirectories();
}
