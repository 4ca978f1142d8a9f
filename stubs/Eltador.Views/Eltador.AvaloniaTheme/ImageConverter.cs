// Stand-in for the maker's UI theme: converts an image's file path or resource address to a
// bitmap; a missing or unreadable image gives none. Markup uses it as its own extension.
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Eltador.Network;

namespace Eltador.AvaloniaTheme;

public class ImageConverter : MarkupExtension, IValueConverter
{
    /// <summary>Where images named by a web address are loaded from; set by the program.</summary>
    public static IHttpLoader? HttpImageLoader { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string { Length: > 0 } source)
        {
            return null;
        }

        try
        {
            if (Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme == "avares")
            {
                return new Bitmap(AssetLoader.Open(uri));
            }

            if (uri is { Scheme: "http" or "https" } && HttpImageLoader is { } loader)
            {
                return new Bitmap(new MemoryStream(loader.LoadAsync(uri).GetAwaiter().GetResult()));
            }

            return File.Exists(source) ? new Bitmap(source) : null;
        }
        catch (Exception exception) when (exception is IOException or ArgumentException or InvalidOperationException or HttpRequestException)
        {
            return null;
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
