using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VALRELIO.Workflow.Designer.SandDock.Primitives;

namespace VALRELIO.Workflow.Designer.SandDock.InteractiveDocking
{
    /// <summary>
    /// One drag of a tab, a group's title bar or a floating window's title. It shows the docking
    /// hints the windows' rules allow while the pointer moves, previews the place under the
    /// pointer, and docks the windows there when the button is released.
    /// </summary>
    internal class DockingManager
    {
        private DockSite _dockSite;
        private WindowDragSourceType _dragSource;
        private ToolWindow[] _windows;
        private WindowGroup _group;
        private FloatingDockWindow _floatingWindow;
        private Point _startPosition;
        private DockingRules _rules;
        private UIElement _root;
        private List<DockingHint> _hints = new List<DockingHint>();
        private DockingHint _groupHint;
        private PositionPreview _preview;
        private bool _finished;
        private bool _moved;

        /// <summary>
        /// A tab drag moves its window alone.
        /// </summary>
        public DockingManager(DockSite dockSite, ToolWindow window)
            : this(dockSite, WindowDragSourceType.WindowTab, new ToolWindow[] { window }, null)
        {
        }

        /// <summary>
        /// A title bar drag moves the whole group.
        /// </summary>
        public DockingManager(DockSite dockSite, WindowGroup group)
            : this(dockSite, WindowDragSourceType.WindowGroupTitleBar, group.Windows.ToArray(), group)
        {
        }

        /// <summary>
        /// A floating window follows the pointer, held at the point it was pressed; its single
        /// group moves as a whole, and windows from several groups move on their own.
        /// </summary>
        public DockingManager(DockSite dockSite, FloatingDockWindow floatingWindow, Point startPosition)
            : this(dockSite, WindowDragSourceType.FloatingWindowTitleBar, DockHelper.GetAllChildWindows(floatingWindow.DockContainer), floatingWindow.ActiveWindowGroup)
        {
            _floatingWindow = floatingWindow;
            _startPosition = startPosition;
        }

        private DockingManager(DockSite dockSite, WindowDragSourceType dragSource, ToolWindow[] windows, WindowGroup group)
        {
            _dockSite = dockSite;
            _dragSource = dragSource;
            _windows = windows;
            _group = group;

            // The windows move together, so only what all of their rules allow is offered.
            _rules = new DockingRules();
            _rules.Combine(windows.Select(w => w.DockingRules).ToArray());
        }

        public void Start()
        {
            // While another element holds the mouse, such as a button being pressed, no drag
            // starts.
            _root = Application.Current.RootVisual;
            if (!_root.CaptureMouse())
                return;

            _dockSite.OnDockingStarted(new DockingStartedEventArgs(_dragSource, _rules));

            // Edge hints cover the site, the middle hint its content; a side the rules deny gets
            // no hint.
            UIElement content = _dockSite.VisualContent ?? _dockSite;
            AddHint(DockingHintType.LeftWindowEdge, _rules.AllowDockLeft, _dockSite);
            AddHint(DockingHintType.RightWindowEdge, _rules.AllowDockRight, _dockSite);
            AddHint(DockingHintType.TopWindowEdge, _rules.AllowDockTop, _dockSite);
            AddHint(DockingHintType.BottomWindowEdge, _rules.AllowDockBottom, _dockSite);
            AddHint(DockingHintType.WindowMiddle, _rules.AllowDockLeft || _rules.AllowDockRight || _rules.AllowDockTop || _rules.AllowDockBottom || _rules.AllowTab, content);

            _preview = new PositionPreview(_dockSite, _dockSite);
            _preview.IsHitTestVisible = false;
            _preview.Visibility = Visibility.Collapsed;
            _preview.SetPreview();
            _dockSite.LayoutRootGrid.UpdateLayout();

            _root.MouseMove += OnMouseMove;
            _root.MouseLeftButtonUp += OnMouseLeftButtonUp;
            _root.LostMouseCapture += OnLostMouseCapture;
        }

        private void AddHint(DockingHintType hintType, bool allowed, UIElement displayElement)
        {
            if (allowed)
            {
                DockingHint hint = new DockingHint(_dockSite, hintType, _rules, displayElement);
                hint.SetPreview();
                hint.IsHighlighted = true;
                _hints.Add(hint);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(null);
            _moved = true;

            if (_floatingWindow != null)
            {
                Point host = ((UIElement)VisualTreeHelper.GetParent(_floatingWindow)).TransformToVisual(null).Transform(new Point(0, 0));
                _floatingWindow.FloatingLocation = new Point(position.X - host.X - _startPosition.X, position.Y - host.Y - _startPosition.Y);
            }

            UpdateGroupHint(position);
            UpdatePreview(FindOperation(new DockingInputArgs(position)));
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A floating title starts its drag on the press; released without a move, it docks
            // nothing.
            DockingInputArgs args = new DockingInputArgs(e.GetPosition(null));
            DockingOperationBase operation = (_floatingWindow == null || _moved) ? FindOperation(args) : null;
            Finish();

            if (operation != null)
            {
                operation.Execute(args, _windows, _group);

                ToolWindow active = _group != null ? _group.SelectedWindow : _windows[0];
                if (active != null && active.WindowGroup != null)
                    active.OpenTab(true);
            }

            _dockSite.OnDockingStopped(EventArgs.Empty);
        }

        /// <summary>
        /// Losing the capture to anything else ends the drag with nothing docked.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (!_finished)
            {
                Finish();
                _dockSite.OnDockingStopped(EventArgs.Empty);
            }
        }

        private void Finish()
        {
            _finished = true;
            _root.MouseMove -= OnMouseMove;
            _root.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            _root.LostMouseCapture -= OnLostMouseCapture;
            _root.ReleaseMouseCapture();

            foreach (DockingHint hint in _hints)
                hint.RemoveFromTree();
            _preview.RemoveFromTree();
        }

        /// <summary>
        /// The hint of the group under the pointer follows the pointer. The groups being dragged
        /// are no target, nor a group every window of which is dragged.
        /// </summary>
        private void UpdateGroupHint(Point position)
        {
            WindowGroup target = VisualTreeHelper.FindElementsInHostCoordinates(position, _dockSite).OfType<WindowGroup>().FirstOrDefault();
            if (target != null && (target == _group || target.Windows.All(_windows.Contains)))
                target = null;

            if (_groupHint != null && _groupHint.TargetWindowGroup == target)
                return;

            if (_groupHint != null)
            {
                _hints.Remove(_groupHint);
                _groupHint.RemoveFromTree();
                _groupHint = null;
            }

            if (target != null)
            {
                DockingHintType hintType = target.SelectedWindow != null && target.SelectedWindow.DockSituation == DockSituation.Document
                    ? DockingHintType.DocumentWindowGroupMiddle : DockingHintType.ToolWindowGroupMiddle;
                _groupHint = new DockingHint(_dockSite, hintType, _rules, target);
                _groupHint.TargetWindowGroup = target;
                _groupHint.SetPreview();
                _groupHint.IsHighlighted = true;
                _hints.Add(_groupHint);
                _dockSite.LayoutRootGrid.UpdateLayout();
            }
        }

        /// <summary>
        /// Asks the hints, topmost first (higher z-index, then added later), for the operation
        /// under the pointer.
        /// </summary>
        private DockingOperationBase FindOperation(DockingInputArgs args)
        {
            foreach (DockingHint hint in _hints.OrderByDescending(h => Canvas.GetZIndex(h)).ThenByDescending(h => _hints.IndexOf(h)))
            {
                DockingOperationBase operation = hint.CreateOperation(args);
                if (operation != null)
                    return operation;
            }

            return null;
        }

        /// <summary>
        /// The preview covers the half of the target on the operation's side, or the whole target
        /// with a tab for a tabbing operation.
        /// </summary>
        private void UpdatePreview(DockingOperationBase operation)
        {
            if (operation == null)
            {
                _preview.Visibility = Visibility.Collapsed;
                return;
            }

            Point offset = operation.Target.TransformToVisual(_dockSite).Transform(new Point(0, 0));
            Rect bounds = new Rect(offset.X, offset.Y, operation.Target.ActualWidth, operation.Target.ActualHeight);
            switch (operation.Side)
            {
                case DockSide.Left:
                    bounds.Width /= 2;
                    break;
                case DockSide.Right:
                    bounds.Width /= 2;
                    bounds.X += bounds.Width;
                    break;
                case DockSide.Top:
                    bounds.Height /= 2;
                    break;
                case DockSide.Bottom:
                    bounds.Height /= 2;
                    bounds.Y += bounds.Height;
                    break;
            }

            _preview.HintType = operation.Side == null ? PositionPreviewHintType.TabBottom : PositionPreviewHintType.Solid;
            _preview.Position = bounds;
            _preview.Visibility = Visibility.Visible;
        }
    }
}
