/*
 * Answers GPU and DLSS queries by running the current executable as a subprocess with a query flag
 * and reading its standard output. The same class holds the subprocess side, where the static
 * methods ask the renderer API and produce the answer. The GPU list is loaded once and its task is
 * shared by every caller. DLSS answers are cached per device description. Each subprocess run has
 * a timeout. Its error output is collected and logged as a warning when the run fails or reports
 * error lines.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Eltador.RendererApi;
using Eltador.RendererHost.ClickTracking;
using Eltador.ViewModels;

namespace Eltador.RendererHost
{
	public partial class GpuProfileProvider : IGpuProfileProvider
	{
		private readonly ILogger _logger;
		/// <summary>
		/// Holds the single GPU loading task once it is created; a faulted task stays stored, so
		/// later callers see the same failure.
		/// </summary>
		private Task<IGpuProfile[]>? _loadGpusTask;
		private object _lock = new();
		/// <summary>
		/// Keyed by GPU description, so two GPUs with the same description share one query and one
		/// result.
		/// </summary>
		private readonly ConcurrentDictionary<string, Task<bool>> _loadDlssTasks = new();

		public GpuProfileProvider(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// LazyInitializer with a lock runs LoadGpuProfilesAsync at most once; concurrent first
		/// callers all get the same task.
		/// </summary>
		public Task<IGpuProfile[]> GetGpuProfilesAsync() => LazyInitializer.EnsureInitialized(ref _loadGpusTask!, ref _lock, LoadGpuProfilesAsync);

		public async Task<IGpuProfile> GetPrimaryGpuProfileAsync()
		{
			IGpuProfile[] gpuProfiles = await GetGpuProfilesAsync().ConfigureAwait(false);
			// Single throws if no profile, or more than one, is marked primary.
			return gpuProfiles.Single(g => g.IsPrimaryGpu);
		}

		internal async Task<GpuProfile[]> GetDataContractGpuProfilesAsync()
		{
			IGpuProfile[] gpuProfiles = await GetGpuProfilesAsync().ConfigureAwait(false);
			// Every entry comes from GpuProfile.Deserialize, so the cast holds for profiles loaded
			// here.
			return gpuProfiles.Select(i => (GpuProfile)i).ToArray();
		}

		private Task<IGpuProfile[]> LoadGpuProfilesAsync()
			=> LoadGpuProfilesAsync(logSubprocessModules: false);

		private async Task<IGpuProfile[]> LoadGpuProfilesAsync(bool logSubprocessModules)
		{
			using MemoryStream stdOut = await ReadSubprocessStdOutAsync(new ProcessStartInfo(
				Environment.ProcessPath!,
				["--queryGpus", logSubprocessModules ? "--reportModules" : string.Empty]), TimeSpan.FromSeconds(10)
			);
			// Only deserialisation is guarded here; a timeout or non-zero exit from the subprocess
			// propagates without a retry.
			try
			{
				return GpuProfile.Deserialize(stdOut)?.Cast<IGpuProfile>().ToArray()
					?? throw new GpuQueryException("the query subprocess exited normally, but did not emit any GPU information");
			}
			catch
			{
				// On the first failure the subprocess is run once more with --reportModules. A
				// second failure logs the raw output as Base64 and rethrows.
				if (!logSubprocessModules)
				{
					// Just in case this was a rare deserialisation error, try again with logging subprocess module
					// information.
					return await LoadGpuProfilesAsync(logSubprocessModules: true);
				}
				_logger.LogError("Failed to deserialise GpuProfiles from the following subprocess output: " + Convert.ToBase64String(stdOut.ToArray()));
				throw;
			}
		}

		public Task<bool> GetDlssSupportAsync(IGpuProfile gpu) => _loadDlssTasks.GetOrAdd(gpu.Description, QueryDlssSupportAsync);

		public async Task<bool> GetPrimaryGpuDlssSupportAsync()
		{
			if (OperatingSystem.IsMacOS())
			{
				return false;
			}

			IGpuProfile gpu = await GetPrimaryGpuProfileAsync();
			return await GetDlssSupportAsync(gpu);
		}

		private async Task<bool> QueryDlssSupportAsync(string deviceName)
		{
			using MemoryStream stdOut = await ReadSubprocessStdOutAsync(
				new ProcessStartInfo(
					Environment.ProcessPath!,
					["--queryDlss",
					deviceName]), TimeSpan.FromSeconds(30)).ConfigureAwait(false);
			// Only the first byte is read; zero means unsupported. An empty output reads as -1 and
			// therefore counts as supported.
			return stdOut.ReadByte() != 0;
		}

		private async Task<MemoryStream> ReadSubprocessStdOutAsync(ProcessStartInfo startInfo, TimeSpan timeout)
		{
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			using Process gpuQueryProcess = Process.Start(startInfo)!;
			MemoryStream stdOutStream = new();
			StringBuilder logBuilder = new();
			logBuilder.AppendLine("GPU Query renderer log:");
			StringBuilder errorLogBuilder = new();
			errorLogBuilder.AppendLine("GPU Query renderer error output:");

			// Set when an error line is seen; cleared on failure because the full log already
			// printed contains those lines.
			bool shouldPrintErrorLog = false;

			try
			{
				using (var cts = new CancellationTokenSource(timeout))
				{
					try
					{
						// Every stderr line goes into the full log. Lines matching [FATAL] or
						// [ERROR] also go into the error log, which is printed even when the run
						// succeeds.
						gpuQueryProcess.ErrorDataReceived += (s, e) =>
						{
							if (e.Data is not null)
							{
								logBuilder.Append('\t')
									.AppendLine(e.Data);
								if (LogErrorLineRegex().IsMatch(e.Data))
								{
									errorLogBuilder.Append('\t')
										.AppendLine(e.Data);
									shouldPrintErrorLog = true;
								}
							}
						};

						gpuQueryProcess.BeginErrorReadLine();
						// Standard output is drained while waiting for exit, so the child cannot
						// stall on a full pipe. Both operations share the timeout token.
						Task[] tasks =
						[
							gpuQueryProcess.StandardOutput.BaseStream.CopyToAsync(stdOutStream, cts.Token),
							gpuQueryProcess.WaitForExitAsync(cts.Token)
						];
						await Task.WhenAll(tasks).ConfigureAwait(false);
					}
					catch (OperationCanceledException ex) when (ex.CancellationToken == cts.Token)
					{
						// With the 10-second GPU timeout this reads "did not exit within 10
						// seconds".
						throw new GpuQueryException($"the query subprocess did not exit within {(int)timeout.TotalSeconds} seconds");
					}
				}
				if (gpuQueryProcess.ExitCode == 0)
				{
					// Rewound so callers read from the start; the caller owns and disposes the
					// stream.
					stdOutStream.Position = 0;
					return stdOutStream;
				}
				else
				{
					throw new GpuQueryException($"the query subprocess crashed with exit code {gpuQueryProcess.ExitCode}");
				}
			}
			catch
			{
				PrintLog(logBuilder);
				shouldPrintErrorLog = false;
				stdOutStream.Dispose();
				throw;
			}
			finally
			{
				try
				{
					// Kills a process that is still running after a timeout or failure; errors
					// from HasExited or Kill are ignored so cleanup cannot hide the original
					// exception.
					if (!gpuQueryProcess.HasExited)
					{
						gpuQueryProcess.Kill();
					}
				}
				catch { }
				if (shouldPrintErrorLog)
				{
					PrintLog(errorLogBuilder);
				}
			}
		}

		private void PrintLog(StringBuilder logBuilder)
		{
			// Appends a terminator to the builder itself before logging the log text as a warning.
			logBuilder.AppendLine("\t[END]");
			_logger.LogWarning(logBuilder.ToString());
		}

		// Used to respond to subprocess request from GpuProfileProvider
		public static GpuProfile[]? QueryGpus(IEltadorInstance eltadorInstance)
		{
			using IEltadorApiScope _ = eltadorInstance.BeginApiScope();
			GpuInformation[]? gpuInformations;
			uint primaryGpu;
			// Each GPU is flagged primary when its index equals the reported primary index. A
			// non-success result gives null, which the parent turns into an exception.
			if (_.GetHardwareApi().GetGpuInformation(out gpuInformations, out primaryGpu) == EltadorResult.Success)
			{
				return gpuInformations
					.Select((g, i) => new GpuProfile(g, i == primaryGpu))
					.ToArray();
			}
			return null;
		}

		// Used to respond to subprocess request from GpuProfileProvider
		public static bool GetIsDlssSupported(IEltadorInstance eltadorInstance, IGpuProfile gpu)
			=> GetIsDlssSupported(eltadorInstance, gpu.Description);

		// Used to respond to subprocess request from GpuProfileProvider
		public static bool GetIsDlssSupported(IEltadorInstance eltadorInstance, string deviceName)
		{
			if (OperatingSystem.IsMacOS())
			{
				return false;
			}

			using IEltadorApiScope apiScope = eltadorInstance.BeginApiScope();
			// Any non-success result from the hardware API is reported as unsupported.
			if (apiScope.GetHardwareApi().GetDlssInformation(deviceName, out bool isDlssSupported) == EltadorResult.Success)
			{
				return isDlssSupported;
			}
			return false;
		}

		/// <summary>
		/// Pattern of lines that indicate the renderer subprocess failed.
		/// Examples:
		///   '[FATAL] Failed to load module "plugins/eltador.plugin.dx12.dll" - FreeLibrary failed with Windows error code 193'
		///   '[ERROR] plugin 'plugins/eltador.plugin.dx12.dll' not found'
		/// </summary>
		[GeneratedRegex(@"\[(?:FATAL|ERROR)\]", RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)]
		private static partial Regex LogErrorLineRegex();
	}
}
