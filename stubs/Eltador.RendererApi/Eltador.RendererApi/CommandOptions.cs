// Stand-in for the renderer API: options of the console commands handed to the renderer.
namespace Eltador.RendererApi;

public static class CommandOptions
{
    /// <summary>A console command the renderer runs before its first frame.</summary>
    public sealed record EltadorInitCommandOptions(string Command);
}
