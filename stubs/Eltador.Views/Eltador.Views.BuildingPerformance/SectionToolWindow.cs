// Stand-in for the maker's UI library (Windows): the section tool over the renderer.
using Eltador.Views;

namespace Eltador.Views.BuildingPerformance;

public class SectionToolWindow : FloatingOverlayWindow;
