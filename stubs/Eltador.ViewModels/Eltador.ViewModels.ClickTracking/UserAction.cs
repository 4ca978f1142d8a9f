// Stand-in for the maker's click-tracking library: the base of the tracked user actions.
using System.Runtime.Serialization;

namespace Eltador.ViewModels.ClickTracking;

[DataContract]
public abstract class UserAction : IUserAction
{
    public abstract UserActionType ActionType { get; }
}
