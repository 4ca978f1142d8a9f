// Stand-in for the maker's UI library: the information bar, and the product id it reports under.
using Avalonia.Controls;

namespace Eltador.Views;

public class InfoBarControl : ContentControl
{
    public static class Preferences
    {
        /// <summary>The id the renderer's info bar and launch diagnostics name the product by.</summary>
        public static string AppInfoId { get; set; } = "Eltador";
    }
}
