// Stand-in for the CAD link library: an asset placed in the exported world.
namespace Eltador.Cad.ExportedWorld;

public record ExportedAsset(Guid Id, string Source);
