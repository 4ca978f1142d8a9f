// Stand-in for the maker's feedback library: how old a log file may be to go into a report.
namespace Eltador.ViewModels.Feedback;

public static class SmartLogFileFilter
{
    public static TimeSpan MaxFileAge { get; } = TimeSpan.FromDays(7);
}
