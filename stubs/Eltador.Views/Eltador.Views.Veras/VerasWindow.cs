// Stand-in for the maker's UI library: the window of the external AI web app. The web app is not
// hosted here; the window shows the last image the program sent.
using Avalonia.Controls;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.Veras;

public class VerasWindow : EltadorWindow
{
    private readonly VerasCommunicationSession _session = new();
    private readonly TextBlock _status = new() { Margin = new(12), Text = "Waiting for the app's requests." };

    public VerasWindow()
    {
        Title = "AI render";
        Width = 640;
        Height = 480;
        Content = _status;
    }

    public IVerasCommunicationSession Session => _session;
}
