// Stand-in for the maker's renderer-settings library: sends cameras to the renderer's camera API.
// While an aggregation context is open, moves are queued in it (their result is None) and sent, in
// order, by its UpdateCameraAsync. An orthographic camera is refused when the subclass forbids it.
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.Settings;

public abstract class RendererCameraSetterBase : IRendererCameraSetterBase
{
    private readonly Stack<CameraAggregationContext> _openContexts = new();

    protected virtual bool CanSetOrthographic => true;

    protected Task<SetCameraResult> SetAsync(IEltadorInstance eltador, CameraParams camera, CameraTransitionFlags transitionFlags)
    {
        if (camera.ActiveFields.HasFlag(CameraFlags.ProjectionType) &&
            camera.ProjectionType == ProjectionType.Orthographic &&
            !CanSetOrthographic)
        {
            return Task.FromResult(SetCameraResult.NotPossible);
        }

        lock (_openContexts)
        {
            if (_openContexts.TryPeek(out var context))
            {
                context.Add(camera, transitionFlags);
                return Task.FromResult(SetCameraResult.None);
            }
        }

        return Task.FromResult(Send(eltador, camera, transitionFlags));
    }

    protected ICameraAggregationContext OpenCameraAggregationContext(IEltadorInstance eltador)
    {
        lock (_openContexts)
        {
            var context = new CameraAggregationContext(this, eltador);
            _openContexts.Push(context);
            return context;
        }
    }

    private static SetCameraResult Send(IEltadorInstance eltador, CameraParams camera, CameraTransitionFlags transitionFlags)
    {
        using var scope = eltador.BeginApiScope();
        if (!scope.TryGetCameraApi(out var cameraApi))
        {
            return SetCameraResult.NotPossible;
        }

        return cameraApi.SetCamera(ref camera, transitionFlags) == EltadorResult.Ok
            ? SetCameraResult.Reached
            : SetCameraResult.NotPossible;
    }

    private sealed class CameraAggregationContext(RendererCameraSetterBase owner, IEltadorInstance eltador) : ICameraAggregationContext
    {
        private readonly List<(CameraParams Camera, CameraTransitionFlags Flags)> _moves = [];
        public void Add(CameraParams camera, CameraTransitionFlags flags)
        {
            lock (_moves)
            {
                _moves.Add((camera, flags));
            }
        }

        public Task<SetCameraResult> UpdateCameraAsync()
        {
            Close();
            (CameraParams Camera, CameraTransitionFlags Flags)[] moves;
            lock (_moves)
            {
                moves = [.. _moves];
                _moves.Clear();
            }

            var result = SetCameraResult.None;
            foreach (var (camera, flags) in moves)
            {
                result = Send(eltador, camera, flags);
            }

            return Task.FromResult(result);
        }

        public void Dispose() => Close();

        private void Close()
        {
            lock (owner._openContexts)
            {
                var kept = owner._openContexts.Where(c => c != this).Reverse().ToArray();
                owner._openContexts.Clear();
                foreach (var context in kept)
                {
                    owner._openContexts.Push(context);
                }
            }
        }
    }
}
