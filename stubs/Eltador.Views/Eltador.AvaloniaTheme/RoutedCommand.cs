// Stand-in for the maker's UI theme: a named command with an optional key gesture, bound to
// handlers through the CommandBindings attached property of a control.
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;

namespace Eltador.AvaloniaTheme;

public class RoutedCommand(string name, KeyGesture? gesture = null) : ICommand
{
    public static readonly AttachedProperty<List<CommandBinding>> CommandBindingsProperty =
        AvaloniaProperty.RegisterAttached<RoutedCommand, AvaloniaObject, List<CommandBinding>>("CommandBindings");

    private static event EventHandler? RequerySuggested;

    public string Name { get; } = name;
    public KeyGesture? Gesture { get; set; } = gesture;

    public event EventHandler? CanExecuteChanged
    {
        add => RequerySuggested += value;
        remove => RequerySuggested -= value;
    }

    /// <summary>Asks every routed command's users to read CanExecute again.</summary>
    public static void InvalidateRequerySuggested() => RequerySuggested?.Invoke(null, EventArgs.Empty);

    /// <summary>Asks again, for the commands used within <paramref name="root"/>.</summary>
    public static void InvalidateRequerySuggested(TopLevel? root) => InvalidateRequerySuggested();

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter)
    {
    }

    /// <summary>Whether the nearest binding of this command at or above <paramref name="target"/> allows it to run.</summary>
    public bool CanExecute(object? parameter, AvaloniaObject? target)
        => FindBinding(target) is { } binding && (binding.CanExecute?.Invoke(parameter) ?? true);

    /// <summary>Runs the nearest binding of this command at or above <paramref name="target"/>, if it allows it.</summary>
    public void Execute(object? parameter, AvaloniaObject? target)
    {
        if (FindBinding(target) is { } binding && (binding.CanExecute?.Invoke(parameter) ?? true))
        {
            binding.Executed(parameter);
        }
    }

    private CommandBinding? FindBinding(AvaloniaObject? target)
    {
        for (var current = target; current != null; current = (current as ILogical)?.LogicalParent as AvaloniaObject)
        {
            if (current.GetValue(CommandBindingsProperty)?.FirstOrDefault(b => b.Command == this) is { } binding)
            {
                return binding;
            }
        }

        return null;
    }
}
