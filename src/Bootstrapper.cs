/*
 * Sets up an Autofac container for the renderer host through extension methods on ContainerBuilder
 * that register core providers, CAD interfaces, asset editing types, loggers and web service
 * clients. CAD interfaces and the rendering session are fetched lazily from the running app, so
 * resolving them only works once the CAD connection or session exists. Loggers are named after the
 * component that asks for them unless a name is passed explicitly. Web service clients get their
 * endpoint from a selector through a custom Autofac Parameter. Private helpers set the log level
 * and active language from a lifetime scope and react to the activation of the Eltador instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Autofac;
using Autofac.Core;
using Autofac.Core.Resolving.Pipeline;
using Eltador.AssetDeployment.Clients;
using Eltador.AssetDeployment2.Client;
using Eltador.AssetEditing.AssetConversion;
using Eltador.Assets;
using Eltador.AvaloniaTheme;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Sounds;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Views;
using Eltador.ClickTracking;
using Eltador.ClickTracking.Client;
using Eltador.Endpoints;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.EltadorSettings.Setting;
using Eltador.Execution;
using Eltador.Feedback;
using Eltador.Feedback.Client;
using Eltador.FileSystem;
using Eltador.License;
using Eltador.License.Client;
using Eltador.MaterialDeployment.Adapter;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.Network;
using Eltador.Panorama;
using Eltador.Panorama.Client;
using Eltador.RendererApi;
using Eltador.Settings;
using Eltador.UserAccount;
using Eltador.UserAccount.Client;
using Eltador.Versioning;
using Eltador.Versioning.Client;
using Eltador.ViewModels;
using Eltador.ViewModels.Assets;
using Eltador.ViewModels.SiteContext;
using Eltador.Views.RendererAssetLibrary.AssetMouseState;
using Eltador.WebStandalone;
using Eltador.WebStandalone.Client;

namespace Eltador.RendererHost;

public static class Bootstrapper
{
    /// <summary>
    /// Picks one endpoint from the set of all known endpoints; each web service client is
    /// registered with one of these.
    /// </summary>
    public delegate IWebServiceEndpoint EndpointSelector(IWebServiceEndpoints endpoints);

    /// <summary>
    /// Needs a scope where ILoggerFactory and IProjectSettings can already be resolved.
    /// </summary>
    private static void ConfigureLogLevel(ILifetimeScope scope)
    {
        var loggerFactory = scope.Resolve<ILoggerFactory>();
        // Setting ELTADOR_DEBUG_LOGGING to any value, even empty, forces Debug and overrides the
        // project setting; only an unset variable uses the project setting.
        loggerFactory.GlobalLogLevel = System.Environment.GetEnvironmentVariable("ELTADOR_DEBUG_LOGGING") == null
            ? scope.Resolve<IProjectSettings>().LogLevel
            : LogLevel.Debug;
    }

    /// <summary>
    /// Process and file system providers get a new instance per resolve, while a single
    /// HttpProvider is shared by the container.
    /// </summary>
    public static void RegisterCoreInterfaces(this ContainerBuilder builder)
    {
        builder.RegisterType<ProcessProvider>().As<IProcessProvider>();
        builder.RegisterType<NativeFileSystemProvider>().As<IFileSystemProvider>();
        builder.RegisterType<HttpProvider>().As<IHttpProvider>().SingleInstance();
    }

    public static void RegisterCadInterfaces(this ContainerBuilder builder)
    {
        RegisterCadInterface(m => m.Environment);
        RegisterCadInterface(m => m.Debug);
        RegisterCadInterface(m => m.Configuration);
        RegisterCadInterface(m => m.License);
        RegisterCadInterface(m => m.Assets);
        RegisterCadInterface(m => m.Sound);
        RegisterCadInterface(m => m.UploadManagement);
        RegisterCadInterface(m => m.Settings);
        RegisterCadInterface(m => m.FeedbackDialog);
        RegisterCadInterface(m => m.AboutDialog);
        RegisterCadInterface(m => m.RenderingSync);
        RegisterCadInterface(m => m.Documents);
        RegisterCadInterface(m => m.EmbeddedData);
        RegisterCadInterface(m => m.Views);
        RegisterCadInterface(m => m.StoredRenderings);
        RegisterCadInterface(m => m.Materials);
        RegisterCadInterface(m => m.SiteLocations);
        RegisterCadInterface(m => m.CustomObjects);

        // Singleton delegate that returns null, rather than throwing, when there is no current
        // app, main window or session.
        builder.Register(c =>
        {
            return new TryGetRenderingSession(() =>
                EltadorRendererApp.Current?.MainWindow?.ViewModel.RenderingSession);
        }).SingleInstance();
        // Not a singleton, so every resolve calls the delegate again and throws until a session
        // has been started.
        builder.Register<TryGetRenderingSession, ICadRenderingSession>(getSession => getSession.Invoke() ??
                                       throw new InvalidOperationException("Cad rendering session has not been started."));


        // Registers the ICad member picked by getInterface as a singleton, read from the app's CAD
        // connection task when it is first resolved.
        void RegisterCadInterface<T>(Func<ICad, T> getInterface)
        {
            builder.Register(c =>
                {
                    var connectionTask = EltadorRendererApp.Current?.CadConnectionTask;
                    // The check is true only for a completed task, so a missing app, a missing
                    // task and a connection still in progress all end in the same exception.
                    if (connectionTask?.IsCompleted != true)
                    {
                        throw new InvalidOperationException("CAD connection has not been established.");
                    }
                    // The task has already completed here, so this does not block; a faulted task
                    // rethrows its exception.
                    return getInterface(connectionTask.GetAwaiter().GetResult());
                })
                .SingleInstance();
        }
    }

    /// <summary>
    /// Only the shown registrations are added; the converter gets a new instance per resolve.
    /// </summary>
    private static void RegisterAssetEditingTypes(this ContainerBuilder builder)
    {
        builder.RegisterType<EltadorAssetConverter>()
            .As<IEltadorAssetConverter>();

        builder.RegisterType<MaterialPacker>().AsSelf();
    }

    /// <summary>
    /// The language is chosen in this order: an explicit non-null setting, then the installer
    /// language, then the setting's default.
    /// </summary>
    private static void SetActiveLanguage(ILifetimeScope lifetimeScope)
    {
        ObservableSettingsData settings = lifetimeScope.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        Language languageSetting = settings.GetSetting<Language>().Value;
        if (!settings.HasExplicitValue<Language>() || languageSetting is { Value: null })
        {
            // Writes the fallback into the setting object, so the current settings data holds the
            // chosen language from here on.
            languageSetting.Value = lifetimeScope.Resolve<IDeploymentSettingsProvider>().InstallerLanguage
                                    ?? languageSetting.DefaultValue;
        }

        var languageProvider = lifetimeScope.Resolve<ILanguagesProvider>();
        // An unusable language value is logged as a warning rather than stopping startup.
        try
        {
            languageProvider.SetActiveLanguage(languageSetting.Value);
        }
        catch(ArgumentException e)
        {
            lifetimeScope.ResolveLogger(nameof(Bootstrapper))
                .LogException(e, "Failed to set active language, continuing with en-US.", LogLevel.Warn);
        }

        // Applies constraints for whatever language the provider reports as active, even if
        // setting the language failed above.
        try
        {
            CultureSpecificPropertyConstraints.Apply(languageProvider.ActiveLanguage);
        }
        catch(InvalidOperationException e)
        {
            lifetimeScope.Resolve<ILoggerFactory>()
                .CreateLogger(nameof(CultureSpecificPropertyConstraints))
                .LogException(e);
        }
    }

    public static void RegisterLoggerFactory(this ContainerBuilder builder, ILoggerFactory loggerFactory)
    {
        builder.RegisterInstance(loggerFactory);
    }

    /// <summary>
    /// The build callback runs when the container is built, so a missing RegisterLoggerFactory call
    /// fails at build time instead of on the first logger resolve.
    /// </summary>
    public static void RegisterNamedLoggerFactory(this ContainerBuilder builder)
    {
        builder.Register(BuildNamedLogger);
        builder.RegisterBuildCallback(s =>
        {
            if (!s.IsRegistered<ILoggerFactory>())
                throw new InvalidOperationException("No logger factory registered. Call RendererHost.Bootstrapper.RegisterLoggerFactory. This should be your first registration call.");
        });
    }

    /// <summary>
    /// An explicit string TypedParameter, as passed by ResolveLogger, names the logger; more than
    /// one such parameter makes SingleOrDefault throw.
    /// </summary>
    private static ILogger BuildNamedLogger(IComponentContext context, IEnumerable<Parameter> parameters)
    {
        var loggerFactory = context.Resolve<ILoggerFactory>();
        var loggerNameParameter =
            parameters.OfType<TypedParameter>().SingleOrDefault(p => p.Type == typeof(string));
        if (loggerNameParameter is not null)
            return loggerFactory.CreateLogger((string)loggerNameParameter.Value);

        try
        {
            // Takes the second in-progress request as the component being built that asked for the
            // logger; for a constructor taking ILogger in a class FooService, the logger is named
            // "FooService".
            var s = ((ResolveRequestContext)context).Operation.InProgressRequests.ElementAt(1).Service;
            // Typed services use the short type name; any other service kind uses its Description.
            return loggerFactory.CreateLogger(s switch
            {
                TypedService service => service.ServiceType.Name,
                { } service => service.Description,
            });
        }
        catch(ArgumentOutOfRangeException)
        {
            // When nothing depends on the logger there is no second request, so ElementAt throws
            // and the caller is pointed to ResolveLogger.
            throw new InvalidOperationException(
                "To directly resolve a logger, use the 'ResolveLogger' extension method.");
        }
    }

    /// <summary>
    /// Passes the name as the string TypedParameter that BuildNamedLogger looks for.
    /// </summary>
    public static ILogger ResolveLogger(this ILifetimeScope scope, string name)
    {
        return scope.Resolve<ILogger>(new TypedParameter(typeof(string), name));
    }

    /// <summary>
    /// The endpoint set is a single shared instance; every client below is a singleton of its
    /// interface, and several clients share one endpoint selector.
    /// </summary>
    public static void RegisterWebServicesTypes(this ContainerBuilder builder)
    {
        builder.RegisterType<WebServicesEndpoints>()
            .As<IWebServiceEndpoints>()
            .SingleInstance();

        WebServiceResolver<UserAccountClient, IUserAccountClient>.Register(builder,
            UserAccountWebServiceOptions.UseUserAccountEndpoint);

        WebServiceResolver<LicenseClient, ILicenseClient>.Register(builder,
            LicenseWebServiceOptions.UseLicenseEndpoint);
        WebServiceResolver<LicenseServerConnectionTester, ILicenseServerConnectionTester>.Register(builder,
            LicenseWebServiceOptions.UseLicenseEndpoint);
        WebServiceResolver<ClickTrackingClient, IClickTrackingClient>.Register(builder,
            ClickTrackingWebServiceOptions.UseClickTrackingEndpoint);
        WebServiceResolver<FeedbackClient, IFeedbackClient>.Register(builder,
            FeedbackWebServiceOptions.UseFeedbackEndpoint);
        WebServiceResolver<VersioningClient, IVersioningClient>.Register(builder,
            VersioningWebServiceOptions.UseVersioningEndpoint);

        WebServiceResolver<PanoramaClient, IPanoramaClient>.Register(builder,
            PanoramaWebServiceOptions.UsePanoramaEndpoint);
        WebServiceResolver<LegacyPanoramaClient, ILegacyPanoramaClient>.Register(builder,
            PanoramaWebServiceOptions.UseLegacyPanoramaEndpoint);

        WebServiceResolver<OnlineWebStandaloneClient, IOnlineWebStandaloneClient>.Register(builder,
            WebStandaloneWebServiceOptions.UseWebStandaloneEndpoint);
        WebServiceResolver<AccountWebStandaloneClient, IAccountWebStandaloneClient>.Register(builder,
            WebStandaloneWebServiceOptions.UseWebStandaloneEndpoint);

        // The two AssetDeployment namespaces are named in full because both hold an
        // AssetDeploymentWebServiceOptions class.
        WebServiceResolver<AssetApiClient, IAssetApiClient>.Register(builder,
            AssetDeployment2.AssetDeploymentWebServiceOptions.UseAssetDeploymentEndpoint);
        WebServiceResolver<VariantApiClient, IVariantApiClient>.Register(builder,
            AssetDeployment2.AssetDeploymentWebServiceOptions.UseAssetDeploymentEndpoint);
        WebServiceResolver<CategoryApiClient, ICategoryApiClient>.Register(builder,
            AssetDeployment2.AssetDeploymentWebServiceOptions.UseAssetDeploymentEndpoint);
        WebServiceResolver<ContentProviderApiClient, IContentProviderApiClient>.Register(builder,
            AssetDeployment2.AssetDeploymentWebServiceOptions.UseAssetDeploymentEndpoint);
        WebServiceResolver<RenderAssetApiClient, IRenderAssetApiClient>.Register(builder,
            AssetDeployment2.AssetDeploymentWebServiceOptions.UseAssetDeploymentEndpoint);
        WebServiceResolver<TagApiClient, ITagApiClient>.Register(builder,
            AssetDeployment2.AssetDeploymentWebServiceOptions.UseAssetDeploymentEndpoint);
        WebServiceResolver<AccessCodeApiClient, IAccessCodeApiClient>.Register(builder,
            AssetDeployment2.AssetDeploymentWebServiceOptions.UseAssetDeploymentEndpoint);

        WebServiceResolver<MaterialClient, IMaterialClient>.Register(builder,
            MaterialDeploymentWebServiceOptions.UseMaterialDeploymentEndpoint);
        WebServiceResolver<MaterialDeploymentClient, IMaterialDeploymentClient>.Register(builder,
            MaterialDeploymentWebServiceOptions.UseMaterialDeploymentEndpoint);
        WebServiceResolver<AccessCodeClient, IAccessCodeClient>.Register(builder,
            MaterialDeploymentWebServiceOptions.UseMaterialDeploymentEndpoint);

        WebServiceResolver<AssetRenderDataApiClient, IAssetRenderDataApiClient>.Register(builder,
            AssetDeployment.AssetDeploymentWebServiceOptions.UseLegacyAssetDeploymentEndpoint);
    }

    /// <summary>
    /// Resolves SettingsDataProvider while the instance is still activating, so it is created
    /// before the instance is handed out.
    /// </summary>
    private static void EltadorInstanceActivating(IActivatingEventArgs<RendererHostEltadorInstance> activatingEventArgs)
    {
        activatingEventArgs.Context.Resolve<SettingsDataProvider>();
    }

    /// <summary>
    /// Each resolve here is done only for the side effects of creating that component once the
    /// instance exists.
    /// </summary>
    private static void EltadorInstanceActivated(IActivatedEventArgs<RendererHostEltadorInstance> activatedEventArgs)
    {
        IComponentContext context = activatedEventArgs.Context;

        context.Resolve<VisualSettingsManager>(); // To ensure settings are copied to 3D engine
        context.Resolve<IRendererSettingsUpdater>(); // To ensure settings are copied to renderer
        context.Resolve<ISiteContextController>(); // To ensure site context is set right.
        activatedEventArgs.Instance.RegisterShuttingDownListeners();

        context.Resolve<EltadorAssetManager>(); // To ensure asset start hover rendering works
        context.Resolve<LinkToRendererAssetInteractionController>(); // To ensure that asset editing is enabled when click on renderer asset node.
    }

    /// <summary>
    /// Supplies the selected endpoint to any constructor parameter of type IWebServiceEndpoint; all
    /// other parameters are left to normal resolution.
    /// </summary>
    public class WebServiceResolver<TImlpementation, TInterface> : Parameter
    {
        private readonly EndpointSelector _endpointSelector;

        private WebServiceResolver(EndpointSelector endpointSelector)
        {
            _endpointSelector = endpointSelector;
        }

        public override bool CanSupplyValue(ParameterInfo pi, IComponentContext context,
            [NotNullWhen(returnValue: true)] out Func<object?>? valueProvider)
        {
            if (pi.ParameterType == typeof(IWebServiceEndpoint))
            {
                // The endpoint is looked up only when Autofac calls the provider, through the
                // context captured here.
                valueProvider = ()=> 
                    _endpointSelector(context.Resolve<IWebServiceEndpoints>());
                return true;
            }

            valueProvider = null;
            return false;
        }

        /// <summary>
        /// The implementation is registered as itself so it can be built with this parameter; only
        /// a resolve through TInterface gets the endpoint selector and shares one instance, while
        /// resolving TImlpementation directly does neither.
        /// </summary>
        public static void Register(ContainerBuilder builder, EndpointSelector endpointSelector)
        {
            builder.RegisterType<TImlpementation>();
            builder.Register(c =>
                    c.Resolve<TImlpementation>(new WebServiceResolver<TImlpementation, TInterface>(endpointSelector)))
                .As<TInterface>()
                .SingleInstance();
        }
    }

    /// <summary>
    /// Reports the normalized host CAD name and the version of the assembly that holds this class.
    /// </summary>
    private class LicenseVersionProvider : IVersionProvider
    {
        public LicenseVersionProvider(Eltador.Cad.ICadEnvironment cadEnvironment)
        {
            HostName = StableHostNames.ToStableHostName(cadEnvironment.HostCad);
            // Assumes the assembly name carries a version; the null-forgiving operator hides the
            // null case.
            EltadorVersion = typeof(LicenseVersionProvider).Assembly
                .GetName().Version!.ToString();
        }

        public string HostName { get; }

        public string EltadorVersion { get; }
    }
}
