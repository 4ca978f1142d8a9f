// Stand-in for the feedback service's client: sends a feedback report with its log files.
using Eltador.Logging.Collection;

namespace Eltador.Feedback.Client;

public interface IFeedbackClient
{
    Task SendFeedbackAsync(FeedbackData feedbackData, IReadOnlyCollection<LogFileData> logFiles, CancellationToken cancellationToken = default);
}
