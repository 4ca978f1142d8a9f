// Stand-in for the renderer API: the API scope of an EltadorInstance, bound to the renderer running when it began.
using System.Diagnostics.CodeAnalysis;
using Eltador.RendererApi.Interactions;

namespace Eltador.RendererApi;

internal sealed class EltadorApiScope : IEltadorApiScope
{
    private readonly StandInRenderer? _renderer;
    private readonly IEltadorHardwareApi _hardwareApi;
    private bool _isDisposed;

    public EltadorApiScope(StandInRenderer? renderer, IEltadorHardwareApi hardwareApi)
    {
        _renderer = renderer;
        _hardwareApi = hardwareApi;
    }

    public bool TryGetCameraApi([NotNullWhen(true)] out IEltadorCameraApi? api) => TryGet(out api);

    public bool TryGetSunAndLocationApi([NotNullWhen(true)] out IEltadorSunAndLocationApi? api) => TryGet(out api);

    public bool TryGetSettingsApi([NotNullWhen(true)] out IEltadorSettingsApi? api) => TryGet(out api);

    public bool TryGetCaptureApi([NotNullWhen(true)] out IEltadorCaptureApi? api) => TryGet(out api);

    public bool TryGetSelectionApi([NotNullWhen(true)] out IEltadorSelectionApi? api) => TryGet(out api);

    public bool TryGetAnnotationApi([NotNullWhen(true)] out IEltadorAnnotationApi? api) => TryGet(out api);

    public bool TryGetBoundingBoxApi([NotNullWhen(true)] out IEltadorBoundingBoxApi? api) => TryGet(out api);

    public bool TryGetInteractionApi([NotNullWhen(true)] out IEltadorInteractionApi? api) => TryGet(out api);

    public bool TryGetStreamingApi([NotNullWhen(true)] out IEltadorStreamingApi? api) => TryGet(out api);

    public bool TryGetWorldApi([NotNullWhen(true)] ref IEltadorWorldApi? api)
    {
        if (!TryGet(out IEltadorWorldApi? worldApi))
        {
            return false;
        }

        api = worldApi;
        return true;
    }

    public IEltadorHardwareApi GetHardwareApi()
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        return _hardwareApi;
    }

    public void Dispose() => _isDisposed = true;

    private bool TryGet<T>([NotNullWhen(true)] out T? api) where T : class
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        api = _renderer is { IsAlive: true } ? _renderer as T : null;
        return api is not null;
    }
}
