// Stand-in for the maker's common library: the products a licence session can be opened for.
namespace Eltador.Common;

public enum ProductId
{
    Eltador,
}
