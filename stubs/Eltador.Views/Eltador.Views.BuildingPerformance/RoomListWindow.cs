// Stand-in for the maker's UI library (Windows): the room list window.
using Eltador.AvaloniaTheme;

namespace Eltador.Views.BuildingPerformance;

public class RoomListWindow : EltadorWindow;
