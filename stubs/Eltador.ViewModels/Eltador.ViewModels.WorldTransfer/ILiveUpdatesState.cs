// Stand-in for the maker's view-model library: whether host changes flow into the renderer.
using System.ComponentModel;

namespace Eltador.ViewModels.WorldTransfer;

public interface ILiveUpdatesState : INotifyPropertyChanged
{
    bool LiveUpdatesEnabled { get; }
    bool AreLiveUpdateChangesPossible { get; }
    bool AreLiveUpdatesRequested { get; set; }
    bool AreLiveUpdatesEnforced { get; }
    bool AreLiveUpdatesBlockedByCad { get; set; }

    void AddBlockingReason(LiveUpdateBlockingReason reason);
    void RemoveBlockingReason(LiveUpdateBlockingReason reason);
    bool IsBlockingReason(LiveUpdateBlockingReason reason);
    void StartEnforcedLiveUpdates();
    void StopEnforcedLiveUpdates();
}
