/*
 * Captures the renderer viewport as JPEG bytes. It turns off all selection effects, waits for one
 * rendered frame, grabs a single frame from the streaming provider and encodes it.
 */
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererHost.Streaming;
using Eltador.ViewModels.Renderer;
using SkiaSharp;

namespace Eltador.RendererHost.RendererState;

public class ThumbnailCreator : IThumbnailCreator
{
    private IEltadorInstance _eltadorInstance;
    private IRendererStreamingProvider _streamingProvider;

    public ThumbnailCreator(IEltadorInstance eltadorInstance, IRendererStreamingProvider streamingProvider)
    {
        _eltadorInstance = eltadorInstance;
        _streamingProvider = streamingProvider;
    }

    public async Task<byte[]> CreateViewportScreenshotAsync()
    {
        using IEltadorApiScope scope = _eltadorInstance.BeginApiScope();

        IEltadorWorldApi worldApi = null;
        if (!scope.TryGetSelectionApi(out IEltadorSelectionApi selectionApi)
            || !scope.TryGetWorldApi(ref worldApi))
        {
            // Both the selection and world APIs are required; if either is missing, the renderer
            // is treated as not started.
            throw new EltadorNotStartedException();
        }

        selectionApi.DeactivateAllSelectionEffects();
        // Waits so the captured frame is drawn after the selection effects were turned off.
        worldApi.WaitForNumFramesRendered(1);

        using var image = await _streamingProvider.CaptureSingleFrameAsync();
        // Quality 80 on SkiaSharp's 0–100 scale.
        using var data = image.Encode(SKEncodedImageFormat.Jpeg, 80);

        return data.ToArray();
    }
}
