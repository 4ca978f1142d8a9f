using System.Threading;
using System.Threading.Tasks;

namespace Eltador.RendererHost.Veras;

/// <summary>
/// Render a scene in Veras-Roundtrip mode and return a typed
/// <see cref="VerasLayeredImage"/>. The <c>IProgressInfo</c> argument
/// lets the caller drive its own progress bar.
/// </summary>
public interface IVerasLayeredImageProvider
{
    /// <summary>
    /// Runs a Veras roundtrip export and returns the captured layered image.
    /// </summary>
    /// <param name="progressInfo">The progress sink that receives renderer progress and roundtrip state updates.</param>
    /// <param name="cancellationToken">Token used to cancel the export before a frame is returned.</param>
    Task<VerasLayeredImage> CaptureLayeredImageAsync(
        Eltador.Progress.IProgressInfo progressInfo,
        CancellationToken cancellationToken = default);
}
