// Stand-in for the Silverlight runtime (not the real one): Application, the plug-in host object, the (absent) browser page,
// and the placeholder types that let `using System.Windows.Ink;` and `using System.Net.Browser;` resolve.
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace System.Windows
{
    public class Application
    {
        // Runtime state is per thread, so that tests running in parallel each have their own plug-in.
        [ThreadStatic] private static Application s_current;
        private UIElement _rootVisual;

        public Application() => Host = new Interop.SilverlightHost();

        // Never null; the host's Start makes a new one.
        public static Application Current => s_current ?? (s_current = new Application());

        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                if (_rootVisual == value) return;
                _rootVisual = value;
                if (value != null) value.InvalidateMeasure();
                Input.InputManager.OnTreeChanged();
            }
        }

        public Interop.SilverlightHost Host { get; private set; }

        // Open popups in the order they were opened (the last is on top).
        internal readonly List<Popup> OpenPopups = new List<Popup>();

        internal static void Reset() => s_current = new Application();
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        internal SilverlightHost() => Content = new Content();
        public Content Content { get; private set; }
    }

    // The plug-in's content area; its size is set by the host's part (PluginHost).
    public sealed class Content
    {
        internal Content() { }
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }
    }
}

namespace System.Windows.Browser
{
    // There is no browser page here: IsEnabled is false and Document is null.
    public static class HtmlPage
    {
        public static bool IsEnabled => false;
        public static HtmlDocument Document => null;
    }

    public sealed class HtmlDocument
    {
        private HtmlDocument() { }
        public Uri DocumentUri => null;
    }
}

namespace System.Windows.Ink
{
    // Placeholder so that the namespace exists (no ink support).
    public sealed class StrokeCollection
    {
        public StrokeCollection() { }
    }
}

namespace System.Net.Browser
{
    // Placeholder so that the namespace exists (no browser networking).
    public static class WebRequestCreator
    {
    }
}
