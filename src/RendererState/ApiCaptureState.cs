/*
 * Tracks the one capture activity the renderer API is busy with, so only one of video capture,
 * preview, panorama, screenshot, batch rendering or export runs at a time. Callers claim it with
 * Occupy and give it back with Release. Both run under one lock, so the availability check and the
 * state change happen together. Each State change also raises notifications for IsAvailable and
 * StateName. The instance's started and stop-requested events force the state back to
 * NotCapturing.
 */
using Eltador.RendererApi;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState;

public class ApiCaptureState: ObservableObject, IApiCaptureState
{
    private readonly IEltadorInstance _instance;

    private CaptureStates _state;

    private readonly Lock _lock = new();

    public ApiCaptureState(IEltadorInstance instance)
    {
        _instance = instance;
        State = CaptureStates.NotCapturing;

        _instance.AddStartedWeakEventHandler(ResetState, this);

        // Like the started handler above, this resets to NotCapturing; it is given a callback that
        // detaches it from the event again.
        _instance.EltadorStopRequested += WeakEventHandler.Build(new EventHandler(ResetState), this, h => _instance.EltadorStopRequested -= h);
    }

    public bool IsAvailable => State == CaptureStates.NotCapturing;
    
    public CaptureStates State
    {
        get => _state;
        set
        {
            // The dependent notifications fire only when the value really changed, so setting the
            // same state twice raises nothing.
            if (SetProperty(ref _state, value))
            {
                RaisePropertyChanged(nameof(IsAvailable));
                RaisePropertyChanged(nameof(StateName));
            }
        }
    }

    public string StateName => GetStringFromEnum(State);

    public void Occupy(CaptureStates state)
    {
        using var scope = _lock.EnterScope();
        
        // Throws instead of waiting: a second Occupy while CaptureVideo is held fails with the
        // name CAPTURE_VIDEO.
        if (!IsAvailable) 
            throw new CaptureStateCouldNotOccupyException(StateName);
        
        State = state;
    }

    public void Release(CaptureStates state)
    {
        using var scope = _lock.EnterScope();

        // Releasing while already free does nothing. Releasing a state other than the one held
        // throws, so one caller cannot free another caller's claim.
        if (IsAvailable) return;
        
        if (State != state)
            throw new CaptureStateCouldNotReleaseException(StateName);
        
        State = CaptureStates.NotCapturing;
    }

    private static string GetStringFromEnum(CaptureStates state)
    {
        return state switch
        {
            CaptureStates.CaptureVideo => "CAPTURE_VIDEO",
            CaptureStates.PreviewVideo => "PREVIEW_VIDEO",
            CaptureStates.CapturePanorama => "CAPTURE_PANORAMA",
            CaptureStates.CaptureScreenshot => "CAPTURE_SCREENSHOT",
            CaptureStates.NotCapturing => "NOT_CAPTURING",
            CaptureStates.BatchRendering => "BATCH_RENDERING",
            CaptureStates.ExportStandalone => "EXPORT_STANDALONE",
            CaptureStates.ExportVraySceneFile => "EXPORT_VRAYSCENE",
            _ => "unknown state"
        };
    }

    private void ResetState(object sender, EventArgs args)
    {
        State = CaptureStates.NotCapturing;
    }
}
