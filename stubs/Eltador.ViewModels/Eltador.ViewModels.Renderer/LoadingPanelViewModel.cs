// Stand-in for the maker's renderer view models: what the loading panel shows.
using System.Reflection;

namespace Eltador.ViewModels.Renderer;

public class LoadingPanelViewModel
{
    public string? BackgroundImage { get; init; }
    public string? LogoImage { get; init; }
    public string Version { get; init; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "";
    public bool IsVersionVisible { get; init; } = true;
}
