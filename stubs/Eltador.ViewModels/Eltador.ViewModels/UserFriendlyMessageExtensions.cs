// Stand-in for the maker's view-model library: the message an exception carries for the user.
namespace Eltador.ViewModels;

public static class UserFriendlyMessageExtensions
{
    /// <summary>The key under which Exception.Data holds a message meant for the user.</summary>
    public const string DataKey = "UserFriendlyMessage";

    /// <summary>The first user message found along the exception and its inner exceptions, or null.</summary>
    public static string? GetUserFriendlyMessage(this Exception exception)
    {
        for (var current = exception; current != null; current = current.InnerException)
        {
            if (current.Data[DataKey] is string message)
            {
                return message;
            }
        }

        return null;
    }
}
