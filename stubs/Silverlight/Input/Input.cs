// Stand-in for the Silverlight runtime (not the real one): keys, mouse and key event args, cursors, focus,
// and the input routing (hit test, capture, enter/leave, bubbling) that the host's part drives.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back, Tab, Enter, Shift, Ctrl, Alt, CapsLock, Escape, Space, PageUp, PageDown, End, Home,
        Left, Up, Right, Down, Insert, Delete,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Unknown = 255
    }

    [Flags]
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8 }

    public static class Keyboard
    {
        // Set by the host for the duration of a key press.
        public static ModifierKeys Modifiers { get => s_mods; internal set => s_mods = value; }
        /// <summary>
        /// Outside a host key press this stays None, so mouse handlers never see Shift or Ctrl
        /// held. Silverlight reports the modifiers pressed at any moment.
        /// </summary>
        [ThreadStatic] private static ModifierKeys s_mods;
    }

    public enum KeyboardNavigationMode { Local, Cycle, Once }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key) => Key = key;
        public Key Key { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        private readonly Point _root;
        internal MouseEventArgs(Point rootPosition) => _root = rootPosition;
        // The pointer in the element's coordinates (null: the root), also outside its bounds and during capture.
        public Point GetPosition(UIElement relativeTo) => TreeHelper.FromRoot(_root, relativeTo);
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(Point rootPosition) : base(rootPosition) { }
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    // Cursors are only stored.
    public sealed class Cursor
    {
        private readonly string _name;
        internal Cursor(string name) => _name = name;
        public override string ToString() => _name;
    }

    public static class Cursors
    {
        private static readonly Cursor s_arrow = new Cursor("Arrow"), s_hand = new Cursor("Hand"), s_ibeam = new Cursor("IBeam"),
            s_none = new Cursor("None"), s_ns = new Cursor("SizeNS"), s_we = new Cursor("SizeWE");
        public static Cursor Arrow => s_arrow;
        public static Cursor Hand => s_hand;
        public static Cursor IBeam => s_ibeam;
        public static Cursor None => s_none;
        public static Cursor SizeNS => s_ns;
        public static Cursor SizeWE => s_we;
    }

    public static class FocusManager
    {
        public static object GetFocusedElement() => InputManager.Focused;
    }

    internal static class InputManager
    {
        [ThreadStatic] private static UIElement s_focused, s_captor;
        [ThreadStatic] private static List<UIElement> s_overList;
        [ThreadStatic] private static Point s_pos;
        [ThreadStatic] private static bool s_validating;
        private static List<UIElement> s_over { get => s_overList ?? (s_overList = new List<UIElement>()); set => s_overList = value; }

        internal static UIElement Focused => s_focused;

        internal static void Reset()
        {
            s_focused = null; s_captor = null; s_over = new List<UIElement>(); s_pos = new Point();
            Keyboard.Modifiers = ModifierKeys.None;
        }

        private static List<UIElement> Route(UIElement source)
        {
            var list = new List<UIElement>();
            for (UIElement e = source; e != null; e = TreeHelper.RouteParent(e)) list.Add(e);
            return list;
        }

        internal static bool IsEffectivelyEnabled(UIElement e)
        {
            for (UIElement cur = e; cur != null; cur = TreeHelper.RouteParent(cur))
            {
                var c = cur as Control;
                if (c != null && !c.IsEnabled) return false;
            }
            return true;
        }

        // Focus: only a tab stop that is enabled, visible and in the live tree; LostFocus/GotFocus bubble.
        internal static bool Focus(Control c)
        {
            if (!c.IsTabStop || !IsEffectivelyEnabled(c) || !TreeHelper.IsVisibleOnRoute(c) || !TreeHelper.IsLive(c)) return false;
            if (s_focused == c) return true;
            UIElement old = s_focused;
            s_focused = c;
            if (old != null) RaiseFocus(old, false);
            if (s_focused == c) RaiseFocus(c, true);
            return true;
        }

        private static void RaiseFocus(UIElement source, bool got)
        {
            var e = new RoutedEventArgs { OriginalSource = source };
            foreach (UIElement el in Route(source))
            {
                var c = el as Control;
                if (got) { if (c != null) c.InvokeGotFocus(e); el.RaiseGotFocus(e); }
                else { if (c != null) c.InvokeLostFocus(e); el.RaiseLostFocus(e); }
            }
        }

        internal static bool Capture(UIElement e)
        {
            if (s_captor != null && s_captor != e) return false;
            s_captor = e;
            return true;
        }

        internal static void Release(UIElement e)
        {
            if (s_captor != e) return;
            s_captor = null;
            e.RaiseLostMouseCapture(new MouseEventArgs(s_pos) { OriginalSource = e });
        }

        // After a tree change: focus leaves an element that is no longer live, visible and enabled; capture ends off the tree.
        internal static void OnTreeChanged()
        {
            if (s_validating) return;
            s_validating = true;
            try
            {
                UIElement f = s_focused;
                if (f != null && !(TreeHelper.IsLive(f) && TreeHelper.IsVisibleOnRoute(f) && IsEffectivelyEnabled(f)))
                {
                    s_focused = null;
                    RaiseFocus(f, false);
                }
                UIElement cap = s_captor;
                if (cap != null && !TreeHelper.IsLive(cap)) Release(cap);
            }
            finally { s_validating = false; }
        }

        // The hit element for a root point, moved above any disabled control around it.
        private static UIElement HitSource(Point p)
        {
            UIElement root = Application.Current.RootVisual;
            List<UIElement> hits = TreeHelper.HitTest(p, root);
            if (hits.Count == 0) return null;
            UIElement src = hits[0], outerDisabled = null;
            for (UIElement e = src; e != null; e = TreeHelper.RouteParent(e))
            {
                var c = e as Control;
                if (c != null && !c.IsEnabled) outerDisabled = c;
            }
            return outerDisabled != null ? TreeHelper.RouteParent(outerDisabled) : src;
        }

        private static UIElement Source(Point p) => s_captor ?? HitSource(p);

        // MouseEnter/MouseLeave per element, from the elements under the pointer.
        private static void UpdateOver(Point p)
        {
            s_pos = p;
            UIElement hit = HitSource(p);
            List<UIElement> now = hit == null ? new List<UIElement>() : Route(hit);
            List<UIElement> before = s_over;
            s_over = now;
            foreach (UIElement e in before)
                if (!now.Contains(e))
                {
                    var args = new MouseEventArgs(p) { OriginalSource = e };
                    var c = e as Control;
                    if (c != null) c.InvokeMouseLeave(args);
                    e.RaiseMouseLeave(args);
                }
            for (int i = now.Count - 1; i >= 0; i--)
            {
                UIElement e = now[i];
                if (before.Contains(e)) continue;
                var args = new MouseEventArgs(p) { OriginalSource = e };
                var c = e as Control;
                if (c != null) c.InvokeMouseEnter(args);
                e.RaiseMouseEnter(args);
            }
        }

        // A press focuses the first focusable control on the route, then bubbles MouseLeftButtonDown.
        internal static void MouseDown(Point p)
        {
            UpdateOver(p);
            UIElement src = Source(p);
            if (src == null) return;
            List<UIElement> route = Route(src);
            foreach (UIElement el in route)
            {
                var c = el as Control;
                if (c != null && c.Focus()) break;
            }
            var e = new MouseButtonEventArgs(p) { OriginalSource = src };
            foreach (UIElement el in route)
            {
                var c = el as Control;
                if (c != null) c.InvokeMouseLeftButtonDown(e);
                if (!e.Handled) el.RaiseMouseLeftButtonDown(e);
            }
        }

        internal static void MouseUp(Point p)
        {
            UpdateOver(p);
            UIElement src = Source(p);
            if (src == null) return;
            var e = new MouseButtonEventArgs(p) { OriginalSource = src };
            foreach (UIElement el in Route(src))
            {
                var c = el as Control;
                if (c != null) c.InvokeMouseLeftButtonUp(e);
                if (!e.Handled) el.RaiseMouseLeftButtonUp(e);
            }
        }

        internal static void MouseMove(Point p)
        {
            UpdateOver(p);
            UIElement src = Source(p);
            if (src == null) return;
            var e = new MouseEventArgs(p) { OriginalSource = src };
            foreach (UIElement el in Route(src))
            {
                var c = el as Control;
                if (c != null) c.InvokeMouseMove(e);
                el.RaiseMouseMove(e);
            }
        }

        internal static void KeyDown(Key key, ModifierKeys modifiers)
        {
            Keyboard.Modifiers = modifiers;
            try
            {
                UIElement src = s_focused ?? Application.Current.RootVisual;
                if (src == null) return;
                var e = new KeyEventArgs(key) { OriginalSource = src };
                foreach (UIElement el in Route(src))
                {
                    var c = el as Control;
                    if (c != null) c.InvokeKeyDown(e);
                    if (!e.Handled) el.RaiseKeyDown(e);
                }
            }
            finally { Keyboard.Modifiers = ModifierKeys.None; }
        }
    }
}
