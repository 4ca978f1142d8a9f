// Stand-in for the maker's renderer-settings library: applies settings through the per-type
// mappings of the subclass; console settings without a mapping go straight to their variable, and
// the horizon is the skybox when the subclass sets one, else the named horizon texture.
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.RendererApi;

namespace Eltador.Settings;

public abstract class RendererSettingsUpdaterBase(
    IRendererSettings setter,
    IRendererCameraSetterBase cameraSetter,
    IFileSystemProvider fileSystemProvider,
    IHorizonTexturesProvider horizonTexturesProvider)
{
    protected IRendererSettings Setter { get; } = setter;

    protected Dictionary<Type, Action<IEltadorInstance, ISingleValueObject>> SettingMappings { get; } = new();

    public void ApplySettings(IEltadorInstance eltador, IDictionary<Type, ISingleValueObject> settings,
        Func<Type, ISingleValueObject> getSetting)
    {
        var horizonApplied = false;
        foreach (var (settingType, setting) in settings)
        {
            try
            {
                if (SettingMappings.TryGetValue(settingType, out var apply))
                {
                    apply(eltador, setting);
                }
                else if (settingType == typeof(EltadorSettings.Setting.HorizonSource) || settingType == typeof(EltadorSettings.Setting.SkyboxFile))
                {
                    if (!horizonApplied)
                    {
                        horizonApplied = true;
                        ApplyHorizon(eltador, getSetting);
                    }
                }
                else if (setting is IRendererConsoleSetting consoleSetting)
                {
                    Setter.Set(eltador, consoleSetting.RendererVariable, consoleSetting.RendererValue);
                }
            }
            catch (Exception ex)
            {
                OnApplySettingFailed(settingType, ex);
            }
        }
    }

    protected virtual bool TrySetSkybox(IEltadorInstance eltador, Func<Type, ISingleValueObject> getSetting) => false;

    protected virtual void OnApplySettingFailed(Type settingType, Exception ex)
    {
    }

    private void ApplyHorizon(IEltadorInstance eltador, Func<Type, ISingleValueObject> getSetting)
    {
        if (TrySetSkybox(eltador, getSetting))
        {
            return;
        }

        var source = ((EltadorSettings.Setting.HorizonSource)getSetting(typeof(EltadorSettings.Setting.HorizonSource))).Value;
        var texture = horizonTexturesProvider.GetAvailableTextures().FirstOrDefault(t => t.Id == source)
            ?? throw new FileNotFoundException($"Horizon texture '{source}' is not installed.");
        Setter.Set(eltador, "r_horizonTexture", texture.FileName);
    }
}
