// Stand-in for the maker's settings library: a setting the renderer applies, known by its type.
namespace Eltador.EltadorSettings;

public interface IRendererSetting
{
    /// <summary>The setting's own type, the key the settings groups list it by.</summary>
    Type SettingType { get; }

    /// <summary>A copy holding the current value, which later changes of this setting don't touch.</summary>
    IRendererSetting ToImmutableSetting();
}
