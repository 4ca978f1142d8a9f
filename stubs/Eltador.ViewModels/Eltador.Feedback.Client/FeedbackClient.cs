// Stand-in for the feedback service's client: a report is written to the feedback service's folder
// (its endpoint, a folder of the local cloud folder) as JSON, with copies of its log files.
using System.Text.Json;
using Eltador.License;
using Eltador.Logging.Collection;

namespace Eltador.Feedback.Client;

public class FeedbackClient(IWebServiceEndpoint endpoint) : IFeedbackClient
{
    public async Task SendFeedbackAsync(FeedbackData feedbackData, IReadOnlyCollection<LogFileData> logFiles, CancellationToken cancellationToken = default)
    {
        var folder = Directory.CreateDirectory(Path.Combine(endpoint.BaseUri.LocalPath, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff"))).FullName;
        await File.WriteAllTextAsync(Path.Combine(folder, "feedback.json"), JsonSerializer.Serialize(feedbackData), cancellationToken);
        foreach (var logFile in logFiles.Where(f => f.File.Exists))
        {
            File.Copy(logFile.File.FullName, Path.Combine(folder, logFile.File.Name), overwrite: true);
        }
    }
}
