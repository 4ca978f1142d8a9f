/*
 * Exports a set of CAD views to V-Ray scene files in a target folder, one file per view. It first
 * gathers each view's export data concurrently: world, camera, sun, section planes, settings,
 * asset names and site context. It then derives and length-checks the file names and writes each
 * view on its own long-running task with a freshly created exporter. Both phases report to one
 * progress info, whose cancellation source they share. Live updates stay blocked for the whole run
 * and are unblocked in a finally block; failures surface as CommandExecutionException, while
 * cancellation ends quietly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.RendererHost.UI.LightManagement;
using Eltador.ViewModels;
using Eltador.ViewModels.Assets;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Screenshot;
using Eltador.ViewModels.SiteContext;
using Eltador.ViewModels.ViewManagement;
using Eltador.ViewModels.WorldTransfer;
using Eltador.ViewModels.WorldTransfer.Providers;
using Eltador.RendererHost.UI.EltadorViews;
using Eltador.ViewModels.EltadorViews;
using Eltador.WorldExport;
using EltadorVRayConv;
using GlmSharp;

namespace Eltador.RendererHost
{
    /// <summary>
    /// Holds no per-export state beyond its injected services, so every call to ExportViewsAsync
    /// builds its own progress info, cancellation source and lock.
    /// </summary>
    public class ViewVraySceneExporter 
    {
        /// <summary>
        /// Invoked once inside each export task, so concurrent views never share an exporter
        /// instance.
        /// </summary>
        private readonly Func<VrsceneExporter> _vrsceneExporterFactory;

        private readonly IWorldInfoProvider _worldInfoProvider;
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IRendererProgressOverlay _progressOverlay;
        private readonly Func<IProgressInfo> _progressInfoFactory;
        private readonly ILiveUpdatesState _liveUpdatesState;
        private readonly IAssetNameProvider _assetNameProvider;
        /// <summary>
        /// Read only when a view uses the global section planes rather than its own.
        /// </summary>
        private readonly Func<EltadorScene> _getScene;
        
        private readonly ISunSettingsUpdater _sunSettingsUpdater;
        private readonly ISiteContextStorage _siteContextStorage;
        private readonly IEmbeddedLightPresetsProviderFactory _embeddedLightPresetsProviderFactory;
        private readonly IEmbeddedEltadorViewsProviderFactory _embeddedEltadorViewsProviderFactory;

        public ViewVraySceneExporter(
            Func<VrsceneExporter> vrsceneExporterFactory,
            IWorldInfoProvider worldInfoProvider,
            IEltadorViewDataManager eltadorViewDataManager,
            ISettingsDataProvider settingsDataProvider,
            IRendererProgressOverlay progressOverlay,
            Func<IProgressInfo> progressInfoFactory,
            ILiveUpdatesState liveUpdatesState,
            IAssetNameProvider assetNameProvider,
            Func<EltadorScene> getScene,
            ISunSettingsUpdater sunSettingsUpdater,
            ISiteContextStorage siteContextStorage,
            IEmbeddedLightPresetsProviderFactory embeddedLightPresetsProviderFactory,
            IEmbeddedEltadorViewsProviderFactory embeddedEltadorViewsProviderFactory)
        {
            _worldInfoProvider = worldInfoProvider;
            _vrsceneExporterFactory = vrsceneExporterFactory;
            _eltadorViewDataManager = eltadorViewDataManager;
            _settingsDataProvider = settingsDataProvider;
            _progressOverlay = progressOverlay;
            _progressInfoFactory = progressInfoFactory;
            _liveUpdatesState = liveUpdatesState;
            _assetNameProvider = assetNameProvider;
            _getScene = getScene;
            _sunSettingsUpdater = sunSettingsUpdater;
            _siteContextStorage = siteContextStorage;
            _embeddedLightPresetsProviderFactory = embeddedLightPresetsProviderFactory;
            _embeddedEltadorViewsProviderFactory = embeddedEltadorViewsProviderFactory;
        }

        /// <summary>
        /// Requires a current synchronization context, because the progress continuations are
        /// scheduled with TaskScheduler.FromCurrentSynchronizationContext, which throws when there
        /// is none.
        /// </summary>
        public async Task ExportViewsAsync(IEnumerable<ICadView> views, string targetFolder)
        {
            // Materialized once so the view count used for progress stays fixed and the input is
            // not enumerated again.
            var viewsToExport = views.ToArray();
            var progressInfo = _progressInfoFactory();

            var cts = new System.Threading.CancellationTokenSource();
            // Handing the source to the progress info lets the progress UI cancel both the
            // data-gathering and the export phases.
            progressInfo.SetCancellationTokenSource(cts);

            try
            {
                _progressOverlay.ShowProgress(progressInfo);
                // Added inside the try so that the finally block removes the reason on every exit
                // path, including a failure while showing the overlay.
                _liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.Capture);

                progressInfo.SetProgress(0, viewsToExport.Length, Commands.VraySceneExport_Progress_LoadingSceneData_Title);

                var exportInfos = await CreateVRSceneExportInfosAsync(viewsToExport, progressInfo, cts);
                // This Select is lazy, so the names are computed each time the sequence is
                // enumerated: once by Any below and again by Zip.
                var fileNames = exportInfos.Select(exportInfo =>
                {
                    var fileNamePattern = RenderImageFileHelper.GetFilePattern(targetFolder, "vrscene");
                    return RenderImageFileHelper.GetFileName(exportInfo.ViewName, fileNamePattern);
                });

                // The extension is forced to .vrscene before the length check, so the check
                // measures the file actually written; the resulting PathTooLongException reaches
                // the general catch and is wrapped.
                if (fileNames.Any(fileName => !RenderImageFileHelper.FileNameHasValidLength(Path.ChangeExtension(fileName, ".vrscene"))))
                    throw new PathTooLongException(Commands.RenderImage_Error_FilenameTooLong_Body);

                // Resets the counter to zero under the export title, because the gathering phase
                // has already advanced it.
                progressInfo.SetProgress(0, viewsToExport.Length, Commands.VraySceneExport_Progress_Title);

                var tasks = new List<Task>();
                
                var completedExports = 0;
                
                // One lock object is handed to every concurrent Export call.
                var fileLock = new System.Threading.Lock();

                foreach (var (exportInfo, fileName) in exportInfos.Zip(fileNames))
                {
                    // Resolved here on the calling thread, before the task starts, and captured by
                    // the task's closure.
                    var lightPreset = GetLightPreset(exportInfo);

                    // LongRunning asks the scheduler for a dedicated thread per view; passing
                    // cts.Token means a task that has not started yet is cancelled without
                    // running.
                    var task = Task.Factory.StartNew(() =>
                    {
                        _vrsceneExporterFactory().Export(
                            fileName,
                            exportInfo.WorldInfo.World.RootInstance,
                            exportInfo.WorldInfo.Materials,
                            exportInfo.Camera,
                            exportInfo.SunPosition, 
                            exportInfo.SectionPlanes,
                            exportInfo.SettingsData,
                            exportInfo.AssetNames,
                            useExportFilter: false,
                            lightPreset,
                            exportInfo.SiteContextData,
                            exportInfo.SiteContextConfiguration,
                            QualityLevel.QualityLevelFinal,
                            exportNormalTextures: false,
                            useEmbedding: true,
                            true,
                            cancellationToken: cts.Token,
                            fileLock: fileLock);
                    }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
                    tasks.Add(task);
                    // Runs only when the export finished successfully, on the captured context, so
                    // ++completedExports is not raced by other continuations there. If the export
                    // faults or is cancelled, this continuation is cancelled, and the WhenAll
                    // below then throws.
                    tasks.Add(task.ContinueWith(t =>
                        {
                            progressInfo.SetProgress(++completedExports, viewsToExport.Length, progressInfo.Title, exportInfo.ViewName);
                        }, 
                        System.Threading.CancellationToken.None, 
                        TaskContinuationOptions.OnlyOnRanToCompletion, 
                        TaskScheduler.FromCurrentSynchronizationContext()));
                }

                // Awaits exports and continuations together. A faulted export surfaces its
                // exception, and cancellation alone surfaces as an OperationCanceledException.
                await Task.WhenAll(tasks.ToArray());
                
                // Holds back the finally block, and so progressInfo.Complete, for 100 ms after the
                // last progress update.
                await Task.Delay(100);
                
            }
            catch (CaptureStateCouldNotOccupyException captureEx)
            {
                // Keeps the capture-conflict message specific by formatting the export title and
                // the inner message into the shared body text.
                throw new CommandExecutionException("VraySceneExportCommand",
                    string.Format(Commands.Shared_Error_CaptureInProgress_Body, Commands.VraySceneExport_Title,
                        captureEx.Message), captureEx);
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception exc)
            {
                // Every other failure, including the path-length check, is rethrown with its own
                // message under the same command name.
                throw new CommandExecutionException("VraySceneExportCommand", exc.Message, exc);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the Capture block never
                // outlives the call.
                _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.Capture);
                progressInfo.Complete();
                cts.Dispose();
            }
        }

        /// <summary>
        /// Returns null when the view has no embedded view data, when that data links no light
        /// preset, or when the linked preset id is not found in the document's embedded presets.
        /// </summary>
        private LightPreset? GetLightPreset(VRSceneExportInfo exportInfo)
        {
            // Embedded view data is looked up by view name within the view's document.
            if (_embeddedEltadorViewsProviderFactory.CreateForDocument(exportInfo.View.Document).TryGetViewData(exportInfo.View.Name, out var viewData))
            {
                var presetProvider = _embeddedLightPresetsProviderFactory.CreateForDocument(exportInfo.View.Document);

                if (viewData.LightPresetData == null)
                    return null;
                
                if(presetProvider.TryGetPayload(viewData.LightPresetData.Id, out var preset))
                    return preset.Payload;
            }

            return null;
        }

        private async Task<IEnumerable<VRSceneExportInfo>> CreateVRSceneExportInfosAsync(IEnumerable<ICadView> viewsToExport, IProgressInfo progressInfo, System.Threading.CancellationTokenSource cts)
        {
            // True only when the views come from more than one distinct document name; for
            // example, views from "A" and "B" give file names like "A_View1", while views all from
            // "A" keep plain view names.
            var prependDocumentName = viewsToExport.Select(v => v.Document.Name).Distinct().Count() > 1;
            
            var completedExports = 0;

            var exportInfoTasks = new List<Task>();
            foreach (var view in viewsToExport)
            {
                // The async method runs synchronously up to its first await, so the cancellation
                // check and the settings lookup happen here on the calling thread.
                var task = CreateVRSceneExportInfoAsync(view, prependDocumentName, cts.Token);
                exportInfoTasks.Add(task);

                // Counts finished views on the captured context; it runs only when gathering
                // succeeded, so a failed or cancelled view leaves the count short and WhenAll
                // throws.
                exportInfoTasks.Add(task.ContinueWith(t =>
                        {
                            progressInfo.SetProgress(++completedExports, viewsToExport.Count(), progressInfo.Title, view.Name);
                        }, 
                        System.Threading.CancellationToken.None, 
                        TaskContinuationOptions.OnlyOnRanToCompletion, 
                        TaskScheduler.FromCurrentSynchronizationContext()));
            }

            await Task.WhenAll(exportInfoTasks);
            // OfType keeps only the data tasks, because the continuations are plain Task. Their
            // order follows the input views, which keeps the later Zip with file names aligned.
            return exportInfoTasks.OfType<Task<VRSceneExportInfo>>().Select(t => t.Result).ToList();
        }

        private async Task<VRSceneExportInfo> CreateVRSceneExportInfoAsync(ICadView cadView, bool prependDocumentName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            // This string is used as the file name source, not as a display name.
            var exportFileNameFormat = prependDocumentName ? $"{cadView.Document.Name}_{cadView.Name}" : cadView.Name;
            SettingsData? settingsData;
            // Settings linked to the view win; otherwise the current global settings projected
            // with a null argument are used.
            if (!_eltadorViewDataManager.TryGetLinkedSettings(cadView, out settingsData))
                settingsData = _settingsDataProvider.CurrentSettingsData.GetSettingsProjection(null).SettingsData;
            
            var worldInfoTask = _worldInfoProvider.GetWorldInfoAsync(cadView);
            var cameraTask = cadView.GetCameraAsync();
            var sunPositionTask = cadView.GetSunPositionAsync();
            var viewSectionPlanesTask = cadView.GetViewSectionPlanesAsync();
            
            // The four lookups run concurrently. Because of ConfigureAwait(false), the rest of
            // this method may continue on a thread-pool thread rather than the caller's context.
            await Task.WhenAll(worldInfoTask, cameraTask, sunPositionTask, viewSectionPlanesTask).ConfigureAwait(false);
            
            // A view without its own sun position falls back to the sun position last sent from
            // CAD.
            var sunPosition = sunPositionTask.Result ?? _sunSettingsUpdater.GetSentCadSunPosition();
            
            var viewSectionPlanes = viewSectionPlanesTask.Result;
            // Global planes come from the current scene and are converted to dvec4 so both
            // branches give the same array type.
            var sectionPlanes = !viewSectionPlanes.UseGlobalSectionPlanes 
                ? viewSectionPlanes.SectionPlanes
                : _getScene().SectionPlanes.Select(v => (dvec4)v).ToArray();

            var assetNames = await GetAssetNamesAsync(worldInfoTask.Result, cancellationToken);
            
            SiteContextData siteContextData = default;
            SiteContextConfiguration? siteContextConfiguration = null;
            // The configuration is read only when site context data exists. Without it, the
            // configuration stays null and the data is passed on as null.
            var siteContextAvailable = _siteContextStorage.SiteContextData.UnsafeTryGetStoredData(cadView.Document, ref siteContextData);
            if (siteContextAvailable)
                _siteContextStorage.SiteContextConfiguration.UnsafeTryGetStoredData(cadView.Document, ref siteContextConfiguration);

            return new VRSceneExportInfo(exportFileNameFormat, cadView, worldInfoTask.Result, cameraTask.Result, sunPosition, sectionPlanes, settingsData, 
                assetNames, siteContextAvailable ? siteContextData : null, siteContextConfiguration);
        }

        private async Task<Dictionary<AssetReference, string>> GetAssetNamesAsync(WorldInfo worldInfo, CancellationToken cancellationToken)
        {
            // Compares a null tree with the world root and takes the definition content of each
            // model reported as added.
            var addedModels = new TreeDifferences(null, worldInfo.World.RootInstance)
                .AddedModels
                .Select(x => x.Definition.Content);
            var assets = addedModels
                .OfType<ExportedAsset>()
                .Distinct()
                .ToArray();

            // Each distinct exported asset becomes an AssetReference built from its Id and Source;
            // the provider's dictionary is returned as is.
            return await _assetNameProvider.TryGetNamesAsync(assets.Select(x => new AssetReference
            {
                Id = x.Id,
                AssetSource = x.Source
            }), cancellationToken);
        }
        
        /// <summary>
        /// Immutable bundle of everything one view's export needs, built once during gathering and
        /// read by both the file naming and the export task.
        /// </summary>
        private class VRSceneExportInfo
        {
            public VRSceneExportInfo(string viewName, ICadView view, WorldInfo worldInfo, Camera camera, SunPosition sunPosition, dvec4[] sectionPlanes, SettingsData settingsData,
                Dictionary<AssetReference, string> assetNames, SiteContextData? siteContextData,
                SiteContextConfiguration? siteContextConfiguration)
            {
                // Holds the file name source from CreateVRSceneExportInfoAsync, which may carry
                // the document name as a prefix.
                ViewName = viewName;
                View = view;
                WorldInfo = worldInfo;
                Camera = camera;
                SunPosition = sunPosition;
                SectionPlanes = sectionPlanes;
                SettingsData = settingsData;
                AssetNames = assetNames;
                SiteContextData = siteContextData;
                SiteContextConfiguration = siteContextConfiguration;
            }

            public string ViewName { get; }
            public ICadView View { get; init; }
            public WorldInfo WorldInfo { get; }
            public Camera Camera { get; }
            public SunPosition SunPosition { get; }
            public dvec4[] SectionPlanes { get; }
            public SettingsData SettingsData { get; }
            public Dictionary<AssetReference, string> AssetNames { get; }
            public SiteContextData? SiteContextData { get; }
            public SiteContextConfiguration? SiteContextConfiguration { get; }
        }
    }
}
