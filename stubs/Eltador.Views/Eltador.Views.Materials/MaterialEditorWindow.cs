// Stand-in for the maker's UI library: the material editor. Shows the selected CAD material and its
// preview, rendered in a scene of the material preview provider.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Eltador.Cad.Materials;
using Eltador.EltadorSettings.Setting;
using Eltador.ViewModels.Materials;
using SkiaSharp;
using PreviewMaterial = Eltador.ViewModels.Materials.Material;

namespace Eltador.Views.Materials;

public class MaterialEditorWindow : TextWindow
{
    private static readonly PixelSize PreviewSize = new(200, 160);

    private readonly IMaterialPreviewSceneProvider _sceneProvider;
    private readonly Image _preview = new() { Width = PreviewSize.Width, Height = PreviewSize.Height };
    private IMaterialPreviewScene? _scene;

    public MaterialEditorWindow(IMaterialPreviewSceneProvider sceneProvider) : base("Material editor")
    {
        _sceneProvider = sceneProvider;
        Lines.Children.Add(_preview);
    }

    public ICadMaterial? SelectedMaterial { get; private set; }

    public void SetInitiallySelectedMaterial(ICadMaterial? material)
    {
        SelectedMaterial = material;
        AddLine(material is null ? "No material selected" : $"Material {material.Name}");
        if (material is not null)
        {
            _ = ShowPreviewAsync(material);
        }
    }

    private async Task ShowPreviewAsync(ICadMaterial material)
    {
        try
        {
            _scene ??= _sceneProvider.StartNewScene(PreviewSize, new SkyboxProvider.Skybox(new HorizonSource().Value));
            using var bitmap = await _scene.GenerateMaterialPreviewAsync(new PreviewMaterial { Name = material.Name });
            using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            _preview.Source = new Bitmap(png.AsStream());
            AddLine($"Preview {bitmap.Width}x{bitmap.Height}");
        }
        catch (Exception exception)
        {
            AddLine($"Preview failed: {exception.Message}");
        }
    }
}
