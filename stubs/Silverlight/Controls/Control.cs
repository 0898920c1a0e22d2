// Stand-in for the Silverlight runtime (not the real one): Control (default style, template, focus, input virtuals),
// ControlTemplate, ContentControl, ContentPresenter and UserControl.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Silverlight's Control also has HorizontalContentAlignment, VerticalContentAlignment,
    /// FontStretch and an IsEnabledChanged event; this stub declares none of them, so code that
    /// uses them does not build against it.
    /// </summary>
    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = Reg("Template", typeof(ControlTemplate), null, Affects.Measure);
        public static readonly DependencyProperty IsTabStopProperty = Reg("IsTabStop", typeof(bool), true, Affects.None);
        public static readonly DependencyProperty IsEnabledProperty = Reg("IsEnabled", typeof(bool), true, Affects.None);
        public static readonly DependencyProperty TabNavigationProperty = Reg("TabNavigation", typeof(KeyboardNavigationMode), KeyboardNavigationMode.Local, Affects.None);
        public static readonly DependencyProperty BackgroundProperty = Reg("Background", typeof(Brush), null, Affects.None);
        public static readonly DependencyProperty BorderBrushProperty = Reg("BorderBrush", typeof(Brush), null, Affects.None);
        public static readonly DependencyProperty BorderThicknessProperty = Reg("BorderThickness", typeof(Thickness), new Thickness(), Affects.Measure);
        public static readonly DependencyProperty ForegroundProperty = Reg("Foreground", typeof(Brush), null, Affects.None);
        public static readonly DependencyProperty PaddingProperty = Reg("Padding", typeof(Thickness), new Thickness(), Affects.Measure);
        public static readonly DependencyProperty FontFamilyProperty = Reg("FontFamily", typeof(FontFamily), new FontFamily("Portable User Interface"), Affects.Measure);
        public static readonly DependencyProperty FontSizeProperty = Reg("FontSize", typeof(double), 11.0, Affects.Measure);
        public static readonly DependencyProperty FontStyleProperty = Reg("FontStyle", typeof(FontStyle), new FontStyle(), Affects.Measure);
        public static readonly DependencyProperty FontWeightProperty = Reg("FontWeight", typeof(FontWeight), new FontWeight(), Affects.Measure);

        private static DependencyProperty Reg(string name, Type type, object def, Affects affects)
        {
            return DependencyProperty.RegisterCore(name, type, typeof(Control), new PropertyMetadata(def), false, affects);
        }

        private object _defaultStyleKey;
        private Style _style;
        internal TemplateInstance _template;
        internal bool _templateDirty;

        protected Control() { }

        public ControlTemplate Template { get => (ControlTemplate)GetValue(TemplateProperty); set => SetValue(TemplateProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public KeyboardNavigationMode TabNavigation { get => (KeyboardNavigationMode)GetValue(TabNavigationProperty); set => SetValue(TabNavigationProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }

        // Setting the key applies the default style of that type (from themes/generic.xaml in its assembly) as the style layer.
        protected object DefaultStyleKey
        {
            get { return _defaultStyleKey; }
            set { _defaultStyleKey = value; ApplyDefaultStyle(); }
        }

        private void ApplyDefaultStyle()
        {
            Type key = _defaultStyleKey as Type;
            Style style = key == null ? null : ThemeResources.FindStyle(key);
            Style old = _style;
            _style = style;
            if (old != null)
                foreach (Setter s in old.Setters)
                    if (style == null || !style.Sets(s.Property)) ClearStyleValue(s.Property);
            if (style != null)
                foreach (Setter s in style.Setters) SetStyleValue(s.Property, s.Value);
        }

        internal UIElement TemplateRoot => _template == null ? null : _template.Root;

        // Builds the template (a new instance each time it changed), then runs OnApplyTemplate.
        public bool ApplyTemplate()
        {
            if (!_templateDirty) return false;
            _templateDirty = false;
            if (_template != null)
            {
                TemplateInstance old = _template;
                _template = null;
                old.Detach();
                if (old.Root != null) RemoveVisualChild(old.Root);
            }
            OnTemplateRootChanging();
            ControlTemplate t = Template;
            if (t == null) return false;
            TemplateInstance inst = t.Instantiate(this);
            _template = inst;
            if (inst.Root != null) AddVisualChild(inst.Root);
            inst.Activate();
            OnApplyTemplate();
            return true;
        }

        internal virtual void OnTemplateRootChanging() { }

        protected DependencyObject GetTemplateChild(string childName)
        {
            if (_template == null || childName == null) return null;
            object o;
            return _template.NameScope.TryGetValue(childName, out o) ? o as DependencyObject : null;
        }

        internal override void OnBeforeMeasure() => ApplyTemplate();

        internal override int VisualChildCount => TemplateRoot != null ? 1 : 0;
        internal override UIElement GetVisualChild(int index)
        {
            if (index != 0 || TemplateRoot == null) throw new ArgumentOutOfRangeException("index");
            return TemplateRoot;
        }

        // A template-less control stands for SL's built-in look: it is hit where it has a Background.
        internal override bool HitsContent(Point local) => TemplateRoot == null && Background != null;

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedInternal(dp, oldValue, newValue);
            if (dp == TemplateProperty) _templateDirty = true;
            else if (dp == IsEnabledProperty) InputManager.OnTreeChanged();
        }

        public bool Focus() => InputManager.Focus(this);

        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }
        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }

        internal void InvokeGotFocus(RoutedEventArgs e) => OnGotFocus(e);
        internal void InvokeLostFocus(RoutedEventArgs e) => OnLostFocus(e);
        internal void InvokeKeyDown(KeyEventArgs e) => OnKeyDown(e);
        internal void InvokeMouseEnter(MouseEventArgs e) => OnMouseEnter(e);
        internal void InvokeMouseLeave(MouseEventArgs e) => OnMouseLeave(e);
        internal void InvokeMouseLeftButtonDown(MouseButtonEventArgs e) => OnMouseLeftButtonDown(e);
        internal void InvokeMouseLeftButtonUp(MouseButtonEventArgs e) => OnMouseLeftButtonUp(e);
        internal void InvokeMouseMove(MouseEventArgs e) => OnMouseMove(e);
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        internal FrameworkTemplate() { }
    }

    // A template parsed from XAML; each Instantiate builds a new element tree with its own name scope.
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public ControlTemplate() { }
        public Type TargetType { get; set; }
        internal XamlTemplateContent Content;

        internal TemplateInstance Instantiate(Control templatedParent)
        {
            if (Content == null) return new TemplateInstance();
            return XamlReader.Instantiate(Content, templatedParent);
        }
    }

    // One applied template: the root, its names, and the links to undo when it is replaced.
    internal sealed class TemplateInstance
    {
        public UIElement Root;
        public readonly Dictionary<string, object> NameScope = new Dictionary<string, object>();
        public readonly List<DependencyObject> Created = new List<DependencyObject>();
        public readonly List<Action> PendingBindings = new List<Action>();

        // Template bindings are attached once the root is in the control, so content can take its visual slot.
        public void Activate()
        {
            foreach (Action a in PendingBindings) a();
            PendingBindings.Clear();
        }

        public void Detach()
        {
            foreach (DependencyObject d in Created)
            {
                d.ClearLinks();
                var cp = d as ContentPresenter;
                if (cp != null) cp.ClearValue(ContentPresenter.ContentProperty);
            }
        }
    }

    /// <summary>
    /// Silverlight's ContentControl also has a ContentTemplate property; this stub has none, so
    /// content is never shown through a data template.
    /// </summary>
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.RegisterCore("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null), false, Affects.Measure);

        private UIElement _direct;

        public ContentControl() { }

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedInternal(dp, oldValue, newValue);
            if (dp != ContentProperty) return;
            var oldEl = oldValue as UIElement;
            if (oldEl != null && oldEl.ContentOwner == this) oldEl.ContentOwner = null;
            var newEl = newValue as UIElement;
            if (newEl != null) newEl.ContentOwner = this;
            UpdateDirect();
            OnContentChanged(oldValue, newValue);
        }

        internal override void OnTemplateRootChanging() => UpdateDirect();

        // Without a template the control presents its content itself (a string shows as a TextBlock).
        private void UpdateDirect()
        {
            object content = Content;
            bool direct = _template == null && Template == null && content != null;
            if (_direct != null)
            {
                if (direct && (_direct == content || (!(content is UIElement) && _direct is TextBlock && ((TextBlock)_direct).Text == content.ToString()))) return;
                UIElement old = _direct;
                _direct = null;
                RemoveVisualChild(old);
            }
            if (!direct) return;
            UIElement el = content as UIElement ?? new TextBlock { Text = content.ToString(), FontSize = FontSize };
            AddVisualChild(el);
            _direct = el;
        }

        internal override int VisualChildCount => TemplateRoot != null || _direct != null ? 1 : 0;
        internal override UIElement GetVisualChild(int index)
        {
            UIElement c = TemplateRoot ?? _direct;
            if (index != 0 || c == null) throw new ArgumentOutOfRangeException("index");
            return c;
        }
    }

    /// <summary>
    /// This stub has only Content and no ContentTemplate property, unlike Silverlight's
    /// ContentPresenter, so a value that is not an element is always shown as a TextBlock of its
    /// ToString text and never through a data template.
    /// </summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.RegisterCore("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null), false, Affects.Measure);

        private UIElement _presented;

        public ContentPresenter() { }

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedInternal(dp, oldValue, newValue);
            if (dp != ContentProperty) return;
            if (_presented != null) { UIElement old = _presented; _presented = null; RemoveVisualChild(old); }
            if (newValue == null) return;
            UIElement el = newValue as UIElement ?? new TextBlock { Text = newValue.ToString() };
            AddVisualChild(el);
            _presented = el;
        }

        internal override int VisualChildCount => _presented != null ? 1 : 0;
        internal override UIElement GetVisualChild(int index)
        {
            if (index != 0 || _presented == null) throw new ArgumentOutOfRangeException("index");
            return _presented;
        }
    }

    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.RegisterCore("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null), false, Affects.Measure);

        public UserControl() { }

        protected UIElement Content { get => (UIElement)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal override void OnPropertyChangedInternal(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedInternal(dp, oldValue, newValue);
            if (dp != ContentProperty) return;
            var oldEl = oldValue as UIElement;
            if (oldEl != null) { if (oldEl.ContentOwner == this) oldEl.ContentOwner = null; RemoveVisualChild(oldEl); }
            var newEl = newValue as UIElement;
            if (newEl != null) { AddVisualChild(newEl); newEl.ContentOwner = this; }
        }

        internal override int VisualChildCount => Content != null ? 1 : 0;
        internal override UIElement GetVisualChild(int index)
        {
            if (index != 0 || Content == null) throw new ArgumentOutOfRangeException("index");
            return Content;
        }
    }
}
