using System.ComponentModel;
using System.Windows.Input;

namespace Eltador.RendererHost.Commands;

/// <summary>
/// A toolbar command with its bindable state.
/// </summary>
public interface IEltadorUiCommand : ICommand, INotifyPropertyChanged
{
    string Title { get; }
    string HotkeyName { get; }
    string ToolTip { get; }
    string Tag { get; }
    bool IsEnabled { get; }
    bool IsActive { get; }

    Task ExecuteAsync(object parameter);
}
