/*
 * Shows or hides a Windows tray notification whenever the CAD host blocks live updates, and uses
 * the host's brand name in its text. It subscribes to the state's change events in its
 * constructor. On each relevant change it posts work to the UI thread, so the tray icon is only
 * touched there.
 */
using System.Runtime.Versioning;
using System.ComponentModel;
using Avalonia.Threading;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.Cad;
using Eltador.Localization;
using Eltador.ViewModels.WorldTransfer;

namespace Eltador.RendererHost;

/// <summary>
/// Displays a toast notification that <see cref="ILiveUpdatesState.AreLiveUpdatesBlockedByCad"/>
/// becomes <see langword="true"/>, i.e. that the <see href="https://en.wikipedia.org/wiki/Notification_area">
/// System Tray</see> icon becomes visible and the CAD process might have crashed.
/// Supported on Windows only.
/// </summary>
[SupportedOSPlatform("windows")]
public class LiveUpdatesLostNotification : ToastNotification
{
	private readonly ILogger _logger;
	private readonly string _brandName;

	/// <summary>
	/// "Archicad" in the localized body is replaced by the host brand name, and the resulting text
	/// is passed twice to the base constructor.
	/// </summary>
	public LiveUpdatesLostNotification(ICadEnvironment environment, ILiveUpdatesState liveUpdatesState, ILogger logger)
		: base("Eltador - " + environment.HostBrandName,
			  Archicad.LiveUpdatesLost_Body.Replace("Archicad", environment.HostBrandName),
			  Archicad.LiveUpdatesLost_Body.Replace("Archicad", environment.HostBrandName), true)
	{
		_logger = logger;
		_brandName = environment.HostBrandName;
		liveUpdatesState.PropertyChanged += LiveUpdatesState_PropertyChanged;
	}

	private void LiveUpdatesState_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Handler is only attached to an ILiveUpdatesState, so the sender cast holds.
		ILiveUpdatesState state = (ILiveUpdatesState)sender!;
		if (e.PropertyName == nameof(ILiveUpdatesState.AreLiveUpdatesBlockedByCad))
		{
			Dispatcher.UIThread.Post(
				() =>
				{
					// The value is read when the posted action runs, not when the event fired, so
					// queued updates apply the latest state.
					bool isVisible = state.AreLiveUpdatesBlockedByCad;
					try
					{
						IsTrayIconVisible = isVisible;
					}
					catch (Exception ex)
					{
						// Failures are logged at Error level and not rethrown, so a tray failure
						// cannot break the UI thread's queue.
						_logger.LogException(ex, $"Failed to {(isVisible ? "show" : "hide")} {nameof(LiveUpdatesLostNotification)} with brand name '{_brandName}'.",
							level: LogLevel.Error);
					}
				});
		}
	}
}
