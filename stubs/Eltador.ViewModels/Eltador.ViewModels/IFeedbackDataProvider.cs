// Stand-in for the maker's view-model library: what the feedback window fills its report from.
using Eltador.Feedback.Client;

namespace Eltador.ViewModels;

public interface IFeedbackDataProvider
{
    string DefaultFeedbackName { get; }
    string DefaultFeedbackEmail { get; }

    bool TryGetSerializedFeedbackSettingsData(out string serializedSettingsData);

    Task<FeedbackData> GetFeedbackDataAsync(string name, string email, string subject, string body, int rendererErrorCode);
}
