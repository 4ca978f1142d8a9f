// Stand-in for the maker's IO library: the company folder name under SOFTWARE and the like.
namespace Eltador.IO;

public static class CompanyDirectoryConstants
{
    public const string CompanyPathCurrent = "Eltador";
}
