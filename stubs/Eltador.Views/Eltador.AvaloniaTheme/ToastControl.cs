// Stand-in for the maker's UI theme: a toast with a title, a message and action buttons. It closes
// itself after MinimumDuration milliseconds (never when negative) unless paused, or when a button
// is clicked.
using Avalonia.Controls;
using Avalonia.Threading;
using Chaos.Eris.Avalonia;

namespace Eltador.AvaloniaTheme;

public class ToastControl : ContentControl
{
    private DispatcherTimer? _autoCloseTimer;
    private bool _isClosed;

    public enum CloseAnimations
    {
        Fade,
        None,
    }

    public record ToastActionButton(string Text, Action OnClick);

    public event EventHandler? Closed;

    /// <summary>A new warning icon for a toast (a control has one parent, so each call makes one).</summary>
    public static ErisIcon WarningIcon => new() { Name = "WarningIcon" };

    public string? Title { get; set; }
    public string? Message { get; set; }
    public int MinimumDuration { get; set; } = -1;
    public ErisIcon? Icon { get; set; }
    public ToastActionButton[]? Buttons { get; set; }
    public CloseAnimations CloseAnimation { get; set; } = CloseAnimations.Fade;

    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = Title, FontWeight = Avalonia.Media.FontWeight.Bold });
        panel.Children.Add(new TextBlock { Text = Message, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
        foreach (var button in Buttons ?? [])
        {
            var control = new Button { Content = button.Text };
            control.Click += async (_, _) =>
            {
                button.OnClick();
                await CloseAsync();
            };
            panel.Children.Add(control);
        }

        Content = panel;
        if (MinimumDuration >= 0 && _autoCloseTimer is null)
        {
            _autoCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MinimumDuration) };
            _autoCloseTimer.Tick += async (_, _) => await CloseAsync();
            _autoCloseTimer.Start();
        }
    }

    public void PauseAutoClose() => _autoCloseTimer?.Stop();

    public void ResumeAutoClose()
    {
        if (!_isClosed)
        {
            _autoCloseTimer?.Start();
        }
    }

    public async Task CloseAsync()
    {
        if (_isClosed)
        {
            return;
        }

        _isClosed = true;
        _autoCloseTimer?.Stop();
        if (CloseAnimation == CloseAnimations.Fade)
        {
            Opacity = 0;
            await Task.Delay(150);
        }

        Closed?.Invoke(this, EventArgs.Empty);
    }
}
