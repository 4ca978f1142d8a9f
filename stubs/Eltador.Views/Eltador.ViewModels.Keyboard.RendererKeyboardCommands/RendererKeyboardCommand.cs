// Stand-in for the maker's UI library: a renderer command that a key also runs, shown in the
// toolbar's overflow menu with its title, tag and help text.
using System.Windows.Input;

namespace Eltador.ViewModels.Keyboard.RendererKeyboardCommands;

public class RendererKeyboardCommand(string title, Action execute) : ICommand
{
    public event EventHandler? CanExecuteChanged;

    public string Title { get; } = title;
    public string Tag { get; init; } = string.Empty;
    public string ToolTip { get; init; } = string.Empty;

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute();
}
