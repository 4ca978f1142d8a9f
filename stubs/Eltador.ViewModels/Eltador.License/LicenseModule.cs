// Stand-in for the licence library: its registrations.
using Autofac;
using Eltador.License.Services;
using Eltador.ViewModels.Licensing;

namespace Eltador.License;

public class LicenseModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<EltadorLicense>().As<IEltadorLicense>().SingleInstance();
        builder.RegisterType<FingerprintProvider>().As<IFingerprintProvider>().SingleInstance();
        builder.RegisterType<CgAuthInfoProvider>().As<ICgAuthInfoProvider>().SingleInstance();
        builder.RegisterType<ChaosSessionManager>().As<IChaosSessionManager>().SingleInstance();
        builder.RegisterType<LicenseAcceptanceProvider>().As<ILicenseAcceptanceProvider>().SingleInstance();
        builder.RegisterType<LicenseExpirationChecker>().As<ILicenseExpirationChecker>().SingleInstance();
    }
}
