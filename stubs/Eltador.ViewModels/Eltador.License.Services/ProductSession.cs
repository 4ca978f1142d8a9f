// Stand-in for the licence library: a product session the licensing service refused (no licence).
using Eltador.Common;

namespace Eltador.License.Services;

public sealed class ProductSession(ProductId productId, Action<ProductSession> onEnded) : IProductSession, ILicenseSession
{
    public ProductId ProductId { get; } = productId;
    public ProductSessionState State => ProductSessionState.Inactive;
    public LicenseError Error => LicenseError.Unconnected;
    public SessionLicense? License => null;

    public ValueTask DisposeAsync()
    {
        onEnded(this);
        return ValueTask.CompletedTask;
    }
}
