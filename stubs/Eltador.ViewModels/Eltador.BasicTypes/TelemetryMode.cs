// Stand-in for the maker's basic types: how much usage data may be sent.
namespace Eltador.BasicTypes;

public enum TelemetryMode
{
    AnonymousUsage,
    Disabled,
    Off = Disabled,
}
