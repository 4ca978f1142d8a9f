// Stand-in for the maker's UI theme: the base of the program's Avalonia application.
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace Eltador.AvaloniaTheme;

public class EltadorApp : Application
{
    public static EltadorApp? Current => Application.Current as EltadorApp;

    public EltadorWindow? MainWindow
    {
        get => (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as EltadorWindow;
        set
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = value;
            }
        }
    }
}
