// Stand-in for the maker's progress library: the progress display over the renderer window.
namespace Eltador.Progress;

public interface IRendererProgressOverlay
{
    /// <summary>Raised when the overlay closes after its task completed.</summary>
    event EventHandler? Closed;

    bool IsVisible { get; }
    IProgressInfo? Current { get; }

    /// <summary>Shows the task's progress until it completes.</summary>
    void ShowProgress(IProgressInfo progressInfo);
}
