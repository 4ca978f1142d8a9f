using System;
using System.Diagnostics;
using System.Reflection;

namespace Eltador.RendererHost;

public class VersionReader : IVersionReader
{
	/// <summary>
	/// Get the build date from the assembly. Uses the culture of the
	/// user operating the application. The time is always in UTC.
	/// </summary>
	/// <returns>Build date from the assembly.</returns>
	public string ReadBuildDate()
	{
		DateTime buildTime = BuildTime;
		return $"{buildTime.ToShortDateString()} {buildTime:HH:mm} (UTC)";
	}

	public DateTime BuildTime
        {
        get
        {
        // Throws if the assembly has no BuildTimeAttribute; the null-forgiving operator only
        // silences the warning.
        return Assembly.GetExecutingAssembly().GetCustomAttribute<BuildTimeAttribute>()!.BuildTime;
        }
        }

        public Version ProductVersion
        {
        get
        { 
        return Assembly.GetExecutingAssembly().GetName().Version!;
        }
        }

        public string ReadProductVersion()
        {
        return ProductVersion.ToString();
        }

	/// <summary>
	/// Gets the version from the executable properties
	/// </summary>
	/// <returns>Version from the executable properties</returns>
	public string ReadTechnicalVersion()
	{
		// FileVersion is the numeric part; any suffix after the first space of ProductVersion is
		// appended.
		FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
		string versionString = versionInfo.FileVersion;

		int lastSpaceIndex = versionInfo.ProductVersion.IndexOf(' ');
		if (lastSpaceIndex >= 0)
		{
			versionString += versionInfo.ProductVersion.Substring(lastSpaceIndex);
		}

		return versionString;
	}
}
