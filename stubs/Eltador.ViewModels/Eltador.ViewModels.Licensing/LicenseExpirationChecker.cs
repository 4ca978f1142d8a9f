// Stand-in for the maker's licence view models: warns when the session's licence has expired.
using Avalonia.Controls;
using Eltador.License;
using Eltador.License.Services;

namespace Eltador.ViewModels.Licensing;

public class LicenseExpirationChecker(ILogger logger) : ILicenseExpirationChecker
{
    public void CheckLicenseExpiration(Window owner, IProductSession session)
    {
        if (session.Error == LicenseError.Expired)
        {
            logger.LogWarning($"The licence of {session.ProductId} has expired.");
        }
    }
}
