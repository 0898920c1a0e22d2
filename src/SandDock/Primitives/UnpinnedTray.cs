/*
 * Shows one group's tool window at a time in a shared popup host beside the tray's edge, and
 * animates it in and out. It keeps one panel per window group. ShowWindow picks the window and
 * sets SelectedGroup, which hands the group to the popup host, makes the host visible and starts a
 * 200 ms polling timer; Animate then runs a storyboard chosen by the dock site's animation type.
 * OnTick starts an animated hide once the pointer and focus have left. Storyboard_Completed clears
 * the visual effects, ends a hide by clearing SelectedGroup, and replays any window request that
 * was parked while an animation was running.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System;
using System.Collections.Generic;

namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
	/// <summary>
	/// Represents the layout surface of unpinned windows
	/// </summary>
	[TemplateVisualState(GroupName = "DockSide", Name = "Bottom")]
	[TemplateVisualState(GroupName = "DockSide", Name = "Right")]
	[TemplateVisualState(GroupName = "DockSide", Name = "Top")]
	[TemplateVisualState(GroupName = "DockSide", Name = "Left")]
	public class UnpinnedTray : Control
	{
		internal UnpinnedTray(DockSite dockSite, DockSide dock, PopupWindowHost popupWindowHost)
		{
			_dockSite = dockSite;
			_dock = dock;
			_popupWindowHost = popupWindowHost;

			DefaultStyleKey = typeof(UnpinnedTray);

			_windows = new Dictionary<WindowGroup, Panel>();
			// The timer is created stopped; the SelectedGroup setter starts it when a group is
			// shown and stops it when none is.
			_timer = new DispatcherTimer();
			_timer.Interval = TimeSpan.FromMilliseconds(200.0);
			_timer.Tick += OnTick;
		}

		/// <summary>
		/// Applies the template to this control.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// An element can sit in only one panel's Children at a time, so the group panels are
			// detached from the old template's panel before being added to the new one.
			if (_layoutPanel != null)
				_layoutPanel.Children.Clear();
			_layoutPanel = GetTemplateChild("LayoutPanel") as Panel;

			if (_layoutPanel != null)
			{
				// Panels created by GetElement before any template existed were never added
				// anywhere, so every registered panel is added here.
				foreach (Panel panel in _windows.Values)
					_layoutPanel.Children.Add(panel);
			}

			// Any side other than Left, Right or Top falls through to the Bottom state.
			if (_dock == DockSide.Left)
				VisualStateManager.GoToState(this, "Left", false);
			else if (_dock == DockSide.Right)
				VisualStateManager.GoToState(this, "Right", false);
			else if (_dock == DockSide.Top)
				VisualStateManager.GoToState(this, "Top", false);
			else
				VisualStateManager.GoToState(this, "Bottom", false);
		}

		/// <summary>
		/// Called when the mouse pointer enters this UI element.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			IsMouseOver = true;
		}

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseLeave"/> event occurs.
		/// </summary>
		/// <param name="e">The data for the event.</param>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			IsMouseOver = false;
		}

		#region Internals

		/// <summary>
		/// Requests for a group not registered through GetElement are ignored. When a window is
		/// already selected and no hide is running, only its tab gets focus. Otherwise the current
		/// group is cleared at once. If an animation is still running the request is parked, and
		/// Storyboard_Completed replays it. Example: the user picks window B while A's popup is
		/// sliding out, so B is parked. When the slide ends, A's group is cleared, and
		/// ShowWindow(B) runs with no storyboard and shows B.
		/// </summary>
		internal void ShowWindow(ToolWindow window, bool animate)
		{
			WindowGroup group = window.WindowGroup;
			if (group != null && _windows.ContainsKey(group))
			{
				// A group that is being hidden is no longer on show, so the request is parked below.
				if (SelectedGroup != null &&
					SelectedGroup.SelectedWindow == window && !(_storyboard != null && _hiding))
				{
					if (animate)
						window.FocusTab();
				}
				else
				{
					// While a hide is animating, the group is left selected so that the running
					// hide can finish and clear it.
					if (SelectedGroup != null && (_storyboard == null || !_hiding))
						HideGroup(true);

					if (_storyboard != null)
					{
						_pendingWindow = window;
						_pendingAnimation = animate;
					}
					else
					{
						group.SelectedWindow = window;
						group.UpdateLayout();
						// Setting SelectedGroup updates the host's layout, so ActualWidth and
						// ActualHeight are current before Animate reads them.
						SelectedGroup = group;
						if (animate)
							window.FocusTab();
						Animate(false);
					}
				}
			}
		}

		/// <summary>
		/// Moves the host along the axis at right angles to its edge by its full size: off toward
		/// the edge when hiding, back to 0 when showing. Example: docked Left with width 300, a
		/// show runs X from -300 to 0. Hiding lasts PopupAnimationTime ms and showing lasts
		/// AutoHideShowDuration ms. The default case covers Right.
		/// </summary>
		void AnimateWithSlide(bool hiding)
		{
			#region Slide

			var storyboard = new Storyboard();

			var translateTransform = new TranslateTransform();
			_popupWindowHost.RenderTransform = translateTransform;

			DoubleAnimation animation;
			switch (_dock)
			{
				case DockSide.Left:
					if (hiding)
						animation = CreateAnimation(0, -_popupWindowHost.ActualWidth, new Duration(TimeSpan.FromMilliseconds(_dockSite.PopupAnimationTime)));
					else
						animation = CreateAnimation(-_popupWindowHost.ActualWidth, 0, new Duration(TimeSpan.FromMilliseconds(_dockSite.AutoHideShowDuration)));
					Storyboard.SetTargetProperty(animation, new PropertyPath(TranslateTransform.XProperty));
					break;
				case DockSide.Top:
					if (hiding)
						animation = CreateAnimation(0, -_popupWindowHost.ActualHeight, new Duration(TimeSpan.FromMilliseconds(_dockSite.PopupAnimationTime)));
					else
						animation = CreateAnimation(-_popupWindowHost.ActualHeight, 0, new Duration(TimeSpan.FromMilliseconds(_dockSite.AutoHideShowDuration)));
					Storyboard.SetTargetProperty(animation, new PropertyPath(TranslateTransform.YProperty));
					break;
				case DockSide.Bottom:
					if (hiding)
						animation = CreateAnimation(0, _popupWindowHost.ActualHeight, new Duration(TimeSpan.FromMilliseconds(_dockSite.PopupAnimationTime)));
					else
						animation = CreateAnimation(_popupWindowHost.ActualHeight, 0, new Duration(TimeSpan.FromMilliseconds(_dockSite.AutoHideShowDuration)));
					Storyboard.SetTargetProperty(animation, new PropertyPath(TranslateTransform.YProperty));
					break;
				default:
					if (hiding)
						animation = CreateAnimation(0, _popupWindowHost.ActualWidth, new Duration(TimeSpan.FromMilliseconds(_dockSite.PopupAnimationTime)));
					else
						animation = CreateAnimation(_popupWindowHost.ActualWidth, 0, new Duration(TimeSpan.FromMilliseconds(_dockSite.AutoHideShowDuration)));
					Storyboard.SetTargetProperty(animation, new PropertyPath(TranslateTransform.XProperty));
					break;
			}

			// Only the show is eased, so the popup slows as it settles; a hide runs at a constant
			// rate.
			if (!hiding)
			{
				var easing = new CircleEase();
				easing.EasingMode = EasingMode.EaseOut;
				animation.EasingFunction = easing;
			}

			storyboard.Children.Add(animation);
			Storyboard.SetTarget(animation, translateTransform);

			// Assigning through the _storyboard property attaches Storyboard_Completed before
			// Begin.
			_storyboard = storyboard;
			_storyboard.Begin();
			#endregion
		}

		DoubleAnimation CreateAnimation(double from, double to, Duration duration)
		{
			var animation = new DoubleAnimation();
			animation.From = from;
			animation.To = to;
			animation.Duration = duration;

			return animation;
		}

		/// <summary>
		/// Turns the host 90 degrees about the edge next to the tray. The pivot is at 0 for Left
		/// and Top and at 1 for Right and Bottom, so the far side swings away while the near edge
		/// stays put.
		/// </summary>
		void AnimateWithPerspective(bool hiding)
		{
			#region Perspective

			var storyboard = new Storyboard();

			var planeProjection = new PlaneProjection();
			_popupWindowHost.Projection = planeProjection;

			DoubleAnimation animation = null;
			double to;
			double from;

			switch (_dock)
			{
				case DockSide.Left:
					from = hiding ? 0 : -90;
					to = hiding ? -90 : 0;
					animation = CreateAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(hiding ? _dockSite.PopupAnimationTime : _dockSite.AutoHideShowDuration)));
					Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationYProperty));
					planeProjection.CenterOfRotationX = 0;
					break;
				case DockSide.Right:
					from = hiding ? 0 : 90;
					to = hiding ? 90 : 0;
					animation = CreateAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(hiding ? _dockSite.PopupAnimationTime : _dockSite.AutoHideShowDuration)));
					Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationYProperty));
					planeProjection.CenterOfRotationX = 1;
					break;
				case DockSide.Top:
					from = hiding ? 0 : 90;
					to = hiding ? 90 : 0;
					animation = CreateAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(hiding ? _dockSite.PopupAnimationTime : _dockSite.AutoHideShowDuration)));
					Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationXProperty));
					planeProjection.CenterOfRotationY = 0;
					break;
				case DockSide.Bottom:
					from = hiding ? 0 : -90;
					to = hiding ? -90 : 0;
					animation = CreateAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(hiding ? _dockSite.PopupAnimationTime : _dockSite.AutoHideShowDuration)));
					Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationXProperty));
					planeProjection.CenterOfRotationY = 1;
					break;
			}

			if(!hiding)
			{
				var easing = new CircleEase();
				easing.EasingMode = EasingMode.EaseOut;
				animation.EasingFunction = easing;
			}
			
			Storyboard.SetTarget(animation, planeProjection);
			storyboard.Children.Add(animation);

			_storyboard = storyboard;
			_storyboard.Begin();
			#endregion
		}

		/// <summary>
		/// Clears the transform and opacity left by any earlier effect before a new one starts.
		/// Combined starts two storyboards. Each assignment to _storyboard detaches the previous
		/// one's handler, so only the fade's Completed runs the completion step.
		/// </summary>
		void Animate(bool hiding)
		{
			_popupWindowHost.RenderTransform = null;
			_popupWindowHost.Opacity = 1;

			if (_dockSite.AnimationType == PopupAnimationType.Slide)
				AnimateWithSlide(hiding);
			else if (_dockSite.AnimationType == PopupAnimationType.Scale)
				AnimateWithScale(hiding);
			else if (_dockSite.AnimationType == PopupAnimationType.Fade)
				AnimateWithFade(hiding);
			else if (_dockSite.AnimationType == PopupAnimationType.Perspective)
				AnimateWithPerspective(hiding);
			else if (_dockSite.AnimationType == PopupAnimationType.Combined)
			{
				AnimateWithPerspective(hiding);
				AnimateWithFade(hiding);
			}
			else
				_storyboard = null;

			// Completed is raised once the animation has run, not during Begin, so the handler
			// reads this value.
			_hiding = hiding;

			// With no animation the completion step runs at once, so hiding and parked requests
			// are handled in the same call.
			if (_dockSite.AnimationType == PopupAnimationType.None)
				Storyboard_Completed(null, null);
		}

		/// <summary>
		/// Animates the host's Opacity directly rather than through a transform.
		/// </summary>
		void AnimateWithFade(bool hiding)
		{
			#region Fade

			var storyboard = new Storyboard();

			DoubleAnimation animation;
			if (hiding)
				animation = CreateAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(_dockSite.PopupAnimationTime)));
			else
				animation = CreateAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(_dockSite.AutoHideShowDuration)));

			storyboard.Children.Add(animation);
			Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
			Storyboard.SetTarget(animation, _popupWindowHost);
			if(!hiding)
			{
				var easing = new CircleEase();
				easing.EasingMode = EasingMode.EaseOut;
				animation.EasingFunction = easing;
			}

			_storyboard = storyboard;
			// With FillBehavior.Stop, opacity returns to its base value when the fade ends instead
			// of holding the final value.
			_storyboard.FillBehavior = FillBehavior.Stop;
			_storyboard.Begin();
			#endregion
		}

		/// <summary>
		/// Scales the host along the axis at right angles to its edge. The centre stays at 0 for
		/// Left and Top. For Bottom and Right it is moved to the far side, so the popup shrinks
		/// toward the tray. Example: docked Bottom with height 200, CenterY is 200.
		/// </summary>
		void AnimateWithScale(bool hiding)
		{
			#region Scale
			var storyboard = new Storyboard();
			var scale = new ScaleTransform();
			_popupWindowHost.RenderTransform = scale;

			DoubleAnimation animation;
			if (hiding)
				animation = CreateAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(_dockSite.PopupAnimationTime)));
			else
				animation = CreateAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(_dockSite.AutoHideShowDuration)));

			Storyboard.SetTarget(animation, scale);
			switch (_dock)
			{
				case DockSide.Top:
				case DockSide.Bottom:
					if (_dock == DockSide.Bottom)
						scale.CenterY = _popupWindowHost.ActualHeight;

					Storyboard.SetTargetProperty(animation, new PropertyPath(ScaleTransform.ScaleYProperty));
					break;
				default:
					if (_dock == DockSide.Right)
						scale.CenterX = _popupWindowHost.ActualWidth;

					Storyboard.SetTargetProperty(animation, new PropertyPath(ScaleTransform.ScaleXProperty));
					break;
			}

			if (!hiding)
			{
				var easing = new CircleEase();
				easing.EasingMode = EasingMode.EaseOut;
				animation.EasingFunction = easing;
			}

			storyboard.Children.Add(animation);
			_storyboard = storyboard;
			_storyboard.Begin();
			#endregion
		}

		/// <summary>
		/// Each group gets its own PopupWindowArea laid out for this tray's side.
		/// </summary>
		Panel CreateWindowPanel(WindowGroup group)
		{
			return new PopupWindowArea(_dock);
		}

		/// <summary>
		/// Creates and registers the group's panel on first request. If no template has been
		/// applied yet, OnApplyTemplate adds the panel later.
		/// </summary>
		internal Panel GetElement(WindowGroup group)
		{
			if (!_windows.ContainsKey(group))
			{
				_windows[group] = CreateWindowPanel(group);
				if (_layoutPanel != null)
					_layoutPanel.Children.Add(_windows[group]);
			}

			return _windows[group];
		}

		/// <summary>
		/// The group must be registered; when a layout panel exists, the dictionary indexer throws
		/// KeyNotFoundException for an unknown group. A removed group that is on show is hidden at
		/// once, with no animation.
		/// </summary>
		internal void RemoveWindow(WindowGroup group)
		{
			if (_layoutPanel != null)
				_layoutPanel.Children.Remove(_windows[group]);

			_windows.Remove(group);

			if (SelectedGroup == group)
				HideGroup(true);
		}

		/// <summary>
		/// _storyboard is cleared first, so a replayed ShowWindow sees no running animation and
		/// shows the window rather than parking it again.
		/// </summary>
		void Storyboard_Completed(object sender, EventArgs e)
		{
			_storyboard = null;
			_popupWindowHost.RenderTransform = null;
			_popupWindowHost.Projection = null;
			_popupWindowHost.Opacity = 1;

			if (_hiding)
				HideGroup(true);

			if(_pendingWindow != null)
			{
				var window = _pendingWindow;
				_pendingWindow = null;
				ShowWindow(window, _pendingAnimation);
			}
		}

		/// <summary>
		/// Does nothing when no group is selected. With immediately set, clearing SelectedGroup
		/// hides the host and stops the timer. Otherwise a hide animation starts, and
		/// Storyboard_Completed clears the group when it ends.
		/// </summary>
		internal void HideGroup(bool immediately)
		{
			if (SelectedGroup != null)
			{
				if (immediately)
					SelectedGroup = null;
				else
					Animate(true);
			}
		}

		void OnTick(object sender, EventArgs e)
		{
			// Hide only when neither the tray nor the popup has the pointer, the popup is not
			// being resized or holding focus, and no hide is already animating.
			if (!IsMouseOver && !_popupWindowHost.IsMouseOver && !_popupWindowHost.IsResizing &&
				(_storyboard == null || !_hiding) && !FocusHelper.HasFocusWithin(_popupWindowHost))
			{
				// The timer is stopped so that later ticks cannot start another hide while this
				// one animates.
				_timer.Stop();
				HideGroup(false); // hide
			}
		}

		/// <summary>
		/// Only acts when no popup is open. The group is selected, which makes the host visible and
		/// starts the timer, and a hide animation is started for it at once.
		/// </summary>
		internal void OnGotFocus(WindowGroup group)
		{
			if (SelectedGroup == null)
			{
				SelectedGroup = group;
				HideGroup(false);
			}
		}

		#endregion

		#region Members

		/// <summary>
		/// Set only by OnMouseEnter and OnMouseLeave, and read by OnTick to judge whether the
		/// pointer is still over the tray.
		/// </summary>
		bool IsMouseOver
		{
			get { return _mouseOver; }
			set
			{
				if (value != _mouseOver)
					_mouseOver = value;
			}
		}

		/// <summary>
		/// Moves the Completed subscription from the old storyboard to the new one, so a storyboard
		/// that has been replaced or cleared cannot run the completion step.
		/// </summary>
		Storyboard _storyboard
		{
			get { return _activeStoryboard; }
			set
			{
				if (value != _activeStoryboard)
				{
					if (_activeStoryboard != null)
						_activeStoryboard.Completed -= Storyboard_Completed;

					_activeStoryboard = value;

					if (_activeStoryboard != null)
						_activeStoryboard.Completed += Storyboard_Completed;
				}
			}
		}

		/// <summary>
		/// Passes the group to the popup host. When the value is null, ClearValue drops the local
		/// Visibility so the host returns to its style or default value instead of a forced one.
		/// </summary>
		WindowGroup SelectedGroup
		{
			get { return _selectedGroup; }
			set
			{
				if (value != _selectedGroup)
				{
					_selectedGroup = value;

					_popupWindowHost.WindowGroup = _selectedGroup;

					if (_selectedGroup != null)
					{
						_popupWindowHost.Visibility = Visibility.Visible;
						_popupWindowHost.UpdateLayout();
						_timer.Start();
					}
					else
					{
						_popupWindowHost.ClearValue(UIElement.VisibilityProperty);
						_timer.Stop();
					}
				}
			}
		}

		#endregion

		#region Fields

		PopupWindowHost _popupWindowHost;
		WindowGroup _selectedGroup;
		Dictionary<WindowGroup, Panel> _windows;
		Panel _layoutPanel;
		DockSide _dock;
		bool _mouseOver;
		/// <summary>
		/// True when the last Animate call was a hide. Read together with a non-null _storyboard,
		/// it means a hide is in progress.
		/// </summary>
		bool _hiding;
		DockSite _dockSite;
		DispatcherTimer _timer;
		Storyboard _activeStoryboard;

		/// <summary>
		/// Holds a ShowWindow request made while an animation was running; Storyboard_Completed
		/// replays it and clears _pendingWindow.
		/// </summary>
		bool _pendingAnimation;
		ToolWindow _pendingWindow;
		#endregion
	}
}
