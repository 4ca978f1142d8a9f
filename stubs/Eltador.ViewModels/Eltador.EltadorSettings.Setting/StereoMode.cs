// Stand-in for the maker's settings library: the stereo rendering mode, sent to the renderer as r_stereoMode.
namespace Eltador.EltadorSettings.Setting;

public class StereoMode() : SettingBase<Eltador.BasicTypes.Modern.StereoMode>(Eltador.BasicTypes.Modern.StereoMode.Monoscopic), IRendererConsoleSetting
{
    public string RendererVariable => "r_stereoMode";

    public int RendererValue => (int)Value;

    object? IRendererConsoleSetting.RendererValue => RendererValue;
}
