/*
 * Runs batch rendering sessions over a set of views, one session at a time, and can put the
 * renderer back to the state it had before the session began. RenderAsync copies the views into an
 * array and returns at once if there are none. Otherwise it holds a one-slot semaphore, opens an
 * API scope, builds a BatchRenderSession and awaits its ExportAndRenderAsync, then releases the
 * semaphore and forces a garbage collection. The session constructor acquires the camera, sun,
 * settings and capture APIs and snapshots the camera, sun position, CAD world state, section
 * planes, visual settings and light preset. For each job, SetSunPosition, SetCamera and
 * SetSectionPlanes block on the job's tasks and push the results into the renderer, while
 * RestoreRendererStateAsync writes the snapshots back.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using Eltador.Cad;
using Autofac;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Helper;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererHost.RendererState;
using Eltador.SceneModel;
using Eltador.Settings;
using Eltador.ViewModels;
using Eltador.ViewModels.ClickTracking;
using Eltador.ViewModels.EltadorViews;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Screenshot;
using Eltador.ViewModels.ViewManagement;
using Eltador.ViewModels.WorldTransfer;
using GlmSharp;
using SkiaSharp;
using RendererState_CameraParamsBuilder = Eltador.RendererHost.RendererState.CameraParamsBuilder;
using FileSystem_IFileSystemProvider = Eltador.FileSystem.IFileSystemProvider;

namespace Eltador.RendererHost;

public partial class BatchRenderer
{
    /// <summary>
    /// Stores all dependencies and variables associated with a single batch rendering session.
    /// </summary>
    private sealed partial class BatchRenderSession
    {
        private readonly ICollection<RenderView> _views;
        private readonly BatchRenderingType _batchRenderingType;
        private readonly EltadorScene _mainScene;
        private readonly BatchRenderer _owner;
        private readonly IProgressInfo _progressInfo;
        private readonly CancellationToken _cancellationToken;
        private readonly Thread _renderThread;
        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting this source from running inline on
        /// whichever thread completes it.
        /// </summary>
        private readonly TaskCompletionSource<BatchRenderingExportUserAction> _renderThreadTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// A BlockingCollection lets a consumer block until a job is added or adding is marked
        /// complete, so jobs can be handed from one thread to another.
        /// </summary>
        private readonly BlockingCollection<BatchRenderJob> _jobs = new();
        /// <summary>
        /// Starts as the main scene and may later point to a separate scene;
        /// RestoreRendererStateAsync disposes such a scene and points this back at the main scene.
        /// </summary>
        private EltadorScene _activeScene;
        /// <summary>
        /// This and the snapshot fields below are captured once in the constructor. Restore uses
        /// them, and they serve as fallbacks when a job or view supplies no value of its own.
        /// </summary>
        private readonly EltadorAPI.CameraParams _initialCamera;
        private readonly SunAndLocationSettings _initialSunPosition;
        private readonly EltadorScene.ICadWorldState _initialCadWorldState;
        private readonly ImmutableArray<vec4> _initialSectionPlanes;
        private readonly SettingsData _initialSettings;
        private readonly Guid? _initialLightPreset;
        private readonly IEltadorCameraApi _cameraApi;
        private readonly IEltadorSunAndLocationApi _sunAndLocationApi;
        private readonly IEltadorSettingsApi _settingsApi;
        private readonly IEltadorCaptureApi _captureApi;

        /// <summary>
        /// Captures the renderer's state at session start, so construction must happen before any
        /// job changes the camera, sun, section planes or settings.
        /// </summary>
        public BatchRenderSession(
            IEltadorApiScope apiScope,
            ICollection<RenderView> views,
            BatchRenderingType batchRenderingType,
            EltadorScene mainScene,
            BatchRenderer owner,
            IProgressInfo progressInfo,
            CancellationToken cancellationToken)
        {
            _batchRenderingType = batchRenderingType;
            _owner = owner;
            _progressInfo = progressInfo;
            _activeScene = _mainScene = mainScene;
            _views = views;
            _cancellationToken = cancellationToken;
            // The thread is only created here, not started. IsBackground means it will not keep
            // the process alive on exit.
            _renderThread = new Thread(RenderThreadMain) { IsBackground = true, Name = "Eltador Batch Rendering" };

            // The || chain stops at the first API that cannot be acquired, and any single failure
            // aborts construction with an exception.
            if (!apiScope.TryGetCameraApi(out _cameraApi) ||
                !apiScope.TryGetSunAndLocationApi(out _sunAndLocationApi) ||
                !apiScope.TryGetSettingsApi(out _settingsApi) ||
                !apiScope.TryGetCaptureApi(out _captureApi))
            {
                throw new InvalidOperationException("Could not acquire Eltador APIs");
            }

            // The starting sun comes from the last CAD sun position sent to the renderer.
            // FullTimeData is then cleared, and the date or explicit angles are filled in below
            // when the renderer reports its date.
            _initialSunPosition = SunPositionConverter.ToSunAndLocationSettings(_owner._sunSettingsUpdater.GetSentCadSunPosition());
            _initialSunPosition.FullTimeData = null;
            EltadorAPI.TimeData timeData = default;
            // If GetDate does not succeed, the snapshot keeps only the converted CAD sun settings.
            if (_sunAndLocationApi.GetDate(ref timeData) == EltadorResult.Success)
            {
                switch (SunPositionConverter.FromTimeData(timeData))
                {
                    case PlaceAndTimeSunPosition timeAndPlaceSun:
                        _initialSunPosition.DateTime = timeAndPlaceSun.LocalTime.DateTime;
                        break;
                    case Eltador.Cad.Views.ExplicitSunPosition explicitSun:
                        _initialSunPosition.ExplicitSun = new Eltador.RendererApi.ExplicitSunPosition
                        {
                            Altitude = explicitSun.Altitude,
                            Azimuth = explicitSun.Azimuth
                        };
                        break;
                    // A converted sun of any other type throws, so the session cannot be
                    // constructed.
                    default: throw new NotImplementedException();
                }
            }

            // Only the constructor may pass a readonly field by ref, so this is where the camera
            // snapshot is filled.
            _cameraApi.GetCamera(ref _initialCamera);
            _initialCadWorldState = mainScene.GetCadWorldState();
            _initialSectionPlanes = mainScene.SectionPlanes;
            // Takes a deep copy, so later edits to the live settings during rendering leave this
            // snapshot unchanged.
            _initialSettings = owner.CopyCurrentSettingsData();
            _initialLightPreset = owner._lightManagement.ActivePreset;
        }

        /// <summary>
        /// Awaits original CAD world update and resets any render engine settings to their original state.
        /// </summary>
        private async Task RestoreRendererStateAsync()
        {
            using IDisposable? _ = _owner._logger.BeginScope("Begin restoring original renderer state", "End restoring original render state");

            // Maps a 0..1 fraction to a whole percent by truncation, so 0.999 shows 99. Exactly
            // 1.0 gives 100, which switches the bar to indeterminate instead of showing a full
            // bar.
            void SetProgress(double p)
            {
                int progress = (int)(p * 100);
                if (progress == 100)
                {
                    _progressInfo.SetIndeterminate(_progressInfo.Title, null);
                }
                else
                {
                    _progressInfo.SetProgress(progress, _progressInfo.Title, null);
                }
            }

            // Restore camera path.
            EltadorAPI.CameraParams initialCamera = _initialCamera;
            // The snapshot is copied to a local first because SetCamera takes it by ref; the
            // readonly field itself stays untouched.
            EltadorResult result = _cameraApi.SetCamera(ref initialCamera, CameraTransitionFlags.None);
            // Failures here and below are only logged, so the remaining restore steps still run.
            if (result != EltadorResult.Success)
                _owner._logger.LogError($"{result} while restoring camera");

            // Restore sun position.
            var sunResult = RendererState.SunSettingsUpdater.SendSunAndLocationSettings(_sunAndLocationApi, _initialSunPosition);
            if (sunResult != EltadorResult.Success)
                _owner._logger.LogError($"{sunResult} while restoring sun position");

            // Reloads only the visual settings group, matching the visual-only copy taken in the
            // constructor.
            _owner._settingsDataProvider.LoadSettings(SettingsChangeType.SettingsChangedByUser, _initialSettings, SettingsGroups.Visual);

            // Without a saved preset, the light defaults are applied instead of leaving the
            // session's lights in place.
            if (_initialLightPreset.HasValue)
                _owner._lightManagement.ApplyPreset(_initialLightPreset.Value);
            else
                _owner._lightManagement.ApplyDefaults();

            // The world update and the disposal of a separate scene both run only while the main
            // scene is marked stale.
            if (_mainScene.IsRendererStale)
            {
                // Update entire rendering world to last state of original CAD world.
                try
                {
                    _progressInfo.SetProgress(0, _progressInfo.Title, Localization.Commands.BatchRendering_RestoringWorld_Body);
                    _progressInfo.SetCancellationTokenSource(null);
                    // Progress<double> forwards each reported fraction to SetProgress above.
                    await _mainScene.RendererDeltaUpdateAsync(reportProgress: new Progress<double>(SetProgress)).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _owner._logger.LogException(
                        ex,
                        "Failed to restore world state after batch rendering.",
                        LogLevel.Error);
                }

                // Dispose temporary scene.
                // Don't clear active main scene field.
                if (!ReferenceEquals(_activeScene, _mainScene))
                {
                    _activeScene.Dispose();
                    _activeScene = _mainScene;
                }
            }
        }

        /// <summary>
        /// Prepares API for rendering <paramref name="job"/> and applies any one-time settings to the engine.
        /// </summary>
        private void SetSunPosition(BatchRenderJob job)
        {
            // get sun position
            if (_owner._eltadorViewDataManager.TryGetSunPosition(job.RenderView.View, out ViewSunPosition? sunPosition))
            {
                // Priority order: a sun stored for the view wins, then the CAD sun from the job's
                // task, and finally the session's starting sun. Waiting on the task blocks the
                // calling thread.
                EltadorAPI.TimeData fullTimeData = ViewSunPositionConverter.ToTimeData(sunPosition);
                Verify(_sunAndLocationApi.SetFullDate(ref fullTimeData), job);
            }
            else if (job.CadSunPositionTask.GetAwaiter().GetResult() is { } cadSunPosition)
            {
                // A null result from SendSunAndLocationSettings counts as success here. At restore
                // time the same null is logged, because it is not equal to Success.
                Verify(RendererState.SunSettingsUpdater.SendSunAndLocationSettings(_sunAndLocationApi, SunPositionConverter.ToSunAndLocationSettings(cadSunPosition)) ?? EltadorResult.Success, job);
            }
            else
            {
                Verify(RendererState.SunSettingsUpdater.SendSunAndLocationSettings(_sunAndLocationApi, _initialSunPosition) ?? EltadorResult.Success, job);
            }
        }

        /// <summary>
        /// Takes the CAD camera from the job if there is one, otherwise the starting camera. It
        /// then applies the view's settings, or the starting settings, sends the result with Verify
        /// and returns the camera actually sent.
        /// </summary>
        private EltadorAPI.CameraParams SetCamera(BatchRenderJob job)
        {
            // There's so many Get method calls as long as we don't use the CAD initial camera or sun position, like "Frozen View".
            EltadorAPI.CameraParams rendererCamera = (job.CameraTask.GetAwaiter().GetResult() is Camera cadCamera)
                ? CameraConverter.ToCameraParams(cadCamera)
                : _initialCamera;
            rendererCamera = _owner._cameraParamsBuilder.ApplySettingsToCamera(rendererCamera, job.RenderView.Settings ?? _initialSettings);
            // ForceUpdate is the default. The branch below replaces it entirely: with
            // KeepOrientation and a Standard projection, KeepHorizont gives None and its absence
            // gives FixedCameraUp.
            CameraTransitionFlags cameraTransitionFlags =
                CameraTransitionFlags.ForceUpdate; // This is needed for high-quality lighting to work properly.
            if (rendererCamera.ActiveFields.HasFlag(EltadorAPI.CameraFlags.KeepOrientation) &&
                rendererCamera.ProjectionType == EltadorAPI.ProjectionType.Standard)
            {
                cameraTransitionFlags = rendererCamera.ActiveFields.HasFlag(EltadorAPI.CameraFlags.KeepHorizont)
                    ? CameraTransitionFlags.None
                    : CameraTransitionFlags.FixedCameraUp;
            }

            Verify(_cameraApi.SetCamera(ref rendererCamera, cameraTransitionFlags), job);

            return rendererCamera;
        }

        /// <summary>
        /// Blocks on the job's section-plane task. Global planes mean the session's starting
        /// planes; otherwise each plane is converted to a vec4.
        /// </summary>
        private void SetSectionPlanes(BatchRenderJob job)
        {
            // There's so many Get method calls as long as we don't use the CAD initial camera or sun position, like "Frozen View".
            ViewSectionPlanes sectionPlanes = job.SectionPlanesTask.GetAwaiter().GetResult();
            // AsImmutableArray wraps the new array without copying it, which is sound because
            // nothing else holds that array.
            job.Scene.SectionPlanes = sectionPlanes.UseGlobalSectionPlanes ? _initialSectionPlanes : ImmutableCollectionsMarshal.AsImmutableArray(sectionPlanes.SectionPlanes.Select(v => (vec4) v).ToArray());
        }

        /// <summary>
        /// The three settings move together: zeros are written when available is true, ones when it
        /// is false.
        /// </summary>
        private void SetAnimationAvailability(bool available)
        {
            _settingsApi.SetSettingsValue("g_freezeAnimationTime", available ? "0" : "1");
            _settingsApi.SetSettingsValue("sp_lockedTranslationAxes", available ? "(0, 0, 0)" : "(1, 1, 1)");
            _settingsApi.SetSettingsValue("sp_lockedRotationAxes", available ? "(0, 0)" : "(1, 1)");
        }

        /// <summary>
        /// Reads the size and pixel bounds of the file written for the view. DecodeBounds decodes
        /// only the image header. Any read failure is logged and leaves size 0 and an empty
        /// SKSizeI.
        /// </summary>
        private BatchRenderingImageData CreateImageData(RenderView renderView, string filename)
        {
            SettingsData settings = renderView.Settings ?? _initialSettings;
            settings.TryGetValue(out Setting.RenderQuality renderQuality);
            settings.TryGetValue(out Setting.ExportBackgroundMask exportBackgroundMask);
            long fileSize = 0;
            SKSizeI imageSize = default;
            try
            {
                using var fileStream = _owner._fileSystemProvider.OpenRead(filename);
                fileSize = fileStream.Length;
                imageSize = SKBitmap.DecodeBounds(fileStream).Size;
            }
            catch (Exception exception)
            {
                _owner._logger.LogException(exception, "Could not retrieve data from render output", LogLevel.Error);
            }

            // The extension is lowercased, so "out.PNG" records ".png".
            RenderingImageData imageData = new RenderingImageData(
                Path.GetExtension(filename).ToLowerInvariant(),
                fileSize,
                imageSize,
                renderQuality.Value,
                exportBackgroundMask.Value);
            // The first flag is true only when the view carries its own settings rather than
            // falling back to the starting settings.
            BatchRenderingImageData batchRenderingImageData = new(renderView.Settings != null, _owner._eltadorViewDataManager.IsFavoriteView(renderView.View), imageData);
            return batchRenderingImageData;
        }

        /// <summary>
        /// Reads quality and panorama resolution from the view's settings, or from the starting
        /// settings when the view has none. The panorama flag is true only for the Panorama
        /// rendering type.
        /// </summary>
        private RenderingPanoramaData CreatePanoramaData(RenderView renderView)
        {
            SettingsData settings = renderView.Settings ?? _initialSettings;
            settings.TryGetValue(out Setting.RenderQuality renderQuality);
            settings.TryGetValue(out Setting.PanoramaResolution resolution);
            return new(_batchRenderingType == BatchRenderingType.Panorama, resolution.Value, renderQuality.Value);
        }

        /// <summary>
        /// Turns any non-success renderer result into an exception naming the view, so the first
        /// failed setup step stops work on that job.
        /// </summary>
        private static void Verify(EltadorResult result, BatchRenderJob job)
        {
            if (result != EltadorResult.Success)
                throw new Renderer.EltadorRendererException(result, $"Could not configure renderer for '{job.RenderView.View.Name}'");
        }

        /// <summary>
        /// Holds a job's pending inputs as tasks, which the Set* methods above read by blocking on
        /// GetResult.
        /// </summary>
        private readonly record struct BatchRenderJob(
            Task<IFlatWorldHandle> WorldTask,
            Task SiteContextTask,
            Task<Camera> CameraTask,
            Task<SunPosition> CadSunPositionTask,
            Task<ViewSectionPlanes> SectionPlanesTask,
            EltadorScene Scene,
            RenderView RenderView);
    }

    /// <summary>
    /// Invoked once per RenderAsync call, so each session picks up whatever main scene is current
    /// at that moment.
    /// </summary>
    private Func<EltadorScene> getMainScene;
    private readonly IEltadorInstance _instance;
    private readonly ILiveUpdatesState _liveUpdatesState;
    private readonly IDeletionQueue _deletionQueue;
    private readonly EltadorSceneFactory _sceneFactory;
    private readonly ISettingsDataProvider _settingsDataProvider;
    private readonly SettingsSerializer _settingsSerializer;
    private readonly IEltadorViewDataManager _eltadorViewDataManager;
    private readonly IShutdownManager _shutdownManager;
    private readonly ICadEnvironment _cadEnvironment;
    private readonly ILightManagement _lightManagement;
    private readonly RendererState_CameraParamsBuilder _cameraParamsBuilder;
    private readonly ISunSettingsUpdater _sunSettingsUpdater;
    private readonly FileSystem_IFileSystemProvider _fileSystemProvider;
    private readonly IPanoramaCreator _panoramaCreator;
    private readonly ILogger _logger;
    /// <summary>
    /// One slot, so a second RenderAsync call waits until the running session has finished.
    /// </summary>
    private readonly SemaphoreSlim _sessionSemaphore = new(1, 1);

    public BatchRenderer(
        IEltadorInstance instance,
        ILiveUpdatesState liveUpdatesState,
        IDeletionQueue deletionQueue,
        Func<EltadorScene> getMainScene,
        EltadorSceneFactory sceneFactory,
        ISettingsDataProvider settingsDataProvider,
        SettingsSerializer settingsSerializer,
        IEltadorViewDataManager eltadorViewDataManager,
        RendererState_CameraParamsBuilder cameraParamsBuilder,
        ISunSettingsUpdater sunSettingsUpdater,
        FileSystem_IFileSystemProvider fileSystemProvider,
        IPanoramaCreator panoramaCreator,
        IShutdownManager shutdownManager,
        ICadEnvironment cadEnvironment,
        ILightManagement lightManagement,
        ILogger logger)
    {
        this.getMainScene = getMainScene;
        _instance = instance;
        _liveUpdatesState = liveUpdatesState;
        _deletionQueue = deletionQueue;
        _sceneFactory = sceneFactory;
        _settingsDataProvider = settingsDataProvider;
        _settingsSerializer = settingsSerializer;
        _eltadorViewDataManager = eltadorViewDataManager;
        _shutdownManager = shutdownManager;
        _cadEnvironment = cadEnvironment;
        _lightManagement = lightManagement;
        _cameraParamsBuilder = cameraParamsBuilder;
        _sunSettingsUpdater = sunSettingsUpdater;
        _fileSystemProvider = fileSystemProvider;
        _panoramaCreator = panoramaCreator;
        _logger = logger;
    }

    /// <summary>
    /// True only when the CAD environment supports per-view geometry and the corresponding setting
    /// is enabled.
    /// </summary>
    private bool ExportViewGeometryWithinSameProject =>
        _cadEnvironment.IsPerViewGeometrySupported() &&
        _settingsDataProvider.CurrentSettingsData.GetValue<Setting.ExportViewGeometryWithinSameProject,
            bool>();

    /// <summary>
    /// Performs the rendering of any <paramref name="views"/> collection.
    /// </summary>
    /// <param name="batchRenderingType">Type of render job.</param>
    /// <param name="progressInfo"></param>
    /// <param name="views">Views to render.</param>
    public async Task RenderAsync(IEnumerable<RenderView> views, BatchRenderingType batchRenderingType, IProgressInfo progressInfo,
        CancellationToken cancellationToken = default)
    {
        RenderView[]
            viewsArray = views.ToArray(); // Don't repeatedly enumerate. We probably already have an array anyway.
        // With no views, the method returns before touching the semaphore or the renderer.
        if (viewsArray.Length == 0) return;
        // If cancellation fires while waiting, the exception is thrown before the try block, so
        // Release is never called for a slot that was not taken.
        await _sessionSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            using IEltadorApiScope apiScope = _instance.BeginApiScope();
            var batchRenderSession = new BatchRenderSession(
                apiScope,
                viewsArray,
                batchRenderingType,
                getMainScene(),
                this,
                progressInfo,
                cancellationToken);
            await batchRenderSession.ExportAndRenderAsync().ConfigureAwait(false);
        }
        finally
        {
            _sessionSemaphore.Release();
            // Forces a collection after every session, whether it succeeded or failed.
            GC.Collect();
        }
    }

    /// <summary>
    /// Creates a deep copy of <see cref="ISettingsDataProvider.CurrentSettingsData"/> but only data from the visual group.
    /// </summary>
    private SettingsData CopyCurrentSettingsData()
    {
        // A deep copy is made by serializing the visual-group projection to JSON and deserializing
        // it back, so the copy shares no objects with the live settings.
        SettingsData settingsData = _settingsDataProvider.CurrentSettingsData;
        var visualProjection = settingsData.GetSettingsProjection(SettingsGroups.Visual);
        JsonObject settingsJson = _settingsSerializer.SerializeToJsonObject(visualProjection.SettingsData.AllData);
        var projectionDeepClone = _settingsSerializer.Deserialize(settingsJson);
        return projectionDeepClone;
    }

    /// <summary>
    /// Splits off the extension, asks NameHelper for a name whose candidate plus that extension
    /// does not yet exist, using "_" as the separator, then adds the extension back. A path with no
    /// directory part gives null, which is replaced by an empty string.
    /// </summary>
    private string ValidateFileName(string fileName)
    {
        string fileExtension = Path.GetExtension(fileName);
        fileName = NameHelper.GenerateUniqueName(
            Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty,
                Path.GetFileNameWithoutExtension(fileName)), suggestedName
                => !_fileSystemProvider.Exists(suggestedName + fileExtension), "_") + fileExtension;
        return fileName;
    }
}
