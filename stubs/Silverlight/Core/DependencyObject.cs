// Stand-in for the Silverlight runtime (not the real one): dependency properties and their value layers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Windows
{
    /// <summary>
    /// Keeps each object's values per property in an entry with local, style and animation layers,
    /// and recomputes the effective value in Update after sets and clears. When that value changes,
    /// Update runs OnPropertyChangedInternal, then the metadata callback, then pushes the value
    /// through watching links into their targets' local values. Properties are registered per owner
    /// type, and Lookup runs each class constructor up the base chain so its static fields have
    /// registered before the name is searched.
    /// </summary>
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    // A struct (not SL's sealed class) so that new DependencyPropertyChangedEventArgs() and default(...) work.
    public struct DependencyPropertyChangedEventArgs
    {
        private readonly object _old, _new;
        private readonly DependencyProperty _dp;
        internal DependencyPropertyChangedEventArgs(DependencyProperty dp, object oldValue, object newValue) { _dp = dp; _old = oldValue; _new = newValue; }
        public object OldValue => _old;
        public object NewValue => _new;
        public DependencyProperty Property => _dp;
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; HasDefault = true; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) => PropertyChangedCallback = propertyChangedCallback;
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue; HasDefault = true; PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
        internal bool HasDefault;
    }

    // Layout effects of framework properties (internal only).
    [Flags]
    internal enum Affects { None = 0, Measure = 1, Arrange = 2, ParentMeasure = 4, ParentArrange = 8 }

    /// <summary>
    /// Unlike Silverlight's DependencyProperty, exposes no UnsetValue field and no GetMetadata
    /// method.
    /// </summary>
    public sealed class DependencyProperty
    {
        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> s_registry = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        internal string Name;
        internal Type PropertyType;
        internal Type OwnerType;
        internal bool IsAttached;
        internal PropertyMetadata Metadata;
        internal Affects Affects;
        internal object DefaultValue;

        private DependencyProperty() { }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return RegisterCore(name, propertyType, ownerType, typeMetadata, false, Affects.None);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return RegisterCore(name, propertyType, ownerType, defaultMetadata, true, Affects.None);
        }

        internal static DependencyProperty RegisterCore(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached, Affects affects)
        {
            if (name == null || propertyType == null || ownerType == null) throw new ArgumentNullException(name == null ? "name" : propertyType == null ? "propertyType" : "ownerType");
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, IsAttached = attached, Metadata = metadata, Affects = affects };
            if (metadata != null && metadata.HasDefault && metadata.DefaultValue != null) dp.DefaultValue = metadata.DefaultValue;
            else if (propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null) dp.DefaultValue = Activator.CreateInstance(propertyType);
            lock (s_registry)
            {
                Dictionary<string, DependencyProperty> map;
                if (!s_registry.TryGetValue(ownerType, out map)) s_registry[ownerType] = map = new Dictionary<string, DependencyProperty>();
                map[name] = dp;
            }
            return dp;
        }

        // Finds a property by name on a type or its base types (as XAML does).
        internal static DependencyProperty Lookup(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                Dictionary<string, DependencyProperty> map;
                lock (s_registry)
                    if (s_registry.TryGetValue(t, out map) && map.TryGetValue(name, out var dp)) return dp;
            }
            return null;
        }

        // Finds "Owner.Name" where only the owner's simple type name is known.
        internal static DependencyProperty LookupByOwnerName(string ownerName, string name)
        {
            lock (s_registry)
                foreach (var kv in s_registry)
                    if (kv.Key.Name == ownerName && kv.Value.TryGetValue(name, out var dp)) return dp;
            return null;
        }

        internal PropertyChangedCallback Callback => Metadata == null ? null : Metadata.PropertyChangedCallback;

        internal bool IsValidType(object value)
        {
            if (value == null) return !PropertyType.IsValueType || Nullable.GetUnderlyingType(PropertyType) != null;
            return PropertyType.IsInstanceOfType(value) || (Nullable.GetUnderlyingType(PropertyType) ?? PropertyType).IsInstanceOfType(value);
        }

        public override string ToString() => OwnerType.Name + "." + Name;
    }

    /// <summary>
    /// Unlike Silverlight's DependencyObject, has no Dispatcher or CheckAccess and makes no
    /// cross-thread check (Silverlight throws UnauthorizedAccessException), and offers no public
    /// ReadLocalValue or GetAnimationBaseValue; the base value is reachable only through the
    /// internal GetBaseValue.
    /// </summary>
    public abstract class DependencyObject
    {
        private sealed class Entry
        {
            public object Local, Style, Anim, Effective;
            public bool HasLocal, HasStyle, HasAnim, HasEffective;
            public Link Link; // binding or template binding feeding the local value
        }

        // A live one-way link from a source object's property (template binding or data binding).
        internal sealed class Link
        {
            public DependencyObject Source, Target;
            public DependencyProperty SourceProperty, TargetProperty;
            public void Detach() { if (Source != null) Source.RemoveWatcher(this); }
        }

        private Dictionary<DependencyProperty, Entry> _values;
        private List<Link> _watchers;

        protected DependencyObject() { }

        public object GetValue(DependencyProperty dp)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            Entry e;
            if (_values != null && _values.TryGetValue(dp, out e) && e.HasEffective) return e.Effective;
            return dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            CheckType(dp, value);
            Entry e = GetEntry(dp);
            if (e.Link != null) { e.Link.Detach(); e.Link = null; }
            e.Local = value; e.HasLocal = true;
            Update(dp, e);
        }

        public void ClearValue(DependencyProperty dp)
        {
            if (dp == null) throw new ArgumentNullException("dp");
            Entry e;
            if (_values == null || !_values.TryGetValue(dp, out e)) return;
            if (e.Link != null) { e.Link.Detach(); e.Link = null; }
            e.Local = null; e.HasLocal = false;
            Update(dp, e);
        }

        // The value below animations (local, then style, then default).
        internal object GetBaseValue(DependencyProperty dp)
        {
            Entry e;
            if (_values != null && _values.TryGetValue(dp, out e))
            {
                if (e.HasLocal) return e.Local;
                if (e.HasStyle) return e.Style;
            }
            return dp.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp)
        {
            Entry e;
            return _values != null && _values.TryGetValue(dp, out e) && e.HasLocal;
        }

        internal void SetStyleValue(DependencyProperty dp, object value)
        {
            CheckType(dp, value);
            Entry e = GetEntry(dp);
            e.Style = value; e.HasStyle = true;
            Update(dp, e);
        }

        internal void ClearStyleValue(DependencyProperty dp)
        {
            Entry e;
            if (_values == null || !_values.TryGetValue(dp, out e) || !e.HasStyle) return;
            e.Style = null; e.HasStyle = false;
            Update(dp, e);
        }

        internal void SetAnimatedValue(DependencyProperty dp, object value)
        {
            Entry e = GetEntry(dp);
            e.Anim = value; e.HasAnim = true;
            Update(dp, e);
        }

        internal void ClearAnimatedValue(DependencyProperty dp)
        {
            Entry e;
            if (_values == null || !_values.TryGetValue(dp, out e) || !e.HasAnim) return;
            e.Anim = null; e.HasAnim = false;
            Update(dp, e);
        }

        // Links dp on this object to sourceProperty on source (one-way, live); the link feeds the local value.
        internal void SetLink(DependencyProperty dp, DependencyObject source, DependencyProperty sourceProperty)
        {
            Entry e = GetEntry(dp);
            if (e.Link != null) e.Link.Detach();
            var link = new Link { Source = source, Target = this, SourceProperty = sourceProperty, TargetProperty = dp };
            e.Link = link;
            if (source._watchers == null) source._watchers = new List<Link>();
            source._watchers.Add(link);
            PushLink(link, source.GetValue(sourceProperty));
        }

        internal void ClearLinks()
        {
            if (_values == null) return;
            foreach (var e in _values.Values) if (e.Link != null) { e.Link.Detach(); e.Link = null; }
        }

        private void RemoveWatcher(Link link) { if (_watchers != null) _watchers.Remove(link); }

        private static void PushLink(Link link, object value)
        {
            DependencyObject t = link.Target;
            DependencyProperty dp = link.TargetProperty;
            if (value is string && dp.PropertyType != typeof(string) && dp.PropertyType != typeof(object))
                value = Markup.XamlReader.ConvertValue((string)value, dp.PropertyType, null);
            if (!dp.IsValidType(value)) value = dp.DefaultValue;
            Entry e = t.GetEntry(dp);
            if (e.Link != link) return;
            e.Local = value; e.HasLocal = true;
            t.Update(dp, e);
        }

        private Entry GetEntry(DependencyProperty dp)
        {
            if (_values == null) _values = new Dictionary<DependencyProperty, Entry>();
            Entry e;
            if (!_values.TryGetValue(dp, out e)) _values[dp] = e = new Entry();
            return e;
        }

        private static void CheckType(DependencyProperty dp, object value)
        {
            if (!dp.IsValidType(value))
                throw new ArgumentException(string.Format("The value '{0}' ({1}) is not valid for property {2} of type {3}.",
                    value, value == null ? "null" : value.GetType().Name, dp, dp.PropertyType.Name));
        }

        private void Update(DependencyProperty dp, Entry e)
        {
            object old = e.HasEffective ? e.Effective : dp.DefaultValue;
            // Silverlight also ranks animation, then local, then style, then default, but it has
            // inherited values too (such as DataContext or FontSize), which Update here does not
            // consider.
            object now = e.HasAnim ? e.Anim : e.HasLocal ? e.Local : e.HasStyle ? e.Style : dp.DefaultValue;
            e.Effective = now; e.HasEffective = e.HasAnim || e.HasLocal || e.HasStyle;
            if (Equals(old, now)) return;
            OnPropertyChangedInternal(dp, old, now);
            PropertyChangedCallback cb = dp.Callback;
            if (cb != null) cb(this, new DependencyPropertyChangedEventArgs(dp, old, now));
            if (_watchers != null)
                foreach (Link link in _watchers.ToArray())
                    if (link.SourceProperty == dp && link.Source == this) PushLink(link, GetValue(dp));
        }

        // Framework reaction to a change of effective value (layout invalidation and the like).
        internal virtual void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue) { }
    }
}
