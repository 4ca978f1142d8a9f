// Stand-in for the maker's settings library: one setting, its value seen as object.
using System.ComponentModel;

namespace Eltador.EltadorSettings;

public interface ISingleValueObject : INotifyPropertyChanged
{
    object? ObjectValue { get; set; }

    /// <summary>The value, as <see cref="ObjectValue"/>.</summary>
    object? Value => ObjectValue;

    bool HasExplicitValue { get; }
}
