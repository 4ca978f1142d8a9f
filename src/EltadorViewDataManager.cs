using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;

namespace Eltador.RendererHost;

/// <summary>
/// Reads what the program keeps with each CAD view from the view's document: one JSON object in
/// the document's embedded data under <see cref="EmbeddedDataKey"/>, by view name, holding the
/// linked settings preset name, the linked light preset, the stored sun and the favourite flag.
/// </summary>
public class EltadorViewDataManager : IEltadorViewDataManager
{
    public const string EmbeddedDataKey = "Eltador.ViewData";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly ICadEmbeddedData _embeddedData;
    private readonly VisualSettingsManager _visualSettingsManager;
    private readonly ILogger _logger;

    public EltadorViewDataManager(ICadEmbeddedData embeddedData, VisualSettingsManager visualSettingsManager, ILogger logger)
    {
        _embeddedData = embeddedData;
        _visualSettingsManager = visualSettingsManager;
        _logger = logger;
    }

    public bool IsFavoriteView(ICadView view) => ReadViewData(view)?.IsFavorite == true;

    public bool TryGetSunPosition(ICadView view, out ViewSunPosition sunPosition)
    {
        sunPosition = ReadViewData(view)?.SunPosition!;
        return sunPosition != null;
    }

    public bool TryGetLinkedSettingsName(ICadView view, out string presetName)
    {
        presetName = ReadViewData(view)?.SettingsPresetName!;
        return !string.IsNullOrEmpty(presetName);
    }

    /// <summary>
    /// The stored settings of the visual preset the view links to; none when the view links no
    /// preset or the preset is not known.
    /// </summary>
    public bool TryGetLinkedSettings(ICadView view, out SettingsData? settingsData)
    {
        settingsData = null;
        return TryGetLinkedSettingsName(view, out var presetName) && _visualSettingsManager.TryGetPresetSettings(presetName, out settingsData);
    }

    public bool TryGetLinkedLightPreset(ICadView view, out LightPresetReference presetReference)
    {
        presetReference = ReadViewData(view)?.LightPreset!;
        return presetReference != null;
    }

    /// <summary>
    /// The interface is synchronous, so this waits for CAD's answer; the CAD link answers on its
    /// own thread, not on the waiting one. Data that cannot be read counts as none and is logged.
    /// </summary>
    private ViewData? ReadViewData(ICadView view)
    {
        if (!view.Document.SupportsEmbeddedData)
            return null;

        try
        {
            string? json = _embeddedData.GetDataAsync(view.Document, EmbeddedDataKey).GetAwaiter().GetResult();
            if (json == null)
                return null;

            var views = JsonSerializer.Deserialize<Dictionary<string, ViewData>>(json, JsonOptions);
            return views != null && views.TryGetValue(view.Name, out var viewData) ? viewData : null;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or IOException)
        {
            _logger.LogException(ex, $"Could not read the stored data of view '{view.Name}'", LogLevel.Warning);
            return null;
        }
    }

    private record ViewData(string? SettingsPresetName, LightPresetReference? LightPreset, ViewSunPosition? SunPosition, bool IsFavorite);
}
