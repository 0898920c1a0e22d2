/*
 * Gives a docking hint its look through a template visual state named after HintType. Both
 * applying the template and changing HintType re-run SetState. Position reads and writes the
 * hint's rectangle. Its setter takes coordinates relative to the display element and adds the
 * DisplayOffset captured by SetPreview.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace VALRELIO.Workflow.Designer.SandDock.InteractiveDocking
{
    [TemplateVisualState(Name = "Solid", GroupName="HintType")]
    [TemplateVisualState(Name = "TabBottom", GroupName = "HintType")]
    public class PositionPreview : DockingHintBase
    {
        public static readonly DependencyProperty HintTypeProperty =
            DependencyProperty.Register(
                "HintType",
                typeof(PositionPreviewHintType),
                typeof(PositionPreview),
                new PropertyMetadata(PositionPreviewHintType.Solid, HintTypeChanged));

        public PositionPreview(DockSite dockSite, UIElement displayElement)
            : base(dockSite, displayElement)
        {
            DefaultStyleKey = typeof(PositionPreview);
            // With ZIndex 1 the hint draws above siblings left at the default ZIndex of 0.
            this.SetValue(Canvas.ZIndexProperty, 1);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The states live in the template, so they are entered again once the template is
            // applied.
            SetState();
        }

        private static void HintTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PositionPreview)d).SetState();
        }

        private void SetState()
        {
            // The state name is the enum member's name, so enum values must match the template
            // state names such as "Solid" and "TabBottom". Passing false jumps to the state with
            // no transition.
            VisualStateManager.GoToState(this, HintType.ToString(), false);
        }

        public PositionPreviewHintType HintType
        {
            get { return (PositionPreviewHintType)GetValue(HintTypeProperty); }
            set { SetValue(HintTypeProperty, value); }
        }

        internal Rect Position
        {
            // The getter returns the stored Canvas values, which already include DisplayOffset, so
            // reading Position does not give back the relative rectangle that was set.
            get { return new Rect((double)GetValue(Canvas.LeftProperty), (double)GetValue(Canvas.TopProperty), Width, Height); }
            set
            {
                // With DisplayOffset (100,50), setting (10,0,50,20) stores Left 110 and Top 50.
                // Before SetPreview runs, the offset is (0,0).
                this.SetValue(Canvas.LeftProperty, value.X + DisplayOffset.X);
                this.SetValue(Canvas.TopProperty, value.Y + DisplayOffset.Y);
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }
    }
}
