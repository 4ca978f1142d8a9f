// Stand-in for the maker's QA library: times named events for automated performance runs.
namespace Eltador.ViewModels.AutoQaPerformance;

public interface IAutoQaPerformanceLogger
{
    IDisposable StartEvent(string name);
}
