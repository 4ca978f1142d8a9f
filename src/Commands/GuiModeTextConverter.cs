/*
 * Maps GuiMode values to display labels through one switch, exposed with two behaviours for
 * unmapped modes. ConvertToLocalizedText throws, while GetModeLabel returns an empty string. A new
 * GuiMode needs a case here, or the strict method will throw for it.
 */
using System;
using Eltador;
using Eltador.Localization;
using Eltador.ViewModels;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;
using SiteContext = Eltador.Localization.SiteContext;

/// <summary>
/// Converts a GUI status to localisation values, the Strings located in <see cref="Commands"/>.
/// </summary>
public static class GuiModeTextConverter
{
    /// <summary>
    /// Converts a GUI status to localisation values, the Strings located in <see cref="Commands"/>.
    /// </summary>
    /// <param name="mode">GUI status</param>
    /// <returns>Corresponding localisation string.</returns>
    /// <exception cref="NotImplementedException">Thrown when the mode has no localisation string.</exception>
    public static string ConvertToLocalizedText(this GuiMode mode)
    {
        // For an unmapped mode, the null from GetLocalizedText becomes a NotImplementedException.
        return GetLocalizedText(mode) ?? throw new NotImplementedException();
    }

    public static string GetModeLabel(GuiMode guiMode)
    {
        // This is the same lookup, but an unmapped mode yields an empty string, so callers always
        // get a displayable value.
        return GetLocalizedText(guiMode) ?? string.Empty;
    }

    /// <summary>
    /// Null marks any mode not listed, which both public methods rely on to detect unmapped modes.
    /// </summary>
    private static string GetLocalizedText(GuiMode mode) => mode switch
    {
        GuiMode.None => Miscellaneous.DefaultMode_Title,
        GuiMode.RestrictedActions => "Restricted",
        GuiMode.Bim => Bim.ModusTitle,
        GuiMode.Collaboration => Collaboration.ModusTitle,
        GuiMode.AssetLibrary => Commands.AssetLibrary_Title,
        GuiMode.VideoEditor => Commands.VideoEditor_Title,
        GuiMode.ViewManagement => ViewManagement.ModusTitle,
        GuiMode.SiteContext => SiteContext.ModusTitle,
        GuiMode.BuildingPerformance => BuildingPerformance.ModusTitle,
        GuiMode.PaperModelCustomization => VisualSettings.Rendering_PaperModel_Customization_Title,
        GuiMode.LightManagement => LightManagement.ModusTitle,
        _ => null,
    };
}
