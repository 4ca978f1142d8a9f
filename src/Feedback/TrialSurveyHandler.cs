/*
 * Opens the trial feedback survey as a modal dialog over the main window, at most once per session
 * and only while the survey is due. The survey is due when the licence is a trial, no answer is
 * recorded, it has not been shown this session, the application is not exiting, and the suppress
 * date has been reached.
 */
using Eltador.License;
using Eltador.ViewModels;
using Eltador.Views.Feedback;

namespace Eltador.RendererHost.Feedback;

public sealed class TrialSurveyHandler
{
    private readonly Func<TrialSurveyWindow> _trialSurveyWindowFactory;
    private readonly ILicenseLogic _licenseLogic;
    private readonly IProjectSettings _projectSettings;
    private readonly IApplicationState _applicationState;
    private readonly ILogger _logger;

    public TrialSurveyHandler(Func<TrialSurveyWindow> trialSurveyWindowFactory, ILicenseLogic licenseLogic,
        IProjectSettings projectSettings, IApplicationState applicationState, ILogger logger)
    {
        _trialSurveyWindowFactory = trialSurveyWindowFactory;
        _licenseLogic = licenseLogic;
        _projectSettings = projectSettings;
        _applicationState = applicationState;
        _logger = logger;
    }

    public bool IsTrialSurveyPending => _licenseLogic.IsTrial && !_projectSettings.SurveyAnswered
        && !TrialSurveyWindow.ShownDuringThisSession && !_applicationState.HasExited
        && DateTime.UtcNow >= _projectSettings.SurveySuppressDate;

    /// <summary>
    /// Suppresses the feedback window from popping up too early in high-paced usage scenarios.
    /// </summary>
    public async Task ShowTrialSurveyWindowAsync()
    {
        try
        {
            if (IsTrialSurveyPending)
            {
                // The static flag is set before the window is created or awaited. A second call
                // arriving meanwhile therefore sees nothing pending, and an exception afterwards
                // still prevents another attempt this session.
                TrialSurveyWindow.ShownDuringThisSession = true;

                var survey = _trialSurveyWindowFactory();
                var mainWindow = EltadorRendererApp.Current?.MainWindow;

                // A hidden main window is shown first so the dialog has a visible owner.
                if (mainWindow is not null and { IsVisible: false })
                {
                    mainWindow.Show();
                }

                await survey.ShowDialog(mainWindow);
            }
        }
        catch (Exception e)
        {
            _logger.LogException(e);
        }
    }
}
