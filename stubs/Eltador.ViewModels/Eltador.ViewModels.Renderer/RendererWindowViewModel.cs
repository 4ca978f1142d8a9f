// Stand-in for the maker's renderer view models: the renderer window's scene, export progress and
// CAD rendering session.
using Eltador.Cad.RenderingSync;

namespace Eltador.ViewModels.Renderer;

public class RendererWindowViewModel(Func<CancellationToken, Task<ICadRenderingSession>> startCadRenderingSession) : ObservableObject
{
    private EltadorScene? _scene;
    private Tuple<double, string>? _exportProgress;

    public EltadorScene? Scene
    {
        get => _scene;
        set => SetProperty(ref _scene, value);
    }

    /// <summary>Fraction done and label of the running document export; null when none runs.</summary>
    public Tuple<double, string>? ExportProgress
    {
        get => _exportProgress;
        set => SetProperty(ref _exportProgress, value);
    }

    /// <summary>Starts the CAD rendering session once <paramref name="rendererStartup"/> has completed.</summary>
    public async Task<ICadRenderingSession> StartCadRenderingSessionAsync(Task rendererStartup, CancellationToken cancellationToken)
    {
        await rendererStartup.WaitAsync(cancellationToken);
        return await startCadRenderingSession(cancellationToken);
    }
}
