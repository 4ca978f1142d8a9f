// Stand-in for the maker's UI theme: true when every bound value equals Value.
using System.Globalization;
using Avalonia.Data.Converters;

namespace Eltador.AvaloniaTheme;

public class AllValuesEqualToConverter : IMultiValueConverter
{
    public object? Value { get; set; }

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        => values.All(v => Equals(v, Value));
}
