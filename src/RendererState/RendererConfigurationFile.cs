namespace Eltador.RendererHost.RendererState;

/// <summary>
/// Identifies which renderer configuration file to use:
/// the system root or the user root.
/// </summary>
public enum RendererConfigurationFile
{
    /// <summary>The configuration file under the system root.</summary>
    SystemPre,
    /// <summary>The configuration file under the user root.</summary>
    UserPre,
}
