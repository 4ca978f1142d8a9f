// Stand-in for the Chaos Eris UI library: an icon control (shows nothing here).
using Avalonia.Controls;

namespace Chaos.Eris.Avalonia;

public class ErisIcon : Control;
