// Stand-in for the maker's licence library: no active licence session could be obtained.
namespace Eltador.License.Services;

public class InactiveLicenseException() : Exception("No active license session could be obtained.");
