// Stand-in for the maker's progress library: where a long task reports its progress.
namespace Eltador.Progress;

public interface IProgressInfo
{
    void SetProgress(int percent, string title);
}
