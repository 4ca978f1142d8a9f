// Stand-in for the maker's view-model library: the mode is about to change; a handler may cancel.
namespace Eltador.ViewModels;

public class GuiModeChangingEventArgs(GuiMode oldMode, GuiMode newMode) : GuiModeChangedEventArgs(oldMode, newMode)
{
    public bool Cancel { get; set; }

    public Task<bool> ShouldCancelAsync() => Task.FromResult(Cancel);
}
