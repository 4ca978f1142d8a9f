// Stand-in for the CAD link library: a host view; its camera and sun are asked of CAD each time.
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.Cad.Remote;

internal sealed class RemoteView(CadLink link, ICadDocument document, string name) : ICadView
{
    public string Name { get; } = name;
    public ICadDocument Document { get; } = document;

    public async Task<Camera> GetCameraAsync() => CadWire.ReadCamera(await link.CallAsync("Views.GetCamera", CadWire.ViewArgs(this)));

    public async Task<SunPosition> GetSunPositionAsync() =>
        CadWire.FromNode<SunPosition>(await link.CallAsync("Views.GetSunPosition", CadWire.ViewArgs(this)))
        ?? throw new InvalidDataException("CAD sent no sun position.");
}
