/*
 * Asks the versioning service about available updates by describing the running install. The
 * request carries the host program's stable name and version from the CAD environment, the current
 * product version and the platform.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Versioning.Client;
using Eltador.Versioning.Dto;
using Eltador.ViewModels;

namespace Eltador.RendererHost
{
    public sealed class AutoUpdater : IUpdateStatusProvider
    {
        private readonly ICadEnvironment _cadEnvironment;
        private readonly IVersionReader _versionReader;
        private readonly IVersioningClient _versioningClient;

        public AutoUpdater(IVersionReader versionReader, ICadEnvironment cadEnvironment, IVersioningClient versioningClient)
        {
            _versionReader = versionReader;
            _cadEnvironment = cadEnvironment;
            _versioningClient = versioningClient;
        }

        /// <summary>
        /// Returns the client's task directly, so request failures surface to the caller when
        /// awaited.
        /// </summary>
        public Task<UpdateDataResponse> QueryUpdateDataAsync() => _versioningClient.GetUpdateDataAsync(new UpdateDataRequest
        {
            HostProgramName= StableHostNames.ToStableHostName(_cadEnvironment.HostCad),
            HostProgramVersion = _cadEnvironment.CadVersionInformation.ToInformationalString(),
            CurrentVersion = _versionReader.ReadProductVersion(),
            Platform = OperatingSystem.IsMacOS() ? Platform.Mac : Platform.Windows
        });
    }
}
