// Stand-in for the Silverlight runtime (not the real one): the small automation surface (peers are created on request only).
using System;

namespace System.Windows.Automation
{
    /// <summary>
    /// Gives each element at most one cached peer, its own or a plain
    /// FrameworkElementAutomationPeer, named from the attached Name, else the element's Name.
    /// </summary>
    public static class AutomationProperties
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AutomationProperties), new PropertyMetadata(""));
        public static string GetName(DependencyObject element) => (string)element.GetValue(NameProperty);
        public static void SetName(DependencyObject element, string value) => element.SetValue(NameProperty, value);
    }
}

namespace System.Windows.Automation.Peers
{
    /// <summary>
    /// Has only part of Silverlight's enum, which also has CheckBox, ComboBox, Edit and Menu, so
    /// most numeric values differ.
    /// </summary>
    public enum AutomationControlType
    {
        Button, Custom, Group, Image, List, ListItem, Pane, Tab, TabItem, Text, TitleBar, ToolBar, Window
    }

    public abstract class AutomationPeer : DependencyObject
    {
        protected AutomationPeer() { }
        public string GetClassName() => GetClassNameCore();
        public string GetName() => GetNameCore();
        public AutomationControlType GetAutomationControlType() => GetAutomationControlTypeCore();
        protected virtual string GetClassNameCore() => "";
        protected virtual string GetNameCore() => "";
        protected virtual AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Custom;
    }

    public class FrameworkElementAutomationPeer : AutomationPeer
    {
        public FrameworkElementAutomationPeer(FrameworkElement owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");
            Owner = owner;
        }

        public UIElement Owner { get; private set; }

        protected override string GetClassNameCore() => Owner.GetType().Name;
        protected override string GetNameCore()
        {
            string n = AutomationProperties.GetName(Owner);
            return string.IsNullOrEmpty(n) ? ((FrameworkElement)Owner).Name ?? "" : n;
        }
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Custom;

        // The element's own peer (OnCreateAutomationPeer), else a plain peer for a FrameworkElement; one per element.
        public static AutomationPeer CreatePeerForElement(UIElement element)
        {
            if (element == null) throw new ArgumentNullException("element");
            if (element._peer == null)
            {
                element._peer = element.CreateAutomationPeerInternal();
                var fe = element as FrameworkElement;
                if (element._peer == null && fe != null) element._peer = new FrameworkElementAutomationPeer(fe);
            }
            return element._peer;
        }

        public static AutomationPeer FromElement(UIElement element) => element == null ? null : element._peer;
    }
}
