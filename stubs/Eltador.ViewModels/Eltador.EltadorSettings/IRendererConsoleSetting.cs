// Stand-in for the maker's settings library: a setting that maps onto one renderer console variable.
namespace Eltador.EltadorSettings;

public interface IRendererConsoleSetting : ISingleValueObject
{
    string RendererVariable { get; }

    object? RendererValue { get; }
}
