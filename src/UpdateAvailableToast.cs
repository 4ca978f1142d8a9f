/*
 * Shows a tray balloon announcing a new version from update data, titled as a preview unless the
 * kind is Release, with up to three notification lines as its body. Selecting the tray icon shows
 * it, and clicking the balloon opens the download URL through the shell executor and hides the
 * icon.
 */
using System.Linq;
using System.Runtime.Versioning;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.Localization;
using Eltador.Versioning.Dto;
using Eltador.Views;

namespace Eltador.RendererHost;

public class UpdateAvailableToast : ToastNotification
{
	private const int MaxNotificationsInBalloon = 3;

	private readonly UpdateDataResponse _updateData;
	private readonly ShellExecutor _shellExecutor;

	internal static string Title(ReleaseKind kind)
	{
		return kind != ReleaseKind.Release
			? Miscellaneous.VersionCheck_NewPreviewVersion_Title
			: Miscellaneous.VersionCheck_NewVersion_Title;
	}

	internal static string Body(string[] notifications)
	{
		// With notifications A, B, C and D, the body is "• A\n• B\n• C", then a blank line and the
		// localized text; D is dropped.
		return "• " + string.Join("\n• ", notifications.Take(MaxNotificationsInBalloon))
		       + "\n\n" + Miscellaneous.VersionCheck_NewVersion_Body;
	}

	[SupportedOSPlatform("windows")]
	public UpdateAvailableToast(UpdateDataResponse updateData, ShellExecutor shellExecutor) :
		base(Title(updateData.Kind), Body(updateData.Notifications), Title(updateData.Kind), true)
	{
		_updateData = updateData;
		_shellExecutor = shellExecutor;
	}

	[SupportedOSPlatform("windows")]
	protected override void OnMessage(BalloonMessage message)
	{
		if (message is BalloonMessage.Select or BalloonMessage.KeySelect)
		{
			IsTrayIconVisible = true;
		}

		if (message == BalloonMessage.UserClicked)
		{
			_shellExecutor.Execute(_updateData.DownloadUrl);
			IsTrayIconVisible = false;
		}
	}
}
