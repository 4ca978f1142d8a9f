// Stand-in for the maker's core library: the product version and build date of the program.
namespace Eltador;

public interface IVersionReader
{
    DateTime BuildTime { get; }
    Version ProductVersion { get; }
    string ReadBuildDate();
    string ReadProductVersion();
    string ReadTechnicalVersion();
}
