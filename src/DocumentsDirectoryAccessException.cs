/*
 * Signals that the user's profile or documents folders can't be resolved, created or written.
 */
using System;

namespace Eltador.RendererHost;

public class DocumentsDirectoryAccessException : Exception
{
    public DocumentsDirectoryAccessException(string message, Exception? innerException = null) : base(message,
        innerException)
    {
    }
}
