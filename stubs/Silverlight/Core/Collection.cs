// Stand-in for the Silverlight runtime (not the real one): the common base of the framework's collections
// (generic IList<T> with a generic enumerator), with hooks for parenting and change notification.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows
{
    /// <summary>
    /// Keeps items in a List&lt;T&gt; and routes inserts, replacements, removals and clears through
    /// the Attach, Detach and Changed hooks for subclasses; unlike Silverlight's class, it is not a
    /// DependencyObject and does not implement the non-generic IList.
    /// </summary>
    public abstract class PresentationFrameworkCollection<T> : IList<T>
    {
        internal readonly List<T> List = new List<T>();

        internal PresentationFrameworkCollection() { }

        public int Count => List.Count;
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { return List[index]; }
            set
            {
                CheckWritable();
                T old = List[index];
                if (ReferenceEquals(old, value)) return;
                Attach(value);
                List[index] = value;
                Detach(old);
                Changed(NotifyCollectionChangedAction.Replace, value, old, index);
            }
        }

        public void Add(T value) => Insert(List.Count, value);

        public void Insert(int index, T value)
        {
            CheckWritable();
            if (index < 0 || index > List.Count) throw new ArgumentOutOfRangeException("index");
            Attach(value);
            List.Insert(index, value);
            Changed(NotifyCollectionChangedAction.Add, value, null, index);
        }

        public bool Remove(T value)
        {
            CheckWritable();
            int i = List.IndexOf(value);
            if (i < 0) return false;
            RemoveAt(i);
            return true;
        }

        public void RemoveAt(int index)
        {
            CheckWritable();
            T old = List[index];
            List.RemoveAt(index);
            Detach(old);
            Changed(NotifyCollectionChangedAction.Remove, null, old, index);
        }

        public void Clear()
        {
            CheckWritable();
            T[] old = List.ToArray();
            List.Clear();
            foreach (T item in old) Detach(item);
            Changed(NotifyCollectionChangedAction.Reset, null, null, -1);
        }

        public bool Contains(T value) => List.Contains(value);
        public int IndexOf(T value) => List.IndexOf(value);
        public void CopyTo(T[] array, int index) => List.CopyTo(array, index);
        public IEnumerator<T> GetEnumerator() => List.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => List.GetEnumerator();

        internal virtual void CheckWritable() { }
        // Called before an item goes in (may throw, e.g. for an element that already has a parent).
        internal virtual void Attach(T item) { if (item == null && typeof(T) != typeof(object)) throw new ArgumentNullException("value"); }
        internal virtual void Detach(T item) { }
        internal virtual void Changed(NotifyCollectionChangedAction action, object newItem, object oldItem, int index) { }
    }
}
