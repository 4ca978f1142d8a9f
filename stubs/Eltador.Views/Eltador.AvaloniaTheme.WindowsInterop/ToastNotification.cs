// Stand-in for the maker's Windows interop: a notification-area (tray) icon with a balloon. Here it
// only keeps its texts and whether the icon is shown; no tray exists to raise balloon messages.
namespace Eltador.AvaloniaTheme.WindowsInterop;

public abstract class ToastNotification : IDisposable
{
    private readonly string _balloonTitle;
    private readonly string _balloonText;
    private readonly string _toolTip;
    private readonly bool _showBalloon;

    protected ToastNotification(string balloonTitle, string balloonText, string toolTip, bool showBalloon)
    {
        _balloonTitle = balloonTitle;
        _balloonText = balloonText;
        _toolTip = toolTip;
        _showBalloon = showBalloon;
    }

    public bool IsTrayIconVisible { get; set; }

    protected virtual void OnMessage(BalloonMessage message)
    {
    }

    /// <summary>Removes the tray icon.</summary>
    public void Dispose() => IsTrayIconVisible = false;
}
