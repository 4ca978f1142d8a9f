// Stand-in for the maker's renderer-settings library: sends console variables to the running
// renderer's settings API (booleans as 1/0, enums as numbers, numbers culture-invariant). Nothing
// is sent while no renderer runs.
using System.Globalization;
using Eltador.RendererApi;
using Eltador.Settings;

namespace Eltador.EltadorSettings;

public class RendererSettingsSetter(IEltadorInstance eltadorInstance) : IRendererSettings
{
    public void Set(string variable, object? value) => Set(eltadorInstance, variable, value);

    public void SetFromSetting(string variable, ISingleValueObject setting) => Set(variable, setting.ObjectValue);

    public void Set(IEltadorInstance eltador, string variable, object? value)
    {
        using var scope = eltador.BeginApiScope();
        if (scope.TryGetSettingsApi(out var settingsApi))
        {
            settingsApi.SetSettingsValue(variable, Format(value));
        }
    }

    public static string Format(object? value) => value switch
    {
        null => string.Empty,
        bool flag => flag ? "1" : "0",
        Enum enumValue => Convert.ToInt64(enumValue, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };
}
