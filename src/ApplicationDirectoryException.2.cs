/*
 * Reports that an application directory couldn't be created, keeping the failing path in
 * Directory.
 */
using System;

namespace Eltador.RendererHost;

public class ApplicationDirectoryException : Exception
{
    public ApplicationDirectoryException(string directory, string message, Exception innerException = null)
        : base(message, innerException)
    {
        Directory = directory;
    }

    public string Directory { get; }
}
