/*
 * Declares the window's named XAML controls as nullable internal fields. InitializeComponent
 * assigns each field by looking up its name in the window's name scope after the XAML is loaded.
 */
using System.CodeDom.Compiler;

using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using Eltador.RendererHost.RendererState;

using Eltador.AvaloniaTheme;
using Eltador.Feedback.Adapter;
using Eltador.Cad.Bim;
using Eltador.Gui.WindowManagement;
using Eltador.Localization;
using Eltador.Views;
using Eltador.Views.Licensing;
using Eltador.Views.SiteContext;

using Eltador.RendererHost.Commands;
using Eltador.Cad.Documents;
using Eltador.RendererHost.Feedback;
using Eltador.Versioning.Adapter;

using ApplicationCommands = Eltador.AvaloniaTheme.ApplicationCommands;
using UserControl = Avalonia.Controls.UserControl;
using Eltador.ViewModels;

namespace Eltador.RendererHost;

partial class RendererWindow
{
    internal ToolbarPanel? Toolbar;

    internal Decorator? BottomPanel;

    internal Decorator? LeftPanel;

    internal Decorator? RightPanel;

    /// <summary>
    /// Hosts the RendererControl. Its bounds also define RendererScreenGeometry and anchor the
    /// context menu.
    /// </summary>
    internal Panel? RendererPlaceholder;

    internal ContextMenu? RendererContextMenu;

    internal MenuItem? HideSiteContextElementsMenuItem;

    internal MenuItem? SelectAssetsOfSameKindMenuItem;

    internal MenuItem? DeleteAssetsMenuItem;

    internal Separator? SelectionMenuItemsSeparator;

    internal MenuItem? CreateIssueMenuItem;

    internal MenuItem? ShowBimDataMenuItem;

    /// <summary>
    /// Visible during startup. TakeScreenshotIntoDocumentAsync treats its visibility as the
    /// renderer not yet being loaded.
    /// </summary>
    internal Grid? LoadingPanel;

    internal TextBlock? LoadingState;

    internal ProgressBar? LoadingProgress;
}
