/*
 * Turns CAD views into render jobs and runs them through the batch renderer while a cancellable
 * progress overlay is shown. For regular rendering, each view's target folder comes from its
 * linked settings, or from the current settings when none are linked. A single view may instead
 * get a save-file dialog, and a batch with a missing folder gets one fallback folder picker.
 * Panorama modes write to the temp path. The last folder the user picks is kept in a static
 * property and suggested to later pickers. Cancellation inside the render ends quietly, and other
 * render failures are rewrapped as command execution exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CsvHelper;
using Eltador.AvaloniaTheme;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.Progress;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.Screenshot;
using Eltador.ViewModels.ViewManagement;
using Eltador.Views;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace Eltador.RendererHost;

/// <summary>
/// Wrapper for the BatchRenderer for rendering views.
/// </summary>
public class ViewBatchRenderer
{
	/// <summary>
	/// Static, so it is shared by all instances; it starts at the user's Pictures folder and is
	/// replaced whenever a picker returns a local path.
	/// </summary>
	public static string DefaultTargetDirectory { get; private set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

	private readonly BatchRenderer _batchRenderer;
	private readonly IRendererProgressOverlay _progressOverlay;
	private readonly Func<IProgressInfo> _progressInfoFactory;
	private readonly SettingsDataProvider _settingsDataProvider;
	private readonly IEltadorViewDataManager _eltadorViewDataManager;
	private readonly IFileSystemProvider _fileSystemProvider;
	private readonly Func<IStorageProvider> _storageProviderFactory;

	/// <summary>
	/// Rebuilds the settings projection on every access, so each call sees the settings current at
	/// that moment.
	/// </summary>
	private SettingsData CurrentSettingsData => _settingsDataProvider.CurrentSettingsData.GetSettingsProjection().SettingsData;

	public ViewBatchRenderer(
		BatchRenderer batchRenderer,
		IRendererProgressOverlay progressOverlay,
		Func<IProgressInfo> progressInfoFactory,
		SettingsDataProvider settingsDataProvider,
		IEltadorViewDataManager eltadorViewDataManager,
		IFileSystemProvider fileSystemProvider,
		Func<IStorageProvider> storageProviderFactory)
	{
		_batchRenderer = batchRenderer;
		_progressOverlay = progressOverlay;
		_progressInfoFactory = progressInfoFactory;
		_settingsDataProvider = settingsDataProvider;
		_eltadorViewDataManager = eltadorViewDataManager;
		_fileSystemProvider = fileSystemProvider;
		_storageProviderFactory = storageProviderFactory;
	}

	public async Task RenderViewsAsync(EltadorWindow owner, IEnumerable<ICadView> views, BatchRenderingType batchRenderingType)
	{
		// Materialized once so the count check and indexed access below don't enumerate the
		// caller's sequence again.
		List<ICadView> viewsToRender = views.ToList();

		if (viewsToRender.Count == 0)
		{
			return;
		}

		List<RenderView> renderViews = new();
		IProgressInfo progressInfo = _progressInfoFactory();
		switch (batchRenderingType)
		{
			case BatchRenderingType.Regular:
				// A single view gets its own file name, possibly through a save dialog; a
				// cancelled dialog (null or empty name) returns without creating the overlay or
				// rendering.
				if (viewsToRender.Count == 1)
				{
					RenderView renderView = SingleViewToRenderView(viewsToRender[0]);

					string? targetFilename = await GetTargetFilenameForSingleViewRenderingAsync(renderView);

					if (string.IsNullOrEmpty(targetFilename))
					{
						return;
					}

					renderView.TargetFilename = targetFilename;
					renderViews.Add(renderView);
				}
				else
				{
					renderViews = await GetRenderViewsFromMultipleViewsAsync(owner, viewsToRender);
				}

				// renderViews can't be empty here: the single-view path adds one job and the
				// multi-view path adds one per view, so indexing [0] is safe.
				progressInfo.SetProgress(0, renderViews.Count, Localization.Commands.BatchRendering_Progress_Description, renderViews[0].View.Name);
				break;
			// Both panorama modes build identical PNG jobs in the temp path; only the progress
			// text differs, and the mode itself is passed on to the batch renderer.
			case BatchRenderingType.PanoramaMono:
				renderViews = GetPanoramaRenderViews(viewsToRender);

				progressInfo.SetProgress(0, viewsToRender.Count, Localization.Commands.MonoPanoramaBatchRendering_Progress_Description, viewsToRender[0].Name);
				break;
			case BatchRenderingType.PanoramaStereo:
				renderViews = GetPanoramaRenderViews(viewsToRender);

				progressInfo.SetProgress(0, viewsToRender.Count, Localization.Commands.StereoPanoramaBatchRendering_Progress_Description, viewsToRender[0].Name);
				break;
		}

		// The token source goes to the progress info so the overlay can cancel the render; it is
		// disposed in finally, after Complete.
		var cts = new CancellationTokenSource();
		progressInfo.SetCancellationTokenSource(cts);
		try
		{
			_progressOverlay.ShowProgress(progressInfo);
			// On Windows with a renderer window as owner, an unpin scope is held for the whole
			// render; otherwise using receives null, which C# accepts and skips.
			using (owner is RendererWindow rendererWindow && OperatingSystem.IsWindows() ? rendererWindow.BeginWindowUnpinScope() : null)
			{
				await _batchRenderer.RenderAsync(renderViews, batchRenderingType, progressInfo, cts.Token);
			}
		}
		catch (CaptureStateCouldNotOccupyException e)
		{
			// The localized capture-in-progress text is filled with the screenshot title and the
			// inner message, so the user sees why the capture was blocked.
			throw new CommandExecutionException(
				"TakeScreenshotCommand",
				string.Format(Localization.Commands.Shared_Error_CaptureInProgress_Body, Localization.Commands.TakeScreenshot_Title, e.Message),
				e);
		}
		catch (OperationCanceledException)
		{
			// Continue to finally
		}
		catch (Exception e)
		{
			// Only failures inside the try are wrapped; exceptions from building jobs above, such
			// as the filename-length check or a cancelled folder picker, reach the caller
			// unchanged.
			throw new CommandExecutionException("TakeScreenshotCommand", e.Message, e);
		}
		finally
		{
			// Runs after success, cancellation and failure alike, so the overlay's progress is
			// always completed before the token source is disposed.
			progressInfo.Complete();
			cts.Dispose();
		}
	}

	private RenderView SingleViewToRenderView(ICadView view)
	{
		// The Try result is not checked; a null linkedSettingsData simply falls back to the
		// current settings below.
		_eltadorViewDataManager.TryGetLinkedSettings(view, out SettingsData? linkedSettingsData);
		Guid? lightPresetId = GetLinkedLightPresetId(view);

		string targetFolder;
		// Without an auto folder the pattern has no folder and is not rooted, so unless auto file
		// naming is on, the single-view path later prompts for a file.
		if(!ScreenShotSettingsAutoTargetHelper.TryGetScreenshotAutoFolder(linkedSettingsData ?? CurrentSettingsData, out targetFolder))
			targetFolder = string.Empty;

		string targetPattern = GetTargetPattern(linkedSettingsData, targetFolder);

		var renderView = new RenderView(view, targetPattern, linkedSettingsData, lightPresetId);
		// Checked on the filename RenderView derives from the pattern, so an overlong name throws
		// before any save dialog appears.
		if (!RenderImageFileHelper.FileNameHasValidLength(renderView.TargetFilename))
		{
			throw new Exception(Localization.Commands.RenderImage_Error_FilenameTooLong_Body);
		}

		return renderView;
	}

	private async Task<List<RenderView>> GetRenderViewsFromMultipleViewsAsync(EltadorWindow owner, List<ICadView> viewsToRender)
	{
		List<RenderView> renderViews = new();

		Dictionary<ICadView, (SettingsData? data, string targetFolder, Guid? presetId)> viewConfigurationsByView =
			await GetViewConfigurationsAsync(owner, viewsToRender);
		foreach (ICadView view in viewsToRender)
		{
			SettingsData? settingsDataOverride = viewConfigurationsByView[view].data;
			Guid? lightPresetId = viewConfigurationsByView[view].presetId;
			string targetFolder = viewConfigurationsByView[view].targetFolder;
			string targetPattern = GetTargetPattern(settingsDataOverride, targetFolder);
			renderViews.Add(new RenderView(view, targetPattern, settingsDataOverride, lightPresetId));
		}

		// All jobs are built first, then one overlong filename rejects the whole batch.
		if (renderViews.Any(v => !RenderImageFileHelper.FileNameHasValidLength(v.TargetFilename)))
		{
			throw new PathTooLongException(Localization.Commands.RenderImage_Error_FilenameTooLong_Body);
		}

		return renderViews;
	}

	private async Task<Dictionary<ICadView, (SettingsData? data, string targetFolder, Guid? presetId)>> GetViewConfigurationsAsync(EltadorWindow owner, List<ICadView> viewsToRender)
	{
		var configurationByView = new Dictionary<ICadView, (SettingsData? data, string targetFolder, Guid? presetId)>();
		// Captured by the local function and kept across loop iterations, so the fallback folder
		// is asked for at most once per batch and reused for every later view whose folder is
		// unusable.
		string? fallBackFolder = null;

		async Task<string> GetViewTargetFolder(ICadView view, SettingsData? linkedSettingsData)
		{
			// A configured, non-empty auto folder that exists is used as is, without any message.
			if (ScreenShotSettingsAutoTargetHelper.TryGetScreenshotAutoFolder(linkedSettingsData ?? CurrentSettingsData, out var targetFolder) &&
			    !string.IsNullOrEmpty(targetFolder))
			{
				if (_fileSystemProvider.DirectoryExists(targetFolder))
				{
					return targetFolder;
				}
			}
			// Only views with linked settings whose folder came back non-null but empty or missing
			// get a notice naming the preset and view; the folder prompt line is added only until
			// a fallback folder has been chosen.
			if (linkedSettingsData != null && 
			    targetFolder != null)
			{
				_eltadorViewDataManager.TryGetLinkedSettingsName(view, out string? presetName);
				string message = string.Format(Localization.Commands.RenderImage_PresetFolderMissing_Body,
					presetName ?? Miscellaneous.Untitled_Name, view.Name);
				string folderPrompt = fallBackFolder is null ? Localization.Commands.RenderImage_PresetFolderMissing_FolderPrompt : "";

				await MessageBox.ShowAsync(owner,
					Localization.Commands.BatchRendering_Title,
					message + " \n " + folderPrompt,
					b => b.WithOkButton());
			}
			if (fallBackFolder is null)
			{
				fallBackFolder = await PromptForDefaultTargetFolderAsync();
				if (fallBackFolder is null)
				{
					// Raised before RenderViewsAsync enters its try block, so cancelling the
					// picker aborts the batch and propagates to that method's caller.
					throw new OperationCanceledException();
				}
			}
			return fallBackFolder;
		}

		// Views are resolved one at a time, so notices and the folder picker appear in view order
		// and the first prompt's answer is reused by the rest.
		foreach (ICadView view in viewsToRender)
		{
			_eltadorViewDataManager.TryGetLinkedSettings(view, out SettingsData? linkedSettings);
			Guid? lightPresetId = GetLinkedLightPresetId(view);
			string targetFolder = await GetViewTargetFolder(view, linkedSettings);
			configurationByView[view] = (linkedSettings, targetFolder, lightPresetId);
		}

		return configurationByView;
	}

	private async Task<string?> PromptForDefaultTargetFolderAsync()
	{
		var storageProvider = _storageProviderFactory();
		var options = new FolderPickerOpenOptions
		{
			Title = Localization.Commands.ImageRendering_OutputDir_Title,
			SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(DefaultTargetDirectory),
			AllowMultiple = false
		};
		IReadOnlyList<IStorageFolder> result = await storageProvider.OpenFolderPickerAsync(options);
		// Only one selected folder with a local path is accepted; no selection or a non-local
		// folder returns null.
		if (result.Count == 1)
		{
			var path = result[0].TryGetLocalPath();
			if (path is not null)
			{
				// The path is unescaped before storing, so an escaped space such as %20 becomes a
				// real space in the saved folder.
				DefaultTargetDirectory = Uri.UnescapeDataString(path);
				return DefaultTargetDirectory;
			}
		}
		return null;
	}

	private string GetTargetPattern(SettingsData? settingsDataOverride, string targetFolder)
	{
		SettingsData data = settingsDataOverride ?? CurrentSettingsData;

		Setting.ScreenshotDefaultExtension? defaultExtension;
		// When the settings hold no screenshot extension, the setting's declared default value is
		// used.
		string extension = data.TryGetValue(out defaultExtension) ? defaultExtension.Value : defaultExtension.DefaultValue;

		return RenderImageFileHelper.GetFilePattern(targetFolder, extension);
	}

	private List<RenderView> GetPanoramaRenderViews(List<ICadView> viewsToRender)
	{
		List<RenderView> renderViews = new();
		foreach (ICadView view in viewsToRender)
		{
			_eltadorViewDataManager.TryGetLinkedSettings(view, out SettingsData? linkedSettingsData);
			Guid? lightPresetId = GetLinkedLightPresetId(view);
			// Panorama jobs ignore configured folders and extensions and write PNG files under the
			// temp path.
			string targetPattern = RenderImageFileHelper.GetFilePattern(TempPath.GetTempPath(), "png");

			renderViews.Add(new RenderView(view, targetPattern, linkedSettingsData, lightPresetId));
		}

		return renderViews;
	}

	/// <summary>
	/// Prompt the user for a file name if required and return the target filename.
	/// </summary>
	/// <param name="renderView"></param>
	/// <returns>a filename or null, if the file selection was canceled.</returns>
	private async Task<string?> GetTargetFilenameForSingleViewRenderingAsync(RenderView renderView)
	{
		// The view's linked settings take precedence over the current settings when deciding on
		// auto file naming.
		SettingsData CurrentSettingsOfProject()
		{
			if (renderView.Settings != null)
			{
				return renderView.Settings;
			}
			return CurrentSettingsData;
		}

		// IMAGE_RENDERING_01
		// Build a filter (the defaultExtension must be the first in the list, otherwise it wouldn't be selected.
		async Task<string?> PromptForSaveFileAsync(string suggestedFileName, string defaultExtension)
		{
			var storageProvider = _storageProviderFactory();
			// Sorting descending on a bool puts formats that contain the default extension first;
			// the sort is stable, so the other formats keep their order.
			var fileTypes = Eltador.ViewModels.Renderer.FileFormat.ScreenshotFormats
				                .OrderByDescending(fileFormat => fileFormat.Extensions.Contains(defaultExtension, StringComparer.OrdinalIgnoreCase))
				                .Select(fileFormat => fileFormat.ToFileType())
				                .ToArray();
			// Path.GetExtension includes the leading dot, which is trimmed for the picker's
			// DefaultExtension, while the suggested start folder is the last folder chosen.
			var saveOptions = new FilePickerSaveOptions
			{
				Title = Localization.Commands.TakeScreenshot_Save_Title,
				SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(DefaultTargetDirectory),
				SuggestedFileName = suggestedFileName,
				DefaultExtension = defaultExtension.Trim('.'),
				FileTypeChoices = fileTypes.ToList()
			};

			// Run in UI thread as it has problems accessing the folders in non-UI threads
			IStorageFile? result = await Dispatcher.UIThread.InvokeAsync(() => storageProvider.SaveFilePickerAsync(saveOptions));

			// A cancelled dialog or a file without a local path yields null; otherwise the chosen
			// file's folder becomes the new default start folder.
			string? localPath = result?.TryGetLocalPath();
			if(localPath != null)
			{
				string? path = Path.GetDirectoryName(localPath);
				if(path != null)
					DefaultTargetDirectory = Uri.UnescapeDataString(path);
				return localPath;
			}
			return null;

		}

		string targetPath = renderView.TargetFilename;
		string extension = Path.GetExtension(targetPath);
		string fileName = Path.GetFileName(targetPath);
		string directory = Path.GetDirectoryName(targetPath);
		
		// With auto file naming on, the generated path is used whenever its directory exists, even
		// if it isn't rooted; otherwise the dialog is prefilled with the generated name and
		// extension.
		if (CurrentSettingsOfProject().TryGetValue(out Setting.ScreenshotAutoFileNameEnabled autoFileNameEnabled) && autoFileNameEnabled.Value)
		{
			if (_fileSystemProvider.DirectoryExists(directory))
			{
				return targetPath;
			}

			return await PromptForSaveFileAsync(fileName, extension);
		}

		// Without auto naming, only a rooted path in an existing directory skips the dialog; a
		// relative pattern always leads to the prompt.
		if (Path.IsPathRooted(targetPath) && _fileSystemProvider.DirectoryExists(directory))
		{
			return targetPath;
		}

		return await PromptForSaveFileAsync(fileName, extension);
	}

	private Guid? GetLinkedLightPresetId(ICadView view)
	{
		// No linked light preset yields null, so the job renders without a preset id.
		if (!_eltadorViewDataManager.TryGetLinkedLightPreset(view, out LightPresetReference? lightPreset))
		{
			return null;
		}

		return lightPreset.Id;
	}
}
