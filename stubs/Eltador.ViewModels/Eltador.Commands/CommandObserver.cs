// Stand-in for the maker's command library: where every successful command run is announced.
namespace Eltador.Commands;

public static class CommandObserver
{
    /// <summary>Raised with the command and the name it reports (its type name unless overridden).</summary>
    public static event Action<object, string>? CommandExecuted;

    public static void OnCommandExecuted(object command, string? nameOverride = null) =>
        CommandExecuted?.Invoke(command, nameOverride ?? command.GetType().Name);
}
