// Stand-in for the maker's settings library: whether exported images keep the background transparent.
namespace Eltador.EltadorSettings.Setting;

public class ApplyAlphaChannelDuringImageExport() : SettingBase<bool>(false);
