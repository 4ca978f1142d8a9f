// Stand-in for the maker's macOS interop library: the observer of NSWorkspace's application
// notifications (launch, activate, hide, unhide). Off macOS no notification comes.
using Eltador.MacInterop.Foundation;

namespace Eltador.MacInterop.AppKit;

public sealed class WorkspaceObserver
{
    private static readonly WorkspaceObserver Instance = new();

    private WorkspaceObserver()
    {
    }

    public event EventHandler<Notification>? AppStatusChanged;

    public static WorkspaceObserver GetObserver() => Instance;

    /// <summary>Hands a workspace notification to the subscribers.</summary>
    public void Post(Notification notification) => AppStatusChanged?.Invoke(this, notification);
}
