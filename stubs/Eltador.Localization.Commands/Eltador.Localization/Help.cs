// Stand-in for the maker's localization: help texts (English).
namespace Eltador.Localization;

public static partial class Help
{
    public static string FirstSteps_DoNotShowAgain_Text => "First steps do not show again";
}
