// Stand-in for the maker's localization: commands texts (English).
namespace Eltador.Localization;

public static partial class Commands
{
    public static string Notifications_HelpText => "Notifications ({0} unread)";
    public static string Notifications_ServiceError => "The notification service could not be reached.";
    public static string Notifications_Title => "Notifications";
}
