/*
 * Exception for a failed application folder creation that keeps the folder path in Directory.
 */
using System;

namespace Eltador.RendererHost;

public class ApplicationDirectoryException : Exception
{
    public ApplicationDirectoryException(string directory, string message, Exception? innerException = null)
        : base(message, innerException)
    {
        Directory = directory;
    }

    public string Directory { get; }
}
