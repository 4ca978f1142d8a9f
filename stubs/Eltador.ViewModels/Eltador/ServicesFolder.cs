// Stand-in for the maker's cloud-service clients: the local folder that their in-process
// replacements keep their data in, named by the setting ELTADOR_SERVICES_FOLDER.
namespace Eltador;

public static class ServicesFolder
{
    public const string Setting = "ELTADOR_SERVICES_FOLDER";

    /// <summary>The folder the setting names, or EltadorServices in the user's home folder.</summary>
    public static string Root => Environment.GetEnvironmentVariable(Setting) is { Length: > 0 } folder
        ? folder
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "EltadorServices");

    /// <summary>The service's own subfolder, created when missing.</summary>
    public static string GetFolder(string service) => Directory.CreateDirectory(Path.Combine(Root, service)).FullName;
}
