// Stand-in for the maker's standalone library: what a standalone export is for.
namespace Eltador.Standalone;

public enum StandaloneMode
{
    Default,
    WebExport,
}
