// Stand-in for the maker's licence library: a licence session of one product.
using Eltador.Common;

namespace Eltador.License.Services;

public interface IProductSession
{
    ProductId ProductId { get; }
    ProductSessionState State { get; }
    string? Error { get; }
}
