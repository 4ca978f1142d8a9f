// Stand-in for the maker's view-model library: the mode changed.
namespace Eltador.ViewModels;

public class GuiModeChangedEventArgs(GuiMode oldMode, GuiMode newMode) : EventArgs
{
    public GuiMode OldMode { get; } = oldMode;
    public GuiMode NewMode { get; } = newMode;
}
