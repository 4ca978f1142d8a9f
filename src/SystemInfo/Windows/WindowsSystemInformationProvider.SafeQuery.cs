/*
 * Reads one WMI property as a nullable value type; any failure to read or convert it is logged at
 * Debug level and becomes null.
 */
#nullable enable

using System.Management;
using System.Runtime.Versioning;

namespace Eltador.RendererHost.SystemInfo.Windows;

public sealed partial class WindowsSystemInformationProvider
{
    /// <summary>
    /// A missing, null or differently typed property comes back as null.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private T? SafeQuery<T>(ManagementBaseObject queryObj, string property) where T : struct
    {
        try
        {
            // Convert.ChangeType converts between types, so a UInt32 value asked for as int comes
            // back converted; a value out of range or not convertible throws and is caught below.
            return queryObj[property] is { } value ? (T)Convert.ChangeType(value, typeof(T)) : null;
        }
        catch (Exception e)
        {
            _logger.LogException(e, $"Exception querying '{property}'", LogLevel.Debug);
            return null;
        }
    }
}
