using System;
using Eltador.Accounts.Services;
using Eltador.Views.Veras;

namespace Eltador.RendererHost.Commands;

/// <summary>
/// The session's request handlers: the app registers once, then asks for the access token and for
/// images. After its first request of each kind, a new access token and each return to the window
/// are answered without being asked.
/// </summary>
public partial class OpenVerasCommand
{
	private void OnRegisterAppRequested(object? sender, EventArgs eventArgs)
	{
		_ = RegisterAppAsync();
	}

	private void OnAuthenticationRequested(object? sender, EventArgs eventArgs)
	{
		_authenticationRefreshEnabled = true;
		_ = UpdateAuthenticationAsync();
	}

	private void OnAccessTokenChanged(object? sender, AccessTokenChangedEventArgs eventArgs)
	{
		if (_authenticationRefreshEnabled)
		{
			_ = UpdateAuthenticationAsync();
		}
	}

	private void OnImageRequested(object? sender, VerasImageRequest imageRequest)
	{
		_imageRefreshEnabled = true;
		_ = UpdateImageAsync(imageRequest);
	}

	private void OnImageWithLayersRequested(object? sender, VerasImageRequest imageRequest)
	{
		_ = UpdateLayeredImageAsync(imageRequest);
	}

	/// <summary>
	/// Coming back to the window sends the current frame, unless a capture is already running.
	/// </summary>
	private void OnVerasWindowActivated(object? sender, EventArgs eventArgs)
	{
		if (_imageRefreshEnabled && !_imageUpdatePending)
		{
			_ = UpdateImageAsync();
		}
	}
}
