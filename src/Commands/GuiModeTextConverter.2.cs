/*
 * Maps a GuiMode to its display title from the localization resources, with a fixed English label
 * for Restricted. Both public methods share one lookup and differ only for modes without an entry:
 * ConvertToLocalizedText throws NotImplementedException, while GetModeLabel returns an empty
 * string.
 */
using System;
using Eltador.Common.Mvvm;
using Eltador.ViewModels;

namespace Eltador.RendererHost.Commands;

public static class GuiModeTextConverter
{
	public static string ConvertToLocalizedText(GuiMode mode)
	{
		return GetLocalizedText(mode) ?? throw new NotImplementedException();
	}

	public static string GetModeLabel(GuiMode guiMode)
	{
		return GetLocalizedText(guiMode) ?? string.Empty;
	}

	/// <summary>
	/// Returns null for any mode not listed, which lets each public method apply its own fallback.
	/// </summary>
	private static string? GetLocalizedText(GuiMode mode)
	{
		return mode switch
		{
			GuiMode.Default => global::Eltador.Localization.Miscellaneous.DefaultMode_Title, 
			GuiMode.Restricted => "Restricted", 
			GuiMode.Bim => global::Eltador.Localization.Bim.ModusTitle, 
			GuiMode.Collaboration => global::Eltador.Localization.Collaboration.ModusTitle, 
			GuiMode.AssetLibrary => global::Eltador.Localization.Commands.AssetLibrary_Title, 
			GuiMode.VideoEditor => global::Eltador.Localization.Commands.VideoEditor_Title, 
			GuiMode.ViewManagement => global::Eltador.Localization.ViewManagement.ModusTitle, 
			GuiMode.SiteContext => global::Eltador.Localization.SiteContext.ModusTitle, 
			GuiMode.Building4Performance => global::Eltador.Localization.BuildingPerformance.ModusTitle, 
			GuiMode.Customization => global::Eltador.Localization.VisualSettings.Rendering_PaperModel_Customization_Title, 
			GuiMode.Light => global::Eltador.Localization.LightManagement.ModusTitle, 
			_ => null, 
		};
	}
}
