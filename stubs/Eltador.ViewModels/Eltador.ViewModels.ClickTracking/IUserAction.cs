// Stand-in for the maker's click-tracking library: one tracked user action.
namespace Eltador.ViewModels.ClickTracking;

public interface IUserAction;
