// Stand-in for the CAD link library: one view of a host document.
using Eltador.Cad.Documents;

namespace Eltador.Cad.Views;

public interface ICadView
{
    string Name { get; }
    ICadDocument Document { get; }

    Task<Camera> GetCameraAsync();
    Task<SunPosition> GetSunPositionAsync();
}
