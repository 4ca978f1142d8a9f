// Stand-in for the maker's UI theme: the buttons of a message box; a button closes it with its
// result, or runs its own action.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.ViewModels;

namespace Eltador.AvaloniaTheme;

public class MessageBoxFooterBuilder
{
    private readonly List<(string Text, DialogResult? Result, Action<object?>? OnClick, MessageBoxButtonBuilder Style)> _buttons = [];
    private (Panel ButtonPanel, Control Container)? _panel;

    /// <summary>The message box the buttons are built into.</summary>
    public Window Window { get; private set; } = null!;

    public MessageBoxFooterBuilder WithOkButton() => WithButton("OK", DialogResult.Ok);

    public MessageBoxFooterBuilder WithOkButton(string? text, Action<MessageBoxButtonBuilder>? configure) =>
        Add(text ?? "OK", DialogResult.Ok, null, configure);

    public MessageBoxFooterBuilder WithCloseButton() => WithButton("Close", DialogResult.Close);

    public MessageBoxFooterBuilder WithYesButton() => WithButton("Yes", DialogResult.Yes);

    public MessageBoxFooterBuilder WithNoButton() => WithButton("No", DialogResult.No);

    public MessageBoxFooterBuilder WithContinueButton() => WithButton("Continue", DialogResult.Continue);

    public MessageBoxFooterBuilder WithCancelButton() => WithButton("Cancel", DialogResult.Cancel);

    public MessageBoxFooterBuilder WithButton(string text, DialogResult result) => Add(text, result, null, null);

    /// <summary>A button named after its result, styled by <paramref name="configure"/>.</summary>
    public MessageBoxFooterBuilder WithButton(DialogResult result, Action<MessageBoxButtonBuilder> configure) =>
        Add(result.ToString(), result, null, configure);

    /// <summary>A button that runs <paramref name="onClick"/> and leaves the box open.</summary>
    public MessageBoxFooterBuilder WithOrdinaryButton(string text, bool isDefault, bool isCancel, Action<object?> onClick,
        Action<MessageBoxButtonBuilder>? configure = null) =>
        Add(text, null, onClick, configure);

    /// <summary>Puts the buttons into <paramref name="buttonPanel"/> and shows <paramref name="container"/> as the footer.</summary>
    public MessageBoxFooterBuilder WithPanel(Panel buttonPanel, Control container)
    {
        _panel = (buttonPanel, container);
        return this;
    }

    private MessageBoxFooterBuilder Add(string text, DialogResult? result, Action<object?>? onClick, Action<MessageBoxButtonBuilder>? configure)
    {
        var style = new MessageBoxButtonBuilder();
        configure?.Invoke(style);
        _buttons.Add((text, result, onClick, style));
        return this;
    }

    internal Control Build(Window window)
    {
        Window = window;
        var panel = _panel?.ButtonPanel ?? new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };
        foreach (var (text, result, onClick, style) in _buttons.Where(b => b.Style.IsShown))
        {
            var button = new Button { Content = text };
            if (style.StyleClass is { } styleClass)
            {
                button.Classes.Add(styleClass);
            }

            button.Click += (_, _) =>
            {
                if (onClick is not null)
                {
                    onClick(result);
                }
                else
                {
                    window.Close(result);
                }
            };
            panel.Children.Add(button);
        }

        return _panel?.Container ?? panel;
    }
}
