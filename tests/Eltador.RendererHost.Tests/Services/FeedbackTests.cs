/*
 * Builds the feedback data through the container and checks each field. The sender's values are
 * echoed back. Version, program, language, licence and account fields are checked for an
 * unconnected account, along with facts about the machine. The fingerprint must decode to 32
 * bytes, the default GPU must match a fixed format, and the sender's name must be stored in
 * project settings. A host log file is written into the logs folder first, so the test can also
 * check that a log collector offers it. GPUs are queried in this process through InProcessGpus.
 */
using Autofac;
using Eltador.Accounts.Services;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.License;
using Eltador.License.Services;
using Eltador.Logging.Collection;
using Eltador.RendererApi;
using Eltador.RendererHost.Configuration;
using Eltador.RendererHost.EltadorSettings;
using Eltador.RendererHost.LogCollection;
using Eltador.RendererHost.SystemInfo;
using Eltador.RendererHost.SystemInfo.OSX;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.SystemInformation;
using Eltador.ViewModels;

namespace Eltador.RendererHost.Tests.Services;

[Collection(RendererCollection.Name)]
public class FeedbackTests
{
    /// <summary>
    /// The GPUs as the --queryGpus subprocess answers them, queried in this process (the test host
    /// cannot be started as that subprocess).
    /// </summary>
    private sealed class InProcessGpus(IEltadorInstance instance) : IGpuProfileProvider
    {
        /// <summary>
        /// The null-forgiving operator assumes QueryGpus returns an array here.
        /// </summary>
        public Task<IGpuProfile[]> GetGpuProfilesAsync() => Task.FromResult<IGpuProfile[]>(GpuProfileProvider.QueryGpus(instance)!);

        /// <summary>
        /// Single throws unless exactly one GPU is marked primary.
        /// </summary>
        public async Task<IGpuProfile> GetPrimaryGpuProfileAsync() => (await GetGpuProfilesAsync()).Single(g => g.IsPrimaryGpu);
        public Task<bool> GetDlssSupportAsync(IGpuProfile gpu) => Task.FromResult(false);
        public Task<bool> GetPrimaryGpuDlssSupportAsync() => Task.FromResult(false);
    }

    [Fact]
    public async Task FeedbackData_DescribesMachineLicenceAndSender_AndTheCollectorsGiveTheLogs()
    {
        var directories = new TestDirectories(TestEnvironment.NewTempDirectory());
        var hostLogs = Directory.CreateDirectory(Path.Combine(directories.Logs, "Eltador.RendererHost")).FullName;
        File.WriteAllText(Path.Combine(hostLogs, "Eltador.RendererHost_1.log"), "started");
        await using var session = new RendererSession();
        await using var container = RendererContainer.Build(session, new TestCad(), directories, builder =>
        {
            builder.RegisterInstance(new InProcessGpus(session.Instance)).As<IGpuProfileProvider>();
        });
        // Initialises the account manager before feedback data is requested; the test then expects
        // the account id to equal the current user name.
        await container.Resolve<IChaosAccountManager>().EnsureInitializedAsync();
        var provider = container.Resolve<IFeedbackDataProvider>();
        Assert.Equal($"{Environment.UserName}@localhost", provider.DefaultFeedbackEmail);

        // A null message comes back as an empty string, and the error code 7 comes back as the
        // text "7", as the assertion below checks.
        var data = await provider.GetFeedbackDataAsync("Ada", "ada@example.com", "Crash", null!, 7);
        var logFiles = container.Resolve<IEnumerable<ILogFileCollector>>().SelectMany(c => c.GetAvailableLogFiles()).ToList();

        Assert.Equal(("Ada", "ada@example.com", "Crash", "", "7"), (data.CustomerName, data.CustomerEmail, data.Subject, data.Message, data.RendererErrorCode));
        Assert.Equal(("1.0.0.1", "Rhino 8.0", "en-US"), (data.EltadorVersion, data.ProgramVersion, data.Language));
        Assert.Equal(("None", "Unconnected", Environment.UserName), (data.LicenseType, data.LicenseError, data.AccountId));
        Assert.Equal((Environment.MachineName, Environment.UserName), (data.Machine, data.UserName));
        Assert.EndsWith(" MB", data.MemoryInfo);
        Assert.False(string.IsNullOrEmpty(data.CpuInfo));
        // The fingerprint is Base64 text that must decode to exactly 32 bytes.
        Assert.Equal(32, Convert.FromBase64String(data.MachineFingerprint!).Length);
        var gpu = await container.Resolve<IGpuProfileProvider>().GetPrimaryGpuProfileAsync();
        // The default GPU is the primary GPU's manufacturer, description and driver version joined
        // by " | ".
        Assert.Equal($"{gpu.Manufacturer} | {gpu.Description} | {gpu.DriverVersion}", data.DefaultGpu);
        Assert.Equal("Ada", container.Resolve<IProjectSettings>().FeedbackName);
        Assert.Contains(logFiles, f => f.File.Name == "Eltador.RendererHost_1.log");
        Assert.True(provider.TryGetSerializedFeedbackSettingsData(out var settings));
        Assert.StartsWith("{", settings);
    }
}
