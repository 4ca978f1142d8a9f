/*
 * Builds one multi-channel EXR file from a layered screenshot of the current scene.
 * GenerateExrImageAsync prepares a temporary EXR directory and calls CaptureImagesAsync, which
 * switches the renderer to layered capture with ID JSON export only for the length of the
 * screenshot. It then reads the capture's pixel size and passes the capture path to
 * CombineImagesAsync. That method finds sibling layer files named after the capture and adds each
 * one present as channels. It also stores, through AddJsonAttributes, object colour and variant
 * maps keyed by persistent IDs resolved from the scene. The caller gets the EXR path and the
 * captured resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.RendererApi;
using Eltador.Screenshot;
using Eltador.SceneModel;
using Eltador.Time;
using Eltador.ViewModels;
using SkiaSharp;
using Eltador.RendererApi.EltadorAPI;
using System.IO;
using System.Text.Json;
using Eltador.IO;

namespace Eltador.RendererHost.AIEnhancer
{
    public sealed class ExrImageGenerator
    {
        /// <summary>
        /// Invoked on every AddJsonAttributes call, so the IDs are resolved against whatever scene
        /// is current when the images are combined.
        /// </summary>
        private readonly Func<EltadorScene> _getScene;
        private readonly IApplicationDirectories _applicationDirectories;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly RendererSettingsSetter _rendererSettingsSetter;
        private readonly IScreenshotExecutor _screenshotExecutor;
        private readonly IDeletionQueue _deletionQueue;
        private readonly IDateTimeProvider _dateTimeProvider;
        /// <summary>
        /// Worked out once from the application's temporary directory, so every EXR from this
        /// instance lands in the same folder.
        /// </summary>
        private readonly string _exrTempDirectory;

        public ExrImageGenerator
            (
            Func<EltadorScene> getScene,
            IApplicationDirectories applicationDirectories,
            IFileSystemProvider fileSystemProvider,
            ISettingsDataProvider settingsDataProvider,
            RendererSettingsSetter rendererSettingsSetter,
            IScreenshotExecutor screenshotExecutor,
            IDeletionQueue deletionQueue,
            IDateTimeProvider dateTimeProvider
            )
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

        public async Task<(string fileName, SKSizeI fileResolution)> GenerateExrImageAsync(IProgressInfo progressInfo, CancellationToken cancellationToken = default)
        {
            // The whole directory, not the single file, is queued for deletion, so earlier outputs
            // in it share the same cleanup.
            _fileSystemProvider.CreateDirectory(_exrTempDirectory);
            _deletionQueue.AddDirectoryDeletion(_exrTempDirectory);
            // The name has second resolution, so two captures in the same second map to the same file;
            // CombineImagesAsync deletes an existing target before writing.
            string exrFileName = Path.Combine(_exrTempDirectory, $"Eltador_{_dateTimeProvider.UtcNow.ToLocalTime():yyyy-MM-dd-HH-mm-ss}.exr");

            string progressTitle = Eltador.Localization.AIEnhancer.Rendering_Progress_Title;

            // The callback value is multiplied by 100 and truncated to int, so 0.457 is reported
            // as 45.
            string filePath = await CaptureImagesAsync(progress => progressInfo.SetProgress((int)(progress * 100), progressTitle), cancellationToken);

            // If the size cannot be read, the exception is swallowed and the result stays default,
            // a 0 by 0 size, which callers must treat as unknown.
            SKSizeI capturedFileResolution = default;
            try
            {
                capturedFileResolution = BitmapTools.GetPixelSize(filePath);
            }
            // ignored
            catch { }
            
            // Reads the same capture path, plus its sibling layer files, and writes the EXR to
            // exrFileName.
            await CombineImagesAsync(filePath, exrFileName, cancellationToken);

            return (exrFileName, capturedFileResolution);
        }

        private async Task<string> CaptureImagesAsync(EltadorCallbackProcProgress onProgressChanged, CancellationToken cancellationToken = default)
        {
            // The user's settings are read before the renderer is overridden, so the finally block
            // can put their values back.
            ISetting<ExportBackgroundMask> screenshotLayeredSetting = _settingsDataProvider.CurrentSettingsData.GetSetting<ExportBackgroundMask>();
            ISetting<ScreenshotJsonExport> screenshotJsonExportSetting = _settingsDataProvider.CurrentSettingsData.GetSetting<ScreenshotJsonExport>();

            // Layered output and ID JSON export are forced on whatever the user chose, because
            // CombineImagesAsync needs those sibling files.
            _rendererSettingsSetter.Set("r_screenshotLayered", true);
            _rendererSettingsSetter.Set("r_screenshotLayeredIdJsonExport", true);
            _rendererSettingsSetter.Set("r_screenshotLayeredAntiAliasing", "(1, 1, 0, 1)");

            try
            {
                // The await sits inside try, so the settings are restored after success, failure
                // or cancellation alike.
                return await _screenshotExecutor.TakeScreenshotToTempFileAsync(onProgressChanged, cancellationToken);
            }
            finally
            {
                _rendererSettingsSetter.SetFromSetting("r_screenshotLayered", screenshotLayeredSetting.Value);
                _rendererSettingsSetter.SetFromSetting("r_screenshotLayeredIdJsonExport", screenshotJsonExportSetting.Value);
                // Unlike the two settings above, anti-aliasing is reset to a fixed string rather
                // than a value saved before the capture.
                _rendererSettingsSetter.Set("r_screenshotLayeredAntiAliasing", "(1, 1, 1, 1)");
            }
        }

        private async Task CombineImagesAsync(string sourceFile, string targetFile, CancellationToken cancellationToken = default)
        {
            // Layer files are found by name. For a capture named shot.png, the alpha layer is
            // shot_alphaMask.png in the same directory and the JSON is shot_objectId.json.
            string directoryName = Path.GetDirectoryName(sourceFile);
            string fileName = Path.GetFileNameWithoutExtension(sourceFile);
            string fileExtension = Path.GetExtension(sourceFile);

            string alplhaFileName = Path.Combine(directoryName, fileName + "_alphaMask" + fileExtension);
            string objectFileName = Path.Combine(directoryName, fileName + "_objectId" + fileExtension);
            string materialFileName = Path.Combine(directoryName, fileName + "_materialId" + fileExtension);
            string depthFileName = Path.Combine(directoryName, fileName + "_depth" + fileExtension);
            string screenOverlayFileName = Path.Combine(directoryName, fileName + "_screenOverlay" + fileExtension);
            string jsonFileName = Path.Combine(directoryName, fileName + "_objectId.json");

            ExrImageBuilder exrImageBuilder = new ExrImageBuilder(_fileSystemProvider);
            // The token given to Task.Run only stops the work from starting if it is already
            // cancelled. Once running, the build is not interrupted.
            await Task.Run(() =>
            {
                // The capture is registered as a part before any channel is added.
                exrImageBuilder.AddPart(sourceFile);
                
                // The main capture supplies the colour channels with no fourth channel. The final
                // flag is false here and for the screen overlay, and true for alpha, IDs and
                // depth.
                exrImageBuilder.AddChannels(sourceFile, @"R", @"G", @"B", null, false);

                // Each layer is optional. A missing file is skipped without error, so the EXR
                // holds only the channels the renderer produced.
                if (_fileSystemProvider.Exists(alplhaFileName))
                {
                    exrImageBuilder.AddChannel(alplhaFileName, "A", true);
                }

                if (_fileSystemProvider.Exists(objectFileName))
                {
                    exrImageBuilder.AddChannels(objectFileName, "ObjectID.red", "ObjectID.green", "ObjectID.blue", null, true);
                }

                if (_fileSystemProvider.Exists(materialFileName))
                {
                    exrImageBuilder.AddChannels(materialFileName, "MaterialID.red", "MaterialID.green", "MaterialID.blue", null, true);
                }

                if (_fileSystemProvider.Exists(depthFileName))
                {
                    exrImageBuilder.AddChannel(depthFileName, "depth.Z", true);
                }

                if (_fileSystemProvider.Exists(screenOverlayFileName))
                {
                    exrImageBuilder.AddChannels(screenOverlayFileName, "ScreenOverlay.red", "ScreenOverlay.green", "ScreenOverlay.blue", "ScreenOverlay.alpha", false);
                }

                // The JSON gives attributes, not channels, and is only used when the renderer
                // exported it.
                if (_fileSystemProvider.Exists(jsonFileName))
                {
                    AddJsonAttributes(exrImageBuilder, jsonFileName);
                }
                
                if (_fileSystemProvider.Exists(targetFile))
                {
                    _fileSystemProvider.Delete(targetFile);
                }

                // Writes the target file from everything gathered above.
                exrImageBuilder.BuildImage(targetFile);

            }, cancellationToken);
        }

        /// <summary>
        /// Turns the renderer's map of "model.node" keys to colours into maps keyed by scene
        /// persistent IDs and stores both as string attributes.
        /// </summary>
        private void AddJsonAttributes(ExrImageBuilder exrImageBuilder, string fileName)
        {
            EltadorScene scene = _getScene();
            // A JSON null literal deserializes to null, which the check below handles by leaving
            // both maps empty.
            IReadOnlyDictionary<string, int[]> rawObjectIdToColorMap = JsonSerializer.Deserialize<Dictionary<string, int[]>>(_fileSystemProvider.ReadAllText(fileName));

            Dictionary<string, int[]> persistentIdToColorMap = new Dictionary<string, int[]>();
            Dictionary<string, string> assetIdToVariantIdMap = new Dictionary<string, string>();
            if (rawObjectIdToColorMap is not null)
            {
                foreach ((string key, int[] value) in rawObjectIdToColorMap)
                {
                    // An entry is dropped if its key does not parse, if it resolves to no
                    // InteractiveSceneItem, or if that item lacks a non-empty persistent ID.
                    if (TryParseModelEntityKey(key, out ModelEntityId modelEntityId) &&
                        scene.GetItemFromModelInstanceId(modelEntityId) is InteractiveSceneItem sceneModelInstance &&
                        sceneModelInstance is ICadPersistentItem { PersistentId: { IsEmpty: false } cadPersistentId })
                    {
                        string persistentIdString = cadPersistentId.ToString();
                        // The indexer overwrites, so if two keys resolve to one persistent ID, the
                        // later colour wins.
                        persistentIdToColorMap[persistentIdString] = value;

                        // Assets with an empty variant GUID get no entry in the variant map.
                        if (sceneModelInstance is AssetSceneItem assetSceneModelInstance &&
                            assetSceneModelInstance.VariantId != Guid.Empty)
                        {
                            assetIdToVariantIdMap[persistentIdString] = assetSceneModelInstance.VariantId.ToString();
                        }
                    }
                }
            }

            // Inverts asset-to-variant into variant-to-assets, grouping shared variants. For
            // example, {"p1":"v","p2":"v"} becomes {"v":["p1","p2"]}.
            var variantIdToAssetIdMap = assetIdToVariantIdMap.ToLookup(assetVariantPair => assetVariantPair.Value, assetVariantPair => assetVariantPair.Key)
                .ToDictionary(assetVariantLookup => assetVariantLookup.Key, assetVariantLookup => assetVariantLookup.ToArray());

            string jsonObjectColorMap = JsonSerializer.Serialize(persistentIdToColorMap);
            string jsonVariantAssetMap = JsonSerializer.Serialize(variantIdToAssetIdMap);

            // Both attributes are always added, as "{}" when no entry matched.
            exrImageBuilder.AddAttribute("objectColorMap", jsonObjectColorMap);
            exrImageBuilder.AddAttribute("assetVariantMap", jsonVariantAssetMap);
        }

        /// <summary>
        /// Splits at the first dot, so "12.34" gives model 12 and node 34. "12.34.5" fails because
        /// "34.5" is not a uint, and a key with no dot, a negative part or one beyond uint range
        /// also fails.
        /// </summary>
        private static bool TryParseModelEntityKey(string modelEntityKey, out ModelEntityId modelEntityId)
        {
            int indexOfDot = modelEntityKey.IndexOf('.');
            if (indexOfDot >= 0)
            {
                // Remove keeps only the characters before the dot.
                string modelIdRaw = modelEntityKey.Remove(indexOfDot);
                string nodeIdRaw = modelEntityKey.Substring(indexOfDot + 1);

                if (uint.TryParse(modelIdRaw, out uint modelId) &&
                    uint.TryParse(nodeIdRaw, out uint nodeId))
                {
                    modelEntityId = new ModelEntityId(modelId, nodeId);
                    return true;
                }
            }
            modelEntityId = default;
            return false;
        }
    }
}
