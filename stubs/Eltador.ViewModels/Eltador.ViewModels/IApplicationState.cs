// Stand-in for the maker's view-model library: the renderer window's current mode.
using System.ComponentModel;

namespace Eltador.ViewModels;

public interface IApplicationState : INotifyPropertyChanged
{
    event EventHandler<GuiModeChangingEventArgs> GuiModeChanging;
    event EventHandler<GuiModeChangedEventArgs> GuiModeChanged;
    event EventHandler<GuiModeAvailabilityChangedEventArgs> GuiModeAvailabilityChanged;

    GuiMode GuiMode { get; }
    bool HasExited { get; }
    IWeakSubscriptionLifetime CurrentModeSubscriptionLifetime { get; }

    bool CanEnterGuiMode(GuiMode mode);
    Task<bool> TryEnterGuiModeAsync(GuiMode mode);
    Task<bool> ResetGuiModeAsync();
    void Exit();
}
