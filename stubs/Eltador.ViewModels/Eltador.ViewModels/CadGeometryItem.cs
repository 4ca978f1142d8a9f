// Stand-in for the maker's scene model: a piece of geometry exported from the CAD document.
using Eltador.SceneModel;

namespace Eltador.ViewModels;

public class CadGeometryItem : InteractiveSceneItem;
