// Stand-in for the Silverlight runtime (not the real one): Style/Setter (the default-style layer) and the VisualStateManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public abstract class SetterBase : DependencyObject
    {
        internal SetterBase() { }
    }

    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : Collection<SetterBase>
    {
        internal SetterBaseCollection() { }
    }

    public sealed class Style : DependencyObject
    {
        private readonly SetterBaseCollection _setters = new SetterBaseCollection();
        public Style() { }
        public Style(Type targetType) => TargetType = targetType;
        public Type TargetType { get; set; }
        public SetterBaseCollection Setters => _setters;

        internal bool Sets(DependencyProperty dp)
        {
            foreach (SetterBase s in _setters) { var st = s as Setter; if (st != null && st.Property == dp) return true; }
            return false;
        }
    }

    public sealed class VisualState : DependencyObject
    {
        public VisualState() { }
        public string Name { get; internal set; }
        public Storyboard Storyboard { get; set; }
    }

    public sealed class VisualStateGroup : DependencyObject
    {
        private readonly List<VisualState> _states = new List<VisualState>();
        public VisualStateGroup() { }
        public string Name { get; internal set; }
        public IList States => _states;
        public VisualState CurrentState { get; internal set; }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        protected VisualStateManager() { }

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            var list = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (list == null) { list = new List<VisualStateGroup>(); obj.SetValue(VisualStateGroupsProperty, list); }
            return list;
        }

        // Looks for the state in the groups on the template root; leaving a state removes its animated values,
        // entering one sets its values at once. False (and nothing done) without a template or such a state.
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // useTransitions is never read, so a change of state always jumps without playing any
            // VisualTransition of the group, whereas Silverlight animates the group's matching
            // transition when the argument is true.
            if (control == null) throw new ArgumentNullException("control");
            if (stateName == null) throw new ArgumentNullException("stateName");
            var root = control.TemplateRoot as FrameworkElement;
            if (root == null) return false;
            var groups = root.GetValue(VisualStateGroupsProperty) as IList;
            if (groups == null) return false;
            foreach (VisualStateGroup g in groups)
                foreach (VisualState s in g.States)
                {
                    if (s.Name != stateName) continue;
                    if (g.CurrentState == s) return true;
                    VisualState old = g.CurrentState;
                    g.CurrentState = s;
                    if (old != null && old.Storyboard != null) old.Storyboard.Stop();
                    if (s.Storyboard != null) s.Storyboard.BeginState();
                    return true;
                }
            return false;
        }
    }
}
