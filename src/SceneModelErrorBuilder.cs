using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Eltador.SceneModel.Scene;

namespace Eltador.RendererHost;

/// <summary>
/// Builds the content of a scene-loading error dialog: one bold heading per known exception type,
/// then an "Other errors" section for everything not already listed with its cause.
/// </summary>
public static class SceneModelErrorBuilder
{
    public static object GetErrorDialogContent(IEnumerable<Exception> exceptions)
    {
        // A hash set is used here to filter again at the very end, just in case the resulting logic
        // cannot be reasonably deduced in the current form. (Maybe there is a way to get the lists
        // mutually exclusive, but this cannot be guaranteed easily with our exception wrappers.)
        var unwrappedExceptions = new HashSet<Exception>();
        var inlines = new InlineCollection();

        // Order here is the order of sections in the dialog; an exception matching several types
        // can be listed under each of them.
        addErrorListTo<ModelGenerationException>();
        addErrorListTo<ModelInstanceException>();
        addErrorListTo<LightGenerationException>();
        addErrorListTo<LightException>();

        void addErrorListTo<T>() where T : Exception
        {
            // The first exception's message becomes the section heading, so each section needs at
            // least one element before anything is added.
            using var enumerator = exceptions.OfType<T>().GetEnumerator();
            if (!enumerator.MoveNext())
                return;

            inlines.Add(new Run(enumerator.Current.Message) { FontWeight = FontWeight.Bold });
            inlines.Add(new LineBreak());
            do
            {
                if (enumerator.Current.InnerException is not null)
                {
                    add(enumerator.Current.InnerException);
                    // Only exceptions with an inner cause count as handled; one without a cause
                    // adds nothing to its section and falls through to "Other errors".
                    unwrappedExceptions.Add(enumerator.Current); // Track errors with a suitably wrapped cause.
                }

            } while (enumerator.MoveNext());
            inlines.Add(new LineBreak());
        }

        // Except also removes duplicate references, so an exception passed twice is listed once
        // here.
        using var remaining = exceptions.Except(unwrappedExceptions).GetEnumerator();
        if (remaining.MoveNext())
        {
            // Handles all the other errors we do not (explicitly) know.
            inlines.Add(new Run("Other errors") { FontWeight = FontWeight.Bold });
            inlines.Add(new LineBreak());
            do
            {
                add(remaining.Current);
            } while (remaining.MoveNext());
        }

        return new ScrollViewer
        {
            Content = new SelectableTextBlock { TextWrapping = Avalonia.Media.TextWrapping.NoWrap, Inlines = inlines },
            MaxHeight = 800,
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto
        };

        // Writes one line as a chain of messages, e.g. "A -> B -> C" for A wrapping B wrapping C.
        void add(Exception exception)
        {
            inlines.Add(exception.Message);

            var innerException = exception.InnerException;
            while (innerException is not null)
            {
                inlines.Add(" -> ");
                inlines.Add(innerException.Message);
                innerException = innerException.InnerException;
            }
            inlines.Add(new LineBreak());
        }
    }
}
