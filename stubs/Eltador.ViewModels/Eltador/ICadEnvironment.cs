// Stand-in for the CAD link library: facts about the host program.
using Eltador.Cad;

namespace Eltador;

public interface ICadEnvironment
{
    HostCad HostCad { get; }

    /// <summary>The host program's name as its maker writes it.</summary>
    string HostBrandName { get; }

    /// <summary>Whether each view can carry its own geometry (re-export on every view switch).</summary>
    bool IsPerViewGeometrySupported();

    /// <summary>The CAD host's main window, or zero when it has none.</summary>
    IntPtr GetHostWindowHandle();
}
