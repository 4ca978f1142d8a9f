using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.VideoRecording;
using Eltador.ViewModels;
using Eltador.ViewModels.ViewManagement;
using Autofac;
using Avalonia.Controls;
using Avalonia.Threading;
using Eltador.Views.VideoRecording;
using System.Threading.Tasks;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.BasicTypes;

namespace Eltador.RendererHost.ApplicationState;

/// <summary>
/// Represents a class that defines a video editor mode.
/// </summary>
public sealed class VideoEditorModeState : BaseApplicationModeState
{
    /// <summary>
    /// The Eltador instance to observe.
    /// </summary>
    private readonly IEltadorInstance _instance;

    /// <summary>
    /// The Eltador settings data provider.
    /// </summary>
    private readonly ISettingsDataProvider _settingsProvider;

    /// <summary>
    /// The video editor to use.
    /// </summary>
    private readonly IVideoEditor _videoEditor;

    /// <summary>
    /// Video capture state manager.
    /// </summary>
    private readonly VideoCaptureState _videoCaptureState;

    /// <summary>
    /// View export manager, capable of handling image and video export
    /// </summary>
    private readonly IViewExportManager _viewExportManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoEditorModeState"/> class.
    /// </summary>
    /// <param name="instance">The Eltador instance to observe.</param>
    /// <param name="settingsProvider">The Eltador settings data provider.</param>
    /// <param name="videoEditor">The video editor to use.</param>
    /// <param name="rendererActiveDocumentObserver">Active document observer.</param>
    /// <param name="viewExportManager">View export manager, capable of handling image and video export.</param>
    /// <param name="videoCaptureState">Video capture state manager.</param>
    public VideoEditorModeState(
        IEltadorInstance instance,
        ISettingsDataProvider settingsProvider,
        IVideoEditor videoEditor,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        IViewExportManager viewExportManager,
        VideoCaptureState videoCaptureState)
        : base(rendererActiveDocumentObserver)
    {
        _instance = instance;
        // Registered weakly, so the running instance does not keep this mode state alive through
        // its stopped event.
        _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
        _settingsProvider = settingsProvider;
        _videoEditor = videoEditor;
        _viewExportManager = viewExportManager;
        // Any settings change re-raises availability, because the projection mode is read from
        // settings each time IsAvailable is evaluated; the lambda detaches the handler once this
        // object is collected.
        _settingsProvider.CurrentSettingsData.SettingChanged += WeakEventHandler.Build<SettingChangedEventArgs>(ObservableSettingsData_OnSettingChanged, this, h => _settingsProvider.CurrentSettingsData.SettingChanged -= h);
        // Availability also depends on export progress, so changes to that property notify
        // listeners too.
        PropertyChangedWeakEventManager.AddHandler(viewExportManager, OnAvailabilityChanged, this, nameof(IViewExportManager.IsExportInProgress));
        _videoCaptureState = videoCaptureState;
    }

    /// <inheritdoc/>
    public override GuiMode GuiMode => GuiMode.VideoEditor;

    /// <inheritdoc/>
    public override bool IsAvailable
        => base.IsAvailable
        && !_viewExportManager.IsExportInProgress
        && _settingsProvider.CurrentSettingsData.GetValue<Setting.ProjectionMode, ProjectionModes>() != ProjectionModes.Panorama;

    /// <inheritdoc/>
    protected override IEnumerable<(UserControl, RendererWindowHostPanelOrientation)> CreateModeSpecificPanels(ILifetimeScope modeLifetimeScope)
    {
        yield return (modeLifetimeScope.Resolve<VideoEditPanel>(), RendererWindowHostPanelOrientation.Left);
        yield return (modeLifetimeScope.Resolve<VideoTimelinePanel>(), RendererWindowHostPanelOrientation.Bottom);
    }

    /// <inheritdoc/>
    protected override Task<bool> OnTryEnableAsync()
    {
        // Showing the video path is the only enable step; any exception is turned into a false
        // result instead of being thrown.
        return Task.FromResult(InvokeSafely(() =>
        {
            _videoEditor.SetVideoPathVisibility(true);
        }));
    }

    /// <inheritdoc/>
    protected override async Task<bool> OnTryDisableAsync()
    {
        // Must run on the UI thread: the continuation after the await and the subscription to
        // capture state changes both expect UI-thread affinity.
        Dispatcher.UIThread.VerifyAccess();

        //video export might be in progress (after pressing export and going on with another task) - disable the video editor and make it unavailable afterwards - make sure export is done
        if (_videoCaptureState.IsExporting)
        {
            var tcs = new TaskCompletionSource();
            // The handler is subscribed before awaiting; a change to IsExporting fires it and
            // completes the wait.
            _videoCaptureState.PropertyChanged += OnStopVideoExport;
            await tcs.Task;

            // Ignores notifications while IsExporting is still true, so unrelated property changes
            // do not end the wait early.
            void OnStopVideoExport(object? sender, PropertyChangedEventArgs e)
            {
                if (_videoCaptureState.IsExporting)
                    return;

                // Unsubscribes before completing, so the handler runs to completion at most once
                // and does not stay attached.
                _videoCaptureState.PropertyChanged -= OnStopVideoExport;
                tcs.SetResult();
            }
        }

        // Leaves the keyframe first, then stops the preview, then hides the path, so editing and
        // playback end before the path disappears.
        return InvokeSafely(() =>
        {
            try
            {
                _videoEditor.LeaveEnteredKeyframe();
                _videoEditor.StopPreview();
                _videoEditor.SetVideoPathVisibility(false);
            }
            catch (Renderer.EltadorRendererException ex)
                when (ex.ErrorCode == RendererApi.EltadorResult.NoActiveDocument)
            {
                // nothing to do
            }
        });
    }

    /// <summary>
    /// Resetting on stop clears the mode state tied to the instance that is gone.
    /// </summary>
    private void EltadorInstance_OnStopped(object? sender, EventArgs e)
    {
        ResetState();
    }

    private void ObservableSettingsData_OnSettingChanged(object? sender, SettingChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(IsAvailable));
    }

    /// <summary>
    /// Any exception from the action becomes false, so callers get a boolean success result and
    /// never see the exception.
    /// </summary>
    private static bool InvokeSafely(Action action)
    {
        try
        {
            action();
        }
        catch
        {
            return false;
        }

        return true;
    }
}
