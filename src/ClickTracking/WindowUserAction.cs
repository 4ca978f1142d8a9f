/*
 * Serializable record of one window event, reported as a Navigation action with the window path,
 * the action and an optional duration in seconds.
 */
using System;
using System.Runtime.Serialization;
using Eltador.ViewModels.ClickTracking;

namespace Eltador.RendererHost.ClickTracking;

[DataContract]
public class WindowUserAction : UserAction
{
    public override UserActionType ActionType => UserActionType.Navigation;

    [DataMember]
    public string WindowId { get; private set; }

    [DataMember]
    public WindowAction WindowAction { get; private set; }

    [DataMember]
    public double? Duration { get; private set; }

    public WindowUserAction(string windowId, WindowAction windowAction, double? duration = null)
    {
        // The pattern binds before &&, so Close and Deactivate must carry a duration, while Open
        // and Activate may leave it null.
        if (windowAction is WindowAction.Close or WindowAction.Deactivate && duration is null)
        {
            throw new ArgumentNullException(nameof(duration));
        }

        WindowId = windowId;
        WindowAction = windowAction;
        Duration = duration;
    }
}
