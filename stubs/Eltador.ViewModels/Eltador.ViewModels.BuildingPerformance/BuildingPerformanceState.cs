// Stand-in for the maker's view-model library (Windows): whether building performance results are
// shown in the renderer.
namespace Eltador.ViewModels.BuildingPerformance;

public class BuildingPerformanceState : ObservableObject
{
    private bool _isVisualizationEnabled;

    public bool IsVisualizationEnabled
    {
        get => _isVisualizationEnabled;
        set => SetProperty(ref _isVisualizationEnabled, value);
    }
}
