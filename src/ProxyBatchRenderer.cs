/*
 * Extends BatchRenderer so that each captured renderer state carries its own world tree. The world
 * tree is built from an injected IModifiableWorldTree. Every other dependency is passed through to
 * the base constructor unchanged. The world tree is the one dependency the base does not receive,
 * and this class keeps it for the override. GetCurrentRendererState lets the base build the full
 * state first and then replaces its World.
 */
using System;
using Eltador.Cad;
using Eltador.Cad.RenderingSync;
using Eltador.EltadorSettings;
using Eltador.FileFormats;
using Eltador.FileSystem;
using Eltador.Panorama;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererApi.Dto;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using Eltador.WorldHandling;
using Eltador.WorldTransfer;

namespace Eltador.RendererHost
{
    public class ProxyBatchRenderer : BatchRenderer
    {
        /// <summary>
        /// This tree is read only in GetCurrentRendererState, as the source of the root instance.
        /// </summary>
        private readonly IModifiableWorldTree _world;

        public ProxyBatchRenderer(IEltadorInstance instance,
            BatchRenderingCaptureState batchRenderingCaptureState,
            IModifiableMaterialsCollection modifiableMaterialsCollections,
            ILiveUpdatesState liveUpdatesState,
            SunSettingsUpdater sunSettingsUpater,
            CameraParamsBuilder cameraParamsBuilder,
            SettingsDataProvider settingsDataProvider,
            SettingsSerializer settingsSerializer,
            ScreenshotInteractionService screenshotInteractionService,
            IRendererWorldUpdater rendererWorldUpdater,
            IFileSystemProvider fileSystemProvider,
            IDeletionQueue deletionQueue,
            IWorldInfoProvider worldInfoProvider,
            IModifiableWorldTree world,
            IEltadorViewDataManager eltadorViewDataManager,
            ICameraSyncState cameraSyncParams,
            IPanoramaCreator creator,
            PanoramaCaptureState panoramaCaptureState,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            ViewExportHelper viewExportHelper,
            Func<ICadRenderingSession> cadRenderingSession,
            ICadEnvironment cadEnvironment,
            ILogger logger) : base(instance, batchRenderingCaptureState, modifiableMaterialsCollections,
            liveUpdatesState, sunSettingsUpater, cameraParamsBuilder, settingsDataProvider, settingsSerializer,
            screenshotInteractionService, rendererWorldUpdater, fileSystemProvider, deletionQueue, worldInfoProvider,
            eltadorViewDataManager, cameraSyncParams, creator, panoramaCaptureState,
            rendererActiveDocumentObserver, viewExportHelper, cadRenderingSession, cadEnvironment, logger)
        {
            _world = world;
        }

        protected override RendererState GetCurrentRendererState()
        {
            // The base builds the state first, so whatever World it assigned is overwritten below.
            RendererState state = base.GetCurrentRendererState();
            // Each call creates a new tree object, so the returned state does not hold the
            // injected _world reference. It is seeded through Set with _world's current root
            // instance.
            state.World = new ModifiableWorldTree();
            state.World.Set(_world.RootInstance);
            return state;
        }
    }
}
