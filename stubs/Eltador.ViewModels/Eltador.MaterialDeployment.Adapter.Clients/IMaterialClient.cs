// Stand-in for the material service's client (the material library's materials); nothing in the
// program calls it.
namespace Eltador.MaterialDeployment.Adapter.Clients;

public interface IMaterialClient;
