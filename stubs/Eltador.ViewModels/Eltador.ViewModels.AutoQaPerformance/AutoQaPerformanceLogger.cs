// Stand-in for the maker's QA library: in QA mode each event's duration is logged.
using System.Diagnostics;

namespace Eltador.ViewModels.AutoQaPerformance;

public class AutoQaPerformanceLogger(ILogger logger) : IAutoQaPerformanceLogger
{
    public IDisposable StartEvent(string name) => new Event(name, logger);

    private sealed class Event(string name, ILogger logger) : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public void Dispose()
        {
            if (EnvironmentVariables.QaMode)
            {
                logger.LogInformation($"AutoQA event {name}: {_stopwatch.ElapsedMilliseconds} ms");
            }
        }
    }
}
