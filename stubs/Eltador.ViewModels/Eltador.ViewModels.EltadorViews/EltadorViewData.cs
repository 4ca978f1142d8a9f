// Stand-in for the maker's view library: what the program stored inside the document for a view.
using Eltador.EltadorSettings;

namespace Eltador.ViewModels.EltadorViews;

public record EltadorViewData(LightPresetReference? LightPresetData);
