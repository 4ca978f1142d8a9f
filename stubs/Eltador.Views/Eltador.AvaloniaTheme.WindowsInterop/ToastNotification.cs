// Stand-in for the maker's Windows interop: a notification-area (tray) icon with a balloon. Here it
// only keeps its texts and whether the icon is shown; no tray exists to raise balloon messages.
namespace Eltador.AvaloniaTheme.WindowsInterop;

public abstract class ToastNotification
{
    protected ToastNotification(string title, string body, string toolTip, bool showBalloon)
    {
        Title = title;
        Body = body;
        ToolTip = toolTip;
        ShowBalloon = showBalloon;
    }

    public string Title { get; }
    public string Body { get; }
    public string ToolTip { get; }

    /// <summary>Whether the balloon opens when the icon is shown.</summary>
    public bool ShowBalloon { get; }

    public bool IsTrayIconVisible { get; set; }

    protected virtual void OnMessage(BalloonMessage message)
    {
    }
}
