/*
 * Exception for a command that cannot run; Method names the command and the message is shown to
 * the user.
 */
using System;

namespace Eltador.RendererHost;

public class CommandExecutionException : Exception
{
    public CommandExecutionException(string method, string message, Exception? innerException = null)
        : base(message, innerException)
    {
        Method = method;
    }

    public string Method { get; }
}
