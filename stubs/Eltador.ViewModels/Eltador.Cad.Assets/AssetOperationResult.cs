// Stand-in for the CAD link library: CAD's answer to one asset operation.
namespace Eltador.Cad.Assets;

public record AssetOperationResult(bool Succeeded, string? Error = null);
