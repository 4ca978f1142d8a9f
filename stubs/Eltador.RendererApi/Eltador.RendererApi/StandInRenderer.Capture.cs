// Stand-in for the native renderer: screenshot and panorama capture of a running renderer, writing real image files (part of StandInRenderer).
using System.Globalization;
using System.Text.RegularExpressions;
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

internal sealed partial class StandInRenderer
{
    private const int CapturePasses = 8;
    private static readonly (int Width, int Height) s_defaultCaptureSize = (1280, 720);
    private static readonly SceneLayer[] s_sideLayers =
        [SceneLayer.AlphaMask, SceneLayer.Depth, SceneLayer.ObjectId, SceneLayer.MaterialId, SceneLayer.ScreenOverlay];

    private static readonly TimeSpan s_capturePassTime = TimeSpan.FromMilliseconds(25);

    private CaptureJob? _capture;
    private bool _isPanoramaStereo;

    public EltadorResult StartScreenshotCapturing(string fileName, Action<int> onFinished, EltadorCallbackProcProgress? onProgress, out IDisposable stopWaitHandle)
    {
        EltadorResult result = StartCapture(fileName, onFinished, onProgress, isPanorama: false, out CaptureJob? job);
        stopWaitHandle = (IDisposable?)job ?? new Subscription(null);
        return result;
    }

    public EltadorResult StartPanoramaCapturing(string fileName, Action<int> onFinished, EltadorCallbackProcProgress? onProgress, ref IDisposable? startSubscription)
    {
        EltadorResult result = StartCapture(fileName, onFinished, onProgress, isPanorama: true, out CaptureJob? job);
        startSubscription = (IDisposable?)job ?? new Subscription(null);
        return result;
    }

    public EltadorResult StopCapturing()
    {
        CaptureJob? capture;
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            capture = _capture;
        }

        if (capture is not null)
        {
            Log(RendererLogLevel.Info, "Capture stop requested");
            capture.Cancellation.Cancel();
        }

        return EltadorResult.Ok;
    }

    public EltadorResult ConfigurePanorama(bool stereo) => Update(() => _isPanoramaStereo = stereo, $"panorama stereo {stereo}");

    private EltadorResult StartCapture(string fileName, Action<int> onFinished, EltadorCallbackProcProgress? onProgress, bool isPanorama, out CaptureJob? job)
    {
        job = null;
        if (string.IsNullOrWhiteSpace(fileName) || onFinished is null)
        {
            return EltadorResult.InvalidArgument;
        }

        CapturePlan plan;
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            if (_capture is not null)
            {
                return EltadorResult.InvalidOperation;
            }

            plan = isPanorama ? PlanPanorama(fileName) : PlanScreenshot(fileName);
            job = _capture = new CaptureJob();
        }

        SetProcessingState(RendererProcessingStateFlags.Capturing);
        Log(RendererLogLevel.Info, $"Capturing {(isPanorama ? "panorama" : "screenshot")} {plan.Width}x{plan.Height} -> '{fileName}'");
        CaptureJob started = job;
        var worker = new Thread(() => RunCapture(started, plan, onFinished, onProgress))
        {
            IsBackground = true,
            Name = "Eltador stand-in capture",
        };
        job.WorkerThread = worker;
        worker.Start();
        return EltadorResult.Ok;
    }

    /// <summary>
    /// The main image, plus the layers next to it ("name_layer.ext") when r_screenshotLayered is
    /// on, their id map when r_screenshotLayeredIdJsonExport is on, and the edge image when
    /// r_screenshotVerasEdgeDetectionInput is on.
    /// </summary>
    private CapturePlan PlanScreenshot(string fileName)
    {
        string extension = Path.GetExtension(fileName);
        string stem = Path.Combine(Path.GetDirectoryName(fileName) ?? string.Empty, Path.GetFileNameWithoutExtension(fileName));
        bool isLayered = GetBoolSetting(nameof(SetRendererValue.r_screenshotLayered));
        bool keepsAlpha = !extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) && !extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase);

        var files = new List<(string, SceneLayer)> { (fileName, SceneLayer.Color) };
        if (isLayered)
        {
            files.AddRange(s_sideLayers.Select(layer => ($"{stem}_{LayerFileSuffix(layer)}{extension}", layer)));
        }

        if (GetBoolSetting(nameof(SetRendererValue.r_screenshotVerasEdgeDetectionInput)))
        {
            files.Add(($"{stem}_verasEdgeDetection{extension}", SceneLayer.EdgeDetection));
        }

        (int width, int height) = GetCaptureSize(s_defaultCaptureSize);
        return new CapturePlan(
            TakeSnapshot(transparentSky: keepsAlpha && GetBoolSetting(nameof(SetRendererValue.r_screenshotApplyAlphaMask))),
            width,
            height,
            IsPanorama: false,
            IsStereo: false,
            files,
            isLayered && GetBoolSetting(nameof(SetRendererValue.r_screenshotLayeredIdJsonExport)) ? $"{stem}_objectId.json" : null);
    }

    /// <summary>
    /// Equirectangular, as wide as the capture resolution: 2:1, or 1:1 with both eyes stacked.
    /// </summary>
    private CapturePlan PlanPanorama(string fileName)
    {
        int width = Math.Max(GetCaptureSize(s_defaultCaptureSize).Width / 2 * 2, 2);
        return new CapturePlan(
            TakeSnapshot(transparentSky: false),
            width,
            _isPanoramaStereo ? width : width / 2,
            IsPanorama: true,
            _isPanoramaStereo,
            [(fileName, SceneLayer.Color)],
            null);
    }

    private void RunCapture(CaptureJob job, CapturePlan plan, Action<int> onFinished, EltadorCallbackProcProgress? onProgress)
    {
        CancellationToken cancellation = job.Cancellation.Token;
        EltadorResult result;
        try
        {
            // The passes stand for the renderer's progressive samples; each may be stopped.
            int steps = CapturePasses + plan.Files.Count;
            for (int pass = 0; pass < CapturePasses; pass++)
            {
                onProgress?.Invoke((float)pass / steps);
                cancellation.WaitHandle.WaitOne(s_capturePassTime);
                cancellation.ThrowIfCancellationRequested();
            }

            for (int i = 0; i < plan.Files.Count; i++)
            {
                (string path, SceneLayer layer) = plan.Files[i];
                ImageFileWriter.Write(ScenePainter.Paint(plan.Scene, layer, plan.Width, plan.Height, plan.IsPanorama, plan.IsStereo), path);
                onProgress?.Invoke((float)(CapturePasses + i + 1) / steps);
                cancellation.ThrowIfCancellationRequested();
            }

            if (plan.ObjectIdJsonFile is not null)
            {
                ImageFileWriter.WriteJson(ScenePainter.ObjectIdColors(plan.Scene), plan.ObjectIdJsonFile);
            }

            result = EltadorResult.Ok;
            Log(RendererLogLevel.Info, $"Capture written: {string.Join(", ", plan.Files.Select(f => $"'{f.Path}'"))}");
        }
        catch (OperationCanceledException)
        {
            result = EltadorResult.Cancelled;
            Log(RendererLogLevel.Info, "Capture cancelled");
        }
        catch (Exception e)
        {
            result = EltadorResult.Fail;
            Log(RendererLogLevel.Error, $"Capture failed: {e.Message}");
        }

        lock (_lock)
        {
            if (_capture == job)
            {
                _capture = null;
            }
        }

        SetProcessingState(RendererProcessingStateFlags.Idle);
        try
        {
            onFinished((int)result);
        }
        catch (Exception e)
        {
            Log(RendererLogLevel.Error, $"The capture finish callback threw: {e}");
        }
        finally
        {
            job.MarkDone();
        }
    }

    /// <summary>
    /// The window size when r_captureOriginalRes is on, else r_captureResolution ("W H"), else
    /// <paramref name="fallback"/>.
    /// </summary>
    private (int Width, int Height) GetCaptureSize((int Width, int Height) fallback)
    {
        lock (_lock)
        {
            if (GetBoolSetting(nameof(SetRendererValue.r_captureOriginalRes)) && _windowRect.Width > 0 && _windowRect.Height > 0)
            {
                return ((int)_windowRect.Width, (int)_windowRect.Height);
            }

            MatchCollection numbers = Regex.Matches(GetSetting(nameof(SetRendererValue.r_captureResolution)) ?? string.Empty, @"\d+");
            if (numbers.Count >= 2 &&
                int.TryParse(numbers[0].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int width) &&
                int.TryParse(numbers[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int height) &&
                width is > 0 and <= 16384 && height is > 0 and <= 16384)
            {
                return (width, height);
            }

            return fallback;
        }
    }

    /// <summary>
    /// The scene as it stands: the entities seen picked (one stand-in entity 1.1 before any pick),
    /// the highlighted one while selection effects are on, and the sun.
    /// </summary>
    private SceneSnapshot TakeSnapshot(bool transparentSky)
    {
        lock (_lock)
        {
            return new SceneSnapshot(
                _timeData,
                _knownEntities.Count > 0 ? [.. _knownEntities] : [(1u, 1u)],
                _areSelectionEffectsActive ? _selectedEntity : null,
                transparentSky);
        }
    }

    private static string LayerFileSuffix(SceneLayer layer) => layer switch
    {
        SceneLayer.AlphaMask => "alphaMask",
        SceneLayer.Depth => "depth",
        SceneLayer.ObjectId => "objectId",
        SceneLayer.MaterialId => "materialId",
        SceneLayer.ScreenOverlay => "screenOverlay",
        _ => "verasEdgeDetection",
    };
}
