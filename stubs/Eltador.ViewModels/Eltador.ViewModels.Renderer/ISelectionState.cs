// Stand-in for the maker's view-model library: the renderer's last selection and hover.
using System.ComponentModel;
using Eltador.Renderer;

namespace Eltador.ViewModels.Renderer;

public interface ISelectionState : INotifyPropertyChanged
{
    event EventHandler<SelectionEventArgs>? SelectionChanged;
    event EventHandler<AnnotationSelectionEventArgs>? AnnotationSelectionChanged;
    event EventHandler<EntitySelectionEventArgs>? GeometrySelectionChanged;

    SelectionEventArgs? LastSelectionEvent { get; }
    SelectionEventArgs? LastHoverEvent { get; }
    RendererInstanceId? SelectedInstance { get; }
    RendererInstanceId? HoveredInstance { get; }
    int? SelectedAnnotation { get; }
    int? HoveredAnnotation { get; }
}
