// Stand-in for the maker's UI library: the general settings window.
namespace Eltador.Views.GeneralSettings;

public class GeneralSettingsWindow() : TextWindow("General settings");
