/*
 * Material previews are rendered out of process: the host side writes one request (pipe name,
 * width, height, setting count, encoded settings, material JSON) to a child process's stdin, then
 * waits on a named pipe server for the raw RGBA pixels. The child runs SubprocessMainLoop, reads
 * requests in the same order, renders with a local MaterialPreviewScene and writes the bitmap
 * bytes back through a named pipe client. The child is started lazily, restarted whenever it has
 * exited, and exits itself when the parent exits. PreInitCommandsCollector builds the renderer's
 * startup commands and skips any setting that a pre-init .cfg file already sets.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.RendererApi;
using Eltador.RendererHost.RendererState;
using Eltador.SceneModel;
using Eltador.ViewModels;
using Eltador.ViewModels.Materials;
using Eltador.Views;
using Eltador.Views.Materials;
using GlmSharp;
using SkiaSharp;
using Path = System.IO.Path;

namespace Eltador.RendererHost;

/// <summary>
///     Renders scene previews in a <see cref="MaterialPreviewScene">material preview scene</see> managed by a subprocess
///     instance of the renderer application.
/// </summary>
public class MaterialPreviewSubprocessProvider : IMaterialPreviewSceneProvider
{
    #region Nested classes

    /// <summary>
    /// Logger used inside the child process, whose stderr the parent relays into its own log as
    /// errors; the renderer-facing Log passes on only Error text, while the ILogger Log writes
    /// every line it is given.
    /// </summary>
    private class StdErrLogger : IRendererLogger, ILogger
    {
        private readonly StreamWriter _stdErrWriter;

        public StdErrLogger()
        {
            // AutoFlush pushes each line out at once, so the parent's line-based stderr reader
            // sees it without waiting for a buffer to fill.
            _stdErrWriter = new StreamWriter(Console.OpenStandardError()) { AutoFlush = true };
        }

        void IRendererLogger.Log(RendererLogLevel level, string text)
        {
            if (level == RendererLogLevel.Error)
                _stdErrWriter.WriteLine(text);
        }

        /// <summary>
        /// Scopes are no-ops here; their begin and end text is dropped.
        /// </summary>
        public IDisposable BeginScope(string textBegin, string textEnd) => new DummyScope();
        void ILogger.Log(LogLevel level, string text) => _stdErrWriter.WriteLine(text);
        bool ILogger.IsEnabled(LogLevel level) => level >= LogLevel.Error;

        private class DummyScope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// Host-side scene that forwards each preview request to its own child process; the finalizer
    /// is the shown path that kills that child.
    /// </summary>
    private class SubprocessScene : CriticalFinalizerObject, IMaterialPreviewScene
    {
        /// <summary>
        /// Shared by every scene and incremented with Interlocked, so together with the process id
        /// each request gets its own pipe name.
        /// </summary>
        private static uint _nextRequest;

        private readonly SubprocessManager _subprocessManager;
        /// <summary>
        /// Only one request per scene at a time, because requests share the child's stdin and one
        /// response pipe per request.
        /// </summary>
        private readonly SemaphoreSlim _generationSemaphore = new(1, 1);

        public ivec2 RenderSize { get; set; }
        public IReadOnlyCollection<IRendererSetting> Settings { get; set; }

        public SubprocessScene(ivec2 renderSize, MaterialPreviewSubprocessProvider owner)
        {
            MaterialPreviewScene.ValidateRenderSize(renderSize, nameof(renderSize));
            RenderSize = renderSize;
            Settings = [];
            _subprocessManager = new SubprocessManager(this, owner);
        }

        /// <summary>
        /// The null check covers a constructor that threw before the manager was assigned, for
        /// example when ValidateRenderSize rejects the size, since the finalizer still runs.
        /// </summary>
        ~SubprocessScene() => _subprocessManager?.Dispose();

        public async Task<SKBitmap> GenerateMaterialPreviewAsync(Material material, CancellationToken cancellationToken = default)
        {
            // Size and settings are captured before waiting on the semaphore, so later changes
            // affect only the next request; the size also fixes the expected byte count, e.g.
            // 256x256 Rgba8888 gives 262144 bytes.
            var size = RenderSize;
            var settings = Settings.Select(s => s.ToImmutableSetting()).ToArray();
            var imageInfo = new SKImageInfo(size.x, size.y, SKColorType.Rgba8888);

            // A cancelled wait throws here, outside the try, so the semaphore is not released for
            // a slot it never took.
            await _generationSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                var data = await Task.Run(async () =>
                {
                    // For example process 4120 and request 7 give
                    // "4120_MaterialPreviewSubprocessProvider_7".
                    var pipeName = $"{Environment.ProcessId}_{nameof(MaterialPreviewSubprocessProvider)}_{Interlocked.Increment(ref _nextRequest)}";
                    // The server exists before the request is sent, so the child's Connect call
                    // can find it.
                    using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In);
                    // Reading Process starts or restarts the child if it is not running.
                    var process = _subprocessManager.Process;
                    // leaveOpen keeps stdin usable for later requests, and leaving the block
                    // flushes the request before waiting. The write order must match the reads in
                    // SubprocessMainLoop.
                    await using (var inputWriter = new BinaryWriter(process.StandardInput.BaseStream, Encoding.UTF8, leaveOpen: true))
                    {
                        inputWriter.Write(pipeName);
                        inputWriter.Write(size.x);
                        inputWriter.Write(size.y);
                        inputWriter.Write(settings.Length);

                        foreach (var setting in settings)
                            SettingsPipeSerializer.Serialize(setting, inputWriter);

                        inputWriter.Write(JsonSerializer.Serialize(material, JsonOptions));
                    }

                    // Either connect to the pipe, or wait for the subprocess to exit due to some error
                    await Task.WhenAny(pipe.WaitForConnectionAsync(), process.WaitForExitAsync());

                    // Neither awaited task takes the token, so cancellation is only noticed once
                    // one of them finishes.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Reached when the child died instead of connecting, for example after failing
                    // to read or render the request.
                    if (process.HasExited)
                        throw new IOException($"Subprocess terminated prematurely with code {process.ExitCode}");

                    // Buffer sized to exactly one frame at the captured render size.
                    var data = SKData.Create(imageInfo.BytesSize);
                    try
                    {
                        using (var dataStream = data.AsStream())
                        {
                            // Copies until the child closes its end; a short count means the child
                            // gave up on this request.
                            await pipe.CopyToAsync(dataStream, cancellationToken);

                            if (dataStream.Position != imageInfo.BytesSize)
                                throw new IOException("Did not receive full image from subprocess.");
                        }
                    }
                    catch
                    {
                        // The buffer is only handed over on success, so it is freed here before
                        // rethrowing.
                        data.Dispose();
                        throw;
                    }

                    return data;
                }, cancellationToken).ConfigureAwait(false);

                // SKBitmap.FromImage allocates its own pixels, so the wrapped data and image can
                // be disposed here.
                using (data)
                using (var image = SKImage.FromPixels(imageInfo, data))
                    return SKBitmap.FromImage(image);
            }
            catch
            {
                // When the token was cancelled, any failure it caused surfaces as
                // OperationCanceledException instead of an IOException.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
            finally
            {
                _generationSemaphore.Release();
            }
        }

        /// <summary>
        /// Owns the child process for one scene and reads the scene's render size through a weak
        /// handle when it starts the child.
        /// </summary>
        private class SubprocessManager : IDisposable
        {
            private static readonly string SubprocessExecutable;

            private readonly MaterialPreviewSubprocessProvider _provider;

            private GCHandle _sceneHandle;
            private Process? _process;

            public Process Process => EnsureSubprocessRunning();

            public SubprocessManager(SubprocessScene scene, MaterialPreviewSubprocessProvider provider)
            {
                _provider = provider;
                _sceneHandle = GCHandle.Alloc(scene, GCHandleType.Weak);
            }

            static SubprocessManager()
            {
                // The child is the same executable as the host: the directory and file name of the
                // assembly holding Startup, plus ".exe" on Windows.
                var currentAssemblyPath = typeof(Startup).Assembly.Location;

                SubprocessExecutable = Path.Combine(Path.GetDirectoryName(currentAssemblyPath)!,
                    Path.GetFileNameWithoutExtension(currentAssemblyPath)! + (OperatingSystem.IsWindows() ? ".exe" : string.Empty));
            }

            private Process EnsureSubprocessRunning()
            {
                if (_process is { HasExited: false })
                    return _process;

                // Once the scene has been collected no new child can be started.
                if (_sceneHandle.Target is not SubprocessScene scene)
                    throw new InvalidOperationException();

                var oldProcess = _process;

                // Arguments match the child's "--materialPreview" entry: parent id, width and
                // height. Stdin carries requests and stderr is redirected for logging.
                _process = Process.Start(new ProcessStartInfo(
                    SubprocessExecutable,
                    [
                        "--materialPreview",
                        Environment.ProcessId.ToString(),
                        scene.RenderSize.x.ToString(),
                        scene.RenderSize.y.ToString()
                    ])
                {
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                }) ?? throw new InvalidOperationException("Process did not start");

                _provider._logger.LogInformation($"Started subprocess {_process.Id}");

                // Dispose of the previous process once the new one has started.
                oldProcess?.Dispose();

                // BeginErrorReadLine is what makes ErrorDataReceived fire, once per stderr line.
                _process.ErrorDataReceived += _provider.OnSubprocessErrorDataReceived;
                _process.BeginErrorReadLine();

                return _process;
            }

            /// <summary>
            /// Kill failures are ignored, as the child may already have exited; the weak handle is
            /// freed last.
            /// </summary>
            public void Dispose()
            {
                if (_process is not null)
                {
                    _process.ErrorDataReceived -= _provider.OnSubprocessErrorDataReceived;

                    try
                    {
                        _process.Kill();
                    }
                    catch
                    {
                        // Ignore
                    }

                    _process.Dispose();
                }

                _sceneHandle.Free();
            }
        }
    }

    /// <summary>
    /// Stores a mat3 as base64 of its nine floats' raw bytes in Values1D order; Read hands them to
    /// the constructor in the same order.
    /// </summary>
    private class Mat3Converter : JsonConverter<mat3>
    {
        public override mat3 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var values = MemoryMarshal.Cast<byte, float>(reader.GetBytesFromBase64());
            return new mat3(values[0], values[1], values[2],
                values[3], values[4], values[5],
                values[6], values[7], values[8]);
        }

        public override void Write(Utf8JsonWriter writer, mat3 value, JsonSerializerOptions options)
        {
            writer.WriteBase64StringValue(MemoryMarshal.Cast<float, byte>(value.Values1D));
        }
    }

    /// <summary>
    /// Binary setting format: an int32 id, the setting's index in SettingsGroups.Visual, then the
    /// value; both processes build the lookup from the same list, so ids agree.
    /// </summary>
    private static class SettingsPipeSerializer
    {
        private static readonly IReadOnlyDictionary<Type, int> SettingIdLookup = SettingsGroups.Visual
            .Select((type, i) => (Type: type, Index: i))
            .ToDictionary(t => t.Type, t => t.Index);

        private static readonly IReadOnlyDictionary<int, Type> SettingTypeLookup = SettingIdLookup.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

        public static void Serialize(IRendererSetting setting, BinaryWriter writer)
        {
            // A setting type outside SettingsGroups.Visual makes this indexer throw
            // KeyNotFoundException.
            writer.Write(SettingIdLookup[setting.SettingType]);

            // The type cases here must match those in Deserialize, or the reader falls out of step
            // with the stream.
            switch (((ISingleValueObject)setting).Value)
            {
                case string s:
                    writer.Write(s);
                    break;
                case bool b:
                    writer.Write(b);
                    break;
                case float f:
                    writer.Write(f);
                    break;
                case int i:
                    writer.Write(i);
                    break;
                case uint u:
                    writer.Write(u);
                    break;
                default:
                    var enumType = GetEnumType(setting);
                    // Enums are sent as their index in Enum.GetValues, e.g. the third declared
                    // value of an enum with values 0, 1, 2 is written as 2.
                    writer.Write(Array.IndexOf(Enum.GetValues(enumType), ((ISingleValueObject)setting).Value));
                    break;
            }
        }

        public static IRendererSetting Deserialize(BinaryReader reader)
        {
            // The setting type needs a public parameterless constructor for
            // Activator.CreateInstance.
            var setting = (IRendererSetting)Activator.CreateInstance(SettingTypeLookup[reader.ReadInt32()])!;

            switch (setting)
            {
                case SingleValueObject<string> stringObject:
                    stringObject.Value = reader.ReadString();
                    break;
                case SingleValueObject<bool> boolSetting:
                    boolSetting.Value = reader.ReadBoolean();
                    break;
                case SingleValueObject<float> floatSetting:
                    floatSetting.Value = reader.ReadSingle();
                    break;
                case SingleValueObject<int> intSetting:
                    intSetting.Value = reader.ReadInt32();
                    break;
                case SingleValueObject<uint> uintSetting:
                    uintSetting.Value = reader.ReadUInt32();
                    break;
                default:
                    var enumType = GetEnumType(setting);
                    var value = Enum.GetValues(enumType).GetValue(reader.ReadInt32());
                    // Reflection sets Value because the enum type argument is only known at run
                    // time.
                    setting.GetType().GetProperty(nameof(SingleValueObject<int>.Value))!.SetValue(setting, value);
                    break;
            }

            return setting;
        }

        /// <summary>
        /// Walks the base-type chain for a SingleValueObject&lt;T&gt; whose T is an enum; throws if
        /// none is found.
        /// </summary>
        private static Type GetEnumType(IRendererSetting setting)
        {
            for (var t = setting.GetType(); t is not null; t = t.BaseType)
            {
                if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(SingleValueObject<>))
                    continue;

                var argumentType = t.GetGenericArguments()[0];

                if (argumentType?.IsEnum is true)
                    return argumentType;
            }

            throw new NotImplementedException($"Don't know how to deserialise the value of {setting.GetType()}");
        }
    }
    #endregion

    /// <summary>
    /// Used for both writing and reading material JSON, so both processes share field inclusion,
    /// default omission and the mat3 converter.
    /// </summary>
    internal static readonly JsonSerializerOptions JsonOptions;

    private readonly SkyboxProvider _skyboxProvider;
    private readonly ILogger _logger;

    public MaterialPreviewSubprocessProvider(SkyboxProvider skyboxProvider, ILogger logger)
    {
        _skyboxProvider = skyboxProvider;
        _logger = logger;
    }

    static MaterialPreviewSubprocessProvider()
    {
        JsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault
        };

        JsonOptions.Converters.Add(new Mat3Converter());
    }

    /// <summary>
    /// The child is not started here; the first preview request starts it.
    /// </summary>
    public IMaterialPreviewScene StartNewScene(PixelSize size, SkyboxProvider.Skybox skybox)
    {
        _logger.LogInformation("Creating new material preview scene");

        var skyboxSettings = _skyboxProvider.GetSkyboxSettings(skybox);

        return new SubprocessScene(new ivec2(size.Width, size.Height), this)
        {
            Settings = skyboxSettings.OfType<IRendererSetting>().ToArray(),
        };
    }

    /// <summary>
    /// Null Data marks the end of the stderr stream and is not logged.
    /// </summary>
    private void OnSubprocessErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        if (e.Data is not null)
            _logger.LogError($"Error output from subprocess {((Process)sender).Id}: {e.Data}");
    }

    /// <summary>
    /// Entry point of the child: renders requests from stdin until stdin ends or the parent exits.
    /// </summary>
    public static void SubprocessMainLoop(int parentProcessId, ivec2 initialRenderSize)
    {
        var parentProcess = Process.GetProcessById(parentProcessId);
        // EnableRaisingEvents is needed for Exited to fire; the child then exits with code 0.
        parentProcess.Exited += (_, _) => Environment.Exit(0);
        parentProcess.EnableRaisingEvents = true;

        var stdErrLogger = new StdErrLogger();
        var currentScene = MaterialPreviewScene.StartNew(initialRenderSize, stdErrLogger, stdErrLogger);

        using var stdinReader = new BinaryReader(Console.OpenStandardInput(), Encoding.UTF8);

        while (!parentProcess.HasExited)
        {
            string pipeName;

            try
            {
                pipeName = stdinReader.ReadString();
            }
            catch (IOException)
            {
                // End of stdin raises EndOfStreamException, an IOException, which ends the loop.
                break;
            }

            using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out);

            // Connect comes before the remaining reads; the parent has already written the whole
            // request before it waits for this connection.
            pipe.Connect();

            // The reads follow the exact order the parent wrote them in.
            currentScene.RenderSize = new(stdinReader.ReadInt32(), stdinReader.ReadInt32());

            var settings = new IRendererSetting[stdinReader.ReadInt32()];

            for (var i = 0; i < settings.Length; i++)
                settings[i] = SettingsPipeSerializer.Deserialize(stdinReader);

            currentScene.Settings = settings;

            var material = JsonSerializer.Deserialize<Material>(stdinReader.ReadString(), JsonOptions);

            // The pipe is closed without data, which the parent sees as a short image and turns
            // into an IOException.
            if (material is null)
                continue;

            using var cts = new CancellationTokenSource();

            // Polls every 20 ms and cancels the render if the parent drops the pipe, for example
            // after cancelling its request.
            var disconnectCheckTask = Task.Run(() =>
            {
                while (!cts.IsCancellationRequested)
                {
                    if (!pipe.IsConnected)
                    {
                        cts.Cancel();
                        break;
                    }

                    Thread.Sleep(20);
                }
            });

            try
            {
                var bitmap = currentScene.GenerateMaterialPreviewAsync(material, cts.Token).GetAwaiter().GetResult();

                pipe.WriteAsync(bitmap.Bytes, cts.Token).AsTask().GetAwaiter().GetResult();

                // Stops the polling task before the pipe is disposed at the end of this iteration;
                // that disposal ends the parent's copy.
                cts.Cancel();
                disconnectCheckTask.Wait();
            }
            catch (Exception e) when (e is OperationCanceledException or IOException)
            {
                // Cancelled or broken requests are dropped and the loop waits for the next one;
                // any other exception ends the child.
                continue;
            }
        }
    }
}

public partial class PreInitCommandsCollector
{
    /// <summary>
    /// System pre-init file first, then the user one.
    /// </summary>
    private static readonly IEnumerable<RendererConfigurationFile> PreConfigFiles =
        [RendererConfigurationFile.SystemPre, RendererConfigurationFile.UserPre];

    private readonly ISettingsDataProvider _settingsDataProvider;
    private readonly IProjectSettings _projectSettings;
    private readonly RendererState.RendererConfigurationParser _rendererConfigParser;
    private readonly IGpuProfileProvider _gpuProfileProvider;
    private readonly ILanguagesProvider _languagesProvider;
    private readonly ILogger _logger;

    public PreInitCommandsCollector(
        ISettingsDataProvider settingsDataProvider, IProjectSettings projectSettings, RendererState.RendererConfigurationParser rendererConfigParser,
        IGpuProfileProvider gpuProfileProvider, ILanguagesProvider languagesProvider, ILogger logger)
    {
        _settingsDataProvider = settingsDataProvider;
        _projectSettings = projectSettings;
        _rendererConfigParser = rendererConfigParser;
        _gpuProfileProvider = gpuProfileProvider;
        _languagesProvider = languagesProvider;
        _logger = logger;
    }

    /// <summary>
    /// The two GPU queries start before the .cfg files are parsed so they run meanwhile.
    /// </summary>
    public async Task<string[]> CollectPreInitCommandsAsync()
    {
        var primaryGpuTask = _gpuProfileProvider.GetPrimaryGpuProfileAsync();
        var primaryGpuDlssSupportTask = _gpuProfileProvider.GetPrimaryGpuDlssSupportAsync();
        var settingsData = _settingsDataProvider.CurrentSettingsData;

        // Collect all settings that must be ignored when setting pre-init values from the renderer host.
        var ignoredSettings = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        // The renderer host always sets some user setting values on startup, which ordinarily override values set in the pre-init .cfg file.
        if (_projectSettings.PrioritizePreConfigDuringStartup)
        {
            // Every setting named in a pre-init file is added to the ignore set; a file that fails
            // to parse is logged and the next one is still read.
            foreach (var file in PreConfigFiles)
            {
                try
                {
                    foreach (var command in _rendererConfigParser.ParseConfigurationCommands(file))
                        ignoredSettings.Add(command.Setting);
                }
                catch (Exception e)
                {
                    _logger.LogException(e, $"Failed to parse pre-init commands from {file}.", LogLevel.Error);
                }
            }
        }

        var preInitCommands = new List<string>();

        // Booleans become "1" or "0" and other values use invariant culture, e.g. 0.5f gives
        // "0.5".
        void IssuePreInit(string setting, object value)
        {
            if (value is bool b)
                value = b ? "1" : "0";

            var command = RendererSettingsCommandHelper.ParseAsCommand(setting, Convert.ToString(value, CultureInfo.InvariantCulture));

            // The command is built first so the log shows exactly what was skipped.
            if (ignoredSettings.Contains(setting))
            {
                _logger.LogInformation($"Ignoring '{command}' on startup due to .cfg override.");
                return;
            }

            preInitCommands.Add(command);
        }

        IssuePreInit("g_displayLoadingScreen", false);

        try
        {
            // If a GPU query fails, its command and any after it in this block are skipped, e.g. a
            // failed first query drops both r_hwrt and r_dlss.
            var primaryGpu = await primaryGpuTask;
            IssuePreInit("r_hwrt", settingsData.GetValue<Setting.RtxRaytracing, bool>() && primaryGpu.IsHardwareRaytracingSupported);

            var primaryGpuDlssSupport = await primaryGpuDlssSupportTask;
            IssuePreInit("r_dlss", settingsData.GetValue<Setting.UseDlss, bool>() && primaryGpuDlssSupport);
        }
        catch
        {
            // Reading Exception in a continuation marks faults observed, so a task abandoned here
            // raises no UnobservedTaskException.
            ObserveAndDiscardError(primaryGpuTask);
            ObserveAndDiscardError(primaryGpuDlssSupportTask);
        }

        IssuePreInit("g_trial", false);
        IssuePreInit("g_locale", _languagesProvider.ActiveLanguage.Name);

        return preInitCommands.ToArray();
    }

    private static void ObserveAndDiscardError(Task task) => task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
}
