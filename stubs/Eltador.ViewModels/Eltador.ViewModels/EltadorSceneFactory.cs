// Stand-in for the maker's scene model: makes scenes of a world being loaded.
using Eltador.Cad.Documents;
using Eltador.RendererApi;

namespace Eltador.ViewModels;

public class EltadorSceneFactory(Func<IEltadorInstance, Task, ICadDocument, EltadorScene> createScene)
{
    public EltadorScene Create(IEltadorInstance instance, Task world, ICadDocument document) => createScene(instance, world, document);
}
