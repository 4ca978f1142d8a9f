// Stand-in for the maker's UI theme: the buttons of a message box; each closes it with its result.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.ViewModels;

namespace Eltador.AvaloniaTheme;

public class MessageBoxFooterBuilder
{
    private readonly List<(string Text, DialogResult Result)> _buttons = [];
    private readonly Dictionary<int, string?> _classes = [];

    public MessageBoxFooterBuilder WithOkButton() => WithButton("OK", DialogResult.Ok);

    public MessageBoxFooterBuilder WithCloseButton() => WithButton("Close", DialogResult.Close);

    public MessageBoxFooterBuilder WithYesButton() => WithButton("Yes", DialogResult.Yes);

    public MessageBoxFooterBuilder WithNoButton() => WithButton("No", DialogResult.No);

    public MessageBoxFooterBuilder WithContinueButton() => WithButton("Continue", DialogResult.Continue);

    public MessageBoxFooterBuilder WithCancelButton() => WithButton("Cancel", DialogResult.Cancel);

    public MessageBoxFooterBuilder WithButton(string text, DialogResult result)
    {
        _buttons.Add((text, result));
        return this;
    }

    /// <summary>A button named after its result, styled by <paramref name="configure"/>.</summary>
    public MessageBoxFooterBuilder WithButton(DialogResult result, Action<MessageBoxButtonBuilder> configure)
    {
        var builder = new MessageBoxButtonBuilder();
        configure(builder);
        _buttons.Add((result.ToString(), result));
        _classes[_buttons.Count - 1] = builder.StyleClass;
        return this;
    }

    internal Control Build(Window window)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };
        foreach (var (index, (text, result)) in _buttons.Index())
        {
            var button = new Button { Content = text };
            if (_classes.GetValueOrDefault(index) is { } styleClass)
            {
                button.Classes.Add(styleClass);
            }
            button.Click += (_, _) => window.Close(result);
            panel.Children.Add(button);
        }

        return panel;
    }
}
