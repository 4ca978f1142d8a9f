// Stand-in for the maker's licence library: begins licence sessions of products.
using Eltador.Common;

namespace Eltador.License.Services;

public interface IChaosSessionManager
{
    Task<IProductSession> BeginSessionAsync(ProductId productId, CancellationToken cancellationToken);
}
