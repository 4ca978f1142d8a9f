// Stand-in for the renderer API: the managed replacement of the native library's instance functions.
using System.Reflection;

namespace Eltador.RendererApi;

internal sealed class ManagedEltadorApiNative : IEltadorApiNative
{
    public nint CreateApiInstance(Action<RendererLogLevel, string> log)
    {
        ArgumentNullException.ThrowIfNull(log);
        nint handle = NativeHandleTable.Add(new ApiInstanceRecord(log));
        log(RendererLogLevel.Info, $"Eltador renderer stand-in {GetVersion()}: API instance 0x{handle:X} created");
        return handle;
    }

    public EltadorResult DestroyApiInstance(nint apiInstance)
    {
        if (!NativeHandleTable.TryGet(apiInstance, out ApiInstanceRecord? record))
        {
            return EltadorResult.InvalidArgument;
        }

        NativeHandleTable.Remove(apiInstance);
        record.Log(RendererLogLevel.Info, $"API instance 0x{apiInstance:X} destroyed");
        return EltadorResult.Ok;
    }

    public IEltadorHardwareApi GetHardwareApi(nint apiInstance) =>
        NativeHandleTable.TryGet(apiInstance, out ApiInstanceRecord? record)
            ? record.HardwareApi
            : throw new ArgumentException($"No API instance 0x{apiInstance:X}.", nameof(apiInstance));

    public string GetVersion()
    {
        Assembly assembly = typeof(ManagedEltadorApiNative).Assembly;
        string version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? assembly.GetName().Version?.ToString()
            ?? "0.0.0";

        // Without the source revision the SDK appends after '+'.
        return $"{version.Split('+')[0]}-standin";
    }
}
