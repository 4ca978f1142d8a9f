// Stand-in for the maker's UI library: the account window, with the account and upload pages.
namespace Eltador.Views.Settings.Account;

public class AccountSettingsWindow() : TextWindow("Account")
{
    public string Page { get; private set; } = "Account";

    public void NavigateToAccount() => Page = "Account";

    public void NavigateToUploadManagement() => Page = "Uploads";
}
