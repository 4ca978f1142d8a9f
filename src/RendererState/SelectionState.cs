/*
 * Keeps the renderer's latest selection and hover events and republishes them as .NET events. On
 * each start it registers callbacks with the selection API for entities and the annotation API for
 * annotations; on stop it disposes and clears both handles. Each callback builds event args,
 * stores them as the last hover or last selection event, then raises SelectionChanged and a
 * type-specific event. SelectedInstance, HoveredInstance, SelectedAnnotation and HoveredAnnotation
 * are derived from the stored events, and exceptions in a callback are logged instead of leaving
 * it.
 */
using System;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewModels.Renderer;

namespace Eltador.RendererHost.RendererState;

public sealed class SelectionState : ObservableObject, ISelectionState
{
    public event EventHandler<SelectionEventArgs>? SelectionChanged;
    public event EventHandler<AnnotationSelectionEventArgs>? AnnotationSelectionChanged;
    public event EventHandler<EntitySelectionEventArgs>? GeometrySelectionChanged;

    private readonly ILogger _logger;
    private IDisposable? _entitySubscription;
    private IDisposable? _annotationSubscription;

    /// <summary>
    /// Holds both Selected and Deselected events, so after a deselect the derived selected values
    /// become null.
    /// </summary>
    private SelectionEventArgs? _lastSelectionEvent;
    public SelectionEventArgs? LastSelectionEvent
    {
        get => _lastSelectionEvent;
        private set
        {
            // The derived values read this event, so both raise notifications whenever it changes.
            if (SetProperty(ref _lastSelectionEvent, value))
            {
                RaisePropertyChanged(nameof(SelectedInstance));
                RaisePropertyChanged(nameof(SelectedAnnotation));
            }
        }
    }

    private SelectionEventArgs? _lastHoverEvent;
    public SelectionEventArgs? LastHoverEvent
    {
        get => _lastHoverEvent;
        private set
        {
            if (SetProperty(ref _lastHoverEvent, value))
            {
                RaisePropertyChanged(nameof(HoveredInstance));
                RaisePropertyChanged(nameof(HoveredAnnotation));
            }
        }
    }

    public RendererInstanceId? SelectedInstance => GetEntityInState(LastSelectionEvent, SelectionStatusChange.Selected);
    public RendererInstanceId? HoveredInstance => GetEntityInState(LastHoverEvent, SelectionStatusChange.Hovered);

    /// <summary>
    /// Returns the instance only for an entity event whose status matches; a Deselected entity
    /// event stored as last selection gives null.
    /// </summary>
    private static RendererInstanceId? GetEntityInState(SelectionEventArgs? e, SelectionStatusChange status)
    {
        return e is EntitySelectionEventArgs ese &&
               e.StatusChange == status &&
               ese.SelectedInstance != null
                ? ese.SelectedInstance
                : null;
    }

    public int? SelectedAnnotation => GetAnnotationInState(LastSelectionEvent, SelectionStatusChange.Selected);
    public int? HoveredAnnotation => GetAnnotationInState(LastHoverEvent, SelectionStatusChange.Hovered);

    private static int? GetAnnotationInState(SelectionEventArgs? e, SelectionStatusChange status)
    {
        // An annotation id of 0 counts as none and gives null.
        return e is AnnotationSelectionEventArgs ase && e.StatusChange == status && ase.AnnotationId != 0
            ? ase.AnnotationId
            : null;
    }

    public SelectionState(IEltadorInstance instance, ILogger logger)
    {
        instance.EltadorStarted += OnEltadorStarted;
        instance.EltadorStopped += OnEltadorStopped;
        _logger = logger;

        // Only a debug note: nothing is registered here when the instance is already running,
        // because registration happens only in OnEltadorStarted.
        if (instance.IsRunning)
        {
            _logger.LogDebug("We can't query for the current selection, so we need to be around at startup to register our listener.");
        }
    }

    private void OnEltadorStarted(object? sender, EventArgs e)
    {
        using IEltadorApiScope scope = ((IEltadorInstance)sender!).BeginApiScope();
        if (scope.TryGetSelectionApi(out IEltadorSelectionApi selectionApi))
        {
            selectionApi.RegisterEntitySelectionStatusChangeCallback(OnEntitySelectionStatusChanged, ref _entitySubscription);
        }

        if (scope.TryGetAnnotationApi(out IEltadorAnnotationApi annotationApi))
        {
            annotationApi.RegisterAnnotationSelectionChangedCallback(OnAnnotationSelectionStatusChanged, ref _annotationSubscription);
        }
    }

    private void OnEltadorStopped(object? sender, EventArgs e)
    {
        _entitySubscription?.Dispose();
        _entitySubscription = null;
        _annotationSubscription?.Dispose();
        _annotationSubscription = null;
    }

    private void OnEntitySelectionStatusChanged(uint modelId, uint instanceId, EntitySelectionTargetType selectionTargetType, SelectionStatusChange statusChange, ref GlmSharp.vec3 worldspacePosition)
    {
        try
        {
            var args = new EntitySelectionEventArgs(modelId, instanceId, selectionTargetType, statusChange, worldspacePosition);
            StoreEvent(args);
            SelectionChanged?.Invoke(this, args);
            // Geometry is the only target type handled; any other type throws after the event has
            // been stored and SelectionChanged raised, and the exception is caught and logged
            // below.
            switch (selectionTargetType)
            {
                case EntitySelectionTargetType.Geometry:
                    GeometrySelectionChanged?.Invoke(this, args);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(selectionTargetType), selectionTargetType, null);
            }
        }
        catch (Exception ex)
        {
            // Catching here keeps exceptions, including those thrown by subscribers, from leaving
            // the callback.
            _logger.LogException(ex, "Error while handling entity selection status change", LogLevel.Error);
        }
    }

    private void OnAnnotationSelectionStatusChanged(int annotationId, SelectionStatusChange statusChange)
    {
        try
        {
            var args = new AnnotationSelectionEventArgs(annotationId, statusChange);
            StoreEvent(args);
            SelectionChanged?.Invoke(this, args);
            AnnotationSelectionChanged?.Invoke(this, args);
        }
        catch (Exception e)
        {
            // Same containment as for entities: a failing subscriber or status only produces a log
            // entry.
            _logger.LogException(e, "Error while handling annotation selection status change", LogLevel.Error);
        }
    }

    /// <summary>
    /// Hovered goes to the hover slot, Selected and Deselected to the selection slot; any other
    /// status throws before any event is raised.
    /// </summary>
    private void StoreEvent(SelectionEventArgs e)
    {
        switch (e.StatusChange)
        {
            case SelectionStatusChange.Hovered:
                LastHoverEvent = e;
                break;
            case SelectionStatusChange.Selected:
            case SelectionStatusChange.Deselected:
                LastSelectionEvent = e;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(e), e.StatusChange, null);
        }
    }
}
