// Stand-in for the maker's common library: a version written out in full for reports.
namespace Eltador.Common.Versioning;

public static class InformationalVersionExtensions
{
    public static string ToInformationalString(this Version version) => version.ToString();
}
