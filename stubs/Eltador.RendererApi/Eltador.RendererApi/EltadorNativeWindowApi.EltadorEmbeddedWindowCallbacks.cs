// Stand-in for the renderer API: EltadorNativeWindowApi.EltadorEmbeddedWindowCallbacks, the window callbacks handed to the start call.
namespace Eltador.RendererApi;

public static partial class EltadorNativeWindowApi
{
    public struct EltadorEmbeddedWindowCallbacks
    {
        public EltadorEmbeddedWindowInitializedCallback? OnInitialized;

        public EltadorEmbeddedWindowStateCallback? OnMinimizeChange;

        public EltadorEmbeddedWindowStateCallback? OnFocusChange;
    }
}
