// Stand-in for the renderer API: EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams_Native, the start parameters as the native call takes them.
namespace Eltador.RendererApi;

public static partial class EltadorNativeWindowApi
{
    public struct EltadorEmbeddedWindowInitParams_Native
    {
        public bool EnableRpc;

        public bool IsStandalone;

        public bool EnableVideoPathEditor;

        public string? HostApplication;

        public string? WorkingDirectory;

        /// <summary>
        /// Address of an array of <see cref="PreInitCommandsCount"/> addresses, each of a
        /// null-terminated UTF-8 console line; zero when there are none.
        /// </summary>
        public nint PreInitCommands;

        public int PreInitCommandsCount;
    }
}
