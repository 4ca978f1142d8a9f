// Stand-in for the maker's licence library: the state of a product licence session.
namespace Eltador.License.Services;

public enum ProductSessionState
{
    Inactive,
    Active,
}
