// Stand-in for the material deployment service's client; nothing in the program calls it.
namespace Eltador.MaterialDeployment.Adapter.Clients;

public class MaterialDeploymentClient : IMaterialDeploymentClient;
