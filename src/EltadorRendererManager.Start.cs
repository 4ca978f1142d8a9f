using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Eltador.FeatureFlags;
using Eltador.RendererApi;
using Eltador.Views;

namespace Eltador.RendererHost
{
    public partial class EltadorRendererManager
    {
        /// <summary>
        /// Starts the renderer for the main window with the program's services: the init commands
        /// become the pre-init commands, followed by the unloaded-state image when there is one.
        /// The program's renderer instance is then attached to it.
        /// </summary>
        public static async Task<EltadorRendererManager> StartAsync(LaunchDiagnosticsWindowHandleInfo windowHandleInfo, string appInfoId,
            EltadorNativeWindowApi.EltadorEmbeddedWindowInitParams initParams, CommandOptions.EltadorInitCommandOptions[] initCommands,
            string? documentUnloadedStateImagePath, EltadorAPI.EltadorCallbackOnCloseExt onClose)
        {
            initParams.HostApplication ??= appInfoId;
            initParams.PreInitCommands = initCommands.Select(c => c.Command)
                .Concat(documentUnloadedStateImagePath == null ? [] : [$"g_documentUnloadedStateImage \"{documentUnloadedStateImagePath}\""])
                .ToArray();
            var instanceProvider = AvaloniaContext.Current.Resolve<IEltadorApiInstanceProvider>();
            var manager = await StartRendererAsync(AvaloniaContext.Current.Resolve<IFeatureFlagProvider>(),
                instanceProvider.ApiInstance, windowHandleInfo.WindowHandle, default, initParams, onClose);
            if (instanceProvider is EltadorInstance instance)
            {
                manager.AttachApiInstance(instance);
            }

            return manager;
        }
    }
}
