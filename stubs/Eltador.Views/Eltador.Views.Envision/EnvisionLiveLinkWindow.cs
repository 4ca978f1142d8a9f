// Stand-in for the maker's UI library: the live-link window, showing the state of the link to the
// companion program.
using Avalonia.Controls;
using Chaos.Envision.Services;
using Eltador.AvaloniaTheme;

namespace Eltador.Views.Envision;

public class EnvisionLiveLinkWindow : EltadorWindow
{
    private readonly IEnvisionIntegrationService _envisionIntegrationService;
    private readonly TextBlock _state = new() { Margin = new(16) };

    public EnvisionLiveLinkWindow(IEnvisionIntegrationService envisionIntegrationService)
    {
        _envisionIntegrationService = envisionIntegrationService;
        Title = "Envision Live Link";
        SizeToContent = SizeToContent.WidthAndHeight;
        Content = _state;
    }

    /// <summary>Starts the link; without the program installed the window says so.</summary>
    public Task StartAsync()
    {
        _state.Text = _envisionIntegrationService.IsEnvisionInstalled()
            ? "Live link started."
            : "Envision is not installed: no live link.";
        return Task.CompletedTask;
    }
}
