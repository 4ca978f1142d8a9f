namespace Eltador.RendererHost;

/// <summary>
/// The GPU query subprocess did not give a usable answer; the message says why.
/// </summary>
public class GpuQueryException(string reason) : Exception($"GPU query failed: {reason}.");
