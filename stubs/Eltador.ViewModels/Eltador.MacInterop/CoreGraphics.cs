// Stand-in for the maker's macOS interop library: CoreGraphics event counters; off macOS no events
// are counted.
namespace Eltador.MacInterop;

public static class CoreGraphics
{
    public enum EventType : uint
    {
        KeyDown = 10,
        MouseMoved = 5,
        TabletPointer = 23,
    }

    public enum EventSourceStateID
    {
        CombinedSessionState = 0,
    }

    public static uint CounterForEventType(EventSourceStateID stateId, EventType eventType) => 0;
}
