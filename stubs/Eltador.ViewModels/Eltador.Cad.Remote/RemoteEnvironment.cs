// Stand-in for the CAD link library: the host's facts (read once at connection) and its
// environment calls.
using System.Text.Json.Nodes;

namespace Eltador.Cad.Remote;

/// <param name="info">CAD's <c>{"hostCad","hostBrandName","productName","version","perViewGeometry","hostWindowHandle"}</c>.</param>
internal sealed class RemoteEnvironment(CadLink link, JsonNode info) : ICadEnvironment
{
    private readonly bool _perViewGeometry = (bool?)info["perViewGeometry"] ?? false;
    private readonly nint _hostWindowHandle = (nint)((long?)info["hostWindowHandle"] ?? 0);

    public event EventHandler? BlockedApiAccessDetected;
    public event EventHandler? ApiAccessAvailable;

    public HostCad HostCad { get; } = Enum.Parse<HostCad>((string)info["hostCad"]!, ignoreCase: true);
    public string HostBrandName { get; } = (string)info["hostBrandName"]!;
    public CadVersionInformation CadVersionInformation { get; } = new((string)info["productName"]!, (string)info["version"]!);

    public bool IsPerViewGeometrySupported() => _perViewGeometry;

    public nint GetHostWindowHandle() => _hostWindowHandle;

    public Task SetEltadorVersionAsync(string? eltadorVersion) =>
        link.CallAsync("Environment.SetEltadorVersion", new JsonObject { ["version"] = eltadorVersion });

    public Task ExecuteNopInApiContextAsync() => link.CallAsync("Environment.ExecuteNop");

    public Task AllowSetForegroundWindowAsync(int processId) =>
        link.CallAsync("Environment.AllowSetForegroundWindow", new JsonObject { ["processId"] = processId });

    public async Task<string?> GetHostAppUserModelIdAsync() => (string?)await link.CallAsync("Environment.GetHostAppUserModelId");

    public Task SetHostAppUserModelIdAsync(string appUserModelId) =>
        link.CallAsync("Environment.SetHostAppUserModelId", new JsonObject { ["appUserModelId"] = appUserModelId });

    public JsonNode? Handle(string member)
    {
        var handler = member switch
        {
            "BlockedApiAccessDetected" => BlockedApiAccessDetected,
            "ApiAccessAvailable" => ApiAccessAvailable,
            _ => throw new InvalidOperationException($"Unknown environment request '{member}'."),
        };
        handler?.Invoke(this, EventArgs.Empty);
        return null;
    }
}
