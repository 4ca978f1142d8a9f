// Stand-in for the renderer API: the native embedded-window functions (start, window state, uninitialize), here served by the managed stand-in renderer.
using System.Runtime.InteropServices;
using Eltador.RendererApi.Dto;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public static partial class EltadorNativeWindowApi
{
    /// <summary>
    /// Starts a renderer for the API instance <paramref name="apiInstance"/> and writes its handle to
    /// <paramref name="eltador"/>. The pre-init console lines run first; OnInitialized follows on
    /// another thread.
    /// </summary>
    public static EltadorResult EltadorEmbeddedWindow_StartRenderer(
        nint apiInstance,
        ref EltadorEmbeddedWindowInitParams_Native initParams,
        ref nint eltador,
        EltadorCallbackOnCloseExt? onClose,
        EltadorCallbackProcRendererErrorExt? onRendererError,
        nint parentWindow,
        nint userInfo,
        int x,
        int y,
        int width,
        int height,
        ref EltadorEmbeddedWindowCallbacks callbacks) =>
        Start("child window", apiInstance, ref initParams, ref eltador, onClose, onRendererError, userInfo, x, y, width, height, callbacks);

    /// <summary>
    /// As <see cref="EltadorEmbeddedWindow_StartRenderer"/>, through the newer window embedding.
    /// </summary>
    public static EltadorResult EltadorEmbeddedWindow_StartRenderer2(
        nint apiInstance,
        ref EltadorEmbeddedWindowInitParams_Native initParams,
        ref nint eltador,
        EltadorCallbackOnCloseExt? onClose,
        EltadorCallbackProcRendererErrorExt? onRendererError,
        nint parentWindow,
        nint userInfo,
        int x,
        int y,
        int width,
        int height,
        ref EltadorEmbeddedWindowCallbacks callbacks) =>
        Start("embedded window", apiInstance, ref initParams, ref eltador, onClose, onRendererError, userInfo, x, y, width, height, callbacks);

    public static EltadorResult EltadorEmbeddedWindow_GetNativeWindowHandle(nint eltador, out nint windowHandle)
    {
        windowHandle = 0;
        return NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer)
            ? renderer.GetNativeWindowHandle(out windowHandle)
            : EltadorResult.NotRunning;
    }

    public static EltadorResult EltadorEmbeddedWindow_TriggerFocusChanged(nint eltador, bool isFocused) =>
        NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer) ? renderer.SetFocus(isFocused) : EltadorResult.NotRunning;

    public static EltadorResult EltadorEmbeddedWindow_TriggerMinimizeChanged(nint eltador, bool isMinimized) =>
        NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer) ? renderer.SetMinimized(isMinimized) : EltadorResult.NotRunning;

    public static EltadorResult EltadorEmbeddedWindow_SetWindowRect(nint eltador, int x, int y, uint width, uint height) =>
        NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer)
            ? renderer.SetWindowRect(new EmbeddedWindowRect(x, y, width, height))
            : EltadorResult.NotRunning;

    /// <summary>
    /// Closes the renderer (calling its close callback with return code 0) and zeroes the handle.
    /// </summary>
    public static EltadorResult EltadorEmbeddedWindow_Uninitialize(ref nint eltador)
    {
        if (!NativeHandleTable.TryGet(eltador, out StandInRenderer? renderer))
        {
            return EltadorResult.NotRunning;
        }

        eltador = 0;
        renderer.Close(returnCode: 0);
        return EltadorResult.Ok;
    }

    private static EltadorResult Start(
        string embedding,
        nint apiInstance,
        ref EltadorEmbeddedWindowInitParams_Native initParams,
        ref nint eltador,
        EltadorCallbackOnCloseExt? onClose,
        EltadorCallbackProcRendererErrorExt? onRendererError,
        nint userInfo,
        int x,
        int y,
        int width,
        int height,
        EltadorEmbeddedWindowCallbacks callbacks)
    {
        if (!NativeHandleTable.TryGet(apiInstance, out ApiInstanceRecord? api))
        {
            return EltadorResult.ErrApiNotAvailable;
        }

        if (width < 0 || height < 0 || initParams.PreInitCommandsCount < 0 ||
            (initParams.PreInitCommandsCount > 0 && initParams.PreInitCommands == 0))
        {
            return EltadorResult.InvalidArgument;
        }

        if (NativeHandleTable.TryGet(eltador, out StandInRenderer? running) && running.IsAlive)
        {
            return EltadorResult.InvalidOperation;
        }

        var preInitCommands = new string[initParams.PreInitCommandsCount];
        for (int i = 0; i < preInitCommands.Length; i++)
        {
            preInitCommands[i] = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(initParams.PreInitCommands, i * IntPtr.Size)) ?? string.Empty;
        }

        var renderer = new StandInRenderer(api, new EmbeddedWindowRect(x, y, (uint)width, (uint)height), userInfo, onClose, onRendererError, callbacks);
        eltador = renderer.Handle;
        api.Log(RendererLogLevel.Info,
            $"Starting renderer 0x{renderer.Handle:X} in an {embedding} for {initParams.HostApplication ?? "no host"}" +
            $" (rpc {initParams.EnableRpc}, standalone {initParams.IsStandalone}, video path editor {initParams.EnableVideoPathEditor}," +
            $" working directory '{initParams.WorkingDirectory}', {preInitCommands.Length} pre-init command(s))");
        renderer.Initialize(preInitCommands.Where(c => !string.IsNullOrWhiteSpace(c)));
        return EltadorResult.Ok;
    }
}
