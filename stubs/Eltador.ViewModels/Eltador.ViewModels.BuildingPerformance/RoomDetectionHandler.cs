// Stand-in for the maker's view-model library (Windows): room detection.
namespace Eltador.ViewModels.BuildingPerformance;

public class RoomDetectionHandler;
