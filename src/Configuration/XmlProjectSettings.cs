/*
 * Keeps per-user preferences in memory and mirrors them to an XML file. The constructor builds the
 * file path and calls Load. Property setters go through the SetProperty override, which raises
 * SettingChanged, and Save serializes every setting into one fresh document that replaces the
 * file. Last-used paths and skipped versions save immediately whenever they change. The proxy
 * password goes either under its plain element or encrypted under a second element, depending on
 * whether it changed since loading. Load and Save catch and log their own errors, so a missing or
 * damaged file leaves defaults in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Eltador.EltadorSettings;
using Avalonia.Media;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.ViewModels;
using Avalonia.Media.Immutable;

namespace Eltador.RendererHost.Configuration
{
    /// <summary>
    /// Per-user XML settings kept in Eltador.config under the local user data folder. The file is
    /// loaded on construction and rewritten in full on every Save.
    /// </summary>
    public class XmlProjectSettings
        : ObservableObject
        , IProjectSettings
    {
        private readonly string                           _fileName;
        private readonly IFileSystemProvider              _fileSystemProvider;
        private readonly ILogger                          _logger;
        private readonly Dictionary<string, string>       _lastUsedPaths;
        private readonly HashSet<string>                  _skippedVersions;
        /// <summary>
        /// Plain-text password read from the LicProxyPassword element; Save compares the current
        /// password against it to choose which element to write. It stays null when the file held
        /// an encrypted password.
        /// </summary>
        private          string                           _originalUnencryptedProxyPassword;
        private          PluginEndpointType               _webservicesEndpoint;
        private          bool                             _isAlphaUser;
        private          string                           _feedbackName;
        private          string                           _feedbackEmail;
        private          bool                             _surveyAnswered;
        private          bool                             _suppressCriticalGraphicsDriverWarning;
        private          bool                             _prioritizePreConfigDuringStartup;
        

        /// <summary>
        /// Raised at the end of every Save call, including after a write that failed and was
        /// logged.
        /// </summary>
        public event EventHandler                            Saved;
        /// <summary>
        /// Raised by the SetProperty override only for real value changes, and not for the four
        /// properties that override excludes.
        /// </summary>
        public event EventHandler<ProjectSettingChangedEventArgs> SettingChanged;

        public XmlProjectSettings(
            IFileSystemProvider      fileSystemProvider,
            IApplicationDirectories applicationDirectories,
            ILogger                  logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _fileName           = System.IO.Path.Combine(applicationDirectories.LocalUserData, "Eltador.config");
            _logger             = logger;
            _lastUsedPaths      = new Dictionary<string, string>();
            _skippedVersions    = new HashSet<string>();
            // Load assigns through the property setters, but no handlers can be attached yet, so
            // SettingChanged has no subscribers during construction.
            Load();
        }

        /// <summary>
        /// Load changes the members of this existing instance rather than replacing it.
        /// </summary>
        public Eltador.License.WebProxySettings WebProxySettings { get; protected set; } = new Eltador.License.WebProxySettings();

        /// <summary>
        /// An auto-property, so unlike most settings here it raises neither PropertyChanged nor
        /// SettingChanged when set.
        /// </summary>
        public bool                        IsDeveloper { get; set; }

        public PluginEndpointType          WebservicesEndpoint
        {
            get => _webservicesEndpoint;
            set => SetProperty(ref _webservicesEndpoint, value);
        }

        private string                     _verasEndpoint                          = "https://veras.evolvelab.io";
        private bool _usageReportingActive = true;
        public string VerasEndpoint
        {
            get => _verasEndpoint;
            set => SetProperty(ref _verasEndpoint, value);
        }

        public bool UsageReportingActive
        {
            get => _usageReportingActive;
            // With a private setter, the value comes only from the loaded file or the default of
            // true.
            private set => SetProperty(ref _usageReportingActive, value);
        }

        public bool IsAlphaUser
        {
            get => _isAlphaUser;
            set => SetProperty(ref _isAlphaUser, value);
        }

        [UserData]
        public string FeedbackName
        {
            get => _feedbackName;
            set => SetProperty(ref _feedbackName, value);
        }

        [UserData]
        public string FeedbackEmail
        {
            get => _feedbackEmail;
            set => SetProperty(ref _feedbackEmail, value);
        }

        private bool _showDocumentsWarning = true;
        private bool _showFirstStepsWindow = true;
        private bool _showLicenseExpirationWindow = true;
        private bool _showCustomerSatisfactionSurvey = true;
        private DateTime _surveySuppressDate = DateTime.MinValue;
        private LogLevel _logLevel = LogLevel.Info;
        private bool _lightPresetClosePromptEnabled = true;

        public bool ShowDocumentsWarning
        {
            get => _showDocumentsWarning;
            set => SetProperty(ref _showDocumentsWarning, value);
        }

        public bool ShowFirstStepsWindow
        {
            get => _showFirstStepsWindow;
            set => SetProperty(ref _showFirstStepsWindow, value);
        }

        public bool ShowLicenseExpirationWindow
        {
            get => _showLicenseExpirationWindow;
            set => SetProperty(ref _showLicenseExpirationWindow, value);
        }

        public bool ShowCustomerSatisfactionSurvey
        {
            get => _showCustomerSatisfactionSurvey;
            set => SetProperty(ref _showCustomerSatisfactionSurvey, value);
        }

        public bool SurveyAnswered
        {
            get => _surveyAnswered;
            set => SetProperty(ref _surveyAnswered, value);
        }

        public DateTime SurveySuppressDate
        {
            get => _surveySuppressDate;
            set => SetProperty(ref _surveySuppressDate, value);
        }

        public LogLevel LogLevel
        {
            get => _logLevel;
            set => SetProperty(ref _logLevel, value);
        }

        public bool SuppressCriticalGraphicsDriverWarning
        {
            get => _suppressCriticalGraphicsDriverWarning;
            set => SetProperty(ref _suppressCriticalGraphicsDriverWarning, value);
        }

        public bool PrioritizePreConfigDuringStartup
        {
            get => _prioritizePreConfigDuringStartup;
            set => SetProperty(ref _prioritizePreConfigDuringStartup, value);
        }

        public bool LightPresetClosePromptEnabled {
            get => _lightPresetClosePromptEnabled;
            set => SetProperty(ref _lightPresetClosePromptEnabled, value);
        }

        /// <summary>
        /// Returns the stored path only if it still exists as a directory or a file. An unknown
        /// key, a missing target or an exception from the file system checks all yield null. For
        /// example, a key mapped to a deleted folder returns null but stays stored.
        /// </summary>
        public string? GetLastUsedPath(string key)
        {
            try
            {
                if (_lastUsedPaths.TryGetValue(key, out var path) && (_fileSystemProvider.DirectoryExists(path) || _fileSystemProvider.Exists(path)))
                    return path;
            }
            catch
            {
                // ignore any errors and safe fallback to default
            }

            return null;
        }

        public void SetLastUsedPath(string key, string path)
        {
            // An empty or whitespace path removes the key instead of storing it, so the next
            // GetLastUsedPath returns null.
            if (string.IsNullOrWhiteSpace(path))
                _lastUsedPaths.Remove(key);
            else
                _lastUsedPaths[key] = path;
            // Persists at once, rewriting the whole file for this single change.
            Save();
        }

        public IReadOnlySet<string> SkippedVersions => _skippedVersions;

        public void AddSkippedVersion(string version)
        {
            // The HashSet ignores duplicates, but Save still runs and rewrites the file.
            _skippedVersions.Add(version);
            Save();
        }

        public void Save()
        {
            try
            {
                // The document is built in memory first, so a failure while serializing skips the
                // write and leaves the existing file untouched.
                using (var stream = new StringWriter())
                {
                    var xml = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
                    xml.Add(new XElement("ProjectSettings"));
                    var rootElement = xml.Root;

                    rootElement.Add(new XElement("LicUseSystemProxy", WebProxySettings.UseSystemProxy));
                    rootElement.Add(new XElement("LicProxyUrl", WebProxySettings.Url));
                    rootElement.Add(new XElement("LicProxyPort", WebProxySettings.Port));
                    rootElement.Add(new XElement("LicProxyUsername", WebProxySettings.Username));
                    // Nothing is written for an empty password, so the next Load finds neither
                    // password element and the password becomes null.
                    if (!string.IsNullOrEmpty(WebProxySettings.Password))
                    {
                        // If the password has not been changed since reading the file, we don't have to encrypt it again
                        if (WebProxySettings.Password == _originalUnencryptedProxyPassword)
                            rootElement.Add(new XElement("LicProxyPassword", WebProxySettings.Password));
                        else
                            rootElement.Add(new XElement("LicProxyPasswordV2", LowSecurityStringEncryptor.Encrypt(WebProxySettings.Password)));
                    }
                    // Stored as an upper-case name. An enum value without a mapping is saved as
                    // empty text, which Load turns back into Production.
                    rootElement.Add(new XElement("WebservicesEndpoint", ConvertEndpointTypeToString(WebservicesEndpoint)));
                    rootElement.Add(new XElement("VerasEndpoint", VerasEndpoint));
                    rootElement.Add(new XElement("UsageReportingActive", UsageReportingActive));
                    rootElement.Add(new XElement("IsAlphaUser", IsAlphaUser));
                    rootElement.Add(new XElement("IsDeveloper", IsDeveloper));
                    rootElement.Add(new XElement("FeedbackName", FeedbackName));
                    rootElement.Add(new XElement("FeedbackEmail", FeedbackEmail));
                    rootElement.Add(new XElement("ShowDocumentsWarning", ShowDocumentsWarning));
                    rootElement.Add(new XElement("ShowFirstStepsWindow", ShowFirstStepsWindow));
                    rootElement.Add(new XElement("ShowLicenseExpirationWindow", ShowLicenseExpirationWindow));
                    rootElement.Add(new XElement("ShowCustomerSatisfactionSurvey", ShowCustomerSatisfactionSurvey));
                    rootElement.Add(new XElement("SurveyAnswered", SurveyAnswered));
                    // XElement writes the DateTime in XML round-trip form, which the DateTime?
                    // cast in Load reads back.
                    rootElement.Add(new XElement("SurveySuppressDate", SurveySuppressDate));
                    // Written as the enum member name, which Enum.TryParse in Load accepts.
                    rootElement.Add(new XElement("LogLevel", LogLevel));
                    rootElement.Add(new XElement("SuppressCriticalGraphicsDriverWarning", SuppressCriticalGraphicsDriverWarning));
                    rootElement.Add(new XElement("PrioritizePreConfigDuringStartup", PrioritizePreConfigDuringStartup));
                    rootElement.Add(new XElement("LightPresetClosePromptEnabled", LightPresetClosePromptEnabled));
                    // Each dictionary entry becomes a LastUsedPath element with Key and Value
                    // attributes; the KeyValuePair argument selects this ToPathElement overload.
                    rootElement.Add(_lastUsedPaths.Select(ToPathElement).ToArray());
                    // Each skipped version becomes a SkippedVersion element holding the version as
                    // its text.
                    rootElement.Add(_skippedVersions.Select(ToPathElement));

                    xml.Save(stream);

                    // Creates the user data folder before the first write.
                    _fileSystemProvider.CreateDirectory(System.IO.Path.GetDirectoryName(_fileName));
                    _fileSystemProvider.WriteAllText(_fileName, stream.ToString());
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e, "Error saving project settings");
            }

            // Raised after the catch, so listeners are notified whether or not the write
            // succeeded.
            Saved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Element and attribute names shared by the ToPathElement writers and the reading loops at
        /// the end of Load. Changing one stops existing files from being read back.
        /// </summary>
        private const string LastUsedPathName = "LastUsedPath";
        private const string SkippedVersionPathName = "SkippedVersion";
        private const string KeyName = "Key";
        private const string ValueName = "Value";

        private static XElement ToPathElement(KeyValuePair<string, string> kvp)
        {
            var element = new XElement(LastUsedPathName);
            element.SetAttributeValue(KeyName, kvp.Key);
            element.SetAttributeValue(ValueName, kvp.Value);
            return element;
        }

        private static XElement ToPathElement(string version)
        {
            var element = new XElement(SkippedVersionPathName);
            element.SetValue(version);
            return element;
        }

        /// <summary>
        /// Applies the file's values over the current ones. A setting whose element is missing
        /// keeps its present value, except Url, Username, the password and FeedbackEmail, which
        /// become null, and FeedbackName, which becomes empty. A cast or parse failure stops at
        /// that setting and is logged; earlier settings stay applied and later ones stay unchanged.
        /// </summary>
        public void Load()
        {
            // The constructor assigns the provider before calling Load, so this return is taken
            // only when a null provider was passed in.
            if (_fileSystemProvider == null)
                return;

            try
            {
                // A missing file is not an error; every setting keeps its default.
                if (_fileSystemProvider.Exists(_fileName))
                {
                    var xml = XDocument.Parse(_fileSystemProvider.ReadAllText(_fileName));
                    var rootElement = xml.Root;
                    if (rootElement == null)
                        return;
                    // The nullable casts return null for a missing element, so ?? keeps the
                    // current value. Text that is not a valid boolean throws and ends loading
                    // here.
                    WebProxySettings.UseSystemProxy     = (bool?)                      rootElement.Element("LicUseSystemProxy")    ?? WebProxySettings.UseSystemProxy    ;
                    WebProxySettings.Url                = (string?)                    rootElement.Element("LicProxyUrl")          ;
                    // The element text is read as an int and then narrowed to short.
                    WebProxySettings.Port               = (short?)(int?)               rootElement.Element("LicProxyPort")         ?? WebProxySettings.Port              ;
                    WebProxySettings.Username           = (string?)                    rootElement.Element("LicProxyUsername")     ;
                    var proxyPassword                   = (string?)                    rootElement.Element("LicProxyPassword")     ;
                    var encryptedProxyPassword          = (string?)                    rootElement.Element("LicProxyPasswordV2")   ;

                    // The encrypted element wins when both are present. If decryption fails, the
                    // error is logged and the plain element's value, possibly null, is used
                    // instead.
                    if (!string.IsNullOrEmpty(encryptedProxyPassword))
                    {
                        try
                        {
                            proxyPassword = LowSecurityStringEncryptor.Decrypt(encryptedProxyPassword);
                        }
                        catch (Exception e)
                        {
                            _logger.LogException(e, "Failed to decrypt proxy password");
                        }
                    }
                    else
                    {
                        // Only a password from the plain element is remembered, so Save writes an
                        // unchanged plain password back to its plain element and encrypts any
                        // other.
                        _originalUnencryptedProxyPassword = proxyPassword;
                    }

                    WebProxySettings.Password           = proxyPassword;

                    var endpoint                        = (string?)                    rootElement.Element("WebservicesEndpoint");
                    // Missing or unrecognized text maps to Production.
                    WebservicesEndpoint                 = ConvertStringToEndpointType(endpoint);
                    
                    VerasEndpoint                       = (string?)                     rootElement.Element("VerasEndpoint")           ?? VerasEndpoint;
                    UsageReportingActive                = (bool?)                       rootElement.Element("UsageReportingActive")    ?? UsageReportingActive;
                    IsAlphaUser                         = (bool?)                       rootElement.Element("IsAlphaUser")             ?? IsAlphaUser;
                    IsDeveloper                         = (bool?)                       rootElement.Element("IsDeveloper")             ?? IsDeveloper;
                    // A missing name becomes an empty string rather than null.
                    FeedbackName                        = (string?)                     rootElement.Element("FeedbackName")            ?? "";
                    FeedbackEmail                       = (string?)                     rootElement.Element("FeedbackEmail");
                    ShowDocumentsWarning                = (bool?)                       rootElement.Element("ShowDocumentsWarning")         ?? ShowDocumentsWarning;
                    ShowFirstStepsWindow                = (bool?)                       rootElement.Element("ShowFirstStepsWindow")         ?? ShowFirstStepsWindow;
                    ShowLicenseExpirationWindow         = (bool?)                       rootElement.Element("ShowLicenseExpirationWindow")  ?? ShowLicenseExpirationWindow;
                    ShowCustomerSatisfactionSurvey      = (bool?)                       rootElement.Element("ShowCustomerSatisfactionSurvey")  ?? ShowCustomerSatisfactionSurvey;
                    SurveyAnswered                      = (bool?)                       rootElement.Element("SurveyAnswered")                  ?? SurveyAnswered;
                    SurveySuppressDate                  = (DateTime?)                   rootElement.Element("SurveySuppressDate")              ?? SurveySuppressDate;
                    // A missing or unparseable LogLevel keeps the current level, Info by default.
                    if (Enum.TryParse(rootElement.Element("LogLevel")?.Value, out LogLevel logLevel))
                        LogLevel                        = logLevel;
                    SuppressCriticalGraphicsDriverWarning = (bool?)                     rootElement.Element("SuppressCriticalGraphicsDriverWarning")      ?? SuppressCriticalGraphicsDriverWarning;
                    PrioritizePreConfigDuringStartup    = (bool?)                       rootElement.Element("PrioritizePreConfigDuringStartup")           ?? PrioritizePreConfigDuringStartup;
                    LightPresetClosePromptEnabled       = (bool?)                       rootElement.Element("LightPresetClosePromptEnabled")              ?? LightPresetClosePromptEnabled;

                    // Last-used paths are replaced by the file's set, while the skipped versions
                    // below are added to those already held.
                    _lastUsedPaths.Clear();
                    foreach (var element in rootElement.Elements(LastUsedPathName))
                    {
                        // An element missing its Key or Value attribute throws here; the outer
                        // catch logs it, and no further entries or skipped versions are read.
                        var key = element.Attribute(KeyName).Value;
                        _lastUsedPaths[key] = element.Attribute(ValueName).Value;
                    }

                    foreach (var element in rootElement.Elements(SkippedVersionPathName))
                    {
                        _skippedVersions.Add(element.Value);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e, "Error loading project settings");
            }
        }

        /// <summary>
        /// Hides the base SetProperty so that every setter in this class also raises
        /// SettingChanged, but only when the base reports a real change. For example, assigning
        /// true to ShowFirstStepsWindow while it is already true returns false and raises nothing.
        /// </summary>
        protected new bool SetProperty<T>(ref T propertyVariable, T value, [CallerMemberName] string propertyName = "")
        {
            if (base.SetProperty(ref propertyVariable, value, propertyName))
            {
                // These settings are stored globally for all users and should only be altered during installation or via the preference dialog
                if (propertyName != nameof(WebservicesEndpoint)
                    && propertyName != nameof(VerasEndpoint)
                    && propertyName != nameof(FeedbackName)
                    && propertyName != nameof(FeedbackEmail))
                {
                    // The event carries the property name supplied by CallerMemberName and the new
                    // value.
                    SettingChanged?.Invoke(this, new ProjectSettingChangedEventArgs(propertyName, value));
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// The reverse of ConvertStringToEndpointType for the three mapped values.
        /// </summary>
        private string ConvertEndpointTypeToString(PluginEndpointType type)
        {
            return type switch
            {
                PluginEndpointType.Production => "PRODUCTION",
                PluginEndpointType.Sandbox    => "SANDBOX",
                PluginEndpointType.Local      => "LOCAL",
                _                             => string.Empty
            };
        }

        /// <summary>
        /// Matching is case-sensitive, so text such as "sandbox" in the file falls through to the
        /// default and yields Production rather than Sandbox.
        /// </summary>
        private PluginEndpointType ConvertStringToEndpointType(string? type)
        {
            return type switch
            {
                "PRODUCTION" => PluginEndpointType.Production,
                "SANDBOX" => PluginEndpointType.Sandbox,
                "LOCAL" => PluginEndpointType.Local,
                _ => PluginEndpointType.Production
            };
        }
    }
}
