// Stand-in for the Silverlight runtime (not the real one): ItemsControl and its ItemCollection, Selector, ListBox and ListBoxItem.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    // An ItemsControl never displays its items itself (no ItemsPresenter); being in Items sets only the logical parent.
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.RegisterCore("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), null, false, Affects.None);

        private readonly ItemCollection _items;

        public ItemsControl() => _items = new ItemCollection(this);

        public ItemCollection Items => _items;
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        internal void RaiseItemsChanged(NotifyCollectionChangedEventArgs e) => OnItemsChanged(e);

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedInternal(dp, oldValue, newValue);
            if (dp == ItemsSourceProperty) _items.SetSource((IEnumerable)newValue);
        }
    }

    // Changes call the owner's OnItemsChanged synchronously, after the change.
    public sealed class ItemCollection : PresentationFrameworkCollection<object>
    {
        private readonly ItemsControl _owner;
        private bool _fromSource;

        internal ItemCollection(ItemsControl owner) => _owner = owner;

        // ItemsSource replaces the items (read-only while set) and raises Reset.
        internal void SetSource(IEnumerable source)
        {
            foreach (object o in List) Detach(o);
            List.Clear();
            _fromSource = source != null;
            // The source is enumerated once, here; later changes to an observable source do not
            // reach Items, unlike Silverlight, where an ItemsSource that implements
            // INotifyCollectionChanged keeps the items in step.
            if (source != null) foreach (object o in source) { List.Add(o); Attach(o); }
            Changed(NotifyCollectionChangedAction.Reset, null, null, -1);
        }

        internal override void CheckWritable()
        {
            if (_fromSource) throw new InvalidOperationException("Operation not supported while ItemsSource is in use.");
        }

        internal override void Attach(object o)
        {
            var e = o as UIElement;
            if (e != null) e.ItemsOwner = _owner;
        }

        internal override void Detach(object o)
        {
            var e = o as UIElement;
            if (e != null && e.ItemsOwner == _owner) e.ItemsOwner = null;
        }

        internal override void Changed(NotifyCollectionChangedAction action, object newItem, object oldItem, int index)
        {
            NotifyCollectionChangedEventArgs e;
            if (action == NotifyCollectionChangedAction.Reset) e = new NotifyCollectionChangedEventArgs(action);
            else if (action == NotifyCollectionChangedAction.Replace) e = new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index);
            else e = new NotifyCollectionChangedEventArgs(action, action == NotifyCollectionChangedAction.Add ? newItem : oldItem, index);
            _owner.RaiseItemsChanged(e);
        }
    }

    // Built-in presentation (no template needed): one ListBoxItem per item, stacked vertically, showing item.ToString().
    public class ListBox : Selector
    {
        private readonly List<ListBoxItem> _containers = new List<ListBoxItem>();

        public ListBox() { }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            foreach (ListBoxItem c in _containers) RemoveVisualChild(c);
            _containers.Clear();
            foreach (object item in Items)
            {
                var c = new ListBoxItem { Content = item == null ? "" : item.ToString(), Item = item, Owner = this };
                _containers.Add(c);
                AddVisualChild(c);
            }
            SyncContainers();
        }

        internal override void SyncContainers()
        {
            int sel = SelectedIndex;
            for (int i = 0; i < _containers.Count; i++) _containers[i].IsSelected = i == sel;
        }

        internal void Select(ListBoxItem container)
        {
            int i = _containers.IndexOf(container);
            if (i >= 0) SelectedIndex = i;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || _containers.Count == 0) return;
            int i = SelectedIndex;
            if (e.Key == Key.Down) i = Math.Min(_containers.Count - 1, i + 1);
            else if (e.Key == Key.Up) i = Math.Max(0, i - 1);
            else return;
            SelectedIndex = i;
            _containers[i].Focus();
            e.Handled = true;
        }

        internal override int VisualChildCount => TemplateRoot != null ? 1 : _containers.Count;
        internal override UIElement GetVisualChild(int index) => TemplateRoot ?? _containers[index];

        protected override Size MeasureOverride(Size availableSize)
        {
            if (TemplateRoot != null) return base.MeasureOverride(availableSize);
            double w = 0, h = 0;
            foreach (ListBoxItem c in _containers)
            {
                c.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                w = Math.Max(w, c.DesiredSize.Width); h += c.DesiredSize.Height;
            }
            return new Size(w, h);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (TemplateRoot != null) return base.ArrangeOverride(finalSize);
            double y = 0;
            foreach (ListBoxItem c in _containers) { c.Arrange(new Rect(0, y, finalSize.Width, c.DesiredSize.Height)); y += c.DesiredSize.Height; }
            return finalSize;
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterCore("IsSelected", typeof(bool), typeof(ListBoxItem), new PropertyMetadata(false), false, Affects.None);

        internal ListBox Owner;
        internal object Item;

        public ListBoxItem() { }

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        // A press selects the item (and is handled, as in SL).
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled || Owner == null) return;
            Owner.Select(this);
            e.Handled = true;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.RegisterCore("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1), false, Affects.None);
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterCore("SelectedItem", typeof(object), typeof(Selector), null, false, Affects.None);

        private bool _syncing;

        internal Selector() { }

        // -1 means no selection; an index outside the items throws.
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                if (value < -1 || value >= Items.Count) throw new ArgumentOutOfRangeException("value");
                SetValue(SelectedIndexProperty, value);
            }
        }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        internal virtual void SyncContainers() { }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            object sel = SelectedItem;
            int i = sel == null ? -1 : Items.IndexOf(sel);
            if (i < 0) sel = null;
            _syncing = true;
            try { SetValue(SelectedIndexProperty, i); SetValue(SelectedItemProperty, sel); }
            finally { _syncing = false; }
        }

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedInternal(dp, oldValue, newValue);
            if (dp != SelectedIndexProperty && dp != SelectedItemProperty) return;
            if (!_syncing)
            {
                _syncing = true;
                try
                {
                    if (dp == SelectedIndexProperty)
                    {
                        int i = (int)newValue;
                        SetValue(SelectedItemProperty, i >= 0 && i < Items.Count ? Items[i] : null);
                    }
                    else SetValue(SelectedIndexProperty, newValue == null ? -1 : Items.IndexOf(newValue));
                }
                finally { _syncing = false; }
            }
            // No SelectionChanged event is raised when the index or item changes, whereas
            // Silverlight's Selector raises SelectionChanged on every change of selection.
            SyncContainers();
        }
    }
}
