// Stand-in for the native renderer: what a capture draws, taken from the renderer's state when the capture starts.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

/// <param name="Entities">The entities drawn, one box each, left to right.</param>
/// <param name="Highlighted">The entity drawn with a selection outline, if any.</param>
/// <param name="TransparentSky">Whether the colour image leaves the sky transparent (alpha mask applied).</param>
internal sealed record SceneSnapshot(
    TimeData Time,
    IReadOnlyList<(uint ModelId, uint InstanceId)> Entities,
    (uint ModelId, uint InstanceId)? Highlighted,
    bool TransparentSky);
