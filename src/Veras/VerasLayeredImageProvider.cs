/*
 * Captures a layered screenshot from the renderer and loads its layer files into a
 * VerasLayeredImage. CaptureLayeredImageAsync first forces two renderer settings on, takes a
 * screenshot to a temporary file while reporting progress, and then restores those settings from
 * the user's current settings. It then reads the color file and each sibling layer file, whose
 * name is derived from the color file's name. A layer whose file does not exist stays an empty
 * array instead of failing the whole capture.
 */
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.RendererApi.EltadorAPI;
using Eltador.Screenshot;
using Eltador.Progress;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Localization;

namespace Eltador.RendererHost.Veras
{
    public class VerasLayeredImageProvider : IVerasLayeredImageProvider
    {
		private readonly IScreenshotExecutor _screenshotExecutor;
		private readonly IFileSystemProvider _fileSystemProvider;
		private readonly ISettingsDataProvider _settingsDataProvider;
		private readonly RendererSettingsSetter _rendererSettingsSetter;

		public VerasLayeredImageProvider(IScreenshotExecutor screenshotExecutor, IFileSystemProvider fileSystemProvider, ISettingsDataProvider settingsDataProvider, RendererSettingsSetter rendererSettingsSetter)
        {
            _screenshotExecutor = screenshotExecutor;
			_fileSystemProvider = fileSystemProvider;
			_settingsDataProvider = settingsDataProvider;
			_rendererSettingsSetter = rendererSettingsSetter;
        }

		/// <summary>
		/// The two steps run in sequence: the path returned by the capture is the base from which
		/// every layer file name is derived.
		/// </summary>
		public async Task<VerasLayeredImage> CaptureLayeredImageAsync(IProgressInfo progressInfo, CancellationToken cancellationToken = default)
        {
			string path = await CaptureLayeredScreenshotAsync(progressInfo, cancellationToken);
			return await CreateLayeredImageAsync(path, cancellationToken);
        }
		private async Task<string> CaptureLayeredScreenshotAsync(IProgressInfo progressInfo, CancellationToken cancellationToken = default)
		{
			//VERAS settings should not get overwritten if they are not active

			ObservableSettingsData observableData = _settingsDataProvider.CurrentSettingsData;
			// Both settings are read before the renderer values are changed, so the finally block
			// can restore renderer values that follow the user's settings rather than the values
			// forced for this capture.
			ISetting<Setting.ExportBackgroundMask> backgroundMaskSetting = observableData.GetSetting<Setting.ExportBackgroundMask>();
			ISetting<Setting.ScreenshotEdgeDetection> screenshotEdgeDetectionSetting = observableData.GetSetting<Setting.ScreenshotEdgeDetection>();

			try
			{
				// Both flags are switched on only for the duration of this capture.
				_rendererSettingsSetter.Set("r_screenshotLayered", true);
				_rendererSettingsSetter.Set("r_screenshotVerasEdgeDetectionInput", true);

				return await _screenshotExecutor.TakeScreenshotToTempFileAsync(
					(progress) =>
					{
						// The reported value is multiplied by 100 and truncated by the int cast,
						// so 0.456 is shown as 45.
						progressInfo.SetProgress((int)(progress * 100), Eltador.Localization.Veras.Rendering_Progress_Title);
					},
					cancellationToken);
			}
			finally
			{
				// This runs even when the capture throws or is cancelled, and it sets each flag
				// from its user setting, not back to whatever the renderer held before.
				_rendererSettingsSetter.SetFromSetting("r_screenshotLayered", backgroundMaskSetting.Value);
				_rendererSettingsSetter.SetFromSetting("r_screenshotVerasEdgeDetectionInput", screenshotEdgeDetectionSetting.Value);
			}
		}

		private async Task<VerasLayeredImage> CreateLayeredImageAsync(string filePath, CancellationToken cancellationToken = default)
		{
			string? directoryName = Path.GetDirectoryName(filePath);
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
			string extension = Path.GetExtension(filePath);

			// The color file's directory and extension are kept and a suffix is added to its name,
			// so for shot.png in a temp folder this is shot_verasEdgeDetection.png in the same
			// folder, and the depth layer is shot_depth.png.
			string edgeFilePath = Path.Combine(directoryName, $"{fileNameWithoutExtension}_verasEdgeDetection{extension}");
			string depthFilePath = Path.Combine(directoryName, $"{fileNameWithoutExtension}_depth{extension}");
			string alphaFileName = Path.Combine(directoryName, $"{fileNameWithoutExtension}_alphaMask{extension}");
			string objectFileName = Path.Combine(directoryName, $"{fileNameWithoutExtension}_objectId{extension}");
			string materialFilePath = Path.Combine(directoryName, $"{fileNameWithoutExtension}_materialId{extension}");

			VerasLayeredImage layeredImage = new VerasLayeredImage();
			// Each file is checked and read on its own, so a missing file leaves only that layer
			// empty, the color layer included; read errors and cancellation from ReadAllBytesAsync
			// still propagate.
			if (_fileSystemProvider.Exists(filePath))
				layeredImage.ColorMap = await _fileSystemProvider.ReadAllBytesAsync(filePath, cancellationToken);
			if (_fileSystemProvider.Exists(edgeFilePath))
				layeredImage.EdgeMap = await _fileSystemProvider.ReadAllBytesAsync(edgeFilePath, cancellationToken);
			if (_fileSystemProvider.Exists(depthFilePath))
				layeredImage.DepthMap = await _fileSystemProvider.ReadAllBytesAsync(depthFilePath, cancellationToken);
			if (_fileSystemProvider.Exists(alphaFileName))
				layeredImage.AlphaMap = await _fileSystemProvider.ReadAllBytesAsync(alphaFileName, cancellationToken);
			if (_fileSystemProvider.Exists(objectFileName))
				layeredImage.ObjectMap = await _fileSystemProvider.ReadAllBytesAsync(objectFileName, cancellationToken);
			if (_fileSystemProvider.Exists(materialFilePath))
				layeredImage.MaterialMap = await _fileSystemProvider.ReadAllBytesAsync(materialFilePath, cancellationToken);

			return layeredImage;
		}
	}
}
