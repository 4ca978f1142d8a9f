// Stand-in for the maker's scene model: the world a scene holds and whether the renderer shows it.
using System.Collections.Immutable;
using Eltador.Cad.FlatWorld;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.ViewModels;

public partial class Scene : IDisposable
{
    /// <summary>The scene whose world each renderer instance shows.</summary>
    private static readonly Dictionary<IEltadorInstance, Scene> ShownScenes = [];

    /// <summary>A snapshot of what the CAD side had exported into a scene.</summary>
    public interface ICadWorldState;

    private sealed record CadWorldState(Task World, ImmutableArray<vec4> SectionPlanes) : ICadWorldState;

    /// <summary>The renderer the scene is shown in; none for a scene only read from.</summary>
    protected IEltadorInstance? Instance { get; init; }

    /// <summary>The loading of the scene's world.</summary>
    protected Task World { get; init; } = Task.CompletedTask;

    public ImmutableArray<vec4> SectionPlanes { get; set; } = [];

    public ICadWorldState GetCadWorldState() => new CadWorldState(World, SectionPlanes);

    /// <summary>The renderer shows another scene's world.</summary>
    public bool IsRendererStale
    {
        get
        {
            lock (ShownScenes)
            {
                return Instance is not null && ShownScenes.TryGetValue(Instance, out var shown) && shown != this;
            }
        }
    }

    /// <summary>Brings the renderer to this scene's world once it has loaded.</summary>
    public Task RendererDeltaUpdateAsync(IProgress<double>? reportProgress = null)
    {
        var instance = Instance ?? throw new InvalidOperationException("The scene has no renderer.");
        return RunRendererUpdate(this, instance, async () =>
        {
            reportProgress?.Report(0);
            await World;
            lock (ShownScenes)
            {
                ShownScenes[instance] = this;
            }

            reportProgress?.Report(1);
            return new UpdateResult();
        });
    }

    public void Dispose()
    {
        lock (ShownScenes)
        {
            if (Instance is not null && ShownScenes.GetValueOrDefault(Instance) == this)
            {
                ShownScenes.Remove(Instance);
            }
        }

        if (World is Task<IFlatWorldHandle> { IsCompletedSuccessfully: true } world)
        {
            world.Result.Dispose();
        }

        GC.SuppressFinalize(this);
    }
}
