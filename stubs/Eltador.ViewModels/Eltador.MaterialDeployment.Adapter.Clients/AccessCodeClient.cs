// Stand-in for the material service's access-code client; nothing in the program calls it.
namespace Eltador.MaterialDeployment.Adapter.Clients;

public class AccessCodeClient : IAccessCodeClient;
