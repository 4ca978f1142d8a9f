// Stand-in for the CAD link library: one view of a host document.
using Eltador.Cad.Documents;
using Eltador.Cad.FlatWorld;

namespace Eltador.Cad.Views;

public interface ICadView
{
    string Name { get; }
    ICadDocument Document { get; }

    Task<Camera> GetCameraAsync();
    Task<SunPosition> GetSunPositionAsync();

    /// <summary>A view of a host without per-view section planes uses the scene's.</summary>
    Task<ViewSectionPlanes> GetViewSectionPlanesAsync() => Task.FromResult(new ViewSectionPlanes(true, []));

    /// <summary>
    /// The view's own geometry; only hosts whose ICadEnvironment.IsPerViewGeometrySupported() is
    /// true export it.
    /// </summary>
    Task<IFlatWorldHandle> ExportFlatWorldAsync() =>
        Task.FromException<IFlatWorldHandle>(new NotSupportedException("The host has no per-view geometry."));
}
