/*
 * Adds the changed item to the standard list-change arguments. The four-argument constructor
 * passes newIndex before oldIndex because that is the order the base constructor takes them in.
 */
using System.ComponentModel;

namespace Gardavia.Collections
{
    public class EventArgsListChanged<T> : ListChangedEventArgs
    {
        public T Item { get; set; }
        public EventArgsListChanged(T item, ListChangedType type, int newIndex) : base(type, newIndex)
        {
            this.Item = item;
        }
        public EventArgsListChanged(T item, ListChangedType type, int oldIndex, int newIndex) : base(type, newIndex, oldIndex)
        {
            this.Item = item;
        }
    }
}
