// Stand-in for the maker's click-tracking library: the kinds of tracked user action.
namespace Eltador.ViewModels.ClickTracking;

public enum UserActionType
{
    Navigation,
    Export,
}
