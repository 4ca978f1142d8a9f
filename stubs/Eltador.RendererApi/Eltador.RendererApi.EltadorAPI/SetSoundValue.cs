// Stand-in for the renderer API: sound console-variable names (the program passes nameof(member)).
namespace Eltador.RendererApi.EltadorAPI;

public enum SetSoundValue
{
    s_auralization,
}
