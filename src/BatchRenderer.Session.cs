using Eltador.Cad.FlatWorld;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.RendererApi;
using Eltador.ViewModels;
using Eltador.ViewModels.ClickTracking;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.Screenshot;
using Eltador.ViewModels.WorldTransfer;

namespace Eltador.RendererHost;

public partial class BatchRenderer
{
    private sealed partial class BatchRenderSession
    {
        private bool IsStereo => _batchRenderingType == BatchRenderingType.PanoramaStereo;

        /// <summary>
        /// Queues one job per view while the render thread renders them in order, then puts back the
        /// renderer state the user had. Live updates stay off and shutdown waits until the end.
        /// </summary>
        public async Task ExportAndRenderAsync()
        {
            using IDisposable keepAlive = _owner._shutdownManager.BeginKeepAliveScope(this);
            _owner._liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.Capture);
            _renderThread.Start();
            try
            {
                try
                {
                    foreach (RenderView renderView in _views)
                    {
                        _jobs.Add(CreateJob(renderView), _cancellationToken);
                    }
                }
                finally
                {
                    _jobs.CompleteAdding();
                }

                ExportObserver.OnExportComplete(await _renderThreadTcs.Task.ConfigureAwait(false));
            }
            finally
            {
                // The renderer is restored only once the render thread has let go of it.
                await Task.WhenAny(_renderThreadTcs.Task).ConfigureAwait(false);
                await RestoreRendererStateAsync().ConfigureAwait(false);
                _owner._liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.Capture);
            }
        }

        /// <summary>
        /// Starts fetching what the view needs; with per-view geometry the view gets a scene of its
        /// own world, otherwise it renders in the main scene, whose world is loaded already.
        /// </summary>
        private BatchRenderJob CreateJob(RenderView renderView)
        {
            ICadView view = renderView.View;
            Task<IFlatWorldHandle> worldTask = Task.FromResult<IFlatWorldHandle>(null!);
            EltadorScene scene = _mainScene;
            if (_owner.ExportViewGeometryWithinSameProject)
            {
                worldTask = view.ExportFlatWorldAsync();
                scene = _owner._sceneFactory.Create(_owner._instance, worldTask, view.Document);
            }

            return new BatchRenderJob(worldTask, Task.CompletedTask, view.GetCameraAsync(), view.GetSunPositionAsync(),
                view.GetViewSectionPlanesAsync(), scene, renderView);
        }

        private void RenderThreadMain()
        {
            var images = new List<BatchRenderingImageData>();
            var panoramas = new List<RenderingPanoramaData>();
            Exception? failure = null;
            try
            {
                SetAnimationAvailability(false);
                var rendered = 0;
                foreach (BatchRenderJob job in _jobs.GetConsumingEnumerable(_cancellationToken))
                {
                    _progressInfo.SetProgress(rendered, _views.Count, _progressInfo.Title, job.RenderView.View.Name);
                    ShowScene(job.Scene);
                    job.SiteContextTask.GetAwaiter().GetResult();
                    ApplyViewSettings(job.RenderView);
                    SetSunPosition(job);
                    EltadorAPI.CameraParams camera = SetCamera(job);
                    SetSectionPlanes(job);
                    string fileName = _owner.ValidateFileName(job.RenderView.TargetFilename);
                    if (_batchRenderingType == BatchRenderingType.Regular)
                    {
                        Capture(fileName, job);
                        images.Add(CreateImageData(job.RenderView, fileName));
                    }
                    else
                    {
                        // The renderer writes the equirectangular image, which the panorama is made of.
                        Verify(_captureApi.ConfigurePanorama(IsStereo), job);
                        Capture(fileName, job);
                        _owner._panoramaCreator.CreatePanorama(_owner._fileSystemProvider.ReadAllBytes(fileName), job.RenderView.View.Name,
                            IsStereo, PanoramaCameraParamsCreator.Create(camera));
                        _owner._fileSystemProvider.Delete(fileName);
                        panoramas.Add(CreatePanoramaData(job.RenderView));
                    }

                    _progressInfo.SetProgress(++rendered, _views.Count, _progressInfo.Title, job.RenderView.View.Name);
                }
            }
            catch (Exception ex)
            {
                failure = ex;
            }

            SetAnimationAvailability(true);
            if (failure is null)
                _renderThreadTcs.SetResult(new BatchRenderingExportUserAction(images, panoramas));
            else if (failure is OperationCanceledException)
                _renderThreadTcs.SetCanceled();
            else
                _renderThreadTcs.SetException(failure);
        }

        /// <summary>
        /// Brings the renderer to the job's scene when it differs from the one shown; a temporary
        /// scene left behind is disposed.
        /// </summary>
        private void ShowScene(EltadorScene scene)
        {
            if (ReferenceEquals(scene, _activeScene))
                return;

            if (!ReferenceEquals(_activeScene, _mainScene))
                _activeScene.Dispose();
            _activeScene = scene;
            scene.RendererDeltaUpdateAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// A view renders with its linked visual settings and light preset, or else with those the
        /// user had.
        /// </summary>
        private void ApplyViewSettings(RenderView renderView)
        {
            _owner._settingsDataProvider.LoadSettings(SettingsChangeType.SettingsChangedByUser, renderView.Settings ?? _initialSettings, SettingsGroups.Visual);
            if ((renderView.LightPresetId ?? _initialLightPreset) is { } presetId)
                _owner._lightManagement.ApplyPreset(presetId);
            else
                _owner._lightManagement.ApplyDefaults();
        }

        /// <summary>
        /// Renders the current view into <paramref name="fileName"/> (a panorama once configured) and
        /// waits for the renderer to finish; cancelling stops the renderer.
        /// </summary>
        private void Capture(string fileName, BatchRenderJob job)
        {
            using var finished = new ManualResetEventSlim();
            var result = EltadorResult.Success;
            void OnFinished(int code)
            {
                result = (EltadorResult)code;
                finished.Set();
            }

            IDisposable? captureEnd = null;
            EltadorResult started = _batchRenderingType == BatchRenderingType.Regular
                ? _captureApi.StartScreenshotCapturing(fileName, OnFinished, null, out captureEnd)
                : _captureApi.StartPanoramaCapturing(fileName, OnFinished, null, ref captureEnd);
            using (captureEnd)
            {
                Verify(started, job);
                using (_cancellationToken.Register(() => _captureApi.StopCapturing()))
                {
                    finished.Wait();
                }
            }

            if (result == EltadorResult.Cancelled)
                throw new OperationCanceledException(_cancellationToken);
            if (result != EltadorResult.Success)
                throw new Renderer.EltadorRendererException(result, $"Could not render '{job.RenderView.View.Name}'");
        }
    }
}
