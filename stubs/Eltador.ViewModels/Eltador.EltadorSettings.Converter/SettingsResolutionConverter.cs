// Stand-in for the maker's settings library: the capture size a resolution setting stands for.
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter;

public static class SettingsResolutionConverter
{
    /// <summary>
    /// Null for AsPresented (the renderer keeps the viewport size). With an aspect ratio, the width
    /// stays and the height follows the ratio.
    /// </summary>
    public static Tuple<uint, uint>? ConvertResolution(ScreenshotResolution resolution, uint customX, uint customY, double? aspectRatio)
    {
        (uint width, uint height)? size = resolution switch
        {
            ScreenshotResolution.HD => (1280u, 720u),
            ScreenshotResolution.FullHD => (1920u, 1080u),
            ScreenshotResolution.UltraHD => (3840u, 2160u),
            ScreenshotResolution.Custom => (customX, customY),
            _ => null,
        };
        if (size is not var (width, height))
        {
            return null;
        }

        if (aspectRatio is > 0)
        {
            height = (uint)Math.Round(width / aspectRatio.Value);
        }

        return Tuple.Create(width, height);
    }
}
