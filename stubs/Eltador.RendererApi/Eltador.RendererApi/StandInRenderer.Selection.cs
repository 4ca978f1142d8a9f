// Stand-in for the native renderer: picking, annotations, bounding-box warnings, scene interaction and frame counting of a running renderer (part of StandInRenderer).
using Eltador.RendererApi.EltadorAPI;
using Eltador.RendererApi.Interactions;
using GlmSharp;

namespace Eltador.RendererApi;

internal sealed partial class StandInRenderer
{
    private readonly CallbackList<EntitySelectionStatusChangeCallback> _entitySelectionCallbacks = new();
    private readonly CallbackList<Action<uint, uint>> _contextMenuCallbacks = new();
    private readonly CallbackList<Action<int, SelectionStatusChange>> _annotationCallbacks = new();
    private readonly HashSet<RendererNavigationMethod> _blockedNavigationMethods = [];

    /// <summary>
    /// The entities the renderer has seen picked, in order; the captures draw them.
    /// </summary>
    private readonly List<(uint ModelId, uint InstanceId)> _knownEntities = [];
    private (uint ModelId, uint InstanceId)? _selectedEntity;
    private bool _areSelectionEffectsActive = true;
    private bool _isSelectionModeEnabled;
    private bool _isInSceneInteractionMode;
    private BoundingBoxFlags _boundingBoxFlags;
    private BoundingBoxCallbackProc? _boundingBoxCallback;
    private nint _boundingBoxUserData;

    public EltadorResult GetSelectionModeEnabled(out bool enabled)
    {
        lock (_lock)
        {
            enabled = _isSelectionModeEnabled;
            return _isAlive ? EltadorResult.Ok : EltadorResult.NotRunning;
        }
    }

    public EltadorResult SetSelectionModeEnabled(bool enabled) =>
        Update(() => _isSelectionModeEnabled = enabled, $"selection mode {enabled}");

    public EltadorResult DeactivateAllSelectionEffects() =>
        Update(() => _areSelectionEffectsActive = false, "selection effects off");

    public EltadorResult RegisterEntitySelectionStatusChangeCallback(EntitySelectionStatusChangeCallback callback, ref IDisposable? subscription) =>
        Register(_entitySelectionCallbacks, callback, ref subscription);

    public EltadorResult RegisterContextMenuOpenCallback(Action<uint, uint> callback, ref IDisposable? subscription) =>
        Register(_contextMenuCallbacks, callback, ref subscription);

    public EltadorResult RegisterAnnotationSelectionChangedCallback(Action<int, SelectionStatusChange> callback, ref IDisposable? subscription) =>
        Register(_annotationCallbacks, callback, ref subscription);

    public EltadorResult RegisterBoundingBoxCallback(BoundingBoxFlags flags, BoundingBoxCallbackProc? callback, nint userData) =>
        Update(() =>
        {
            _boundingBoxFlags = callback is null ? BoundingBoxFlags.None : flags;
            _boundingBoxCallback = callback;
            _boundingBoxUserData = userData;
        }, $"bounding-box callback for {flags}");

    public EltadorResult EnterSceneInteractionMode() => Update(() => _isInSceneInteractionMode = true, "scene interaction mode on");

    public EltadorResult LeaveSceneInteractionMode() => Update(() => _isInSceneInteractionMode = false, "scene interaction mode off");

    public EltadorResult SetNavigationMethodAvailability(RendererNavigationMethod method, bool isAvailable) =>
        Update(() =>
        {
            if (isAvailable)
            {
                _blockedNavigationMethods.Remove(method);
            }
            else
            {
                _blockedNavigationMethods.Add(method);
            }
        }, $"navigation by {method} {(isAvailable ? "allowed" : "blocked")}");

    /// <summary>
    /// The stand-in draws a frame the moment it is asked for one, so there is nothing to wait for.
    /// </summary>
    public EltadorResult WaitForNumFramesRendered(int numFrames) =>
        numFrames < 0 ? EltadorResult.InvalidArgument : _isAlive ? EltadorResult.Ok : EltadorResult.NotRunning;

    /// <summary>
    /// What a mouse pick in the viewport does: remembers the entity, moves the highlight and calls
    /// the selection callbacks.
    /// </summary>
    public EltadorResult SimulateEntitySelection(uint modelId, uint instanceId, SelectionStatusChange statusChange, vec3 worldspacePosition)
    {
        EltadorResult result = Update(() =>
        {
            if (!_knownEntities.Contains((modelId, instanceId)))
            {
                _knownEntities.Add((modelId, instanceId));
            }

            switch (statusChange)
            {
                case SelectionStatusChange.Selected:
                    _selectedEntity = (modelId, instanceId);
                    _areSelectionEffectsActive = true;
                    break;
                case SelectionStatusChange.Deselected when _selectedEntity == (modelId, instanceId):
                    _selectedEntity = null;
                    break;
            }
        }, $"entity {modelId}.{instanceId} {statusChange}");
        if (result != EltadorResult.Ok)
        {
            return result;
        }

        foreach (EntitySelectionStatusChangeCallback callback in _entitySelectionCallbacks.Snapshot())
        {
            Post(() =>
            {
                vec3 position = worldspacePosition;
                callback(modelId, instanceId, EntitySelectionTargetType.Geometry, statusChange, ref position);
            });
        }

        return EltadorResult.Ok;
    }

    public EltadorResult SimulateAnnotationSelection(int annotationId, SelectionStatusChange statusChange) =>
        Raise(_annotationCallbacks, callback => callback(annotationId, statusChange), $"annotation {annotationId} {statusChange}");

    /// <summary>
    /// A right click: the callbacks get the entity, or uint.MaxValue as model id when none is under
    /// the cursor.
    /// </summary>
    public EltadorResult SimulateContextMenuRequest(uint modelId, uint instanceId) =>
        Raise(_contextMenuCallbacks, callback => callback(modelId, instanceId), $"context menu at {modelId}.{instanceId}");

    /// <summary>
    /// Calls the bounding-box callback if it was registered for <paramref name="eventFlag"/>.
    /// </summary>
    public EltadorResult SimulateBoundingBoxWarning(BoundingBoxFlags eventFlag, vec3 center, vec3 size)
    {
        BoundingBoxCallbackProc? callback;
        nint userData;
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            callback = (_boundingBoxFlags & eventFlag) != 0 ? _boundingBoxCallback : null;
            userData = _boundingBoxUserData;
        }

        Log(RendererLogLevel.Warning, $"Scene bounding box: {eventFlag}");
        if (callback is not null)
        {
            Post(() => callback(eventFlag, center.x, center.y, center.z, size.x, size.y, size.z, userData));
        }

        return EltadorResult.Ok;
    }

    /// <summary>
    /// Adds <paramref name="callback"/>; a subscription already in <paramref name="subscription"/>
    /// is disposed first.
    /// </summary>
    private EltadorResult Register<T>(CallbackList<T> callbacks, T callback, ref IDisposable? subscription) where T : Delegate
    {
        if (callback is null)
        {
            return EltadorResult.InvalidArgument;
        }

        if (!_isAlive)
        {
            return EltadorResult.NotRunning;
        }

        subscription?.Dispose();
        subscription = callbacks.Add(callback);
        return EltadorResult.Ok;
    }

    private EltadorResult Raise<T>(CallbackList<T> callbacks, Action<T> invoke, string description) where T : Delegate
    {
        if (!_isAlive)
        {
            return EltadorResult.NotRunning;
        }

        Log(RendererLogLevel.Debug, description);
        foreach (T callback in callbacks.Snapshot())
        {
            Post(() => invoke(callback));
        }

        return EltadorResult.Ok;
    }
}
