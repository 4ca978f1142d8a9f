// Stand-in for the renderer API: a short-lived scope that hands out the running renderer's APIs.
using System.Diagnostics.CodeAnalysis;
using Eltador.RendererApi.Interactions;

namespace Eltador.RendererApi;

/// <summary>
/// Each TryGet returns false while the renderer is not running; APIs taken from a scope stay bound
/// to the renderer that was running when the scope began.
/// </summary>
public interface IEltadorApiScope : IDisposable
{
    bool TryGetCameraApi([NotNullWhen(true)] out IEltadorCameraApi? api);

    bool TryGetSunAndLocationApi([NotNullWhen(true)] out IEltadorSunAndLocationApi? api);

    bool TryGetSettingsApi([NotNullWhen(true)] out IEltadorSettingsApi? api);

    bool TryGetCaptureApi([NotNullWhen(true)] out IEltadorCaptureApi? api);

    bool TryGetSelectionApi([NotNullWhen(true)] out IEltadorSelectionApi? api);

    bool TryGetAnnotationApi([NotNullWhen(true)] out IEltadorAnnotationApi? api);

    bool TryGetBoundingBoxApi([NotNullWhen(true)] out IEltadorBoundingBoxApi? api);

    bool TryGetInteractionApi([NotNullWhen(true)] out IEltadorInteractionApi? api);

    bool TryGetStreamingApi([NotNullWhen(true)] out IEltadorStreamingApi? api);

    bool TryGetWorldApi([NotNullWhen(true)] ref IEltadorWorldApi? api);

    /// <summary>
    /// Works whether or not the renderer runs.
    /// </summary>
    IEltadorHardwareApi GetHardwareApi();
}
