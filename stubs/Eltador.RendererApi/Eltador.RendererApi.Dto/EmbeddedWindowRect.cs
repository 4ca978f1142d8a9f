// Stand-in for the renderer API: the embedded renderer window's position and size in pixels.
namespace Eltador.RendererApi.Dto;

public readonly record struct EmbeddedWindowRect(int X, int Y, uint Width, uint Height);
