// Stand-in for the maker's settings library: the bloom strength in percent, sent to the renderer as r_bloomIntensity.
namespace Eltador.EltadorSettings.Setting;

public class BloomIntensity() : SettingBase<float>(50f), IRendererConsoleSetting
{
    public string RendererVariable => "r_bloomIntensity";

    public float RendererValue => Value / 100f;

    object? IRendererConsoleSetting.RendererValue => RendererValue;
}
