// Stand-in for the maker's view-model library: camera values taken over from the host.
using System.ComponentModel;
using Eltador.Cad.Views;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.ViewModels.Renderer;

public interface ICameraSyncState : INotifyPropertyChanged
{
    bool SyncHostAppToEltador { get; }
    bool SyncHostAppToEltadorRequested { get; set; }
    FieldOfView? OverwrittenFieldOfView { get; }
    bool? OverwrittenTwoPointPerspective { get; }
    vec4? OverwrittenOrthographicWindow { get; }

    void SetCamera(Camera camera, CameraTransitionFlags transitionFlags);
    ProjectionModes? GetOverwrittenProjectionMode();
}
