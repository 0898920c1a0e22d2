// The host's part of the stand-in for the Silverlight runtime (not the real one). It plays the browser plug-in:
// plug-in size, layout between frames, mouse and keys at points in root coordinates, and the virtual clock.
// Tests and the example use it; the library never does.
using System;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace System.Windows.Interop
{
    public static class PluginHost
    {
        // Resets all runtime state (a new Application.Current, focus, capture, mouse-over, clock, timers, storyboards,
        // Keyboard.Modifiers), sets the root visual and the plug-in size, and runs layout.
        public static void Start(UIElement rootVisual, double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("The plug-in size cannot be negative.");
            Application.Reset();
            InputManager.Reset();
            AnimationClock.Reset();
            Content c = Application.Current.Host.Content;
            c.ActualWidth = width; c.ActualHeight = height;
            Application.Current.RootVisual = rootVisual;
            UpdateLayout();
        }

        public static void Resize(double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("The plug-in size cannot be negative.");
            Content c = Application.Current.Host.Content;
            c.ActualWidth = width; c.ActualHeight = height;
            UpdateLayout();
        }

        // Lays out the tree from the root visual at the plug-in size, with the open popups.
        public static void UpdateLayout() => LayoutManager.UpdateLayout(null);

        // Mouse input at a point in root coordinates: hit-tested (or sent to the captor), routed, then layout runs.
        public static void MouseDown(Point position) { InputManager.MouseDown(position); UpdateLayout(); }
        public static void MouseMove(Point position) { InputManager.MouseMove(position); UpdateLayout(); }
        public static void MouseUp(Point position) { InputManager.MouseUp(position); UpdateLayout(); }

        // A press and a release at the same point.
        public static void Click(Point position) { MouseDown(position); MouseUp(position); }

        // A key press on the focused element (else the root), with the modifiers held for its duration.
        public static void KeyDown(Key key, ModifierKeys modifiers = ModifierKeys.None) { InputManager.KeyDown(key, modifiers); UpdateLayout(); }

        // Moves the virtual clock forward, firing due timers and updating/completing storyboards in time order.
        public static void Advance(TimeSpan time) { AnimationClock.Advance(time); UpdateLayout(); }
        public static void Advance(double milliseconds) => Advance(TimeSpan.FromMilliseconds(milliseconds));

        // Virtual time since Start.
        public static TimeSpan Now => AnimationClock.Now;
    }
}
