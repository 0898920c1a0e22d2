// Stand-in for the Silverlight runtime (not the real one): a small XAML reader for the default styles in
// themes/generic.xaml (styles, setters, control templates, template bindings, visual states). It accepts only
// what it knows and throws with the file, line and element for anything else.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal sealed class XamlContext
    {
        public string Source;
        public Assembly Assembly;
    }

    internal sealed class XamlTemplateContent
    {
        public XElement Root;
        public XamlContext Context;
    }

    // Default styles by target type, read once per assembly from its "themes/generic.xaml" resource.
    internal static class ThemeResources
    {
        public const string ResourceName = "themes/generic.xaml";
        private static readonly Dictionary<Assembly, Dictionary<Type, Style>> s_cache = new Dictionary<Assembly, Dictionary<Type, Style>>();

        internal static Style FindStyle(Type key)
        {
            Assembly asm = key.Assembly;
            Dictionary<Type, Style> map;
            lock (s_cache)
            {
                if (!s_cache.TryGetValue(asm, out map))
                {
                    map = new Dictionary<Type, Style>();
                    s_cache[asm] = map;
                    try { Load(asm, map); }
                    catch { s_cache.Remove(asm); throw; }
                }
            }
            Style s;
            return map.TryGetValue(key, out s) ? s : null;
        }

        private static void Load(Assembly asm, Dictionary<Type, Style> map)
        {
            using (Stream stream = asm.GetManifestResourceStream(ResourceName))
            {
                if (stream == null) return;
                string text = new StreamReader(stream).ReadToEnd();
                var ctx = new XamlContext { Source = ResourceName + " (" + asm.GetName().Name + ")", Assembly = asm };
                XamlReader.LoadStyles(text, ctx, map);
            }
        }
    }

    internal static class XamlReader
    {
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string ClientNs = "http://schemas.microsoft.com/client/2007";
        private const string XNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] s_ignorableNs = { "http://schemas.openxmlformats.org/markup-compatibility/2006", "http://schemas.microsoft.com/expression/blend/2008" };
        private static readonly string[] s_clrNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation" };

        private sealed class XamlError : InvalidOperationException
        {
            public XamlError(string message, Exception inner) : base(message, inner) { }
        }

        private static Exception Error(XamlContext ctx, XElement el, string message, Exception inner = null)
        {
            var li = (IXmlLineInfo)el;
            string where = (ctx == null ? "XAML" : ctx.Source) + (li != null && li.HasLineInfo() ? ", line " + li.LineNumber : "") + ", <" + (el == null ? "?" : el.Name.LocalName) + ">";
            return new XamlError(where + ": " + message, inner);
        }

        // ---- Styles ----

        internal static void LoadStyles(string text, XamlContext ctx, Dictionary<Type, Style> map)
        {
            XDocument doc;
            try { doc = XDocument.Parse(text, LoadOptions.SetLineInfo); }
            catch (XmlException ex) { throw new XamlError(ctx.Source + ": " + ex.Message, ex); }
            XElement root = doc.Root;
            if (!IsPresentation(root.Name.Namespace) || root.Name.LocalName != "ResourceDictionary")
                throw Error(ctx, root, "the root must be a ResourceDictionary in the default XAML namespace");
            foreach (XElement el in root.Elements())
            {
                if (!IsPresentation(el.Name.Namespace) || el.Name.LocalName != "Style")
                    throw Error(ctx, el, "only Style elements are supported in the ResourceDictionary");
                Style style = ParseStyle(el, ctx);
                if (map.ContainsKey(style.TargetType)) throw Error(ctx, el, "a second style for " + style.TargetType.Name);
                map[style.TargetType] = style;
            }
        }

        private static Style ParseStyle(XElement el, XamlContext ctx)
        {
            var style = new Style();
            foreach (XAttribute a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration || IsIgnorable(a.Name.Namespace)) continue;
                // Only TargetType is accepted on a Style here, so BasedOn and a key throw, while
                // Silverlight's XAML accepts both.
                if (a.Name == "TargetType") style.TargetType = ResolveTypeName(a.Value, el, ctx);
                else throw Error(ctx, el, "unsupported Style attribute '" + a.Name.LocalName + "' (styles are keyed by TargetType only)");
            }
            if (style.TargetType == null) throw Error(ctx, el, "a Style needs TargetType");
            foreach (XElement s in el.Elements())
            {
                if (!IsPresentation(s.Name.Namespace) || s.Name.LocalName != "Setter") throw Error(ctx, s, "only Setter elements are supported in a Style");
                style.Setters.Add(ParseSetter(s, style.TargetType, ctx));
            }
            return style;
        }

        private static Setter ParseSetter(XElement el, Type targetType, XamlContext ctx)
        {
            XAttribute prop = el.Attribute("Property");
            if (prop == null) throw Error(ctx, el, "a Setter needs Property");
            DependencyProperty dp = ResolvePropertyName(prop.Value, targetType, el, ctx);
            var setter = new Setter { Property = dp };
            XAttribute val = el.Attribute("Value");
            XElement valueEl = el.Elements().FirstOrDefault();
            foreach (XAttribute a in el.Attributes())
                if (!a.IsNamespaceDeclaration && a.Name != "Property" && a.Name != "Value") throw Error(ctx, el, "unsupported Setter attribute '" + a.Name.LocalName + "'");
            if (val != null)
            {
                // Only {x:Null} is accepted as a markup extension in a Setter value here, whereas
                // Silverlight also resolves {StaticResource ...} there.
                if (val.Value == "{x:Null}") setter.Value = null;
                else if (val.Value.StartsWith("{") && !val.Value.StartsWith("{}")) throw Error(ctx, el, "markup extension '" + val.Value + "' is not supported in a Setter");
                else setter.Value = Convert(val.Value.StartsWith("{}") ? val.Value.Substring(2) : val.Value, dp.PropertyType, el, ctx);
            }
            else if (valueEl != null)
            {
                if (valueEl.Name.LocalName != "Setter.Value" || el.Elements().Count() != 1) throw Error(ctx, valueEl, "a Setter holds only a <Setter.Value> element");
                List<XElement> items = valueEl.Elements().ToList();
                if (items.Count != 1) throw Error(ctx, valueEl, "<Setter.Value> must hold exactly one element");
                setter.Value = new Builder(ctx, null).Create(items[0]);
                if (!dp.IsValidType(setter.Value)) throw Error(ctx, items[0], "a " + setter.Value.GetType().Name + " is not valid for " + dp);
            }
            else throw Error(ctx, el, "a Setter needs Value");
            return setter;
        }

        // ---- Templates ----

        internal static TemplateInstance Instantiate(XamlTemplateContent content, Control templatedParent)
        {
            var inst = new TemplateInstance();
            var b = new Builder(content.Context, templatedParent) { Instance = inst };
            object root = b.Create(content.Root);
            inst.Root = root as UIElement;
            if (inst.Root == null) throw Error(content.Context, content.Root, "the template root must be a UIElement");
            return inst;
        }

        // Builds objects from elements; inside a template it fills the instance's name scope and template bindings.
        private sealed class Builder
        {
            private readonly XamlContext _ctx;
            private readonly Control _parent;
            public TemplateInstance Instance;

            public Builder(XamlContext ctx, Control templatedParent) { _ctx = ctx; _parent = templatedParent; }

            public object Create(XElement el)
            {
                Type type = ResolveType(el.Name, el, _ctx);
                if (type == typeof(ControlTemplate)) return CreateTemplate(el);
                if (type == typeof(Style) || type == typeof(Setter)) throw Error(_ctx, el, "a " + type.Name + " is only supported in the ResourceDictionary");
                object obj;
                try { obj = Activator.CreateInstance(type, true); }
                catch (Exception ex) { throw Error(_ctx, el, "cannot create " + type.Name + ": " + (ex.InnerException ?? ex).Message, ex); }
                var d = obj as DependencyObject;
                if (d != null && Instance != null) Instance.Created.Add(d);
                var sb = obj as Storyboard;
                if (sb != null && Instance != null) sb.NameScope = Instance.NameScope;
                bool hasContentAttr = false;
                foreach (XAttribute a in el.Attributes())
                {
                    if (a.Name.LocalName == "Content" && a.Name.Namespace == XNamespace.None) hasContentAttr = true;
                    SetAttribute(obj, type, a, el);
                }
                var content = new List<object>();
                foreach (XNode node in el.Nodes())
                {
                    var child = node as XElement;
                    if (child != null)
                    {
                        if (child.Name.LocalName.Contains(".")) SetPropertyElement(obj, type, child);
                        else content.Add(Create(child));
                    }
                    else
                    {
                        var text = node as XText;
                        if (text != null && text.Value.Trim().Length > 0) content.Add(text.Value.Trim());
                    }
                }
                if (content.Count > 0) SetContent(obj, content, el);
                // As in SL, a ContentPresenter in a ContentControl's template shows the control's Content by default.
                var cp = obj as ContentPresenter;
                if (cp != null && !hasContentAttr && content.Count == 0 && _parent is ContentControl && Instance != null)
                {
                    Control p = _parent;
                    Instance.PendingBindings.Add(() => cp.SetLink(ContentPresenter.ContentProperty, p, ContentControl.ContentProperty));
                }
                return obj;
            }

            private object CreateTemplate(XElement el)
            {
                var t = new ControlTemplate();
                foreach (XAttribute a in el.Attributes())
                {
                    if (a.IsNamespaceDeclaration || IsIgnorable(a.Name.Namespace)) continue;
                    if (a.Name == "TargetType") t.TargetType = ResolveTypeName(a.Value, el, _ctx);
                    else throw Error(_ctx, el, "unsupported ControlTemplate attribute '" + a.Name.LocalName + "'");
                }
                List<XElement> roots = el.Elements().ToList();
                if (roots.Count != 1) throw Error(_ctx, el, "a ControlTemplate must hold exactly one root element");
                t.Content = new XamlTemplateContent { Root = roots[0], Context = _ctx };
                return t;
            }

            private void Register(string name, object obj, XElement el)
            {
                if (Instance == null) return;
                if (Instance.NameScope.ContainsKey(name)) throw Error(_ctx, el, "the name '" + name + "' is used twice in the template");
                Instance.NameScope[name] = obj;
            }

            private void SetName(object obj, Type type, string name, XElement el)
            {
                Register(name, obj, el);
                var fe = obj as FrameworkElement;
                if (fe != null) { fe.Name = name; return; }
                PropertyInfo pi = type.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                if (pi != null && pi.PropertyType == typeof(string) && pi.GetSetMethod(true) != null) pi.GetSetMethod(true).Invoke(obj, new object[] { name });
            }

            private void SetAttribute(object obj, Type type, XAttribute a, XElement el)
            {
                if (a.IsNamespaceDeclaration || IsIgnorable(a.Name.Namespace)) return;
                string local = a.Name.LocalName;
                if (a.Name.Namespace == XNs)
                {
                    if (local == "Name") SetName(obj, type, a.Value, el);
                    else if (local != "Key") throw Error(_ctx, el, "unsupported attribute x:" + local);
                    return;
                }
                if (a.Name.Namespace == XNamespace.None && local == "Name" && obj is FrameworkElement) { SetName(obj, type, a.Value, el); return; }
                DependencyProperty dp;
                if (local.Contains("."))
                {
                    XNamespace ns = a.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : a.Name.Namespace;
                    int dot = local.LastIndexOf('.');
                    Type owner = ResolveType(ns + local.Substring(0, dot), el, _ctx);
                    dp = DependencyProperty.Lookup(owner, local.Substring(dot + 1));
                    if (dp == null) throw Error(_ctx, el, "unknown attached property '" + local + "'");
                }
                else
                {
                    dp = obj is DependencyObject ? DependencyProperty.Lookup(type, local) : null;
                    if (dp == null)
                    {
                        PropertyInfo pi = type.GetProperty(local, BindingFlags.Public | BindingFlags.Instance);
                        if (pi == null || pi.GetSetMethod() == null) throw Error(_ctx, el, "unknown attribute '" + local + "' on " + type.Name);
                        if (a.Value.StartsWith("{") && !a.Value.StartsWith("{}")) throw Error(_ctx, el, "markup extension on the plain property '" + local + "' is not supported");
                        object v = Convert(a.Value.StartsWith("{}") ? a.Value.Substring(2) : a.Value, pi.PropertyType, el, _ctx);
                        try { pi.SetValue(obj, v); }
                        catch (Exception ex) { throw Error(_ctx, el, "cannot set '" + local + "': " + (ex.InnerException ?? ex).Message, ex); }
                        return;
                    }
                }
                var d = obj as DependencyObject;
                if (d == null) throw Error(_ctx, el, "'" + local + "' needs a DependencyObject");
                SetDp(d, dp, a.Value, el);
            }

            private void SetDp(DependencyObject d, DependencyProperty dp, string value, XElement el)
            {
                if (value.StartsWith("{") && !value.StartsWith("{}"))
                {
                    string inner = value.Trim().TrimStart('{').TrimEnd('}').Trim();
                    if (inner == "x:Null") { d.SetValue(dp, null); return; }
                    if (inner.StartsWith("TemplateBinding "))
                    {
                        string name = inner.Substring("TemplateBinding ".Length).Trim();
                        if (_parent == null || Instance == null) throw Error(_ctx, el, "TemplateBinding is only supported inside a ControlTemplate");
                        DependencyProperty source = DependencyProperty.Lookup(_parent.GetType(), name);
                        if (source == null) throw Error(_ctx, el, "TemplateBinding: " + _parent.GetType().Name + " has no property '" + name + "'");
                        Control p = _parent;
                        Instance.PendingBindings.Add(() => d.SetLink(dp, p, source));
                        return;
                    }
                    throw Error(_ctx, el, "unsupported markup extension '" + value + "'");
                }
                object v = Convert(value.StartsWith("{}") ? value.Substring(2) : value, dp.PropertyType, el, _ctx);
                try { d.SetValue(dp, v); }
                catch (Exception ex) { throw Error(_ctx, el, "cannot set " + dp + ": " + ex.Message, ex); }
            }

            private void SetPropertyElement(object obj, Type type, XElement pe)
            {
                string local = pe.Name.LocalName;
                int dot = local.IndexOf('.');
                Type owner = ResolveType(pe.Name.Namespace + local.Substring(0, dot), pe, _ctx);
                string prop = local.Substring(dot + 1);
                var items = new List<object>();
                foreach (XElement c in pe.Elements()) items.Add(Create(c));
                if (owner.IsAssignableFrom(type))
                {
                    PropertyInfo pi = type.GetProperty(prop, BindingFlags.Public | BindingFlags.Instance);
                    DependencyProperty dp = DependencyProperty.Lookup(type, prop);
                    object current = pi != null ? pi.GetValue(obj) : null;
                    if (current != null && IsCollection(current) && (pi.GetSetMethod() == null || !(items.Count == 1 && pi.PropertyType.IsInstanceOfType(items[0]))))
                    {
                        foreach (object item in items) AddTo(current, item, pe);
                        return;
                    }
                    if (items.Count != 1) throw Error(_ctx, pe, "the property element must hold exactly one element");
                    if (dp != null) { try { ((DependencyObject)obj).SetValue(dp, items[0]); } catch (Exception ex) { throw Error(_ctx, pe, ex.Message, ex); } }
                    else if (pi != null && pi.GetSetMethod() != null) pi.SetValue(obj, items[0]);
                    else throw Error(_ctx, pe, "unknown property '" + prop + "' on " + type.Name);
                    return;
                }
                // Attached property element, e.g. VisualStateManager.VisualStateGroups.
                MethodInfo getter = owner.GetMethod("Get" + prop, BindingFlags.Public | BindingFlags.Static);
                object coll = null;
                if (getter != null && getter.GetParameters().Length == 1 && getter.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
                    coll = getter.Invoke(null, new[] { obj });
                if (coll != null && IsCollection(coll)) { foreach (object item in items) AddTo(coll, item, pe); return; }
                DependencyProperty adp = DependencyProperty.Lookup(owner, prop);
                if (adp == null || !(obj is DependencyObject)) throw Error(_ctx, pe, "unknown attached property '" + local + "'");
                if (items.Count != 1) throw Error(_ctx, pe, "the property element must hold exactly one element");
                ((DependencyObject)obj).SetValue(adp, items[0]);
            }

            private static bool IsCollection(object o)
            {
                return !(o is string) && (o is IList || o.GetType().GetMethods().Any(m => m.Name == "Add" && m.GetParameters().Length == 1));
            }

            private void AddTo(object coll, object item, XElement el)
            {
                try
                {
                    var list = coll as IList;
                    if (list != null) { list.Add(item); return; }
                    MethodInfo add = coll.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(item));
                    if (add == null) throw new InvalidOperationException("a " + (item == null ? "null" : item.GetType().Name) + " cannot be added to " + coll.GetType().Name);
                    add.Invoke(coll, new[] { item });
                }
                catch (XamlError) { throw; }
                catch (Exception ex) { throw Error(_ctx, el, (ex.InnerException ?? ex).Message, ex); }
            }

            private object Single(List<object> items, XElement el)
            {
                if (items.Count != 1) throw Error(_ctx, el, "only one child is allowed here");
                return items[0];
            }

            /// <summary>
            /// The content property comes from this fixed list of types, while Silverlight reads
            /// each type's ContentProperty attribute, so child elements under any other type throw
            /// here.
            /// </summary>
            private void SetContent(object obj, List<object> items, XElement el)
            {
                try
                {
                    if (obj is Panel) { foreach (object o in items) ((Panel)obj).Children.Add(AsElement(o, el)); }
                    else if (obj is Border) ((Border)obj).Child = AsElement(Single(items, el), el);
                    else if (obj is ContentControl) ((ContentControl)obj).Content = Single(items, el);
                    else if (obj is ContentPresenter) ((ContentPresenter)obj).Content = Single(items, el);
                    else if (obj is Popup) ((Popup)obj).Child = AsElement(Single(items, el), el);
                    else if (obj is UserControl) ((UserControl)obj).SetValue(UserControl.ContentProperty, AsElement(Single(items, el), el));
                    else if (obj is TextBlock && Single(items, el) is string) ((TextBlock)obj).Text = (string)items[0];
                    else if (obj is ItemsControl) { foreach (object o in items) ((ItemsControl)obj).Items.Add(o); }
                    else if (obj is Storyboard) { foreach (object o in items) AddTo(((Storyboard)obj).Children, o, el); }
                    else if (obj is VisualStateGroup) { foreach (object o in items) { if (!(o is VisualState)) throw Error(_ctx, el, "a VisualStateGroup holds VisualState elements"); ((VisualStateGroup)obj).States.Add(o); } }
                    else if (obj is VisualState) { var sb = Single(items, el) as Storyboard; if (sb == null) throw Error(_ctx, el, "a VisualState holds one Storyboard"); ((VisualState)obj).Storyboard = sb; }
                    else if (obj is ObjectAnimationUsingKeyFrames) { foreach (object o in items) AddTo(((ObjectAnimationUsingKeyFrames)obj).KeyFrames, o, el); }
                    else throw Error(_ctx, el, obj.GetType().Name + " has no content property");
                }
                catch (XamlError) { throw; }
                catch (Exception ex) { throw Error(_ctx, el, ex.Message, ex); }
            }

            private UIElement AsElement(object o, XElement el)
            {
                var e = o as UIElement;
                if (e == null) throw Error(_ctx, el, "a UIElement is expected here, not " + (o == null ? "null" : o is string ? "text" : o.GetType().Name));
                return e;
            }
        }

        // ---- Names and types ----

        private static bool IsPresentation(XNamespace ns) => ns == PresentationNs || ns == ClientNs;
        private static bool IsIgnorable(XNamespace ns) => s_ignorableNs.Contains(ns.NamespaceName);

        private static Type ResolveType(XName name, XElement el, XamlContext ctx)
        {
            string ns = name.NamespaceName, local = name.LocalName;
            Type t = null;
            if (IsPresentation(ns))
            {
                Assembly own = typeof(UIElement).Assembly;
                foreach (string clr in s_clrNamespaces)
                {
                    t = own.GetType(clr + "." + local);
                    if (t != null && t.IsPublic) break;
                    t = null;
                }
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                string clrNs = ns.Substring("clr-namespace:".Length), asmName = null;
                int semi = clrNs.IndexOf(';');
                if (semi >= 0)
                {
                    string rest = clrNs.Substring(semi + 1).Trim();
                    clrNs = clrNs.Substring(0, semi).Trim();
                    if (rest.StartsWith("assembly=")) asmName = rest.Substring("assembly=".Length).Trim();
                }
                Assembly asm = ctx == null ? null : ctx.Assembly;
                if (!string.IsNullOrEmpty(asmName))
                {
                    asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == asmName);
                    if (asm == null) { try { asm = Assembly.Load(new AssemblyName(asmName)); } catch (Exception) { } }
                    if (asm == null) throw Error(ctx, el, "assembly '" + asmName + "' is not loaded");
                }
                if (asm != null) t = asm.GetType(clrNs + "." + local);
            }
            else throw Error(ctx, el, "unknown XML namespace '" + ns + "'");
            if (t == null) throw Error(ctx, el, "unknown type '" + local + "' in namespace '" + ns + "'");
            return t;
        }

        // "prefix:Type" or "Type" (default namespace), resolved with the prefixes in scope at el.
        private static Type ResolveTypeName(string qualified, XElement el, XamlContext ctx)
        {
            qualified = qualified.Trim();
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null) throw Error(ctx, el, "unknown prefix in '" + qualified + "'");
            return ResolveType(ns + qualified.Substring(colon + 1), el, ctx);
        }

        // A Setter's Property: "Name" on the target type, or an attached "Owner.Name" / "p:Owner.Name".
        private static DependencyProperty ResolvePropertyName(string name, Type targetType, XElement el, XamlContext ctx)
        {
            name = name.Trim();
            DependencyProperty dp;
            int dot = name.LastIndexOf('.');
            if (dot < 0) dp = DependencyProperty.Lookup(targetType, name);
            else dp = DependencyProperty.Lookup(ResolveTypeName(name.Substring(0, dot), el, ctx), name.Substring(dot + 1));
            if (dp == null) throw Error(ctx, el, "unknown property '" + name + "' on " + targetType.Name);
            return dp;
        }

        // ---- Value conversion ----

        private static object Convert(string s, Type t, XElement el, XamlContext ctx)
        {
            try { return ConvertValue(s, t, el); }
            catch (XamlError) { throw; }
            catch (Exception ex) { throw Error(ctx, el, "cannot convert '" + s + "' to " + t.Name + ": " + ex.Message, ex); }
        }

        internal static object ConvertValue(string s, Type t, XElement el)
        {
            if (t == typeof(string) || t == typeof(object)) return s;
            t = Nullable.GetUnderlyingType(t) ?? t;
            string v = s.Trim();
            if (t == typeof(double)) return ParseDouble(v);
            if (t == typeof(int)) return int.Parse(v, CultureInfo.InvariantCulture);
            if (t == typeof(bool)) return bool.Parse(v);
            if (t.IsEnum)
            {
                foreach (string n in Enum.GetNames(t)) if (string.Equals(n, v, StringComparison.OrdinalIgnoreCase)) return Enum.Parse(t, n);
                throw new FormatException("'" + v + "' is not a " + t.Name + " value");
            }
            if (t == typeof(Thickness))
            {
                double[] n = Numbers(v);
                if (n.Length == 1) return new Thickness(n[0]);
                if (n.Length == 2) return new Thickness(n[0], n[1], n[0], n[1]);
                if (n.Length == 4) return new Thickness(n[0], n[1], n[2], n[3]);
                throw new FormatException("a Thickness takes 1, 2 or 4 numbers");
            }
            if (t == typeof(Point)) { double[] n = Numbers(v); if (n.Length != 2) throw new FormatException("a Point takes 2 numbers"); return new Point(n[0], n[1]); }
            if (t == typeof(Size)) { double[] n = Numbers(v); if (n.Length != 2) throw new FormatException("a Size takes 2 numbers"); return new Size(n[0], n[1]); }
            if (t == typeof(GridLength))
            {
                if (string.Equals(v, "Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
                if (v.EndsWith("*")) return new GridLength(v.Length == 1 ? 1.0 : ParseDouble(v.Substring(0, v.Length - 1)), GridUnitType.Star);
                return new GridLength(ParseDouble(v));
            }
            if (t == typeof(Brush) || t == typeof(SolidColorBrush)) return new SolidColorBrush(ParseColor(v));
            if (t == typeof(Color)) return ParseColor(v);
            if (t == typeof(Cursor))
            {
                PropertyInfo pi = typeof(Cursors).GetProperty(v, BindingFlags.Public | BindingFlags.Static);
                if (pi == null) throw new FormatException("unknown cursor '" + v + "'");
                return pi.GetValue(null);
            }
            if (t == typeof(Duration))
            {
                if (v == "Automatic") return Duration.Automatic;
                if (v == "Forever") return Duration.Forever;
                return new Duration(ParseTimeSpan(v));
            }
            if (t == typeof(TimeSpan)) return ParseTimeSpan(v);
            if (t == typeof(KeyTime)) return KeyTime.FromTimeSpan(ParseTimeSpan(v));
            if (t == typeof(PropertyPath)) return new PropertyPath(v);
            if (t == typeof(FontFamily)) return new FontFamily(v);
            if (t == typeof(Type) && el != null) return ResolveTypeName(v, el, null);
            throw new FormatException("no conversion from text to " + t.Name);
        }

        private static double ParseDouble(string v)
        {
            if (string.Equals(v, "Auto", StringComparison.OrdinalIgnoreCase) || v == "NaN") return double.NaN;
            if (v == "Infinity") return double.PositiveInfinity;
            if (v == "-Infinity") return double.NegativeInfinity;
            return double.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static double[] Numbers(string v)
        {
            return v.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ParseDouble).ToArray();
        }

        private static TimeSpan ParseTimeSpan(string v) => TimeSpan.Parse(v, CultureInfo.InvariantCulture);

        private static Color ParseColor(string v)
        {
            if (v.StartsWith("#"))
            {
                string h = v.Substring(1);
                if (h.Length == 6) h = "FF" + h;
                if (h.Length != 8) throw new FormatException("a color is #AARRGGBB or #RRGGBB");
                uint n = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb((byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n);
            }
            // Only these nine names are known here and any other name throws; Silverlight's
            // converter also accepts the rest of the standard named colors, such as Yellow.
            switch (v)
            {
                case "Transparent": return Color.FromArgb(0, 255, 255, 255);
                case "White": return Color.FromArgb(255, 255, 255, 255);
                case "Black": return Color.FromArgb(255, 0, 0, 0);
                case "Gray": return Color.FromArgb(255, 128, 128, 128);
                case "LightGray": return Color.FromArgb(255, 211, 211, 211);
                case "DarkGray": return Color.FromArgb(255, 169, 169, 169);
                case "Blue": return Color.FromArgb(255, 0, 0, 255);
                case "Red": return Color.FromArgb(255, 255, 0, 0);
                case "Green": return Color.FromArgb(255, 0, 128, 0);
            }
            throw new FormatException("unknown color '" + v + "'");
        }
    }
}
