// Stand-in for the maker's localization: upload management texts (English).
namespace Eltador.Localization;

public static partial class UploadManagement
{
    public static string Migration_Progress_Title => "Moving uploads to the account";
}
