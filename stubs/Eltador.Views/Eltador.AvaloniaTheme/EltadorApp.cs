// Stand-in for the maker's UI theme: the base of the program's Avalonia application. Its look is
// Avalonia's Fluent theme, which gives the controls their templates (and popups their layer).
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace Eltador.AvaloniaTheme;

public class EltadorApp : Application
{
    /// <summary>The size a control would like to have when room allows; unset for none.</summary>
    public static readonly AttachedProperty<Size?> IdealSizeProperty =
        AvaloniaProperty.RegisterAttached<EltadorApp, Control, Size?>("IdealSize");

    public static EltadorApp? Current => Application.Current as EltadorApp;

    public override void Initialize() => Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());

    /// <summary>Turns the dispatcher until the task ends, or at most 10 seconds.</summary>
    protected static void RunDispatcherUntilTaskCompletes(Task task)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!task.IsCompleted && DateTime.UtcNow < deadline)
        {
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            task.Wait(10);
        }
    }

    public static Size? GetIdealSize(Control control) => control.GetValue(IdealSizeProperty);

    public static void SetIdealSize(Control control, Size? value) => control.SetValue(IdealSizeProperty, value);

    private EltadorWindow? _mainWindow;

    /// <summary>The desktop lifetime's main window; kept here too where there is no such lifetime (headless).</summary>
    public EltadorWindow? MainWindow
    {
        get => (ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as EltadorWindow ?? _mainWindow;
        set
        {
            _mainWindow = value;
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = value;
            }
        }
    }
}
