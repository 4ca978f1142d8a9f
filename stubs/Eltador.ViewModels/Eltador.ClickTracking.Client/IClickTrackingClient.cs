// Stand-in for the click-tracking service's client: takes the tracked user actions.
using Eltador.ViewModels.ClickTracking;

namespace Eltador.ClickTracking.Client;

public interface IClickTrackingClient
{
    void Track(IUserAction action);
}
