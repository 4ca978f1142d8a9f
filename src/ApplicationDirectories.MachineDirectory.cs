namespace Eltador.RendererHost;

public partial class ApplicationDirectories
{
    /// <summary>
    /// The machine-wide folder for licence and deployment files, shared by all users.
    /// </summary>
    public static string? MachineDirectory { get; } = OperatingSystem.IsMacOS()
        ? Path.Combine("/Users", "Shared", EltadorName)
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), EltadorName);
}
