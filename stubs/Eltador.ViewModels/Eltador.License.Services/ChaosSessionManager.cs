// Stand-in for the licence library: the licensing service refuses every session, so each session
// it opens holds no licence; it stays the product's licence session until it is disposed.
using System.Collections.Concurrent;
using Eltador.Common;

namespace Eltador.License.Services;

public class ChaosSessionManager : IChaosSessionManager
{
    private readonly ConcurrentDictionary<ProductId, ProductSession> _sessions = new();

    public Task<IProductSession> BeginSessionAsync(ProductId productId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var session = new ProductSession(productId, ended => _sessions.TryRemove(new(ended.ProductId, ended)));
        _sessions[productId] = session;
        return Task.FromResult<IProductSession>(session);
    }

    public bool TryGetLicenseSession(ProductId productId, out ILicenseSession? licenseSession)
    {
        licenseSession = _sessions.GetValueOrDefault(productId);
        return licenseSession is not null;
    }
}
