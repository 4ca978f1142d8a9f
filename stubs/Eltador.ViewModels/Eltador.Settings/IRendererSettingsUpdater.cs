// Stand-in for the maker's renderer-settings library: pushes a group of settings to the renderer.
namespace Eltador.Settings;

public interface IRendererSettingsUpdater
{
    void ApplySettings(ISet<Type> settingGroup);
}
