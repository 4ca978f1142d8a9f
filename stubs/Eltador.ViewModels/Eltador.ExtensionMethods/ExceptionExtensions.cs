// Stand-in for the maker's extension library: an exception's messages, inner ones included.
namespace Eltador.ExtensionMethods;

public static class ExceptionExtensions
{
    public static string GetFullMessage(this Exception exception)
    {
        var messages = new List<string>();
        for (var current = exception; current != null; current = current.InnerException)
        {
            messages.Add(current.Message);
        }

        return string.Join(" ---> ", messages);
    }
}
