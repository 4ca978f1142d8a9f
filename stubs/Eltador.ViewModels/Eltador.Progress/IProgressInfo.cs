// Stand-in for the maker's progress library: where a long task reports its progress.
using System.ComponentModel;

namespace Eltador.Progress;

public interface IProgressInfo : INotifyPropertyChanged
{
    /// <summary>Raised once when the task reports that it has ended.</summary>
    event EventHandler? Completed;

    string Title { get; }
    string? Subtitle { get; }
    /// <summary>Percent done, 0 to 100.</summary>
    double Value { get; }
    bool IsIndeterminate { get; }
    bool IsCompleted { get; }
    /// <summary>True while the task can be cancelled from the progress display.</summary>
    bool CanCancel { get; }

    void SetProgress(int percent, string title);
    void SetProgress(double percent, string title, string? subtitle);
    void SetProgress(int current, int total, string title, string? subtitle);
    void SetIndeterminate(string title, string? subtitle = null);
    void SetCancellationTokenSource(CancellationTokenSource? cancellationTokenSource);
    void Cancel();
    void Complete();
}
