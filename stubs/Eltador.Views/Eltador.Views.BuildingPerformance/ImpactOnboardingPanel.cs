// Stand-in for the maker's UI library (Windows): the building performance onboarding panel.
using Avalonia.Controls;

namespace Eltador.Views.BuildingPerformance;

public class ImpactOnboardingPanel : UserControl;
