/*
 * Provides the shared base for toolbar commands: bindable title, tooltip, tag, enabled and active
 * state, plus execution and error reporting. Execute and ExecuteAsync route every run to
 * ExecuteCoreAsync on the UI thread. There, the subclass's OnExecuteAsync is wrapped in a
 * performance event, success is reported to CommandObserver, and any exception goes to
 * ErrorHandler, which by default is the command itself and maps exception types to message boxes.
 * Changing IsEnabled raises CanExecuteChanged on the UI thread. ShowOtherWindows restores only the
 * windows that HideOtherWindows recorded, then clears that list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Eltador.AvaloniaTheme;
using Eltador.Commands;
using Eltador.License;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.AutoQaPerformance;

namespace Eltador.RendererHost.Commands;

using Commands = Eltador.Localization.Commands;

public abstract class EltadorUiCommand : ObservableObject, IEltadorUiCommand, IEltadorUiCommandErrorHandler
{
    protected const double DefaultMessageWidth = 350;
    protected readonly Visual _owner;
    protected readonly ILogger _logger;
    private readonly IAutoQaPerformanceLogger _autoQaPerformanceLogger;

    private string _toolTip;
    private string _tag;
    private bool _isEnabled;
    private bool _isActive;

    public string HotkeyName { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// The constructor sets this to the command itself; replacing it routes every failure from
    /// ExecuteCoreAsync away from OnHandleError.
    /// </summary>
    protected internal IEltadorUiCommandErrorHandler ErrorHandler { get; set; }

    public string ToolTip
    {
        get => _toolTip;
        protected set => SetProperty(ref _toolTip, value);
    }

    public string Tag
    {
        get => _tag;
        protected set => SetProperty(ref _tag, value);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        protected set
        {
            // SetProperty returns false for an equal value, so CanExecuteChanged is raised only on
            // a real change.
            if (SetProperty(ref _isEnabled, value))
            {
                OnCanExecuteChanged();
            }
        }
    }

    public bool IsActive
    {
        get => _isActive;
        protected set => SetProperty(ref _isActive, value);
    }

    /// <summary>
    /// This is resolved from _owner on every access and throws if the owner is not in a window,
    /// including when it is used inside the catch of ExecuteCoreAsync.
    /// </summary>
    protected EltadorWindow Window =>
        EltadorWindow.GetWindow(_owner) ?? throw new InvalidOperationException("The command is not attached to a window.");

    /// <summary>
    /// Unlike Window, this returns false instead of throwing when no window is found.
    /// </summary>
    protected bool HasVisibleWindow => EltadorWindow.GetWindow(_owner)?.IsVisible ?? false;

    protected EltadorUiCommand(Visual owner, ILogger logger, IAutoQaPerformanceLogger autoQaPerformanceLogger)
    {
        _owner = owner;
        _toolTip = string.Empty;
        _tag = string.Empty;
        _isEnabled = true;

        _logger = logger;
        _autoQaPerformanceLogger = autoQaPerformanceLogger;
        ErrorHandler = this;
    }

    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => _isEnabled;

    /// <summary>
    /// ICommand.Execute is synchronous, so the task is not awaited here; failures are still caught
    /// inside ExecuteCoreAsync.
    /// </summary>
    public void Execute(object parameter) => ExecuteAsync(parameter);

    public Task ExecuteAsync(object parameter)
    {
        // On the UI thread the command runs directly; from any other thread it is queued on the
        // dispatcher.
        if (Dispatcher.UIThread.CheckAccess())
        {
            return ExecuteCoreAsync(parameter);
        }
        else
        {
            return Dispatcher.UIThread.InvokeAsync(() => ExecuteCoreAsync(parameter));
        }
    }

    private async Task ExecuteCoreAsync(object parameter)
    {
        try
        {
            // The event is named after the concrete command type and is disposed when the try
            // block ends, so it times OnExecuteAsync and the observer call but not error handling.
            using var _ = _autoQaPerformanceLogger.StartEvent(GetType().Name);
            await OnExecuteAsync(parameter);
            // This is reached only on success, so failed or cancelled runs are not reported to
            // CommandObserver.
            CommandObserver.OnCommandExecuted(this, CommandObserverNameOverride);
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, reaches the handler; OnHandleError ignores
            // OperationCanceledException.
            ErrorHandler.HandleError(Window, ex);
        }
    }

    protected abstract Task OnExecuteAsync(object parameter);

    protected void OnCanExecuteChanged()
    {
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            RaiseCanExecuteChanged();
        }
        else
        {
            // From other threads the event is posted to the UI thread and not awaited, so
            // subscribers always receive it on the UI thread.
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(RaiseCanExecuteChanged);
        }
    }

    private void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        RoutedCommand.InvalidateRequerySuggested();
    }

    /// <summary>
    /// The message boxes are started without awaiting, so this returns before the user closes them.
    /// Only CommandExecutionException and unmatched exceptions are logged, and the license case
    /// inserts the exception message into the localized body.
    /// </summary>
    protected virtual void OnHandleError(EltadorWindow owner, Exception exception)
    {
        switch (exception)
        {
            case EltadorNotStartedException:
                MessageBox.ShowAsync(owner, Commands.Shared_EltadorNotStarted_Title, Commands.Shared_EltadorNotStarted_Body,
                    builder => builder.WithOkButton());
                break;

            case EltadorLicenseInvalidException:
                MessageBox.ShowAsync(owner, Commands.Shared_Unlicensed_Title, string.Format(Commands.Shared_Unlicensed_Body, exception.Message),
                    builder => builder.WithOkButton());
                break;

            case CommandExecutionException cee:
                _logger.LogException(exception, $"Error executing {cee.Method}.", LogLevel.Error);
                MessageBox.ShowAsync(owner, Commands.Shared_GenericError_Title, exception.Message,
                    builder => builder.WithOkButton());
                break;

            case OperationCanceledException:
                break;

            default:
                _logger.LogException(exception);
                MessageBox.ShowAsync(owner, Commands.Shared_GenericError_Title, exception.Message,
                    builder => builder.WithOkButton());
                break;
        }
    }

    void IEltadorUiCommandErrorHandler.HandleError(EltadorWindow owner, Exception exception)
    {
        this.OnHandleError(owner, exception);
    }

    /// <summary>
    /// HideOtherWindows fills this list and ShowOtherWindows empties it. Hidden windows fail the
    /// visibility filter, so a second hide before a show adds no duplicates.
    /// </summary>
    private readonly System.Collections.Generic.List<Window> _hiddenWindows = [];

    /// <summary>
    /// Subclasses override this to report a different name to CommandObserver; null passes no
    /// override.
    /// </summary>
    protected virtual string CommandObserverNameOverride => null;

    protected void HideOtherWindows()
    {
        // Only visible owned windows that have system decorations are hidden; EltadorWindow
        // instances are also deactivated.
        foreach (var window in Window.OwnedWindows.Where(w => w.SystemDecorations != SystemDecorations.None && w.IsVisible))
        {
            if (window is EltadorWindow eltadorWindow)
            {
                eltadorWindow.HideAndDeactivate();
            }
            else
            {
                window.Hide();
            }
            _hiddenWindows.Add(window);
        }
    }

    protected void ShowOtherWindows()
    {
        foreach (var window in _hiddenWindows)
        {
            // A window closed while hidden can throw InvalidOperationException on show; it is
            // skipped so the remaining windows are still restored.
            try
            {
                if (window is EltadorWindow eltadorWindow)
                {
                    eltadorWindow.ShowAndActivate();
                }
                else
                {
                    window.Show();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        // The list is cleared so that a later call does not show these windows again.
        _hiddenWindows.Clear();
    }
}
