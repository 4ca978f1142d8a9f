// Stand-in for the CAD link library: the host's feedback button.
namespace Eltador.Cad;

public interface ICadFeedbackDialog
{
    event EventHandler<AsyncEventArgs>? OpenFeedbackDialogRequested;
}
