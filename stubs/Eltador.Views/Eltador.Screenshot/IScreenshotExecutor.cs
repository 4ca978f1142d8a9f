// Stand-in for the maker's screenshot library: takes screenshots and asks where to save them.
using Eltador.AvaloniaTheme;
using Eltador.RendererApi.EltadorAPI;
using Eltador.ViewModels.Renderer;

namespace Eltador.Screenshot;

public interface IScreenshotExecutor
{
    Task<string> TakeScreenshotAsync(string fileName, EltadorCallbackProcProgress onProgressChanged = null, CancellationToken cancellationToken = default);
    Task<string> TakeScreenshotToTempFileAsync(EltadorCallbackProcProgress onProgressChanged = null, CancellationToken cancellationToken = default);
    Task<string> TryGetFileNameAsync(EltadorWindow window, CancellationToken cancellationToken = default);
    Task<string> TryGetFileNameAsync(EltadorWindow window, IEnumerable<FileFormat> fileFormats, CancellationToken cancellationToken = default);
}
