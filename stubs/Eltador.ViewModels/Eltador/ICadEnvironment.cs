// Stand-in for the CAD link library: facts about the host program.
using Eltador.Cad;

namespace Eltador;

public interface ICadEnvironment
{
    /// <summary>CAD's API is blocked (a modal dialog in the host), or available again.</summary>
    event EventHandler? BlockedApiAccessDetected;
    event EventHandler? ApiAccessAvailable;

    HostCad HostCad { get; }

    /// <summary>The host program's name as its maker writes it.</summary>
    string HostBrandName { get; }

    CadVersionInformation CadVersionInformation { get; }

    /// <summary>Whether each view can carry its own geometry (re-export on every view switch).</summary>
    bool IsPerViewGeometrySupported();

    /// <summary>The host's main window (Windows), or zero.</summary>
    nint GetHostWindowHandle();

    Task SetEltadorVersionAsync(string? eltadorVersion);

    /// <summary>Completes once CAD has run an empty call in its API context: the host is responsive.</summary>
    Task ExecuteNopInApiContextAsync();

    Task AllowSetForegroundWindowAsync(int processId);

    Task<string?> GetHostAppUserModelIdAsync();

    Task SetHostAppUserModelIdAsync(string appUserModelId);
}
