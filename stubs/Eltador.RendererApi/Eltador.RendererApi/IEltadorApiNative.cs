// Stand-in for the renderer API: the native library's instance functions behind an interface (EltadorNativeApi.DefaultInterface).
namespace Eltador.RendererApi;

public interface IEltadorApiNative
{
    /// <summary>
    /// Creates an API instance whose renderer log lines go to <paramref name="log"/>; returns its
    /// nonzero handle.
    /// </summary>
    nint CreateApiInstance(Action<RendererLogLevel, string> log);

    EltadorResult DestroyApiInstance(nint apiInstance);

    /// <summary>
    /// The hardware query of <paramref name="apiInstance"/>; it needs no running renderer.
    /// </summary>
    IEltadorHardwareApi GetHardwareApi(nint apiInstance);

    string GetVersion();
}
