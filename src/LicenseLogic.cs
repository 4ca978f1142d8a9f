/*
 * Turns the selected license into observable feature flags for the UI and sends a numeric license
 * status to the renderer. The constructor computes the flags at once. It sends the status each
 * time the renderer instance reports it has started and each time the selected license changes.
 * The flags come from Update, which waits for the license to initialize. The renderer status comes
 * from GetRendererLicenseStatus, which maps the feature set, the type and the error to a
 * RendererLicenseStatus in a fixed order of checks.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Eltador.License;
using Eltador.License.Dto;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.Support;

namespace Eltador.RendererHost
{
    public class LicenseLogic : ObservableObject, Eltador.License.ILicenseLogic
    {
        private readonly IEltadorInstance _eltadorInstance;
        private bool _isFeatureExeExportAvailable;
        private bool _isFeatureScreenshotAvailable;
        private bool _isBuyEltadorButtonVisible;
        private bool _isFeatureVideoAvailable;
        private bool _isFeaturePanoramaAvailable;
        private bool _isFeatureWebStandaloneAvailable;
        private bool _isFeatureStartEltadorAvailable;
        private bool _isTrial;
        private bool _isFeatureVerasAvailable;
        private bool _isFeatureAiEnhancerAvailable;
        private readonly Eltador.License.IEltadorLicense _license;

        /// <summary>
        /// Update runs before either handler is attached, so the flags are set, or reset to false,
        /// before any event can arrive.
        /// </summary>
        public LicenseLogic(IEltadorInstance eltadorInstance, Eltador.License.IEltadorLicense license)
        {
            _eltadorInstance = eltadorInstance;
            _license = license;

            //Update license info to the renderer when Eltador in a state where it can accept messages
            Update();
            _eltadorInstance.AddStartedWeakEventHandler((_, _) => SendToEltador(), this);
            // On a license change the status is sent before Update runs. This order is harmless
            // because SendToEltador queries the license directly and does not read the flags.
            _license.SelectedLicenseChanged += (_, _) =>
            {
                SendToEltador();
                Update();
            };
        }

        public bool IsFeatureExeExportAvailable
        {
            get => _isFeatureExeExportAvailable;
            // Every flag setter is private and goes through SetProperty, so the flags change only
            // inside Update.
            private set => SetProperty(ref _isFeatureExeExportAvailable, value);
        }

        public bool IsFeatureScreenshotAvailable
        {
            get => _isFeatureScreenshotAvailable;
            private set => SetProperty(ref _isFeatureScreenshotAvailable, value);
        }

        public bool IsBuyEltadorButtonVisible
        {
            get => _isBuyEltadorButtonVisible;
            private set => SetProperty(ref _isBuyEltadorButtonVisible, value);
        }

        public bool IsFeatureVideoAvailable
        {
            get => _isFeatureVideoAvailable;
            private set => SetProperty(ref _isFeatureVideoAvailable, value);
        }

        public bool IsFeaturePanoramaAvailable
        {
            get => _isFeaturePanoramaAvailable;
            private set => SetProperty(ref _isFeaturePanoramaAvailable, value);
        }

        public bool IsFeatureWebStandaloneAvailable
        {
            get => _isFeatureWebStandaloneAvailable;
            private set => SetProperty(ref _isFeatureWebStandaloneAvailable, value);
        }

        public bool IsFeatureStartEltadorAvailable
        {
            get => _isFeatureStartEltadorAvailable;
            private set => SetProperty(ref _isFeatureStartEltadorAvailable, value);
        }

        public bool IsTrial
        {
            get => _isTrial;
            private set => SetProperty(ref _isTrial, value);
        }

        public bool IsFeatureVerasAvailable
        {
            get => _isFeatureVerasAvailable;
            private set => SetProperty(ref _isFeatureVerasAvailable, value);
        }

        public bool IsFeatureAiEnhancerAvailable
        {
            get => _isFeatureAiEnhancerAvailable;
            private set => SetProperty(ref _isFeatureAiEnhancerAvailable, value);
        }
        
        private void Update()
        {
            // Update feature availability depending on selected license
            var task = _license.EnsureInitializedAsync();

            // Any state other than RanToCompletion leads here: still running, faulted or
            // cancelled. The continuation reruns Update only after success. After a fault or
            // cancellation, every flag stays false until the next license change.
            if (task.Status != TaskStatus.RanToCompletion)
            {
                // The chained assignment sets each flag to false through its setter, so a license
                // that is not ready never leaves the flags from an earlier license showing.
                IsBuyEltadorButtonVisible =IsFeatureExeExportAvailable= IsFeatureScreenshotAvailable = IsFeatureVideoAvailable = IsFeaturePanoramaAvailable = IsFeatureWebStandaloneAvailable = IsFeatureStartEltadorAvailable = IsTrial = IsFeatureVerasAvailable = IsFeatureAiEnhancerAvailable = false;
                task.ContinueWith(t => Update(), TaskContinuationOptions.OnlyOnRanToCompletion);
                return;
            }
            
            IsBuyEltadorButtonVisible = _license.CanBeUpgraded();
            IsFeatureExeExportAvailable = _license.IsExeExportAvailable();
            IsFeatureScreenshotAvailable = _license.IsScreenshotAvailable();
            IsFeatureVideoAvailable = _license.IsVideoAvailable();
            IsFeaturePanoramaAvailable = _license.IsPanoramaAvailable();
            IsFeatureWebStandaloneAvailable = _license.IsFeatureWebStandaloneAvailable();
            IsFeatureStartEltadorAvailable = _license.IsStartEltadorAvailable();
            // IsTrial is true only for LicenseType.Trial. Every other type, including None, gives
            // false.
            IsTrial = _license.Type() == LicenseType.Trial;
            IsFeatureVerasAvailable = _license.IsVerasAvailable();
            IsFeatureAiEnhancerAvailable = _license.IsAiEnhancerAvailable();
        }

        private void SendToEltador()
        {
            // If the settings API cannot be obtained, nothing is sent and nothing is retried here.
            // The next started or license-change event sends the status again.
            using (var api = _eltadorInstance.BeginApiScope())
            {
                if (api.TryGetSettingsApi(out var settingsApi))
                {
                    // The enum is cast to int and sent as a decimal string under the key
                    // lic_status.
                    var licenseStatus = (int)GetRendererLicenseStatus(_license);
                    settingsApi.SetSettingsValue("lic_status", licenseStatus.ToString());
                }
            }
        }

        /// <summary>
        /// The checks run in order. A missing feature set or type gives GENERIC_ERROR before
        /// anything else. A promo license then returns NORMAL without its error being looked at.
        /// Only after that does the error decide the result, often together with the type.
        /// </summary>
        internal static RendererLicenseStatus GetRendererLicenseStatus(Eltador.License.IEltadorLicense license)
        {
            if (license.FeatureSet() == LicenseFeatureSet.None ||
                license.Type() == LicenseType.None)
            {
                return RendererLicenseStatus.GENERIC_ERROR;
            }

            if (license.IsPromo())
            {
                // short cut for promo license
                return RendererLicenseStatus.NORMAL;
            }

            // Deaktivated and Unconnected ignore the type. Any error value not listed falls back
            // to GENERIC_ERROR.
            return license.Error() switch
            {
                LicenseError.NoError => GetStatusForNoError(license.Type()),
                LicenseError.NoSeatLeft => GetStatusForNoSeatLeftError(license.Type()),
                LicenseError.Expired => GetStatusForExpiredError(license.Type()),
                LicenseError.Deaktivated => RendererLicenseStatus.DEACTIVATED,
                LicenseError.Unconnected => RendererLicenseStatus.SERVER_UNREACHABLE,
                _ => RendererLicenseStatus.GENERIC_ERROR,
            };
        }

        /// <summary>
        /// Trial reports TRIAL. Node, Floating, Volume and Promotional report NORMAL, and any other
        /// type reports GENERIC_ERROR.
        /// </summary>
        private static RendererLicenseStatus GetStatusForNoError(LicenseType type)
        {
            return type switch
            {
                LicenseType.Node => RendererLicenseStatus.NORMAL,
                LicenseType.Floating => RendererLicenseStatus.NORMAL,
                LicenseType.Trial => RendererLicenseStatus.TRIAL,
                LicenseType.Volume => RendererLicenseStatus.NORMAL,
                LicenseType.Promotional => RendererLicenseStatus.NORMAL,
                _ => RendererLicenseStatus.GENERIC_ERROR,
            };
        }

        /// <summary>
        /// Only Node and Floating have a meaning when no seat is left. For example, a Trial license
        /// with NoSeatLeft reports GENERIC_ERROR.
        /// </summary>
        private static RendererLicenseStatus GetStatusForNoSeatLeftError(LicenseType type)
        {
            return type switch
            {
                LicenseType.Node => RendererLicenseStatus.DEACTIVATED,
                LicenseType.Floating => RendererLicenseStatus.NO_FLOATING_SLOT,
                _ => RendererLicenseStatus.GENERIC_ERROR,
            };
        }

        /// <summary>
        /// Trial expiry is reported apart from the other types as TRIAL_EXPIRED. Promotional is not
        /// listed, so an expired Promotional type reaching this method gives GENERIC_ERROR.
        /// </summary>
        private static RendererLicenseStatus GetStatusForExpiredError(LicenseType type)
        {
            return type switch
            {
                LicenseType.Node => RendererLicenseStatus.LICENSE_EXPIRED,
                LicenseType.Floating => RendererLicenseStatus.LICENSE_EXPIRED,
                LicenseType.Trial => RendererLicenseStatus.TRIAL_EXPIRED,
                LicenseType.Volume => RendererLicenseStatus.LICENSE_EXPIRED,
                _ => RendererLicenseStatus.GENERIC_ERROR,
            };
        }
    }
}
