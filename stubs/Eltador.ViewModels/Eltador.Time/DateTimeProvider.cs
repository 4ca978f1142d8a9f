// Stand-in for the maker's time library: the system clock.
namespace Eltador.Time;

public class DateTimeProvider : IDateTimeProvider
{
    public DateTime UtcNow => DateTime.UtcNow;
}
