// Stand-in for the maker's localization: authentication texts (English).
namespace Eltador.Localization;

public static partial class Authentication
{
    public static string LoginRequired_Body_Text => "Login required";
    public static string LoginRequired_HyperLink_Text => "Login required hyper link";
    public static string LoginRequired_Title_Text => "Login required";
}
