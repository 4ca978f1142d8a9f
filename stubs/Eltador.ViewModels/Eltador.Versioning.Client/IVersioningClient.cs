// Stand-in for the versioning service's client: asks for the newest update.
using Eltador.Versioning.Dto;

namespace Eltador.Versioning.Client;

public interface IVersioningClient
{
    Task<UpdateDataResponse?> GetUpdateDataAsync(UpdateDataRequest request);
}
