/*
 * Exposes the CAD document of the current viewport as Source, plus whether it is accessible, for
 * UI binding. It follows the viewport context provider and the document collection's open, close
 * and access events. Every change to Source and every accessibility notification is posted to the
 * Avalonia UI thread, so the handlers may be called from any thread. Source becomes the viewport's
 * document when the context changes or that document opens, and null when it closes.
 */
using System.ComponentModel;
using Avalonia.Threading;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Integration;
using Eltador.Renderer;

namespace Eltador.RendererHost.RendererState;

public class RendererActiveDocumentObserver : ObservableObject, IRendererActiveDocumentObserver
{
    private readonly IViewportContextProvider _viewportContextProvider;

    private ICadDocument? _source;
    public ICadDocument? Source
    {
        get => _source;
        private set
        {
            // Accessibility is derived from Source, so a new Source also raises
            // IsSourceAccessible.
            if (SetProperty(ref _source, value))
            {
                RaisePropertyChanged(nameof(IsSourceAccessible));
            }
        }
    }

    /// <summary>
    /// Null when there is no Source.
    /// </summary>
    public bool? IsSourceAccessible => Source?.IsAccessible;

    public RendererActiveDocumentObserver(IViewportContextProvider viewportContextProvider, ICadDocuments documents)
    {
        _viewportContextProvider = viewportContextProvider;

        documents.DocumentOpened += OnDocumentOpened;
        documents.DocumentClosed += OnDocumentClosed;
        documents.DocumentAccessChanged += OnDocumentAccessChanged;
        _viewportContextProvider.PropertyChanged += ViewportContextProviderOnPropertyChanged;
    }

    private void OnDocumentOpened(object? sender, DocumentOpenedEventArgs e)
    {
        // Reacts only when the opened document is the one in the current viewport context.
        if (e.Document == _viewportContextProvider.Context?.Document)
        {
            Dispatcher.UIThread.Post(() => Source = e.Document);
        }
    }

    private void OnDocumentAccessChanged(object? sender, DocumentAccessChangedEventArgs e)
    {
        foreach (ICadDocument document in e.Documents)
        {
            // Posts one notification per matching entry in the changed documents list.
            if (_source == document)
            {
                Dispatcher.UIThread.Post(() => RaisePropertyChanged(nameof(IsSourceAccessible)));
            }
        }
    }

    private void OnDocumentClosed(object? sender, DocumentClosedEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // The check runs inside the posted action, against _source as it stands on the UI
            // thread at that time.
            if (_source == e.Document)
            {
                Source = null;
            }
        });
    }

    private void ViewportContextProviderOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The context is read now on the calling thread and only its document is captured; any
        // property change of the provider reassigns Source.
        ViewportContext? currentContext = _viewportContextProvider.Context;
        Dispatcher.UIThread.Post(() => Source = currentContext?.Document);
    }
}
