/*
 * Builds one V-Ray scene file per CAD view and pairs each view with its output path or error.
 * ExportViewsAsync first gathers per-view data concurrently through CreateVRSceneExportInfosAsync,
 * which fans out to CreateVRSceneExportInfoAsync and GetAssetNamesAsync. It then starts one
 * long-running export task per view, passing the light preset found by GetLightPreset. One
 * CancellationTokenSource, handed to the progress display, is shared by both phases and every
 * export task. Live updates stay blocked from the first step until the finally block.
 */
using EltadorVRayConv;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.ViewModels;
using Eltador.ViewModels.Assets;
using Eltador.ViewModels.EltadorViews;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Screenshot;
using Eltador.ViewModels.SiteContext;
using Eltador.ViewModels.ViewManagement;
using Eltador.ViewModels.WorldTransfer;
using Eltador.Views.VrayScene;
using Eltador.WorldExport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.RendererHost
{
    public class ViewVraySceneExporter
    {
        /// <summary>
        /// Called once inside each export task, so every parallel export gets its own exporter
        /// rather than sharing one instance.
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
        /// Only read when a view asks for the scene-wide section planes instead of its own.
        /// </summary>
        private readonly Func<EltadorScene> _getScene;
        private readonly ISunSettingsUpdater _sunSettingsUpdater;
        private readonly ISiteContextStorage _siteContextStorage;
        private readonly IEmbeddedLightPresetsProviderFactory _embeddedLightPresetsProviderFactory;
        private readonly IEmbeddedEltadorViewsProviderFactory _embeddedEltadorViewsProviderFactory;

        public ViewVraySceneExporter(Func<VrsceneExporter> vrsceneExporterFactory, IWorldInfoProvider worldInfoProvider,
            IEltadorViewDataManager eltadorViewDataManager, ISettingsDataProvider settingsDataProvider,
            IRendererProgressOverlay progressOverlay, Func<IProgressInfo> progressInfoFactory,
            ILiveUpdatesState liveUpdatesState, IAssetNameProvider assetNameProvider, Func<EltadorScene> getScene,
            ISunSettingsUpdater sunSettingsUpdater, ISiteContextStorage siteContextStorage,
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

        public async Task<VRaySceneExportResult[]> ExportViewsAsync(IEnumerable<ICadView> views, string targetFolder)
        {
            var viewsToExport = views.ToArray();
            var progressInfo = _progressInfoFactory();
            // The progress display receives this source, so cancelling from the UI stops data
            // loading, the waits below and the running exports alike.
            var cts = new CancellationTokenSource();
            progressInfo.SetCancellationTokenSource(cts);
            try
            {
                _progressOverlay.ShowProgress(progressInfo);
                _liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.Export);
                // Progress is reported in two phases over the same total, the view count: first
                // loading scene data, then exporting. Each phase restarts the count at zero.
                progressInfo.SetProgress(0, viewsToExport.Length,
                    Localization.Commands.VraySceneExport_Progress_LoadingSceneData_Title, null);
                var exportInfos = await CreateVRSceneExportInfosAsync(viewsToExport, targetFolder, progressInfo, cts);

                progressInfo.SetProgress(0, viewsToExport.Length, Localization.Commands.VraySceneExport_Progress_Title, null);

                var exportTasks = new List<Task>();
                var exportTasksWithContinuationTasks = new List<Task>();
                var completedExports = 0;
                // A single lock is passed to every exporter, so all parallel exports coordinate
                // their file access through the same object.
                var fileLock = new Lock();
                foreach (var exportInfo in exportInfos)
                {
                    // The length check uses the final .vrscene name. A rejected view still gets an
                    // already faulted task, which keeps exportTasks in the same order and count as
                    // exportInfos for the Zip below.
                    if (!RenderImageFileHelper.FileNameHasValidLength(Path.ChangeExtension(exportInfo.FilePath, ".vrscene")))
                    {
                        exportTasks.Add(Task.FromException<string>(new PathTooLongException(Localization.Commands.RenderImage_Error_FilenameTooLong_Body)));
                        continue;
                    }

                    var lightPreset = GetLightPreset(exportInfo);
                    // LongRunning asks the scheduler for a dedicated thread per export instead of
                    // tying up pool threads. The token also keeps a task from starting if
                    // cancellation came first.
                    var exportTask = Task.Factory.StartNew(() =>
                    {
                        var exporter = _vrsceneExporterFactory();
                        exporter.Export(exportInfo.FilePath,
                                exportInfo.WorldInfo.World.RootInstance,
                                exportInfo.WorldInfo.Materials,
                                exportInfo.Camera,
                                exportInfo.SunPosition,
                                exportInfo.SectionPlanes,
                                exportInfo.SettingsData,
                                exportInfo.AssetNames,
                                false,
                                lightPreset,
                                exportInfo.SiteContextData,
                                exportInfo.SiteContextConfiguration,
                                QualityLevel.Ultra,
                                false,
                                true,
                                true,
                                cts.Token,
                                fileLock);
                    }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
                    exportTasks.Add(exportTask);
                    // With no continuation options this runs whether the export succeeded, failed
                    // or was cancelled, so each started export advances the counter once. It is
                    // scheduled on the synchronization context captured while the loop ran, so
                    // progress updates happen there.
                    exportTasksWithContinuationTasks.Add(exportTask.ContinueWith(t =>
                    {
                        progressInfo.SetProgress(++completedExports, viewsToExport.Length, progressInfo.Title, exportInfo.ViewName);
                    }, TaskScheduler.FromCurrentSynchronizationContext()));
                }
                // Waiting on the continuations means a failed export does not throw here, because
                // its error stays on its own task. WaitAsync stops the wait with
                // OperationCanceledException as soon as the token is cancelled.
                await Task.WhenAll(exportTasksWithContinuationTasks.ToArray()).WaitAsync(cts.Token);
                // Also throws if cancellation arrives during the 100 ms wait.
                await Task.Delay(100, cts.Token);
                // Results are paired by position. For a successful task the path is kept. For a
                // faulted task the path is null and the error is the first inner exception, such
                // as the PathTooLongException above. A cancelled task has no Exception, so both
                // path and error are null.
                return exportInfos.Zip(exportTasks, (info, task) => new VRaySceneExportResult(info.ViewName,
                    task.IsCompletedSuccessfully ? info.FilePath : null, task.Exception?.InnerException)).ToArray();
            }
            catch (CaptureStateCouldNotOccupyException ex)
            { 
                throw new CommandExecutionException(nameof(Commands.VraySceneExportCommand), string.Format(Localization.Commands.Shared_Error_CaptureInProgress_Body, Localization.Commands.VraySceneExport_Title, ex.Message), ex);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown unwrapped so callers can tell it apart from a failure;
                // every other exception is wrapped in CommandExecutionException.
                throw;
            }
            catch (Exception e)
            {
                throw new CommandExecutionException(nameof(Commands.VraySceneExportCommand), e.Message, e);
            }
            finally
            {
                // Runs on every exit path, including cancellation, so the live-update block is
                // always lifted and the progress display always completes.
                _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.Export);
                progressInfo.Complete();
                cts.Dispose();
            }
        }

        private LightPreset GetLightPreset(VRSceneExportInfo exportInfo)
        {
            // Looks up embedded view data by the view's own name within its document, without the
            // document prefix the exported name may carry. Returns null when the view has no
            // embedded data, no light preset id, or no stored payload for that id.
            if (_embeddedEltadorViewsProviderFactory.CreateForDocument(exportInfo.View.Document).TryGetViewData(exportInfo.View.Name, out var eltadorViewData))
            {
                var lightPresetsDataProvider = _embeddedLightPresetsProviderFactory.CreateForDocument(exportInfo.View.Document);
                if (eltadorViewData.LightPresetData is { } lightPresetData && lightPresetsDataProvider.TryGetPayload(lightPresetData.Id, out var lightPresetEmbeddedData))
                {
                    return lightPresetEmbeddedData.Payload;
                }
            }
            return null;
        }

        private async Task<IEnumerable<VRSceneExportInfo>> CreateVRSceneExportInfosAsync(IEnumerable<ICadView> viewsToExport, string targetFolder, IProgressInfo progressInfo, CancellationTokenSource cts)
        {
            // A prefix is needed only when more than one distinct document name appears. For
            // example, views from documents A and B give names like A_View1, while views all from
            // A keep View1.
            var prependDocumentName = viewsToExport.Select(v => v.Document.Name).Distinct().Count() > 1;
            var completedExports = 0;
            var exportInfoTasks = new List<Task>();
            foreach (var view in viewsToExport)
            {
                var exportInfoTask = CreateVRSceneExportInfoAsync(view, targetFolder, prependDocumentName, cts.Token);
                exportInfoTasks.Add(exportInfoTask);
                // The list mixes each info task with its continuation. OnlyOnRanToCompletion
                // cancels the continuation when gathering fails or is cancelled, so only views
                // whose data actually loaded advance the counter.
                exportInfoTasks.Add(exportInfoTask.ContinueWith(t =>
                {
                    progressInfo.SetProgress(++completedExports, viewsToExport.Count(), progressInfo.Title, view.Name);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext()));
            }
            // If any view's data cannot be gathered, this await throws, and the whole export stops
            // before any file is written.
            await Task.WhenAll(exportInfoTasks);
            // ContinueWith with an Action returns a plain Task, so this filter keeps only the info
            // tasks, in the original view order.
            return exportInfoTasks.OfType<Task<VRSceneExportInfo>>().Select(t => t.Result).ToList();
        }

        private async Task<VRSceneExportInfo> CreateVRSceneExportInfoAsync(ICadView cadView,
            string targetFolder, bool prependDocumentName, CancellationToken cancellationToken)
        {
            // Skips all work for this view if cancellation was already requested before it
            // started.
            cancellationToken.ThrowIfCancellationRequested();
            var viewName = prependDocumentName ? $"{cadView.Document.Name}_{cadView.Name}" : cadView.Name;

            // Settings linked to the view take priority. Otherwise the current global settings are
            // projected with a null argument.
            if (!_eltadorViewDataManager.TryGetLinkedSettings(cadView, out var settings))
                settings = _settingsDataProvider.CurrentSettingsData.GetSettingsProjection(null).SettingsData;

            var filePath = RenderImageFileHelper.GetFileName(viewName,
                RenderImageFileHelper.GetFilePattern(targetFolder, "vrscene"));

            // The four fetches are started before any await, so they run concurrently rather than
            // one after another.
            var worldInfoTask = _worldInfoProvider.GetWorldInfoAsync(cadView);
            var cadCameraTask = cadView.GetCameraAsync();
            var sunPositionTask = cadView.GetSunPositionAsync();
            var sectionPlanesTask = cadView.GetViewSectionPlanesAsync();

            // With ConfigureAwait(false) the rest of this method may continue on a pool thread
            // instead of the caller's context.
            await Task.WhenAll(worldInfoTask, cadCameraTask, sunPositionTask, sectionPlanesTask).ConfigureAwait(false);

            // Views that report no sun position fall back to the last sun position sent from the
            // CAD side.
            var sunPosition = sunPositionTask.Result ?? _sunSettingsUpdater.GetSentCadSunPosition();

            var viewSectionPlanes = sectionPlanesTask.Result;
            // When the view defers to the global planes, the scene's planes are converted to
            // dvec4. Otherwise the view's own planes are used as given.
            var globalSectionPlanes = viewSectionPlanes.UseGlobalSectionPlanes
                ? _getScene().SectionPlanes.Select(v => (GlmSharp.dvec4)v).ToArray() : viewSectionPlanes.SectionPlanes;

            var assetNames = await GetAssetNamesAsync(worldInfoTask.Result, cancellationToken);

            SiteContextConfiguration siteContextConfiguration = null;
            // The configuration is read only when site context data exists. Without that data both
            // values passed on are null.
            var hasSiteContextData = _siteContextStorage.SiteContextData.UnsafeTryGetStoredData(cadView.Document, out var siteContextData);
            if (hasSiteContextData)
            {
                _siteContextStorage.SiteContextConfiguration.UnsafeTryGetStoredData(cadView.Document, out siteContextConfiguration);
            }

            return new VRSceneExportInfo(FilePath: filePath, ViewName: viewName, View: cadView,
                WorldInfo: worldInfoTask.Result, Camera: cadCameraTask.Result, SunPosition: sunPosition,
                SectionPlanes: globalSectionPlanes, SettingsData: settings, AssetNames: assetNames, SiteContextData: hasSiteContextData ? siteContextData : null, SiteContextConfiguration: siteContextConfiguration);
        }

        private async Task<Dictionary<AssetReference, string>> GetAssetNamesAsync(WorldInfo worldInfo, CancellationToken cancellationToken)
        {
            // Takes the models that TreeDifferences reports as added when comparing a null tree
            // with the world's root, and keeps only ExportedAsset contents. Distinct drops
            // duplicates under the asset type's equality, so names are requested once per asset.
            var assets = new TreeDifferences(null, worldInfo.World.RootInstance).AddedModels
                .Select(x => x.Definition.Content)
                .OfType<ExportedAsset>()
                .Distinct()
                .ToArray();
            // Each asset is identified by its id and source. The resulting dictionary is keyed by
            // those references and handed to the exporter unchanged.
            return await _assetNameProvider.TryGetNamesAsync(assets.Select(x => new AssetReference
            {
                Id = x.Id,
                AssetSource = x.Source
            }), cancellationToken);
        }

        /// <summary>
        /// Holds everything one export needs. FilePath and ViewName are already final;
        /// SiteContextData is null when the document has no stored site context.
        /// </summary>
        private record struct VRSceneExportInfo(string FilePath, string ViewName, ICadView View,
            WorldInfo WorldInfo, Camera Camera, SunPosition SunPosition, GlmSharp.dvec4[] SectionPlanes, SettingsData SettingsData,
            Dictionary<AssetReference, string> AssetNames, SiteContextData? SiteContextData, SiteContextConfiguration SiteContextConfiguration);
    }
}
