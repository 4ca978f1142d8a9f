/*
 * Produces one multi-channel EXR image of the current scene from a layered screenshot.
 * GenerateExrImageAsync prepares a temporary folder and names the output. CaptureImagesAsync then
 * switches the renderer to layered capture with JSON id export, and always restores the user's
 * settings afterwards. CombineImagesAsync finds the side files written next to the captured image
 * by their name suffixes and adds whichever exist as EXR channels. When an object-id JSON file is
 * present, its model entity keys are resolved through the scene to persistent ids and embedded as
 * two JSON attributes.
 */
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.RendererApi;
using Eltador.ViewModels;
using Eltador.ViewModels.Assets;
using Eltador.Screenshot;
using Eltador.Time;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.RendererHost.AIEnhancer
{
    public sealed class ExrImageGenerator
    {
        private readonly Func<EltadorScene> _getScene;
        private readonly IApplicationDirectories _applicationDirectories;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly RendererSettingsSetter _rendererSettingsSetter;
        private readonly IScreenshotExecutor _screenshotExecutor;
        private readonly IDeletionQueue _deletionQueue;
        private readonly IDateTimeProvider _dateTimeProvider;

        /// <summary>
        /// Subfolder "EXR" under the application's temporary directory, shared by every generated
        /// image.
        /// </summary>
        private readonly string _exrTempDirectory;

        public ExrImageGenerator(Func<EltadorScene> getScene, IApplicationDirectories applicationDirectories, IFileSystemProvider fileSystemProvider,
            ISettingsDataProvider settingsDataProvider, RendererSettingsSetter rendererSettingsSetter, IScreenshotExecutor screenshotExecutor,
            IDeletionQueue deletionQueue, IDateTimeProvider dateTimeProvider)
        {
            _getScene = getScene;
            _applicationDirectories = applicationDirectories;
            _fileSystemProvider = fileSystemProvider;
            _settingsDataProvider = settingsDataProvider;
            _rendererSettingsSetter = rendererSettingsSetter;
            _screenshotExecutor = screenshotExecutor;
            _deletionQueue = deletionQueue;
            _dateTimeProvider = dateTimeProvider;

            _exrTempDirectory = Path.Combine(_applicationDirectories.Temporary, "EXR");
        }

        /// <summary>
        /// Returns the EXR path and the pixel size of the captured screenshot. The size stays at
        /// its default 0 by 0 when reading it throws, because that exception is swallowed.
        /// </summary>
        public async Task<(string FileName, SKSizeI Resolution)> GenerateExrImageAsync(IProgressInfo progressInfo, CancellationToken cancellationToken = default)
        {
            _fileSystemProvider.CreateDirectory(_exrTempDirectory); // Make sure folder exists
            // The whole directory is queued with the deletion queue, not just this image, and this
            // happens again on every call.
            _deletionQueue.AddDirectoryDeletion(_exrTempDirectory);

            // The name is stamped to the second, so two runs within one second share a name;
            // CombineImagesAsync deletes an existing target before building.
            var exrFileName = Path.Combine(_exrTempDirectory, $"Eltador_{_dateTimeProvider.UtcNow.ToLocalTime():yyyy-MM-dd-HH-mm-ss}.exr");

            var progressTitle = Eltador.Localization.AIEnhancer.Rendering_Progress_Title;

            // The executor reports progress as a fraction, scaled here to a whole percent: 0.427
            // becomes 42, since the cast truncates.
            var capturedFile = await CaptureImagesAsync(progress =>
            {
                progressInfo.SetProgress((int)(progress * 100), progressTitle, null);
            }, cancellationToken);

            var capturedFileResolution = new SKSizeI();
            try
            {
                // The size is read from the main captured file before the passes are merged.
                capturedFileResolution = BitmapTools.GetPixelSize(capturedFile);
            }
            catch { }

            await CombineImagesAsync(capturedFile, exrFileName, cancellationToken);

            return (exrFileName, capturedFileResolution);
        }


        /// <summary>
        /// Returns the path of the main screenshot; the extra passes are expected beside it under
        /// suffixed names that CombineImagesAsync derives.
        /// </summary>
        private async Task<string> CaptureImagesAsync(EltadorAPI.EltadorCallbackProcProgress onProgressChanged, CancellationToken cancellationToken = default)
        {
            // The current user settings are read before the overrides below, so the finally block
            // can write them back.
            var screenshotLayeredSetting = _settingsDataProvider.CurrentSettingsData.GetSetting<Setting.ExportBackgroundMask>();
            var screenshotJsonExportSetting = _settingsDataProvider.CurrentSettingsData.GetSetting<Setting.ScreenshotJsonExport>();

            _rendererSettingsSetter.Set("r_screenshotLayered", true);
            _rendererSettingsSetter.Set("r_screenshotLayeredIdJsonExport", true);
            // Only the third value differs from what the finally block restores. That block always
            // writes "(1, 1, 1, 1)", whatever the value was before this call.
            _rendererSettingsSetter.Set("r_screenshotLayeredAntiAliasing", "(1, 1, 0, 1)");

            try
            {
                return await _screenshotExecutor.TakeScreenshotToTempFileAsync(onProgressChanged, cancellationToken);
            }
            finally
            {
                // Restoring in finally returns the renderer to the user's choices even when the
                // capture throws or is cancelled.
                _rendererSettingsSetter.SetFromSetting<Setting.ExportBackgroundMask>("r_screenshotLayered", screenshotLayeredSetting.Value);
                _rendererSettingsSetter.SetFromSetting<Setting.ScreenshotJsonExport>("r_screenshotLayeredIdJsonExport", screenshotJsonExportSetting.Value);

                _rendererSettingsSetter.Set("r_screenshotLayeredAntiAliasing", "(1, 1, 1, 1)");
            }
        }

        /// <summary>
        /// Splits a key of the form "feature.instance" at its first dot, so "12.7" yields feature
        /// 12 and instance 7. A key with no dot, or with a part that is not an unsigned integer
        /// such as "12.7.3" or "-1.4", returns false with a default id.
        /// </summary>
        private static bool ParseModelEntityId(string modelEntityKey, out ModelEntityId modelEntityId)
        {
            var i = modelEntityKey.IndexOf('.');
            if (i >= 0)
            {
                var keyWithoutCategory = modelEntityKey.Remove(i);
                var keyPart = modelEntityKey.Substring(i + 1);

                if (uint.TryParse(keyWithoutCategory, out var featureId) && uint.TryParse(keyPart, out var instanceId))
                {
                    modelEntityId = new ModelEntityId(featureId, instanceId);
                    return true;
                }
            }

            modelEntityId = default;
            return false;
        }

        /// <summary>
        /// Side files are named from the source base name. For "shot.png" these are
        /// "shot_alphaMask.png", "shot_objectId.png" and so on, while the id map is always
        /// "shot_objectId.json" whatever the image extension is.
        /// </summary>
        private async Task CombineImagesAsync(string sourceFile, string targetFile, CancellationToken cancellationToken = default)
        {
            var sourceDirectory = Path.GetDirectoryName(sourceFile)!;
            var sourceBaseName = Path.GetFileNameWithoutExtension(sourceFile);
            var sourceExtension = Path.GetExtension(sourceFile);

            var alplhaFileName = Path.Combine(sourceDirectory, sourceBaseName + "_alphaMask" + sourceExtension);
            var objectFileName = Path.Combine(sourceDirectory, sourceBaseName + "_objectId" + sourceExtension);
            var materialFileName = Path.Combine(sourceDirectory, sourceBaseName + "_materialId" + sourceExtension);
            var depthFileName = Path.Combine(sourceDirectory, sourceBaseName + "_depth" + sourceExtension);
            var screenOverlayFileName = Path.Combine(sourceDirectory, sourceBaseName + "_screenOverlay" + sourceExtension);
            var jsonFileName = Path.Combine(sourceDirectory, sourceBaseName + "_objectId.json");

            var exrImageBuilder = new ExrImageBuilder(_fileSystemProvider);

            // The token is only checked before the work starts; once running, the merge and the
            // build run to completion.
            await Task.Run(() =>
            {
                // The main capture creates the part and supplies the colour channels. Each
                // optional pass adds channels only if its file exists, so a missing pass simply
                // leaves those channels out.
                exrImageBuilder.AddPart(sourceFile);
                exrImageBuilder.AddChannels(sourceFile, "R", "G", "B", null, isDataChannel: false);

                if (_fileSystemProvider.Exists(alplhaFileName))
                {
                    // Alpha, ids and depth are added with isDataChannel true; only the main image
                    // and the screen overlay are added as colour channels.
                    exrImageBuilder.AddChannel(alplhaFileName, "A", isDataChannel: true);
                }

                if (_fileSystemProvider.Exists(objectFileName))
                {
                    exrImageBuilder.AddChannels(objectFileName, "ObjectID.red", "ObjectID.green", "ObjectID.blue", null, isDataChannel: true);
                }

                if (_fileSystemProvider.Exists(materialFileName))
                {
                    exrImageBuilder.AddChannels(materialFileName, "MaterialID.red", "MaterialID.green", "MaterialID.blue", null, isDataChannel: true);
                }

                if (_fileSystemProvider.Exists(depthFileName))
                {
                    exrImageBuilder.AddChannel(depthFileName, "depth.Z", isDataChannel: true);
                }

                if (_fileSystemProvider.Exists(screenOverlayFileName))
                {
                    exrImageBuilder.AddChannels(screenOverlayFileName, "ScreenOverlay.red", "ScreenOverlay.green", "ScreenOverlay.blue", "ScreenOverlay.alpha", isDataChannel: false);
                }

                if (_fileSystemProvider.Exists(jsonFileName))
                {
                    var scene = _getScene();

                    // Each key maps to an int array taken unchanged as the colour. A literal
                    // "null" document gives null, which is checked below, and malformed JSON
                    // throws out of the task.
                    var objectIdMapJson = JsonSerializer.Deserialize<Dictionary<string, int[]>>(_fileSystemProvider.ReadAllText(jsonFileName));

                    var objectIdMap = new Dictionary<string, int[]>();
                    var assetVariantMap = new Dictionary<string, string>();

                    if (objectIdMapJson is not null)
                    {
                        foreach (var (modelEntityKey, colorArray) in objectIdMapJson)
                        {
                            if (ParseModelEntityId(modelEntityKey, out var modelEntityId))
                            {
                                var modelIdMapEntry = scene.GetItemFromModelInstanceId(modelEntityId);

                                // Only entries that implement ICadPersistentItem and have a
                                // non-empty persistent id are kept; others are dropped. If two
                                // keys resolve to the same persistent id, the later one overwrites
                                // the earlier.
                                if (modelIdMapEntry is ICadPersistentItem { PersistentId: { IsEmpty: false } persistentId })
                                {
                                    var persistentIdString = persistentId.ToString();

                                    objectIdMap[persistentIdString] = colorArray;

                                    // Variants are recorded only for asset items whose VariantId
                                    // is not the empty Guid.
                                    if (modelIdMapEntry is AssetSceneItem { VariantId: var variantId } && variantId != Guid.Empty)
                                    {
                                        assetVariantMap[persistentIdString] = variantId.ToString();
                                    }
                                }
                            }
                        }
                    }

                    // Inverts the map so each variant lists the items using it. For example, {p1:
                    // v, p2: v} becomes {v: [p1, p2]}.
                    var assetVariantMapLookup = assetVariantMap.ToLookup(assetVariantPair => assetVariantPair.Value, assetVariantPair => assetVariantPair.Key);

                    var flatAssetVariantMap = assetVariantMapLookup.ToDictionary(assetVariantLookup => assetVariantLookup.Key, assetVariantLookup => assetVariantLookup.ToArray());

                    var objectIdJson = JsonSerializer.Serialize(objectIdMap);
                    var assetVariantJson = JsonSerializer.Serialize(flatAssetVariantMap);

                    // Both attributes are always written when the JSON file exists, serialized as
                    // "{}" when nothing matched.
                    exrImageBuilder.AddAttribute("objectColorMap", objectIdJson);
                    exrImageBuilder.AddAttribute("assetVariantMap", assetVariantJson);

                }

                // Removes an image left from an earlier run with the same timestamped name before
                // the builder writes a new one.
                if (_fileSystemProvider.Exists(targetFile))
                {
                    _fileSystemProvider.Delete(targetFile);
                }

                exrImageBuilder.BuildImage(targetFile);
            }, cancellationToken);
        }
    }
}
