// Stand-in for the maker's view-model library: the one capture that may use the renderer.
using System.ComponentModel;

namespace Eltador.ViewModels.Renderer;

public interface IApiCaptureState : INotifyPropertyChanged
{
    bool IsAvailable { get; }
    CaptureStates State { get; set; }
    string StateName { get; }

    void Occupy(CaptureStates state);
    void Release(CaptureStates state);
}
