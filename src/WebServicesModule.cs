/*
 * Autofac module that registers web service clients as singletons, each bound to an endpoint
 * picked from one shared IWebServiceEndpoints. For each client, WebServiceResolver.Register
 * registers the concrete type and then a factory for the interface that resolves that concrete
 * type with a resolver parameter. While the client is being constructed, that parameter supplies
 * the endpoint chosen by a selector delegate and, when one was given, a relative URI for string
 * parameters. Several clients share a selector and therefore the same endpoint.
 */
using Autofac;
using Autofac.Core;
using Eltador.AssetDeployment;
using Eltador.AssetDeployment.Clients;
using Eltador.ClickTracking;
using Eltador.ClickTracking.Client;
using Eltador.Endpoints;
using Eltador.Feedback;
using Eltador.Feedback.Client;
using Eltador.License;
using Eltador.License.Client;
using Eltador.MaterialDeployment.Adapter;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.Panorama;
using Eltador.Panorama.Client;
using Eltador.Versioning;
using Eltador.Versioning.Client;
using Eltador.WebStandalone;
using Eltador.WebStandalone.Client;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Eltador.RendererHost;

public class WebServicesModule : Autofac.Module
{
    /// <summary>
    /// Picks one endpoint out of the full endpoint set; the registrations pass option methods such
    /// as LicenseWebServiceOptions.UseLicenseEndpoint as this delegate.
    /// </summary>
    public delegate IWebServiceEndpoint EndpointSelector(IWebServiceEndpoints endpoints);

    protected override void Load(ContainerBuilder builder)
    {
        // One shared endpoint set; every selector reads from this same instance.
        builder.RegisterType<WebServicesEndpoints>().As<IWebServiceEndpoints>().SingleInstance();

        // None of the registrations below pass a relative URI, so the resolver supplies only the
        // endpoint and string constructor parameters are left to the container.
        WebServiceResolver<LicenseClient, ILicenseClient>.Register(
            builder,
            LicenseWebServiceOptions.UseLicenseEndpoint);
        WebServiceResolver<LicenseServerConnectionTester, ILicenseServerConnectionTester>.Register(
            builder,
            LicenseWebServiceOptions.UseLicenseEndpoint);

        WebServiceResolver<ClickTrackingClient, IClickTrackingClient>.Register(
            builder,
            ClickTrackingWebServiceOptions.UseClickTrackingEndpoint);

        WebServiceResolver<FeedbackClient, IFeedbackClient>.Register(
            builder,
            FeedbackWebServiceOptions.UseFeedbackEndpoint);

        WebServiceResolver<VersioningClient, IVersioningClient>.Register(
            builder,
            VersioningWebServiceOptions.UseVersioningEndpoint);

        WebServiceResolver<PanoramaClient, IPanoramaClient>.Register(
            builder,
            PanoramaWebServiceOptions.UsePanoramaEndpoint);

        WebServiceResolver<OnlineWebStandaloneClient, IOnlineWebStandaloneClient>.Register(
            builder,
            WebStandaloneWebServiceOptions.UseWebStandaloneEndpoint);
        WebServiceResolver<AccountWebStandaloneClient, IAccountWebStandaloneClient>.Register(
            builder,
            WebStandaloneWebServiceOptions.UseWebStandaloneEndpoint);
        WebServiceResolver<WebStandaloneMigrationClient, IWebStandaloneMigrationClient>.Register(
            builder,
            WebStandaloneWebServiceOptions.UseWebStandaloneEndpoint);

        // MaterialDeployment
        WebServiceResolver<MaterialClient, IMaterialClient>.Register(
            builder,
            MaterialDeploymentWebServiceOptions.UseMaterialDeploymentEndpoint);
        WebServiceResolver<MaterialDeploymentClient, IMaterialDeploymentClient>.Register(
            builder,
            MaterialDeploymentWebServiceOptions.UseMaterialDeploymentEndpoint);
        WebServiceResolver<AccessCodeClient, IAccessCodeClient>.Register(
            builder,
            MaterialDeploymentWebServiceOptions.UseMaterialDeploymentEndpoint);

        // This client is bound to the legacy asset deployment endpoint.
        WebServiceResolver<AssetRenderDataApiClient, IAssetRenderDataApiClient>.Register(
            builder,
            AssetDeploymentWebServiceOptions.UseLegacyAssetDeploymentEndpoint);
    }

    /// <summary>
    /// TInterface is used only for the As&lt;TInterface&gt;() registration; the resolver itself
    /// acts on the concrete type's constructor parameters.
    /// </summary>
    public class WebServiceResolver<TImlpementation, TInterface> : Parameter
    {
        private readonly EndpointSelector _endpointSelector;
        /// <summary>
        /// When null, no string parameter is supplied by this resolver.
        /// </summary>
        private readonly string? _relativeUri;

        /// <summary>
        /// Private, so instances are created only inside Register.
        /// </summary>
        private WebServiceResolver(EndpointSelector endpointSelector, string? relativeUri)
        {
            _endpointSelector = endpointSelector;
            _relativeUri = relativeUri;
        }

        public override bool CanSupplyValue(
            ParameterInfo pi,
            IComponentContext context,
            [NotNullWhen(true)] out Func<object?>? valueProvider)
        {
            // The match is on the exact parameter type, so a parameter of any other type is not
            // supplied here.
            if (pi.ParameterType == typeof(IWebServiceEndpoint))
            {
                // The endpoint set is resolved when Autofac invokes the provider, not when this
                // check runs.
                valueProvider = () => _endpointSelector(context.Resolve<IWebServiceEndpoints>());

                return true;
            }
            // Every string parameter of the constructor receives the same relative URI, whatever
            // its name.
            if (pi.ParameterType == typeof(string) && _relativeUri is not null)
            {
                valueProvider = () => _relativeUri;

                return true;
            }

            // Returning false lets Autofac fill this parameter from the container as usual.
            valueProvider = null;

            return false;
        }

        public static void Register(
            ContainerBuilder builder,
            EndpointSelector endpointSelector,
            string? relativeUri = null)
        {
            // Registers the concrete type so the factory below can resolve it; resolved directly
            // as itself it gets the default per-dependency lifetime and no resolver parameter.
            builder.RegisterType<TImlpementation>();
            // Because the interface registration is a single instance, the factory runs once and
            // the endpoint is selected once for the container's lifetime.
            builder.Register<TImlpementation>(
                    c => c.Resolve<TImlpementation>(
                        new WebServiceResolver<TImlpementation, TInterface>(
                            endpointSelector,
                            relativeUri)))
                .As<TInterface>()
                .SingleInstance();
        }
    }
}
