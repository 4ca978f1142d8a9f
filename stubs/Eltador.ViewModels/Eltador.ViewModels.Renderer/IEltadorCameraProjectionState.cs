// Stand-in for the maker's view-model library: the projection mode as three exclusive flags.
using System.ComponentModel;

namespace Eltador.ViewModels.Renderer;

public interface IEltadorCameraProjectionState : INotifyPropertyChanged
{
    bool IsInOrthographicMode { get; }
    bool IsInTwoPointMode { get; }
    bool IsInPerspectiveMode { get; }

    void SetToProjectionMode(ProjectionModes projectionMode);
    ProjectionModes GetProjectionMode();
}
