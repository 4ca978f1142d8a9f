// Stand-in for the maker's view-model library (Windows): shows rooms in the renderer.
namespace Eltador.ViewModels.BuildingPerformance;

public interface IBuildingPerformanceRoomVisualizator;
