using Autofac;
using Eltador.EltadorSettings;
using Eltador.Progress;
using Eltador.RendererApi;
using Eltador.RendererHost.Commands;
using Eltador.RendererHost.Progress;
using Eltador.RendererHost.Tests.Commands;
using Eltador.RendererHost.Tests.Renderer;
using Eltador.ViewModels;
using Eltador.ViewModels.Panorama;
using EltadorVRayConv;

namespace Eltador.RendererHost.Tests.Batch;

/// <summary>
/// The renderer's container with the batch, panorama and scene-export classes registered as
/// RendererHostModule registers them, and the maker's libraries they need.
/// </summary>
internal static class BatchContainer
{
    public static Task<(RendererSession Session, IContainer Container)> StartAsync(TestCad cad, TestDirectories directories,
        Action<ContainerBuilder>? configure = null) =>
        RendererContainer.StartAsync(cad, directories, builder =>
        {
            builder.RegisterInstance(new AllowingLicenseLogic()).As<License.ILicenseLogic>();
            configure?.Invoke(builder);
        });
}
