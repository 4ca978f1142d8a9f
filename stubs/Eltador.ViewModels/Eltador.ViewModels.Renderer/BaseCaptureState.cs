// Stand-in for the maker's view-model library: one kind of capture. Start occupies the shared
// capture state and holds off shutdown until Stop.
namespace Eltador.ViewModels.Renderer;

public abstract class BaseCaptureState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager, CaptureStates state)
    : ObservableObject
{
    private IDisposable? _keepAlive;
    private bool _isRunning;

    public bool IsRunning
    {
        get => _isRunning;
        private set => SetProperty(ref _isRunning, value);
    }

    public void Start()
    {
        apiCaptureState.Occupy(state);
        _keepAlive = shutdownManager.BeginKeepAliveScope(state);
        IsRunning = true;
    }

    public void Stop()
    {
        if (!IsRunning)
        {
            return;
        }

        apiCaptureState.Release(state);
        _keepAlive?.Dispose();
        _keepAlive = null;
        IsRunning = false;
    }
}
