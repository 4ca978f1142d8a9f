// Stand-in for the maker's core library: weak PropertyChanged subscriptions, optionally filtered to
// some property names (none given: every change).
using System.ComponentModel;

namespace Eltador;

public static class PropertyChangedWeakEventManager
{
    public static void AddHandler(INotifyPropertyChanged source, PropertyChangedEventHandler handler, object owner,
        params string[] propertyNames)
    {
        EventHandler<PropertyChangedEventArgs> filtered = (sender, e) =>
        {
            if (propertyNames.Length == 0 || propertyNames.Contains(e.PropertyName))
            {
                handler(sender, e);
            }
        };
        PropertyChangedEventHandler? subscribed = null;
        var weak = WeakEventHandler.Build(filtered, owner, _ => source.PropertyChanged -= subscribed);
        subscribed = weak.Invoke;
        source.PropertyChanged += subscribed;
    }
}
