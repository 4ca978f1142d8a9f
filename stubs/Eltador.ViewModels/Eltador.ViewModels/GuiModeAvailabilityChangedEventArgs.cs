// Stand-in for the maker's view-model library: whether a mode can be entered changed.
namespace Eltador.ViewModels;

public class GuiModeAvailabilityChangedEventArgs(GuiMode guiMode, Func<bool> isAvailable) : EventArgs
{
    public GuiMode GuiMode { get; } = guiMode;
    public GuiMode Mode => GuiMode;
    public bool IsAvailable => isAvailable();
}
