// Stand-in for the renderer API: what the native library keeps for one API instance (its log sink and hardware query).
namespace Eltador.RendererApi;

internal sealed class ApiInstanceRecord
{
    public ApiInstanceRecord(Action<RendererLogLevel, string> log)
    {
        Log = log;
        HardwareApi = new StandInHardwareApi(log);
    }

    public Action<RendererLogLevel, string> Log { get; }

    public IEltadorHardwareApi HardwareApi { get; }
}
