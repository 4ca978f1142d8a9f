// Stand-in for the CAD link library: the host's configuration part, which the program only registers.
namespace Eltador.Cad;

public interface ICadConfiguration;
