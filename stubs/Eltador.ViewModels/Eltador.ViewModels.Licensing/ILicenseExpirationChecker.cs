// Stand-in for the maker's licensing view models: warns when an active licence is about to expire.
using Avalonia.Controls;
using Eltador.License.Services;

namespace Eltador.ViewModels.Licensing;

public interface ILicenseExpirationChecker
{
    void CheckLicenseExpiration(Window owner, IProductSession session);
}
