// Stand-in for the maker's material editor library: the preview scene; here the preview is an
// image filled with the material's base colour (no renderer is started).
using Eltador.EltadorSettings;
using Eltador.RendererApi;
using GlmSharp;
using SkiaSharp;

namespace Eltador.ViewModels.Materials;

public sealed class MaterialPreviewScene : IMaterialPreviewScene
{
    private readonly IRendererLogger _rendererLogger;
    private readonly ILogger _logger;
    private ivec2 _renderSize;

    private MaterialPreviewScene(ivec2 renderSize, IRendererLogger rendererLogger, ILogger logger)
    {
        RenderSize = renderSize;
        _rendererLogger = rendererLogger;
        _logger = logger;
    }

    public ivec2 RenderSize
    {
        get => _renderSize;
        set
        {
            ValidateRenderSize(value, nameof(value));
            _renderSize = value;
        }
    }

    public IReadOnlyCollection<IRendererSetting> Settings { get; set; } = [];

    public static MaterialPreviewScene StartNew(ivec2 renderSize, IRendererLogger rendererLogger, ILogger logger) =>
        new(renderSize, rendererLogger, logger);

    /// <summary>Both sides must be at least one pixel.</summary>
    public static void ValidateRenderSize(ivec2 renderSize, string paramName)
    {
        if (renderSize.x <= 0 || renderSize.y <= 0)
            throw new ArgumentOutOfRangeException(paramName, $"Render size {renderSize.x}x{renderSize.y} is not positive.");
    }

    public Task<SKBitmap> GenerateMaterialPreviewAsync(Material material, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _logger.LogDebug($"Rendering preview of material '{material.Name}' at {RenderSize.x}x{RenderSize.y}");

        var bitmap = new SKBitmap(new SKImageInfo(RenderSize.x, RenderSize.y, SKColorType.Rgba8888, SKAlphaType.Premul));
        bitmap.Erase(new SKColor(ToByte(material.BaseColor.x), ToByte(material.BaseColor.y), ToByte(material.BaseColor.z)));
        _rendererLogger.Log(RendererLogLevel.Debug, $"Preview of '{material.Name}' rendered");
        return Task.FromResult(bitmap);
    }

    private static byte ToByte(float channel) => (byte)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f);
}
