// Stand-in for the CAD link library: the host's settings button.
namespace Eltador.Cad;

public interface ICadSettings
{
    event EventHandler<AsyncEventArgs>? OpenGeneralSettingsDialogRequested;
}
