// Stand-in for the maker's macOS interop library: an NSDictionary of object pointers by key.
namespace Eltador.MacInterop.Foundation;

public class Dictionary(IReadOnlyDictionary<string, IntPtr> values)
{
    /// <summary>The pointer stored under the key, or a null pointer.</summary>
    public IntPtr GetValueHandle(string key) => values.TryGetValue(key, out var handle) ? handle : IntPtr.Zero;
}
