// Stand-in for the Silverlight runtime (not the real one): a one-way, live binding from a dependency property of an explicit Source.
using System;

namespace System.Windows.Data
{
    public class Binding
    {
        public Binding() { }
        public Binding(string path) => Path = new PropertyPath(path);
        public object Source { get; set; }
        public PropertyPath Path { get; set; }

        internal BindingExpression Attach(DependencyObject target, DependencyProperty dp)
        {
            // Silverlight would fall back to the target's DataContext and read ordinary CLR
            // properties. Here any other source throws.
            var source = Source as DependencyObject;
            if (source == null) throw new InvalidOperationException("Only bindings with an explicit DependencyObject Source are supported.");
            DependencyProperty sourceDp = Path == null ? null : Path.Resolve(source.GetType());
            if (sourceDp == null) throw new InvalidOperationException("Cannot resolve binding path '" + (Path == null ? "" : Path.Path) + "' on " + source.GetType().Name + ".");
            target.SetLink(dp, source, sourceDp);
            return new BindingExpression(this);
        }
    }

    public sealed class BindingExpression
    {
        internal BindingExpression(Binding binding) => ParentBinding = binding;
        public Binding ParentBinding { get; private set; }
    }
}
