// Stand-in for the maker's UI theme: shows a window as a dialog of CAD's. There is no CAD window to
// own it here, so it is shown on its own until it closes.
using Avalonia.Controls;

namespace Eltador.AvaloniaTheme;

public static class CadDialogExtensions
{
    public static Task ShowAsCadDialogAsync(this Window window)
    {
        var closed = new TaskCompletionSource();
        window.Closed += (_, _) => closed.TrySetResult();
        window.Show();
        return closed.Task;
    }
}
