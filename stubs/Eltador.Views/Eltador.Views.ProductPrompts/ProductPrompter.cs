// Stand-in for the maker's UI library: product prompts shown at points of the renderer window's
// use; here each prompt is logged once.
namespace Eltador.Views.ProductPrompts;

public class ProductPrompter(ILogger logger)
{
    private readonly HashSet<string> _shown = [];

    public void ShowStartupPrompt() => Show("Startup");

    public void ShowVisualSettingsArchDesignCollection() => Show("VisualSettingsArchDesignCollection");

    public void ShowVideoEditorArchDesignCollection() => Show("VideoEditorArchDesignCollection");

    private void Show(string prompt)
    {
        if (_shown.Add(prompt))
        {
            logger.LogInformation($"Product prompt: {prompt}");
        }
    }
}
