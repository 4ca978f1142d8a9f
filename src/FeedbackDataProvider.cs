/*
 * Gathers the data for a feedback report: machine, CPU and GPU details, a machine fingerprint,
 * license state, version strings and the customer's name and email. The constructor pre-fills the
 * default email from the signed-in account. `GetFeedbackDataAsync` first collects machine info on
 * a pool thread. It then reuses the Eltador license session or starts one with a timeout, saves
 * the name and email as next time's defaults, and builds `FeedbackData`. Failures are mostly
 * turned into placeholder values so that a report can still be produced.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Accounts.Services;
using Eltador.Common;
using Eltador.Common.Versioning;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.Feedback.Client;
using Eltador.License;
using Eltador.License.Services;
using Eltador.RendererApi;
using Eltador.SystemInformation;
using Eltador.ViewModels;

namespace Eltador.RendererHost;

public class FeedbackDataProvider : IFeedbackDataProvider
{
    private readonly IVersionReader                       _versionReader;
    private readonly IEltadorInstance                     _eltadorInstance;
    private readonly ICadEnvironment                      _cadEnvironment;
    private readonly IComputerStatsInquirer               _computerStatsInquirer;
    private readonly IFingerprintProvider                 _fingerprintProvider;
    private readonly IGpuProfileProvider                  _gpuProfileProvider;
    private readonly ILanguagesProvider                   _languagesProvider;
    private readonly IProjectSettings                     _projectSettings;
    private readonly SettingsSerializer                   _settingsSerializer;
    private readonly ISettingsDataProvider                _settingsDataProvider;
    private readonly IChaosAccountManager                 _chaosAccountManager;
    private readonly IChaosSessionManager                 _chaosSessionManager;
    private readonly ILogger                              _logger;

    /// <summary>
    /// These read the project settings on each access, so values saved by `GetFeedbackDataAsync`
    /// appear as defaults on the next use.
    /// </summary>
    public string DefaultFeedbackName  => _projectSettings.FeedbackName;
    public string DefaultFeedbackEmail => _projectSettings.FeedbackEmail;

    public FeedbackDataProvider(IVersionReader versionReader, IEltadorInstance eltadorInstance,
                                ICadEnvironment cadEnvironment, IComputerStatsInquirer computerStatsInquirer,
                                IFingerprintProvider fingerprintProvider, IGpuProfileProvider gpuProfileProvider,
                                ILanguagesProvider languagesProvider, IProjectSettings projectSettings,
                                SettingsSerializer settingsSerializer, ISettingsDataProvider settingsDataProvider,
                                IChaosAccountManager chaosAccountManager, IChaosSessionManager chaosSessionManager, 
                                ILogger logger)
    {
        _versionReader        = versionReader;
        _eltadorInstance      = eltadorInstance;
        _cadEnvironment       = cadEnvironment;
        _computerStatsInquirer = computerStatsInquirer;
        _fingerprintProvider  = fingerprintProvider;
        _gpuProfileProvider   = gpuProfileProvider;
        _languagesProvider    = languagesProvider;
        _projectSettings      = projectSettings;
        _settingsSerializer   = settingsSerializer;
        _settingsDataProvider = settingsDataProvider;
        _chaosAccountManager  = chaosAccountManager;
        _chaosSessionManager  = chaosSessionManager;
        _logger               = logger;

        // A failure while looking up the account is ignored, so that construction always succeeds.
        try
        {
            DetermineDefaultEmailAddress();
        }
        catch
        {
        }
    }

    private void DetermineDefaultEmailAddress()
    {
        // Only fills the email when none is stored and an account with a non-empty email exists.
        // The value is assigned here but not saved.
        if (string.IsNullOrEmpty(_projectSettings.FeedbackEmail) && _chaosAccountManager.Account != null)
        {
            var mail = _chaosAccountManager.Account.Email;
            if (!string.IsNullOrEmpty(mail))
            {
                _projectSettings.FeedbackEmail = mail;
            }
        }
    }

    public bool TryGetSerializedFeedbackSettingsData(out string serializedSettingsData)
    {
        // Returns true whenever serialization does not throw; exceptions from the serializer
        // propagate to the caller.
        serializedSettingsData = _settingsSerializer.Serialize(_settingsDataProvider.CurrentSettingsData.GetSettingsProjection());
        return true;
    }

    public async Task<FeedbackData> GetFeedbackDataAsync(string name, string email, string subject,
                                                         string body, int rendererErrorCode)
    {
        var (machine, fingerprintBytes, defaultGpuInfo)
            = await GetMachineInfoAsync();

        ILicenseSession? licenseSession;
        
        // A new session is started only when the manager has no Eltador license session yet.
        if (!_chaosSessionManager.TryGetLicenseSession(ProductId.Eltador, out licenseSession))
        {
            // Creates a `CancellationTokenSource` that cancels after `LicenseTimeout.Default`.
            using var cancellationTokenSource = new CancellationTokenSource(LicenseTimeout.Default);
            try
            {
                _logger.LogInformation($"Calling {nameof(IChaosSessionManager)}.{nameof(IChaosSessionManager.BeginSessionAsync)}('{ProductId.Eltador}')...");
                await using (var newSession = await _chaosSessionManager.BeginSessionAsync(ProductId.Eltador, cancellationTokenSource.Token))
                {
                    _logger.LogInformation($"{nameof(IChaosSessionManager)}.{nameof(IChaosSessionManager.BeginSessionAsync)}('{ProductId.Eltador}') " +
                                           $"successfully returned {nameof(IProductSession)} with " +
                                           $"ProductId: {newSession.ProductId}; " +
                                           $"State: {newSession.State}; " +
                                           $"Error: {newSession.Error};");
                    // The session is read back from the manager after it begins; if that lookup
                    // fails, `licenseSession` stays null.
                    _chaosSessionManager.TryGetLicenseSession(ProductId.Eltador, out licenseSession);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("License session engagement was canceled.");
                // After a timeout the report is still built; a null session yields `LicenseType`
                // "None" and `LicenseError` "NoConnection".
                licenseSession = null;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                // Any other licensing failure is logged and rethrown, so no feedback data is
                // returned.
                throw;
            }
        }

        //
        // Save customer name and email address (for use as the default next time)
        //
        try
        {
            // Failing to save the defaults is ignored, so the report is still sent.
            _projectSettings.FeedbackName  = name;
            _projectSettings.FeedbackEmail = email;
            _projectSettings.Save();
        }
        catch
        {
        }

        // Stays empty if the renderer version cannot be read; that failure is logged only at Debug
        // level.
        var version = string.Empty;
        try
        {
            version = _eltadorInstance.GetVersion();
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Failed to get renderer version.", LogLevel.Debug);
        }

        return new FeedbackData
               {
                   EltadorVersion       = _versionReader.ReadProductVersion(),
                   RendererVersion      = version,
                   CustomerName         = name,
                   CustomerEmail        = email,
                   Subject              = subject,
                   Message              = body ?? string.Empty,
                   VersionBuildDate     = _versionReader.ReadBuildDate(),
                   DefaultGpu           = defaultGpuInfo,
                   GpuInfo              = FormatAllGpus(_computerStatsInquirer),
                   CpuInfo              = FormatAllCpus(_computerStatsInquirer),
                   MemoryInfo           = $"{machine.TotalVisibleMemorySizeMb} MB",
                   OsVersion            = machine.OsVersion,
                   UserName             = machine.UserName,
                   Machine              = machine.MachineName,
                   ProgramVersion       = _cadEnvironment.CadVersionInformation.ToInformationalString(),
                   MachineFingerprint   = FormatByteArray(fingerprintBytes),
                   Language             = _languagesProvider.ActiveLanguage.Name,
                   LicenseType          = licenseSession?.License?.Type.ToString() ?? "None",
                   LicenseError         = licenseSession?.Error.ToString()         ?? "NoConnection",
                   AccountId            = _chaosAccountManager.Account?.Id,
                   RendererErrorCode    = rendererErrorCode.ToString(),
               };
    }

    /// <summary>
    /// Runs on a pool thread so the synchronous hardware queries and the blocking wait on the GPU
    /// profile do not run on the caller's thread.
    /// </summary>
    private Task<(MachineDesc machine, byte[] fingerprintBytes, string defaultGpuInfo)> GetMachineInfoAsync() =>
        Task.Run(() =>
        {
            var machine = _computerStatsInquirer.GetMachineInfo();
            var fingerprintBytes = _fingerprintProvider.GetFingerprint();
            string defaultGpuInfo;

            try
            {
                // A GPU lookup failure puts the exception message in place of the GPU text.
                // Failures from the machine info or fingerprint calls instead propagate through
                // the returned task.
                defaultGpuInfo = FormatDefaultGpu(_gpuProfileProvider.GetPrimaryGpuProfileAsync().GetAwaiter().GetResult());
            }
            catch (Exception ex)
            {
                defaultGpuInfo = ex.Message;
            }

            return (machine, fingerprintBytes, defaultGpuInfo);
        });

    public static string FormatDefaultGpu(IGpuProfile gpu)
    {
        // For example, manufacturer "M", description "D" and driver "1.2" give "M | D | 1.2".
        return $"{gpu.Manufacturer} | {gpu.Description} | {gpu.DriverVersion}";
    }

    public static string FormatAllGpus(IComputerStatsInquirer computerStatsInquirer)
    {
        // Joins the string form of each video processor with no separator; an empty list gives an
        // empty string.
        return computerStatsInquirer.GetVideoProcessorInfo().Aggregate(string.Empty,
            (current, videoProcessorDesc) => current + videoProcessorDesc);
    }

    public static string FormatAllCpus(IComputerStatsInquirer computerStatsInquirer)
    {
        // Joins CPU entries the same way as `FormatAllGpus`, with no separator between them.
        return computerStatsInquirer.GetCpuInfo().Aggregate(string.Empty, (current, cpuDesc) => current + cpuDesc);
    }

    public static string FormatByteArray(byte[]? bytes)
    {
        // Base64-encodes the fingerprint, so bytes {1, 2, 3} become "AQID". A null array becomes
        // "(null)".
        return bytes is not null ? Convert.ToBase64String(bytes) : "(null)";
    }
}
