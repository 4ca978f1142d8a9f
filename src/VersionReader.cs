/*
 * Reads the build timestamp, product version and technical version from the executing assembly's
 * attribute, name and file version resource.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Version = System.Version;

namespace Eltador.RendererHost;

public class VersionReader : IVersionReader
{
    /// <inheritdoc />
    public string ReadBuildDate()
    {
        var time = BuildTime;
        // The time is labelled UTC but not converted. A build at 14:05 gives the culture's short
        // date, then "14:05 (UTC)".
        return $"{time.ToShortDateString()} {time:HH:mm} (UTC)";
    }

    /// <inheritdoc />
    public DateTime BuildTime => Assembly.GetExecutingAssembly().GetCustomAttribute<BuildTimeAttribute>().BuildTime;

    /// <inheritdoc />
    public Version ProductVersion => Assembly.GetExecutingAssembly().GetName().Version;

    /// <inheritdoc />
    public string ReadProductVersion() => ProductVersion.ToString();

    /// <inheritdoc />
    public string ReadTechnicalVersion()
    {
        var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        var version = fileVersion.FileVersion;
        var revisionTimeStartIndex = fileVersion.ProductVersion.IndexOf(' ');
        if (revisionTimeStartIndex >= 0) version += fileVersion.ProductVersion.Substring(revisionTimeStartIndex);

        return version;
    }
}
