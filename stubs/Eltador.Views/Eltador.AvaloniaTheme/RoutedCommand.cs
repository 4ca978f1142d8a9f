// Stand-in for the maker's UI theme: a named command with an optional key gesture, bound to
// handlers through the CommandBindings attached property of a control. The Command attached
// property gives a menu item or button this command, run with that element as its target.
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

    public static readonly AttachedProperty<RoutedCommand?> CommandProperty =
        AvaloniaProperty.RegisterAttached<RoutedCommand, AvaloniaObject, RoutedCommand?>("Command");

    private static event EventHandler? RequerySuggested;

    static RoutedCommand()
    {
        CommandProperty.Changed.AddClassHandler<AvaloniaObject>((element, e) =>
        {
            var command = e.NewValue is RoutedCommand routed ? new TargetedCommand(routed, element) : null;
            switch (element)
            {
                case MenuItem menuItem:
                    menuItem.Command = command;
                    break;
                case Button button:
                    button.Command = command;
                    break;
            }
        });
    }

    public string Name { get; } = name;
    public KeyGesture? Gesture { get; set; } = gesture;

    public event EventHandler? CanExecuteChanged
    {
        add => RequerySuggested += value;
        remove => RequerySuggested -= value;
    }

    /// <summary>The bindings held by <paramref name="element"/>; markup adds to this list.</summary>
    public static List<CommandBinding> GetCommandBindings(AvaloniaObject element)
    {
        var bindings = element.GetValue(CommandBindingsProperty);
        if (bindings is null)
        {
            bindings = [];
            element.SetValue(CommandBindingsProperty, bindings);
        }

        return bindings;
    }

    public static RoutedCommand? GetCommand(AvaloniaObject element) => element.GetValue(CommandProperty);

    public static void SetCommand(AvaloniaObject element, RoutedCommand? value) => element.SetValue(CommandProperty, value);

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
        => FindBinding(target) is ({ } binding, var owner) && binding.QueryCanExecute(owner, parameter);

    /// <summary>Runs the nearest binding of this command at or above <paramref name="target"/>, if it allows it.</summary>
    public void Execute(object? parameter, AvaloniaObject? target)
    {
        if (FindBinding(target) is ({ } binding, var owner) && binding.QueryCanExecute(owner, parameter))
        {
            binding.RaiseExecuted(owner, parameter);
        }
    }

    private (CommandBinding? Binding, AvaloniaObject? Owner) FindBinding(AvaloniaObject? target)
    {
        for (var current = target; current != null; current = (current as ILogical)?.LogicalParent as AvaloniaObject)
        {
            if (current.GetValue(CommandBindingsProperty)?.FirstOrDefault(b => b.Command == this) is { } binding)
            {
                return (binding, current);
            }
        }

        return (null, null);
    }

    /// <summary>This command as an element's command: it runs with that element as the target.</summary>
    private sealed class TargetedCommand(RoutedCommand command, AvaloniaObject target) : ICommand
    {
        public event EventHandler? CanExecuteChanged
        {
            add => command.CanExecuteChanged += value;
            remove => command.CanExecuteChanged -= value;
        }

        public bool CanExecute(object? parameter) => command.CanExecute(parameter, target);

        public void Execute(object? parameter) => command.Execute(parameter, target);
    }
}
