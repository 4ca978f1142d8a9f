// Stand-in for the maker's time library: the clock.
namespace Eltador.Time;

public interface IDateTimeProvider
{
    DateTime UtcNow { get; }
}
