// Stand-in for the maker's UI theme: a named command with an optional key gesture, bound to
// handlers through the CommandBindings attached property of a control.
using System.Windows.Input;
using Avalonia;
using Avalonia.Input;

namespace Eltador.AvaloniaTheme;

public class RoutedCommand(string name, KeyGesture? gesture = null) : ICommand
{
    public static readonly AttachedProperty<List<CommandBinding>> CommandBindingsProperty =
        AvaloniaProperty.RegisterAttached<RoutedCommand, AvaloniaObject, List<CommandBinding>>("CommandBindings");

    private static event EventHandler? RequerySuggested;

    public string Name { get; } = name;
    public KeyGesture? Gesture { get; } = gesture;

    public event EventHandler? CanExecuteChanged
    {
        add => RequerySuggested += value;
        remove => RequerySuggested -= value;
    }

    /// <summary>Asks every routed command's users to read CanExecute again.</summary>
    public static void InvalidateRequerySuggested() => RequerySuggested?.Invoke(null, EventArgs.Empty);

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter)
    {
    }
}
