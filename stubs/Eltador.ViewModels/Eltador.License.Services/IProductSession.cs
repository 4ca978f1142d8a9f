// Stand-in for the licence library: an open product session; disposing it ends the session.
using Eltador.Common;

namespace Eltador.License.Services;

public interface IProductSession : IAsyncDisposable
{
    ProductId ProductId { get; }
    ProductSessionState State { get; }
    LicenseError Error { get; }
}
