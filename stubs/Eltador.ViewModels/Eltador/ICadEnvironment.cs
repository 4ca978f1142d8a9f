// Stand-in for the CAD link library: facts about the host program.
using Eltador.Cad;

namespace Eltador;

public interface ICadEnvironment
{
    HostCad HostCad { get; }

    /// <summary>The host program's version.</summary>
    Version CadVersionInformation { get; }

    /// <summary>The host program's name as its maker writes it.</summary>
    string HostBrandName { get; }

    /// <summary>The host stopped answering the link's calls (for example a modal dialog is open).</summary>
    event EventHandler? BlockedApiAccessDetected;

    /// <summary>The host answers the link's calls again.</summary>
    event EventHandler? ApiAccessAvailable;

    /// <summary>Whether each view can carry its own geometry (re-export on every view switch).</summary>
    bool IsPerViewGeometrySupported();
}
