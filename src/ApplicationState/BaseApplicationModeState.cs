/*
 * Manages the shared lifecycle of an application mode. TrySetEnabledAsync checks availability, a
 * cancellable PreviewModeDisable event and the subclass enable/disable hooks, and only then
 * changes IsEnabled. Panels and overlays come from subclass factories through lazy iterators, and
 * each call first discards what the previous call produced. Panels are held only through weak GC
 * handles. Save prompts and key input go to the first live panel that implements the matching
 * interface. Turning IsEnabled off, through a disable or through ResetState, closes the overlays
 * and frees the panel handles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Autofac;
using Avalonia.Controls;
using Avalonia.Input;
using Eltador.AvaloniaTheme;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.ViewModels;
using Eltador.Views;

namespace Eltador.RendererHost.ApplicationState;

public abstract class BaseApplicationModeState : ObservableObject, IApplicationModeState, IPromptSave
{
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    /// <summary>
    /// Weak handles: once a panel has been collected its Target is null, and GetPanel skips it
    /// through OfType. Each handle must be freed, which ClearPanels does.
    /// </summary>
    private readonly List<(GCHandle Handle, RendererWindowHostPanelOrientation Orientation)> _panels = new();
    private readonly List<FloatingOverlayWindow> _overlays = new();
    private bool _isEnabled;

    protected BaseApplicationModeState(IRendererActiveDocumentObserver rendererActiveDocumentObserver)
    {
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        // A weak subscription keeps the observer from holding this mode alive; changes on the
        // observer are re-raised as IsAvailable notifications.
        PropertyChangedWeakEventManager.AddHandler(_rendererActiveDocumentObserver, OnAvailabilityChanged, this, []);
    }

    public event EventHandler<CancelEventArgs>? PreviewModeDisable;

    public abstract GuiMode GuiMode { get; }

    /// <summary>
    /// Requires an active source that is accessible and supports embedded data. IsSourceAccessible
    /// is nullable, so null counts as not accessible.
    /// </summary>
    public virtual bool IsAvailable =>
        _rendererActiveDocumentObserver.Source != null &&
        _rendererActiveDocumentObserver.IsSourceAccessible == true &&
        (_rendererActiveDocumentObserver.Source?.SupportsEmbeddedData ?? false);

    public bool SavePromptRequired
    {
        get
        {
            if (GetPanel<IPromptSave>() is { } panel)
                return panel.SavePromptRequired;
            return false;
        }
    }

    public async Task<bool> TrySetEnabledAsync(bool enabled)
    {
        // Already being in the requested state counts as success, without running the hooks or the
        // preview event.
        if (IsEnabled == enabled)
            return true;

        if (enabled && !IsAvailable)
            return false;

        // CheckCanModeBeDisabled returns true when a PreviewModeDisable handler set Cancel, so
        // true here means the disable is refused.
        if (!enabled && CheckCanModeBeDisabled())
            return false;

        // IsEnabled changes only after the hook succeeds, so a false result leaves the mode
        // exactly as it was.
        if (!await (enabled ? OnTryEnableAsync() : OnTryDisableAsync()))
            return false;

        IsEnabled = enabled;
        return true;
    }

    public IEnumerable<FloatingOverlayWindow> CreateOverlays(
        ILifetimeScope modeLifetimeScope,
        IRendererWindow renderer)
    {
        // This is an iterator, so nothing runs until the caller enumerates, including closing the
        // previous overlays. If enumeration stops early, only the overlays already yielded are
        // tracked.
        CloseOverlays();
        foreach (FloatingOverlayWindow overlay in CreateModeSpecificOverLays(modeLifetimeScope, renderer))
        {
            _overlays.Add(overlay);
            yield return overlay;
        }
    }

    protected virtual IEnumerable<FloatingOverlayWindow> CreateModeSpecificOverLays(ILifetimeScope modeLifetimeScope, IRendererWindow renderer)
    {
        return Array.Empty<FloatingOverlayWindow>();
    }

    private void CloseOverlays()
    {
        foreach (FloatingOverlayWindow overlay in _overlays)
            overlay.ForceClose();
        _overlays.Clear();
    }

    public IEnumerable<(UserControl panel, RendererWindowHostPanelOrientation orientation)> CreatePanels(
        ILifetimeScope modeLifetimeScope)
    {
        ClearPanels();

        foreach ((UserControl panel, RendererWindowHostPanelOrientation orientation) in CreateModeSpecificPanels(
                     modeLifetimeScope))
        {
            // The panel is tracked before it is yielded, so GetPanel can already find it while the
            // caller is still enumerating.
            _panels.Add((GCHandle.Alloc(panel, GCHandleType.Weak), orientation));
            yield return (panel, orientation);
        }
    }

    private void ClearPanels()
    {
        foreach ((GCHandle handle, _) in _panels)
            handle.Free();
        _panels.Clear();
    }

    public bool TryHandleInput(PhysicalKey key)
    {
        // Only the first live panel implementing IKeyInput sees the key; with no such panel the
        // key is reported as unhandled.
        return GetPanel<IKeyInput>()?.TryHandleInput(key) ?? false;
    }

    public async Task<DialogResult> PromptForUnsavedChangesAsync(bool cancellable)
    {
        // Only the first IPromptSave panel is asked, and only when it reports pending changes. Any
        // exception from its prompt becomes Fail, and every other case returns None.
        if (GetPanel<IPromptSave>() is { SavePromptRequired: true } panel)
        {
            try
            {
                return await panel.PromptForUnsavedChangesAsync(cancellable);
            }
            catch
            {
                return DialogResult.Fail;
            }
        }

        return DialogResult.None;
    }

    protected abstract IEnumerable<(UserControl Panel, RendererWindowHostPanelOrientation Orientation)> CreateModeSpecificPanels(
        ILifetimeScope modeLifetimeScope);

    public virtual void RegisterModeServices(ContainerBuilder builder)
    {
    }

    protected bool IsEnabled
    {
        get => _isEnabled;
        private set
        {
            // A false value always tears down overlays and panels, even when the mode is already
            // disabled. A true value creates nothing, because panels come only from CreatePanels
            // and CreateOverlays.
            if (!value)
            {
                CloseOverlays();
                ClearPanels();
            }

            _isEnabled = value;
        }
    }

    protected void ResetState()
    {
        IsEnabled = false;
    }

    protected virtual Task<bool> OnTryEnableAsync()
    {
        return Task.FromResult(true);
    }

    protected virtual Task<bool> OnTryDisableAsync()
    {
        return Task.FromResult(true);
    }

    protected T? GetPanel<T>()
    {
        // Returns the first live panel of type T in creation order, or default when there is none.
        return _panels.Select(entry => entry.Handle.Target).OfType<T>().FirstOrDefault();
    }

    protected void OnAvailabilityChanged(object? sender, PropertyChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(IsAvailable));
    }

    private bool CheckCanModeBeDisabled()
    {
        var cancelEventArgs = new CancelEventArgs();
        PreviewModeDisable?.Invoke(this, cancelEventArgs);

        if (cancelEventArgs.Cancel)
            return true;

        return false;
    }
}
