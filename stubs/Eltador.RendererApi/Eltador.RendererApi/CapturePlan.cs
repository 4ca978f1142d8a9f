// Stand-in for the native renderer: what a capture writes, fixed from the renderer's settings when it starts.
namespace Eltador.RendererApi;

/// <param name="Files">Each image file with the layer it holds; the first is the main image.</param>
/// <param name="ObjectIdJsonFile">Where the object-id colour map goes, or null.</param>
internal sealed record CapturePlan(
    SceneSnapshot Scene,
    int Width,
    int Height,
    bool IsPanorama,
    bool IsStereo,
    IReadOnlyList<(string Path, SceneLayer Layer)> Files,
    string? ObjectIdJsonFile);
