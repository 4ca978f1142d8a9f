// Stand-in for the renderer API: the screenshot and panorama capture API of a running renderer.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public interface IEltadorCaptureApi
{
    /// <summary>
    /// Starts writing a screenshot to <paramref name="fileName"/> (format from its extension);
    /// <paramref name="onFinished"/> gets the EltadorResult as int. Disposing
    /// <paramref name="stopWaitHandle"/> waits until the capture has ended.
    /// </summary>
    EltadorResult StartScreenshotCapturing(string fileName, Action<int> onFinished, EltadorCallbackProcProgress? onProgress, out IDisposable stopWaitHandle);

    /// <summary>
    /// Stops the running capture; its finish callback then gets Cancelled.
    /// </summary>
    EltadorResult StopCapturing();

    EltadorResult ConfigurePanorama(bool stereo);

    /// <summary>
    /// Starts writing an equirectangular panorama to <paramref name="fileName"/>; the subscription
    /// written to <paramref name="startSubscription"/> waits for the capture's end when disposed.
    /// </summary>
    EltadorResult StartPanoramaCapturing(string fileName, Action<int> onFinished, EltadorCallbackProcProgress? onProgress, ref IDisposable? startSubscription);
}
