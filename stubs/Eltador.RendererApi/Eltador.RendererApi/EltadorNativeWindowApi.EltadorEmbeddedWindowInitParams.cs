// Stand-in for the renderer API: EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams, how to start the embedded renderer.
namespace Eltador.RendererApi;

public static partial class EltadorNativeWindowApi
{
    public struct EltadorEmbeddedWindowInitParams
    {
        public bool EnableRpc;

        public bool IsStandalone;

        public bool EnableVideoPathEditor;

        public string? HostApplication;

        public string? WorkingDirectory;

        /// <summary>
        /// Console lines the renderer runs before its first frame.
        /// </summary>
        public string[]? PreInitCommands;

        /// <summary>
        /// The least time, in milliseconds, the renderer sleeps between frames while nothing changes.
        /// </summary>
        public int erMinSleepMs;
    }
}
