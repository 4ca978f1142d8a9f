/*
 * Declares the panorama capture command that hands all of its dependencies to
 * CapturePanoramaCommand and differs from the mono command only by one boolean, leaving the
 * capture work entirely to the base class.
 */
using System;
using Avalonia;
using Avalonia.Platform.Storage;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Progress;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;
using Eltador.ViewModels.Panorama;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.WorldTransfer;

namespace Eltador.RendererHost.Commands
{
    public sealed class CapturePanoramaStereoCommand : CapturePanoramaCommand
    {
        /// <summary>
        /// Forwards each dependency unchanged and in order, inserting true as the eighth base
        /// argument after cameraProjectionState; CapturePanoramaMonoCommand passes false there, so
        /// that flag is the only thing separating the two.
        /// </summary>
        public CapturePanoramaStereoCommand(Visual owner, ILogger logger, Func<IEltadorUiCommand, ICommandState> commandStateFactory, IEltadorInstance eltadorInstance, IRendererActiveDocumentObserver rendererActiveDocumentObserver, PanoramaCaptureState panoramaCaptureState, IEltadorCameraProjectionState cameraProjectionState, Func<IProgressInfo> progressInfoFactory, IRendererProgressOverlay progressOverlay, ILiveUpdatesState liveUpdatesState, ISettingsDataProvider settingsDataProvider, IFileSystemProvider fileSystemProvider, IPanoramaCreator creator, IApplicationDirectories applicationDirectories, IAutoQaPerformanceLogger autoQaPerformanceLogger)
            : base(owner, logger, commandStateFactory, eltadorInstance, rendererActiveDocumentObserver, panoramaCaptureState, cameraProjectionState, true, progressInfoFactory, progressOverlay, liveUpdatesState, settingsDataProvider, fileSystemProvider, creator, applicationDirectories, autoQaPerformanceLogger)
        {
        }
    }
}
