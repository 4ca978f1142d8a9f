using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Platform;

namespace Eltador.RendererHost;

/// <summary>
/// A control that hosts a surface that is rendered by a <see cref="EltadorRendererManager"/>.
/// </summary>
/// <param name="rendererManager">The renderer to use for rendering the surface that is referenced by this control.</param>
public sealed class RendererControl(EltadorRendererManager rendererManager) : NativeControlHost
{
    protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
    {
        // The renderer owns its window; this control only embeds the existing handle.
        return new RendererHandle(rendererManager.WindowHandle);
    }

    private class RendererHandle : INativeControlHostDestroyableControlHandle
    {
        private object? _macView;
        public IntPtr Handle { get; }
        /// <summary>
        /// Other platforms report NSView, but the constructor only assigns a handle on Windows and
        /// macOS.
        /// </summary>
        public string HandleDescriptor => OperatingSystem.IsWindows() ? "HWND" : "NSView";

        public RendererHandle(IntPtr windowHandle)
        {
            if (OperatingSystem.IsWindows())
            {
                Handle = windowHandle;
                return;
            }

            if (OperatingSystem.IsMacOS())
            {
                var nsView = MacInterop.AppKit.Window.FromPointer(windowHandle).ContentView;
                // On macOS the host expects the content view, not the window pointer.
                Handle = MacInterop.ObjectiveC.Object.MarshalToNativePointer.GetInstance(null).MarshalManagedToNative(nsView);
                _macView = nsView;
            }
        }

        public void Destroy()
        {
            // Keep the instance alive for as long as our handle exists.
            if (OperatingSystem.IsMacOS())
            {
                // Keeping the view referenced until Destroy keeps the marshalled native pointer
                // alive for as long as the embedded control is hosted.
                GC.KeepAlive(_macView);
                _macView = null;
            }
        }
    }
}
