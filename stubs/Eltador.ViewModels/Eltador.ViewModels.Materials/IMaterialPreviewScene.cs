// Stand-in for the maker's material editor library: a scene that renders previews of materials.
using Eltador.EltadorSettings;
using GlmSharp;
using SkiaSharp;

namespace Eltador.ViewModels.Materials;

public interface IMaterialPreviewScene
{
    ivec2 RenderSize { get; set; }

    IReadOnlyCollection<IRendererSetting> Settings { get; set; }

    /// <summary>An Rgba8888 image of <see cref="RenderSize"/> showing the material.</summary>
    Task<SKBitmap> GenerateMaterialPreviewAsync(Material material, CancellationToken cancellationToken = default);
}
