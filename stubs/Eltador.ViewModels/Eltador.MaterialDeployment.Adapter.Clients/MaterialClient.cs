// Stand-in for the material service's client; nothing in the program calls it.
namespace Eltador.MaterialDeployment.Adapter.Clients;

public class MaterialClient : IMaterialClient;
