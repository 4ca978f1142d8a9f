/*
 * Parses a macOS .ips crash report into the app name, the version and an optional coalition. The
 * first line is a JSON metadata object, and the remaining lines form one JSON crash body. Any
 * failure is logged and returned as false, so callers can skip unreadable reports.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using Eltador.FileSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.RendererHost.LogCollection.Mac;

[SupportedOSPlatform("macos")]
public class MacCrashReportParser
{
    private readonly IFileSystemProvider _fileSystem;
    private readonly ILogger _logger;

    public MacCrashReportParser(IFileSystemProvider fileSystem, ILogger logger)
    {
        _fileSystem = fileSystem;
        _logger = logger;
    }

    public bool TryParseIpsReport(string reportPath, [NotNullWhen(true)] out CrashReportParsedData? parsedReportData)
    {
        try
        {
            var reportParts = _fileSystem.ReadAllLines(reportPath);
            var metadata = JObject.Parse(reportParts[0]);
            // Lines are joined without separators, which keeps the JSON valid because line breaks
            // between JSON tokens are only whitespace.
            var crashReport = string.Join("", reportParts.Skip(1));

            JObject crashData;
            try
            {
                crashData = JObject.Parse(crashReport);
            }
            catch (JsonReaderException)
            {
                // Retries with everything after the last closing brace cut off, so trailing
                // non-JSON text after the body does not fail the report. A body that is still
                // invalid falls to the outer catch.
                crashData = JObject.Parse(crashReport.Substring(0, crashReport.LastIndexOf('}') + 1));
            }

            ApplicationCoalition? coalition = null;
            // A coalition is built only when coalitionID is present, and its name may still be
            // null.
            if (crashData["coalitionID"]?.Value<int>() is {} coalitionId)
            {
                coalition = new(coalitionId, crashData["coalitionName"]?.Value<string>());
            }

            parsedReportData = new(metadata["app_name"]?.Value<string>(), metadata["app_version"]?.Value<string>(), coalition);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Error while parsing the following crash report file: " + reportPath, LogLevel.Error);
            parsedReportData = null;
            return false;
        }
    }

    public record CrashReportParsedData(string AppName, string AppVersion, ApplicationCoalition Coalition);

    public record ApplicationCoalition(int CoalitionId, string CoalitionName);
}
