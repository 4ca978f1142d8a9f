// Stand-in for the maker's view-model library: the per-user settings of the program.
using System.ComponentModel;

namespace Eltador.ViewModels;

public interface IProjectSettings : INotifyPropertyChanged
{
    event EventHandler Saved;
    event EventHandler<ProjectSettingChangedEventArgs> SettingChanged;

    Eltador.License.WebProxySettings WebProxySettings { get; }
    bool IsDeveloper { get; set; }
    PluginEndpointType WebservicesEndpoint { get; set; }
    string VerasEndpoint { get; set; }
    bool UsageReportingActive { get; }
    bool IsAlphaUser { get; set; }
    string FeedbackName { get; set; }
    string FeedbackEmail { get; set; }
    bool ShowDocumentsWarning { get; set; }
    bool ShowFirstStepsWindow { get; set; }
    bool ShowLicenseExpirationWindow { get; set; }
    bool ShowCustomerSatisfactionSurvey { get; set; }
    bool SurveyAnswered { get; set; }
    DateTime SurveySuppressDate { get; set; }
    LogLevel LogLevel { get; set; }
    bool SuppressCriticalGraphicsDriverWarning { get; set; }
    bool PrioritizePreConfigDuringStartup { get; set; }
    bool LightPresetClosePromptEnabled { get; set; }
    IReadOnlySet<string> SkippedVersions { get; }

    string? GetLastUsedPath(string key);
    void SetLastUsedPath(string key, string path);
    void AddSkippedVersion(string version);
    void Save();
    void Load();
}
