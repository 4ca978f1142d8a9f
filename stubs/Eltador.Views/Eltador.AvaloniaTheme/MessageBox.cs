// Stand-in for the maker's UI theme: builds and shows message boxes.
using Avalonia.Controls;
using Avalonia.Layout;
using Eltador.ViewModels;

namespace Eltador.AvaloniaTheme;

public static class MessageBox
{
    public static DialogWindow Create(Window? owner, string title, object? content,
        Action<MessageBoxFooterBuilder> footerFactory, Control? leftContent = null)
    {
        // A message box keeps its width and grows in height, so long text wraps inside it.
        var window = new DialogWindow { Width = 480, SizeToContent = SizeToContent.Height };
        SetWindowContent(window, title, content, footerFactory, leftContent);
        return window;
    }

    public static void SetWindowContent(DialogWindow window, string title, object? content,
        Action<MessageBoxFooterBuilder> footerFactory, Control? leftContent = null)
    {
        var footer = new MessageBoxFooterBuilder();
        footerFactory(footer);
        var body = new DockPanel { Margin = new(16), MinWidth = 320 };
        var buttons = footer.Build(window);
        DockPanel.SetDock(buttons, Dock.Bottom);
        body.Children.Add(buttons);
        if (leftContent is not null)
        {
            DockPanel.SetDock(leftContent, Dock.Left);
            body.Children.Add(leftContent);
        }

        body.Children.Add(content as Control ?? new TextBlock { Text = content?.ToString(), TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new(0, 0, 0, 16) });
        window.Title = title;
        window.Content = body;
    }

    /// <summary>A message box for CAD's request; there is no CAD window to own it here.</summary>
    public static DialogWindow CreateCadDialog(string title, object? content, Action<MessageBoxFooterBuilder> footerFactory, Control? icon = null) =>
        Create(null, title, content, footerFactory, icon);

    /// <summary>The panel the buttons of a custom footer go into.</summary>
    public static StackPanel GetStyledButtonPanel() =>
        new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };

    /// <summary>The icon a warning message box shows on its left.</summary>
    public static Control WarningIcon => new TextBlock { Text = "\u26A0", FontSize = 24, Margin = new(0, 0, 12, 0) };

    /// <summary>The icon an error message box shows on its left.</summary>
    public static Control ErrorIcon => new TextBlock { Text = "\u26D4", FontSize = 24, Margin = new(0, 0, 12, 0) };

    /// <summary>Cancelling <paramref name="ct"/> closes the message box.</summary>
    public static Task<DialogResult?> ShowAsync(Window? owner, string title, object? content,
        Action<MessageBoxFooterBuilder>? footer = null, Control? icon = null, CancellationToken ct = default)
    {
        var window = Create(owner, title, content, footer ?? (b => b.WithOkButton()), icon);
        ct.Register(() => Avalonia.Threading.Dispatcher.UIThread.Post(() => window.Close(DialogResult.Close)));
        if (owner is not null)
        {
            return window.ShowDialog<DialogResult?>(owner);
        }

        var closed = new TaskCompletionSource<DialogResult?>();
        window.Closed += (_, _) => closed.TrySetResult(DialogResult.Close);
        window.Show();
        return closed.Task;
    }
}
