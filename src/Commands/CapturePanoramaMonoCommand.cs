/*
 * Declares the panorama capture command that forwards every constructor dependency to
 * CapturePanoramaCommand and differs from the stereo command only in the boolean it passes, so all
 * capture behaviour comes from the base class.
 */
using System;
using Avalonia;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.WorldTransfer;
using Avalonia.Platform.Storage;
using Eltador.RendererApi;
using Eltador.Renderer;

namespace Eltador.RendererHost.Commands
{
    public sealed class CapturePanoramaMonoCommand : CapturePanoramaCommand
    {
        /// <summary>
        /// Arguments reach the base in the order received, except that false is inserted as the
        /// eighth base argument, between cameraProjectionState and progressInfoFactory;
        /// CapturePanoramaStereoCommand passes true in that slot.
        /// </summary>
        public CapturePanoramaMonoCommand(Visual owner, ILogger logger, Func<IEltadorUiCommand, ICommandState> commandStateFactory, IEltadorInstance eltadorInstance, IRendererActiveDocumentObserver rendererActiveDocumentObserver, PanoramaCaptureState panoramaCaptureState, IEltadorCameraProjectionState cameraProjectionState, Func<IProgressInfo> progressInfoFactory, IRendererProgressOverlay progressOverlay, ILiveUpdatesState liveUpdatesState, ISettingsDataProvider settingsDataProvider, IFileSystemProvider fileSystemProvider, IPanoramaCreator creator, IApplicationDirectories applicationDirectories, IAutoQaPerformanceLogger autoQaPerformanceLogger)
            : base(owner, logger, commandStateFactory, eltadorInstance, rendererActiveDocumentObserver, panoramaCaptureState, cameraProjectionState, false, progressInfoFactory, progressOverlay, liveUpdatesState, settingsDataProvider, fileSystemProvider, creator, applicationDirectories, autoQaPerformanceLogger)
        {
        }
    }
}
