/*
 * Base for UI commands: Execute and ExecuteAsync move onto the Avalonia UI thread, run the
 * subclass's OnExecuteAsync inside a performance-logging scope, report success to CommandObserver
 * and pass any exception to ErrorHandler, which defaults to the command itself. Subclasses drive
 * IsEnabled, IsActive, ToolTip and Tag through protected setters, and a change to IsEnabled raises
 * CanExecuteChanged on the UI thread so bound controls requery. HideOtherWindows and
 * ShowOtherWindows share the _hiddenWindows list, so each hide is meant to be followed by a show,
 * which restores the windows and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;
using Eltador.Commands;
using Eltador.FeatureFlags;
using Eltador.Integration.Cad;
using Eltador.License;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;

namespace Eltador.RendererHost.Commands;

public abstract class EltadorUiCommand : ObservableObject, IEltadorUiCommand, IEltadorUiCommandErrorHandler
{
	protected const double DefaultMessageWidth = 350.0;

	protected readonly Visual _owner;

	protected readonly ILogger _logger;

	private readonly IAutoQaPerformanceLogger _autoQaPerformanceLogger;

	/// <summary>
	/// Owned windows hidden by HideOtherWindows, kept until ShowOtherWindows shows them again and
	/// clears the list.
	/// </summary>
	private readonly List<Window> _hiddenWindows = new List<Window>();

	private string _toolTip;

	private string _tag;

	private bool _isEnabled;

	private bool _isActive;

	/// <summary>
	/// Receives exceptions from ExecuteCoreAsync; the constructor sets it to this, so OnHandleError
	/// runs unless another handler is assigned.
	/// </summary>
	protected internal IEltadorUiCommandErrorHandler ErrorHandler { get; set; }

	public string Title { get; init; } = string.Empty;


	public string ToolTip
	{
		get
		{
			return _toolTip;
		}
		protected set
		{
			SetProperty(ref _toolTip, value, "ToolTip");
		}
	}

	public string Tag
	{
		get
		{
			return _tag;
		}
		protected set
		{
			SetProperty(ref _tag, value, "Tag");
		}
	}

	public bool IsEnabled
	{
		get
		{
			return _isEnabled;
		}
		protected set
		{
			// SetProperty returns true only on a real change (false to true, not true to true), so
			// CanExecuteChanged is not raised for repeated identical values.
			if (SetProperty(ref _isEnabled, value, "IsEnabled"))
			{
				OnCanExecuteChanged();
			}
		}
	}

	public bool IsActive
	{
		get
		{
			return _isActive;
		}
		protected set
		{
			SetProperty(ref _isActive, value, "IsActive");
		}
	}

	/// <summary>
	/// Throws when the owner visual is not inside a EltadorWindow; the error path also reads this,
	/// so a detached command rethrows from its catch block.
	/// </summary>
	protected EltadorWindow Window => EltadorWindow.GetWindow(_owner) ?? throw new InvalidOperationException("The command is not attached to a window.");

	/// <summary>
	/// Unlike Window, this never throws; it is false both when no window is found and when the
	/// window is hidden.
	/// </summary>
	protected bool HasVisibleWindow => EltadorWindow.GetWindow(_owner)?.IsVisible == true;

	/// <summary>
	/// Subclasses may override this to report a different name to CommandObserver; the base returns
	/// null.
	/// </summary>
	protected virtual string CommandObserverNameOverride => null;

	public event EventHandler CanExecuteChanged;

	protected EltadorUiCommand(Visual owner, ILogger logger, IAutoQaPerformanceLogger autoQaPerformanceLogger)
	{
		_owner = owner;
		_toolTip = string.Empty;
		_tag = string.Empty;
		_isEnabled = true;
		_logger = logger;
		_autoQaPerformanceLogger = autoQaPerformanceLogger;
		// Errors default to this instance, where the explicit interface method forwards to the
		// overridable OnHandleError.
		ErrorHandler = this;
	}

	/// <summary>
	/// The parameter is ignored; the answer is only the IsEnabled flag that subclasses maintain.
	/// </summary>
	public bool CanExecute(object parameter)
	{
		return _isEnabled;
	}

	public void Execute(object parameter)
	{
		// The task is discarded, so ICommand callers do not wait for it; ExecuteCoreAsync catches
		// failures itself, so they still reach the error handler.
		ExecuteAsync(parameter);
	}

	public Task ExecuteAsync(object parameter)
	{
		// Off the UI thread the work is queued on the UI dispatcher, so OnExecuteAsync and the
		// error handling always start on the UI thread.
		if (!Dispatcher.UIThread.CheckAccess())
		{
			return Dispatcher.UIThread.InvokeAsync(() => ExecuteCoreAsync(parameter));
		}
		return ExecuteCoreAsync(parameter);
	}

	private async Task ExecuteCoreAsync(object parameter)
	{
		try
		{
			// The performance event is named after the concrete type and spans the await, so it
			// measures the whole asynchronous run; CommandObserver is told only when
			// OnExecuteAsync finishes without throwing.
			using (_autoQaPerformanceLogger.StartEvent(GetType().Name))
			{
				await OnExecuteAsync(parameter);
				CommandObserver.OnCommandExecuted(this, CommandObserverNameOverride);
			}
		}
		catch (Exception exception)
		{
			// Any failure, including one from CommandObserver or the performance logger, goes to
			// the handler together with the owning window.
			ErrorHandler.HandleError(Window, exception);
		}
	}

	protected abstract Task OnExecuteAsync(object parameter);

	protected void OnCanExecuteChanged()
	{
		// Same thread rule as ExecuteAsync: subscribers are invoked on the UI thread, and from
		// another thread the raise is queued instead of run at once.
		if (!Dispatcher.UIThread.CheckAccess())
		{
			Dispatcher.UIThread.InvokeAsync(RaiseCanExecuteChanged);
		}
		else
		{
			RaiseCanExecuteChanged();
		}
	}

	private void RaiseCanExecuteChanged()
	{
		CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		// Also calls RoutedCommand.InvalidateRequerySuggested so controls that requery through it
		// refresh as well.
		RoutedCommand.InvalidateRequerySuggested(null);
	}

	/// <summary>
	/// Exception types are tested in order: not-started and license errors show a localized message
	/// without logging, CommandExecutionException is logged with its Method,
	/// OperationCanceledException is dropped, and anything else is logged with its Message shown
	/// under a generic title. The dialogs are not awaited.
	/// </summary>
	protected virtual void OnHandleError(EltadorWindow owner, Exception exception)
	{
		if (exception is EltadorNotStartedException)
		{
			string title = global::Eltador.Localization.Commands.Shared_EltadorNotStarted_Title;
			string body = global::Eltador.Localization.Commands.Shared_EltadorNotStarted_Body;
			MessageBox.ShowAsync(owner, title, body, delegate(MessageBoxFooterBuilder builder)
			{
				builder.WithOkButton();
			});
			return;
		}
		if (exception is EltadorLicenseInvalidException)
		{
			string title2 = global::Eltador.Localization.Commands.Shared_Unlicensed_Title;
			// The license exception's own message is inserted into the localized body through
			// string.Format.
			string body2 = string.Format(global::Eltador.Localization.Commands.Shared_Unlicensed_Body, exception.Message);
			MessageBox.ShowAsync(owner, title2, body2, delegate(MessageBoxFooterBuilder builder)
			{
				builder.WithOkButton();
			});
		}
		else if (exception is CommandExecutionException ex)
		{
			_logger.LogException(exception, "Error executing " + ex.Method + ".");
			string title3 = global::Eltador.Localization.Commands.Shared_GenericError_Title;
			string body3 = exception.Message;
			MessageBox.ShowAsync(owner, title3, body3, delegate(MessageBoxFooterBuilder builder)
			{
				builder.WithOkButton();
			});
		}
		else
		{
			// Tested only after the other types, so a plain cancellation produces neither a log
			// entry nor a dialog.
			if (exception is OperationCanceledException)
			{
				return;
			}
			_logger.LogException(exception);
			string title4 = global::Eltador.Localization.Commands.Shared_GenericError_Title;
			string body4 = exception.Message;
			MessageBox.ShowAsync(owner, title4, body4, delegate(MessageBoxFooterBuilder builder)
			{
				builder.WithOkButton();
			});
		}
	}

	void IEltadorUiCommandErrorHandler.HandleError(EltadorWindow owner, Exception exception)
	{
		OnHandleError(owner, exception);
	}

	protected void HideOtherWindows()
	{
		// Borderless windows (SystemDecorations.None) and windows already hidden are skipped, so
		// only visible decorated owned windows are hidden and remembered; Window throws if the
		// command has no window.
		foreach (Window ownedWindow in Window.OwnedWindows)
		{
			if (ownedWindow.SystemDecorations == SystemDecorations.None || !ownedWindow.IsVisible)
			{
				continue;
			}
			EltadorWindow eltadorWindow = ownedWindow as EltadorWindow;
			if (eltadorWindow != null)
			{
				eltadorWindow.HideAndDeactivate();
			}
			else
			{
				ownedWindow.Hide();
			}
			_hiddenWindows.Add(ownedWindow);
		}
	}

	protected void ShowOtherWindows()
	{
		foreach (Window hiddenWindow in _hiddenWindows)
		{
			try
			{
				// A window that cannot be shown again throws InvalidOperationException; it is
				// skipped so the remaining windows are still restored.
				if (hiddenWindow is EltadorWindow eltadorWindow)
				{
					eltadorWindow.ShowAndActivate();
				}
				else
				{
					hiddenWindow.Show();
				}
			}
			catch (InvalidOperationException)
			{
			}
		}
		// Cleared even when some restores failed, so the next HideOtherWindows starts from an
		// empty list.
		_hiddenWindows.Clear();
	}
}
