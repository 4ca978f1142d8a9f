// Stand-in for the maker's licensing UI: shows a window's content only while its licence session
// is active.
using Avalonia.Controls;
using Eltador.Gui.WindowManagement;
using Eltador.License.Services;

namespace Eltador.Views.Licensing;

public class ManualWindowLicense
{
    public void RegisterOrUpdateWindow(Window window, IProductSession? session)
    {
        if (window is EltadorStoredStateWindow storedStateWindow)
        {
            storedStateWindow.IsWindowContentLicensed = session?.State == ProductSessionState.Active;
        }
    }
}
