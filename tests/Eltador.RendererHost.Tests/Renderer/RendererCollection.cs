namespace Eltador.RendererHost.Tests.Renderer;

/// <summary>
/// Only one embedded renderer runs per process, so the tests that start one run one at a time.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class RendererCollection
{
    public const string Name = "Renderer";
}
