using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace VALRELIO.Workflow.Designer.SandDock.InteractiveDocking
{
    /// <summary>
    /// Provides data for a completed docking operation.
    /// </summary>
    public class DockingOperationCompletedEventArgs : EventArgs
    {
        private DockingOperationBase _operation;

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingOperationCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="operation">The operation.</param>
        internal DockingOperationCompletedEventArgs(DockingOperationBase operation)
        {
            _operation = operation;
        }

        #endregion Constructors 

        #region Public Properties (1) 

        /// <summary>
        /// Gets the docking operation that has been completed.
        /// Returns an object that entails the manner of which tool/document windows were docked.
        /// </summary>
        /// <value>The operation.</value>
        public DockingOperationBase Operation
        {
            get
            {
                return _operation;
            }
        }

        #endregion Public Properties 
    }

    /// <summary>
    /// Used as a container that directly interfaces with the <see cref="DockSite"/> for the dock targeter.
    /// </summary>
    internal class DockSiteCanvas : Canvas
    {
        private DockSite _dockSite;

        public DockSiteCanvas(DockSite dockSite)
        {
            _dockSite = dockSite;
        }
    }

    /// <summary>
    /// A control which displays a hint allowing you to dock a window somewhere.
    /// </summary>
    [System.Windows.TemplateVisualState(Name = "BottomWindowEdge", GroupName = "HintType")]
    [System.Windows.TemplateVisualState(Name = "DocumentWindowGroupMiddle", GroupName = "HintType")]
    [System.Windows.TemplateVisualState(Name = "LeftWindowEdge", GroupName = "HintType")]
    [System.Windows.TemplateVisualState(Name = "RightWindowEdge", GroupName = "HintType")]
    [System.Windows.TemplateVisualState(Name = "ToolWindowGroupMiddle", GroupName = "HintType")]
    [System.Windows.TemplateVisualState(Name = "TopWindowEdge", GroupName = "HintType")]
    [System.Windows.TemplateVisualState(Name = "WindowMiddle", GroupName = "HintType")]
    public class DockingHint : DockingHintBase
    {
        #region Fields (5) 

        /// <summary>
        /// Identifies the docking operation an element of the hint's template stands for.
        /// </summary>
        public static readonly DependencyProperty DockingOperationProperty = DependencyProperty.RegisterAttached(
            "DockingOperation",
            typeof(DockingOperationType),
            typeof(DockingHint),
            new PropertyMetadata(DockingOperationType.None));
        private WindowGroup _targetWindowGroup;
        private DockingRules _rules;
        private DockingHintType _hintType;
        private bool _isHighlighted;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// The hint starts fully transparent and shows only when IsHighlighted fades it in.
        /// </summary>
        internal DockingHint(DockSite dockSite, DockingHintType hintType, DockingRules rules, UIElement displayElement)
            : base(dockSite, displayElement)
        {
            _hintType = hintType;
            _rules = rules;

            DefaultStyleKey = typeof(DockingHint);

            Opacity = 0;

            // Every hint except the document-group middle one sits at Z-index 2, so edge and
            // window hints draw above it.
            if (!hintType.Equals(DockingHintType.DocumentWindowGroupMiddle))
                Canvas.SetZIndex(this, 2);
        }

        #endregion Constructors 


        #region Public Methods (3) 

        /// <summary>
        /// Gets the docking operation of an element.
        /// </summary>
        /// <param name="element">The element to read the docking operation from.</param>
        /// <returns>The docking operation value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <i>element</i> is null.</para>
        /// </exception>
        public static DockingOperationType GetDockingOperation(FrameworkElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (DockingOperationType)element.GetValue(DockingOperationProperty);
        }


        /// <summary>
        /// Gets margin, given the context of this instance's hint type against the docking instance.
        /// </summary>
        /// <returns>Returns the Thickness available to this DockingHint instance, for drawing.</returns>
        protected override Thickness GetMargin()
        {
            // A targeted window group supplies the margin itself, overriding the hint type.
            if (TargetWindowGroup != null)
                return TargetWindowGroup.GetContentMargin();

            switch (_hintType)
            {
                // Edge hints are inset 12 on their own side only; for example, a left edge hint
                // gets Thickness(12, 0, 0, 0).
                case DockingHintType.LeftWindowEdge:
                    return new Thickness(12, 0, 0, 0);

                case DockingHintType.RightWindowEdge:
                    return new Thickness(0, 0, 12, 0);

                case DockingHintType.TopWindowEdge:
                    return new Thickness(0, 12, 0, 0);

                case DockingHintType.BottomWindowEdge:
                    return new Thickness(0, 0, 0, 12);
            }

            return base.GetMargin();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The visual state name is the hint type's enum name, so every DockingHintType value
            // needs a matching TemplateVisualState in the template.
            VisualStateManager.GoToState(this, _hintType.ToString(), false);
        }

        /// <summary>
        /// Sets the docking operation of an element.
        /// </summary>
        /// <param name="element">The element to set the docking operation on.</param>
        /// <param name="value">The docking operation value.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// <i>element</i> is null.</para>
        /// </exception>
        public static void SetDockingOperation(FrameworkElement element, DockingOperationType value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(DockingOperationProperty, value);
        }

        /// <summary>
        /// Tests the pointer against the element's own box from (0,0) to ActualWidth by
        /// ActualHeight; a null element always returns false.
        /// </summary>
        private bool IsMouseOver(FrameworkElement element, System.Windows.Input.MouseEventArgs e)
        {
            if (element != null)
            {
                Rect bounds = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
                if (bounds.Contains(e.GetPosition(element)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the Docking Operation being performed.
        /// </summary>
        /// <param name="args">The docking input.</param>
        /// <returns>The operation, or null if none applies.</returns>
        internal DockingOperationBase CreateOperation(DockingInputArgs args)
        {
            // Each hint type can only yield its own kinds of operation. Edge hints give an outside
            // dock on their own side only, while the middle hint's inside docks and tab depend on
            // the rules.
            switch (_hintType)
            {
                case DockingHintType.LeftWindowEdge:
                    if (GetDockingOperationAt(args) == DockingOperationType.DockLeftOutside)
                        return new CreateNewContainerOperation(this.DockSite, DockSide.Left, DockSiteEdge.Outside);
                    break;
                case DockingHintType.RightWindowEdge:
                    if (GetDockingOperationAt(args) == DockingOperationType.DockRightOutside)
                        return new CreateNewContainerOperation(this.DockSite, DockSide.Right, DockSiteEdge.Outside);
                    break;
                case DockingHintType.TopWindowEdge:
                    if (GetDockingOperationAt(args) == DockingOperationType.DockTopOutside)
                        return new CreateNewContainerOperation(this.DockSite, DockSide.Top, DockSiteEdge.Outside);
                    break;
                case DockingHintType.BottomWindowEdge:
                    if (GetDockingOperationAt(args) == DockingOperationType.DockBottomOutside)
                        return new CreateNewContainerOperation(DockSite, DockSide.Bottom, DockSiteEdge.Outside);
                    break;
                case DockingHintType.WindowMiddle:
                    switch (GetDockingOperationAt(args))
                    {
                        case DockingOperationType.DockLeftInside:
                            if (_rules.AllowDockLeft)
                                return new CreateNewContainerOperation(DockSite, DockSide.Left, DockSiteEdge.Inside);
                            break;

                        case DockingOperationType.DockTopInside:
                            if (_rules.AllowDockTop)
                                return new CreateNewContainerOperation(DockSite, DockSide.Top, DockSiteEdge.Inside);
                            break;

                        case DockingOperationType.DockRightInside:
                            if (_rules.AllowDockRight)
                                return new CreateNewContainerOperation(DockSite, DockSide.Right, DockSiteEdge.Inside);
                            break;

                        case DockingOperationType.DockBottomInside:
                            if (_rules.AllowDockBottom)
                                return new CreateNewContainerOperation(DockSite, DockSide.Bottom, DockSiteEdge.Inside);
                            break;

                        case DockingOperationType.TabGeneral:
                            // Tabbing needs a document container as well as the rule.
                            if (_rules.AllowTab && DockSite.DocumentContainer != null)
                                return new TabOperation(DockSite.DocumentContainer);
                            break;
                    }
                    break;

                case DockingHintType.ToolWindowGroupMiddle:
                case DockingHintType.DocumentWindowGroupMiddle:
                    // Group hints do nothing without a target group; splitting is not checked
                    // against the rules, but joining needs AllowMerge and a free tab region.
                    if (TargetWindowGroup != null)
                    {
                        switch (GetDockingOperationAt(args))
                        {
                            case DockingOperationType.SplitGroupLeft:
                                return new SplitWindowGroupOperation(TargetWindowGroup, DockSide.Left);
                            case DockingOperationType.SplitGroupTop:
                                return new SplitWindowGroupOperation(TargetWindowGroup, DockSide.Top);
                            case DockingOperationType.SplitGroupRight:
                                return new SplitWindowGroupOperation(TargetWindowGroup, DockSide.Right);
                            case DockingOperationType.SplitGroupBottom:
                                return new SplitWindowGroupOperation(TargetWindowGroup, DockSide.Bottom);
                            case DockingOperationType.JoinGroup:
                                if (_rules.AllowMerge && TargetWindowGroup.IsTabRegionAvailable())
                                    return new JoinWindowGroupOperation(TargetWindowGroup);
                                break;
                        }

                        // or shall we create just one sub-tool window into which we can tab?
                        if (_rules.AllowMerge && TargetWindowGroup.IsTabRegionAvailable() && TargetWindowGroup.IsMouseOverTabbingArea(args))
                            return new JoinWindowGroupOperation(_targetWindowGroup);
                    }
                    break;
            }

            // Null means the pointer is over no drop target of this hint.
            return null;
        }

        private DockingOperationType GetDockingOperationAt(DockingInputArgs args)
        {
            // The hit test uses root-visual coordinates and is limited to this hint's subtree;
            // since results come topmost first, the topmost tagged element decides.
            foreach (FrameworkElement element in VisualTreeHelper.FindElementsInHostCoordinates(args.GetPosition(Application.Current.RootVisual), this))
            {
                if (element != null)
                {
                    DockingOperationType type = GetDockingOperation(element);
                    if (type != DockingOperationType.None)
                        return type;
                }
            }

            return DockingOperationType.None;
        }

        #endregion Public Methods 

        #region Properties (2) 

        /// <summary>
        /// Gets or sets whether this docking hint is highlighted; changes fade the hint in or out.
        /// </summary>
        internal bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                // The fade runs only when the value actually changes, animating Opacity to 1 or 0
                // over 200 ms.
                if (value != _isHighlighted)
                {
                    _isHighlighted = value;

                    Storyboard storyboard = new Storyboard();
                    DoubleAnimation animation = new DoubleAnimation();
                    animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
                    animation.To = _isHighlighted ? 1.0 : 0.0;
                    Storyboard.SetTarget(animation, this);
                    Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
                    storyboard.Children.Add(animation);
                    storyboard.Begin();
                }
            }
        }

        /// <summary>
        /// Gets or sets the window group this docking hint targets.
        /// </summary>
        /// <value>The window group.</value>
        internal WindowGroup TargetWindowGroup
        {
            get
            {
                return _targetWindowGroup;
            }
            set
            {
                _targetWindowGroup = value;
            }
        }

        #endregion Properties 
    }
}
