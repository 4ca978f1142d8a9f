// Stand-in for the maker's settings library: the corner the overlay image sits in, sent to the renderer as g_customOverlayAnchor.
namespace Eltador.EltadorSettings.Setting;

public class CustomUiOverlayAnchor() : SettingBase<int>(0), IRendererConsoleSetting
{
    public string RendererVariable => "g_customOverlayAnchor";

    public int RendererValue => Value;

    object? IRendererConsoleSetting.RendererValue => RendererValue;
}
