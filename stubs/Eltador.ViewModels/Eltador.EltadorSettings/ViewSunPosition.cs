// Stand-in for the maker's settings library: the sun stored with a view (local date and time at a
// place).
namespace Eltador.EltadorSettings;

public record ViewSunPosition(DateTime LocalDateTime, double Latitude, double Longitude);
