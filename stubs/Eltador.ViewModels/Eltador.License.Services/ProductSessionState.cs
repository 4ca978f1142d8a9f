// Stand-in for the licence library: whether a product session holds a licence.
namespace Eltador.License.Services;

public enum ProductSessionState
{
    Inactive,
    Active,
}
