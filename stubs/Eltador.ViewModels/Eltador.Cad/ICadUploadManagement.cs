// Stand-in for the CAD link library: the host's upload management button.
namespace Eltador.Cad;

public interface ICadUploadManagement
{
    event EventHandler<AsyncEventArgs>? OpenUploadManagementDialogRequested;
}
