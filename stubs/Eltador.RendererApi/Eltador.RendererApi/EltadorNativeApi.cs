// Stand-in for the renderer API: the native library's renderer functions, here served by the managed stand-in renderer.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public static class EltadorNativeApi
{
    public static IEltadorApiNative DefaultInterface { get; } = new ManagedEltadorApiNative();

    /// <summary>
    /// Keeps <paramref name="callback"/> (replacing an earlier one) and reports the current state to
    /// it, then every change, on the renderer's callback thread.
    /// </summary>
    public static EltadorResult Eltador_SetRendererProcessingStateCallback(nint eltador, EltadorCallbackRendererProcessingStatus callback, nint userData = 0)
    {
        if (callback is null)
        {
            return EltadorResult.InvalidArgument;
        }

        return NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer)
            ? renderer.SetProcessingStateCallback(callback, userData)
            : EltadorResult.NotRunning;
    }

    public static EltadorResult Eltador_UnregisterRendererProcessingStateCallback(nint eltador) =>
        NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer)
            ? renderer.UnregisterProcessingStateCallback()
            : EltadorResult.NotRunning;

    /// <summary>
    /// Blocks until the renderer is idle (not loading, not capturing).
    /// </summary>
    public static EltadorResult Eltador_WaitForLoopModeIdle(nint eltador) =>
        NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer)
            ? renderer.WaitForIdle()
            : EltadorResult.NotRunning;
}
