// Stand-in for the renderer API: the native handles (API instances, renderers) and the objects behind them.
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.RendererApi;

internal static class NativeHandleTable
{
    private static readonly ConcurrentDictionary<nint, object> s_objects = new();
    private static long s_lastHandle = 0x10000;

    /// <summary>
    /// A new nonzero handle for <paramref name="target"/>.
    /// </summary>
    public static nint Add(object target)
    {
        var handle = (nint)Interlocked.Add(ref s_lastHandle, 0x10);
        s_objects[handle] = target;
        return handle;
    }

    public static bool TryGet<T>(nint handle, [NotNullWhen(true)] out T? target) where T : class
    {
        target = handle != 0 && s_objects.TryGetValue(handle, out object? found) ? found as T : null;
        return target is not null;
    }

    public static bool Remove(nint handle) => s_objects.TryRemove(handle, out _);
}
