// Stand-in for the maker's progress library: the progress of one long task, observable by a display.
namespace Eltador.Progress;

public class ProgressInfo : ObservableObject, IProgressInfo
{
    private string _title = string.Empty;
    private string? _subtitle;
    private double _value;
    private bool _isIndeterminate;
    private bool _isCompleted;
    private CancellationTokenSource? _cancellationTokenSource;

    public event EventHandler? Completed;

    public string Title { get => _title; private set => SetProperty(ref _title, value); }
    public string? Subtitle { get => _subtitle; private set => SetProperty(ref _subtitle, value); }
    public double Value { get => _value; private set => SetProperty(ref _value, value); }
    public bool IsIndeterminate { get => _isIndeterminate; private set => SetProperty(ref _isIndeterminate, value); }
    public bool IsCompleted { get => _isCompleted; private set => SetProperty(ref _isCompleted, value); }
    public bool CanCancel => _cancellationTokenSource is not null;

    public void SetProgress(int percent, string title) => SetProgress((double)percent, title, Subtitle);

    public void SetProgress(double percent, string title, string? subtitle)
    {
        Title = title;
        Subtitle = subtitle;
        IsIndeterminate = false;
        Value = Math.Clamp(percent, 0, 100);
    }

    public void SetProgress(int current, int total, string title, string? subtitle) =>
        SetProgress(total <= 0 ? 0 : 100.0 * current / total, title, subtitle);

    public void SetIndeterminate(string title, string? subtitle)
    {
        Title = title;
        Subtitle = subtitle;
        IsIndeterminate = true;
    }

    public void SetCancellationTokenSource(CancellationTokenSource? cancellationTokenSource)
    {
        _cancellationTokenSource = cancellationTokenSource;
        RaisePropertyChanged(nameof(CanCancel));
    }

    public void Cancel() => _cancellationTokenSource?.Cancel();

    public void Complete()
    {
        if (IsCompleted)
        {
            return;
        }

        IsCompleted = true;
        Value = 100;
        Completed?.Invoke(this, EventArgs.Empty);
    }
}
