// Stand-in for the CAD link library: the host's about button.
namespace Eltador.Cad;

public interface ICadAboutDialog
{
    event EventHandler<AsyncEventArgs>? OpenAboutDialogRequested;
}
