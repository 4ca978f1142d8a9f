/*
 * Reports whether the screenshot auto-folder setting exists; when it does, the target folder is
 * its value, or an empty string if that value is null.
 */
using Eltador.EltadorSettings;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.RendererHost;

public static class ScreenShotSettingsAutoTargetHelper
{
    public static bool TryGetScreenshotAutoFolder(SettingsData settings, [NotNullWhen(true)] out string? targetFolder)
    {
        if (settings.TryGetValue<Setting.ScreenshotAutoFolder>(out var setting))
        {
            targetFolder = setting.Value ?? string.Empty;
            return true;
        }
        targetFolder = null;

        return false;
    }
}
