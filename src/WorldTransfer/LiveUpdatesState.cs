/*
 * Tracks whether live updates run by combining a user request flag, an enforcement flag and a set
 * of blocking reasons. Enforcement overrides everything; otherwise updates run only when no
 * blocking reason is registered and the user requested them. Changes to the request, the
 * enforcement and the reason set go through InvokeWithPropertyChangeHandling, which raises
 * notifications for the two derived properties only when their values actually flip. Enforcing and
 * blocking exclude each other, since each throws while the other is active.
 */
using System.Collections.Concurrent;
using Eltador.ViewModels.WorldTransfer;

namespace Eltador.RendererHost.WorldTransfer
{
	public class LiveUpdatesState : ObservableObject, ILiveUpdatesState

	{
		/// <summary>
		/// Used as a set: the bool value is never read, and adding a reason already present changes
		/// nothing.
		/// </summary>
		private readonly ConcurrentDictionary<LiveUpdateBlockingReason, bool> _reasons = new ConcurrentDictionary<LiveUpdateBlockingReason, bool>();

		private bool _areLiveUpdatesEnforced;
		/// <summary>
		/// Requested by default, so with no blocking reasons live updates start out enabled.
		/// </summary>
		private bool _areLiveUpdatesRequested = true;

		/// <summary>
		/// Not part of LiveUpdatesEnabled, and its setter raises only its own change notification.
		/// </summary>
		private bool _areLiveUpdatesBlockedByCad = false;

		/// <summary>
		/// <para>
		/// Indicates whether live updates are currently enabled regardless of the user preferences.
		/// </para>
		/// <para>
		/// If the value is true, live updates <b>can</b> be toggled by the user.
		/// If the value is false, live updates are currently blocked and cannot be toggled by the user.
		/// </para>
		/// </summary>
		private bool _areLiveUpdatesPossible => _reasons.IsEmpty;

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so this is enforced, or possible and requested; with
		/// enforcement off, one reason registered and the request on, the result is false.
		/// </summary>
		public bool LiveUpdatesEnabled => AreLiveUpdatesEnforced || _areLiveUpdatesPossible && AreLiveUpdatesRequested;

		public bool AreLiveUpdateChangesPossible => !AreLiveUpdatesEnforced && _areLiveUpdatesPossible;

		public bool AreLiveUpdatesRequested
		{
			get => _areLiveUpdatesRequested;
			set => InvokeWithPropertyChangeHandling(() => SetProperty(ref _areLiveUpdatesRequested, value));
		}

		public bool AreLiveUpdatesEnforced
		{
			get => _areLiveUpdatesEnforced;
			private set => InvokeWithPropertyChangeHandling(() => SetProperty(ref _areLiveUpdatesEnforced, value));
		}

		public bool AreLiveUpdatesBlockedByCad { get => _areLiveUpdatesBlockedByCad; 
													   set => SetProperty(ref _areLiveUpdatesBlockedByCad, value); }
		public void AddBlockingReason(LiveUpdateBlockingReason reason)
		{
			// StopEnforcedLiveUpdates has to be called before any reason can be added.
			if (_areLiveUpdatesEnforced)
			{
				throw new InvalidOperationException("Live updates cannot be blocked while there are being enforced.");
			}

			InvokeWithPropertyChangeHandling(() => _reasons.TryAdd(reason, true));
		}

		public void RemoveBlockingReason(LiveUpdateBlockingReason reason)
		{
			// Removing a reason that is not present changes nothing and raises no notification.
			InvokeWithPropertyChangeHandling(() => _reasons.TryRemove(reason, out _));
		}

		public bool IsBlockingReason(LiveUpdateBlockingReason reason)
		{
			return _reasons.ContainsKey(reason);
		}

		public void StartEnforcedLiveUpdates()
		{
			// Every blocking reason has to be removed before enforcement can start.
			if (!_areLiveUpdatesPossible)
			{
				throw new InvalidOperationException("Live updates cannot be enforced while there are blocked.");
			}

			AreLiveUpdatesEnforced = true;
		}

		public void StopEnforcedLiveUpdates()
		{
			AreLiveUpdatesEnforced = false;
		}

		/// <summary>
		/// Snapshots both derived values before the operation and compares them after it, because
		/// neither property has its own setter to raise notifications.
		/// </summary>
		private void InvokeWithPropertyChangeHandling(Action operation)
		{
			bool changesPossibleBefore = AreLiveUpdateChangesPossible;
			bool liveUpdatesEnabledBefore = LiveUpdatesEnabled;

			operation();

			if (changesPossibleBefore != AreLiveUpdateChangesPossible)
			{
				RaisePropertyChanged(nameof(AreLiveUpdateChangesPossible));
			}
			if (liveUpdatesEnabledBefore != LiveUpdatesEnabled)
			{
				RaisePropertyChanged(nameof(LiveUpdatesEnabled));
			}
		}
	}
}
