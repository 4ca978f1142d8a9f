// Stand-in for the licence library: opens product sessions against the Chaos licensing service.
using Eltador.Common;

namespace Eltador.License.Services;

public interface IChaosSessionManager
{
    Task<IProductSession> BeginSessionAsync(ProductId productId, CancellationToken cancellationToken);

    /// <summary>The licence side of the product's open session, if one is open.</summary>
    bool TryGetLicenseSession(ProductId productId, out ILicenseSession? licenseSession);
}
