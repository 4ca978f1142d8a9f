/*
 * Copies user-chosen image files into a Textures folder under the renderer's writable directory,
 * using a fixed name per file type. It returns the new path, or an empty string. Access and I/O
 * errors are logged and retried under a numbered name, up to 100 attempts or about three seconds.
 * Any other exception ends the attempt at once. Every path copied is kept in a concurrent bag, and
 * Dispose deletes those files.
 */
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Logging;
using System.Collections.Concurrent;

namespace Eltador.RendererHost.RendererState;

public sealed class EltadorFileSystemProvider : IEltadorFileSystemProvider, IDisposable
{
	private readonly ILogger _logger;
	private readonly IApplicationDirectories _applicationDirectories;
	private readonly IFileSystemProvider _fileSystemProvider;
	private readonly ConcurrentBag<string> _writtenFiles = new();

	public EltadorFileSystemProvider(IApplicationDirectories applicationDirectories, IFileSystemProvider fileSystemProvider, ILogger logger)
	{
		_applicationDirectories = applicationDirectories;
		_fileSystemProvider = fileSystemProvider;
		_logger = logger;
	}

	public string CopyFileToEltador(string filePath, SettingsFileType fileType)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			return string.Empty;
		}
		// startTime is set only on the first pass, so the three-second limit covers all attempts
		// together.
		DateTime startTime = default(DateTime);
		string resultPath = System.IO.Path.Combine(
			_applicationDirectories.RendererWriteable,
			"Data",
			"Textures");
		string extension = System.IO.Path.GetExtension(filePath);
		string destinationPath = string.Empty;
		string errorIdentifier = string.Empty;
		int i = 0;

		while (true)
		{
			if (i == 0)
			{
				startTime = DateTime.Now;
			}

			// A file type not listed here leaves destinationPath as it was, which is empty on the
			// first pass.
			switch (fileType)
			{
				case SettingsFileType.LoadingBackgroundJpg:
					destinationPath = System.IO.Path.Combine(resultPath, "CustomLoadingScreenBackground" + errorIdentifier + extension);
					break;
				case SettingsFileType.UiOverlayJpg:
					destinationPath = System.IO.Path.Combine(resultPath, "CustomUIOverlay" + errorIdentifier + extension);
					break;
				case SettingsFileType.SkyboxJpg:
					// The skybox name carries the source path's hash, so different sources get
					// different files. The sign becomes 1 for negative and 0 otherwise, followed
					// by the absolute value padded to ten digits, e.g. hash -42 gives
					// "_10000000042".
					int hash = filePath.GetHashCode();
					string extendedIdentifier = $"_{(hash < 0 ? 1 : 0)}{Math.Abs(hash):0000000000}";
					destinationPath = System.IO.Path.Combine(resultPath, "CustomSkybox" + errorIdentifier + extendedIdentifier + extension);
					break;
				case SettingsFileType.ExportBrandingIconPNG:
					destinationPath = System.IO.Path.Combine(resultPath, "CustomIcon" + errorIdentifier + extension);
					break;
			}

			try
			{
				_fileSystemProvider.CreateDirectory(System.IO.Path.GetDirectoryName(destinationPath)!);
				_fileSystemProvider.Copy(filePath, destinationPath, true);
				// The path is recorded only after the copy succeeds, so Dispose deletes only files
				// this instance wrote.
				_writtenFiles.Add(destinationPath);
				return destinationPath;
			}
			catch (UnauthorizedAccessException ex)
			{
				_logger.LogException(ex, LogLevel.Error);
			}
			catch (IOException ex)
			{
				_logger.LogException(ex, LogLevel.Error);
			}
			catch (Exception ex)
			{
				_logger.LogException(ex);
				return string.Empty;
			}
			i++;
			// The next attempt inserts the count before the extension (and before the skybox
			// hash), e.g. "CustomIcon.png" becomes "CustomIcon(1).png".
			errorIdentifier = $"({i})";
			if (i >= 100)
			{
				break;
			}
			if ((DateTime.Now - startTime).TotalSeconds >= 3d)
			{
				break;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Each delete is tried on its own, so one failure does not stop the others.
	/// </summary>
	public void Dispose()
	{
		foreach (string writtenFile in _writtenFiles)
		{
			try
			{
				_fileSystemProvider.Delete(writtenFile);
			}
			catch
			{
				// Cannot do anything if it fails.
			}
		}
		_writtenFiles.Clear();
	}
}
