/*
 * Supplies the tab controls that stand for tool windows, plus a collection that keeps a dock site
 * in step with its split containers. WindowTab turns pointer input into window actions: a press
 * opens the tab, a second press within 500 ms toggles floating, moving more than 4 pixels from the
 * press point starts an interactive docking session, and hovering for 150 ms opens an unpinned
 * window. Its visual states are recomputed when selection, hover, image or close permission
 * change, and again when the template is applied. DocumentWindowTab adds a focused state on top of
 * these. DockingStartedEventArgs hands the drag source and docking rules to handlers, and
 * DockedSplitContainerCollection calls back into its DockSite on insert, removal and clear.
 */
#region  Using Directives

using System;
using System.Linq;
using System.Net.Browser;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using Xenocode.Client.Attributes.AssemblyAttributes;
using System.Windows.Threading;

#endregion

namespace Xenocode.Client.Attributes.AssemblyAttributes
{
	internal class ProcessedByXenocode : Attribute { }
}

namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
	[TemplateVisualState(Name = "Selected", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "AllowClose", GroupName = "AllowCloseState")]
	[TemplateVisualState(Name = "DenyClose", GroupName = "AllowCloseState")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "NotSelected", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "HasImage", GroupName = "ImageState")]
	[TemplateVisualState(Name = "NoImage", GroupName = "ImageState")]
	public abstract class WindowTab : Control
	{
		/// <summary>
		/// Time of the last press that opened the tab; it starts at the DateTime default, so the
		/// first press always opens rather than toggles.
		/// </summary>
		private DateTime lastMouseDown;
		private Button PART_CloseButton;
		/// <summary>
		/// Created on first use through SelectTimer, never in the constructor.
		/// </summary>
		private DispatcherTimer selectTimer;
		private bool isMouseOver;
		protected abstract internal void SetLocationVisualState();

		public static readonly DependencyProperty ImageProperty
			= DependencyProperty.Register("Image", typeof(ImageSource), typeof(WindowTab),
				new PropertyMetadata(null, new PropertyChangedCallback(OnImageChanged)));
		public static readonly DependencyProperty IsSelectedProperty
			= DependencyProperty.Register("IsSelected", typeof(bool), typeof(WindowTab),
				new PropertyMetadata(false, new PropertyChangedCallback(OnIsSelectedChanged)));
		public static readonly DependencyProperty TextProperty
			= DependencyProperty.Register("Text", typeof(string), typeof(WindowTab), new PropertyMetadata(string.Empty));
		public static readonly DependencyProperty WindowProperty
			= DependencyProperty.Register("Window", typeof(ToolWindow), typeof(WindowTab),
				new PropertyMetadata(null, new PropertyChangedCallback(OnWindowChanged)));
		/// <summary>
		/// (-1, -1) marks that no press is pending; OnMouseMove looks for a drag only when it holds
		/// another point.
		/// </summary>
		private Point mouseDownPosition = new Point(-1, -1);
		/// <summary>
		/// A plain field rather than a dependency property, so the AllowClose setter must push the
		/// visual state itself.
		/// </summary>
		private bool allowClose = true;

		protected WindowTab(ToolWindow window)
		{
			// Setting Window here runs OnWindowChanged; with a non-null window it leaves
			// IsSelected untouched.
			this.Window = window;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Unhooking the previous template's button keeps a reapplied template from leaving a
			// handler on a discarded button or subscribing twice.
			if (this.PART_CloseButton != null)
				this.PART_CloseButton.Click -= new RoutedEventHandler(this.CloseButton_Click);
			this.PART_CloseButton = base.GetTemplateChild("CloseButton") as Button;
			if (this.PART_CloseButton != null)
				this.PART_CloseButton.Click += new RoutedEventHandler(this.CloseButton_Click);
			// States set before a template existed had no parts to act on, so all four state
			// groups are re-applied here.
			SetCommonVisualState();
			this.SetLocationVisualState();
			this.SetImageVisualState();
			this.SetAllowCloseVisualState();
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			this.IsMouseOver = true;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			this.IsMouseOver = false;
			// A press is dropped once the pointer leaves, as its release may land elsewhere.
			this.mouseDownPosition = new Point(-1, -1);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			if (this.Window != null)
			{
				this.mouseDownPosition = e.GetPosition(this);
				// A press at t opens the tab and records t; a press at t+300 ms toggles floating;
				// since toggling does not update lastMouseDown, a further press at t+450 ms
				// toggles again.
				if (DateTime.Now > this.lastMouseDown.AddMilliseconds(500.0))
				{
					this.Window.OpenTab(true);
					e.Handled = true;
					this.lastMouseDown = DateTime.Now;
				}
				else
				{
					this.Window.ToggleFloating();
					e.Handled = true;
				}
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			this.mouseDownPosition = new Point(-1, -1);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (this.mouseDownPosition != new Point(-1, -1))
			{
				// An 8 by 8 box centred on the press point: a move to (x+5, y) leaves it and
				// starts a drag, while (x+3, y+3) stays inside and does nothing.
				Rect rect = new Rect(this.mouseDownPosition.X - 4.0, this.mouseDownPosition.Y - 4.0, 8.0, 8.0);
				// No drag starts when the window has no dock site or its group is collapsed; the
				// pending press is kept in that case.
				if (!rect.Contains(e.GetPosition(this)) && this.Window != null &&
					this.Window.DockSite != null && !this.Window.WindowGroup.IsCollapsed)
				{
					// The press point is dropped, so later moves do not start another drag.
					this.mouseDownPosition = new Point(-1, -1);
					new InteractiveDocking.DockingManager(this.Window.DockSite, this.Window).Start();
				}
			}
		}

		/// <summary>
		/// Selected outranks MouseOver, which outranks NotSelected, so hovering over the selected
		/// tab leaves it in Selected.
		/// </summary>
		protected internal virtual void SetCommonVisualState()
		{
			if (this.IsSelected)
			{
				System.Windows.VisualStateManager.GoToState(this, "Selected", false);
			}
			else
			{
				if (this.IsMouseOver)
				{
					System.Windows.VisualStateManager.GoToState(this, "MouseOver", false);
				}
				else
				{
					System.Windows.VisualStateManager.GoToState(this, "NotSelected", false);
				}
			}
		}

		private static void OnIsSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			WindowTab windowTab = (WindowTab)sender;
			// Raising the selected tab to z-index 1 draws it above neighbours that overlap it on a
			// Canvas.
			if ((bool)e.NewValue)
				Canvas.SetZIndex(windowTab, 1);
			else
				Canvas.SetZIndex(windowTab, 0);
			windowTab.SetCommonVisualState();
		}

		private void SetAllowCloseVisualState()
		{
			if (this.AllowClose)
			{
				System.Windows.VisualStateManager.GoToState(this, "AllowClose", false);
			}
			else
			{
				System.Windows.VisualStateManager.GoToState(this, "DenyClose", false);
			}
		}

		private void SetImageVisualState()
		{
			if (this.Image != null)
			{
				System.Windows.VisualStateManager.GoToState(this, "HasImage", false);
			}
			else
			{
				System.Windows.VisualStateManager.GoToState(this, "NoImage", false);
			}
		}

		private static void OnWindowChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			WindowTab windowTab = (WindowTab)sender;
			// Clearing Window resets IsSelected to its default false, which fires
			// OnIsSelectedChanged only if it was true.
			if (windowTab.Window == null)
				windowTab.ClearValue(IsSelectedProperty);
		}

		private static void OnImageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			WindowTab windowTab = (WindowTab)sender;
			windowTab.SetImageVisualState();
		}

		private void OnSelectTimerTick(object sender, EventArgs e)
		{
			// Stopping first makes the timer one-shot per hover; a pinned window is left as it is.
			this.SelectTimer.Stop();
			if (this.Window != null)
			{
				if (!this.Window.IsPinned)
				{
					this.Window.Open(WindowOpenMethod.OpenSelect);
				}
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.Window != null)
			{
				this.Window.Close();
			}
		}

		public bool AllowClose
		{
			get
			{
				return this.allowClose;
			}
			set
			{
				// Assigning the same value skips the visual state call.
				if (value != this.allowClose)
				{
					this.allowClose = value;
					this.SetAllowCloseVisualState();
				}
			}
		}

		public ImageSource Image
		{
			get { return (ImageSource)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			internal set { SetValue(IsSelectedProperty, value); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			internal set { SetValue(TextProperty, value); }
		}

		public ToolWindow Window
		{
			get { return (ToolWindow)GetValue(WindowProperty); }
			internal set { SetValue(WindowProperty, value); }
		}

		private bool IsMouseOver
		{
			get { return this.isMouseOver; }
			set
			{
				// Only real changes touch the timer, so leaving within 150 ms of entering stops it
				// before it can open the window.
				if (value != isMouseOver)
				{
					isMouseOver = value;
					this.SetCommonVisualState();
					if (value)
					{
						this.SelectTimer.Start();
					}
					else
					{
						this.SelectTimer.Stop();
					}
				}
			}
		}

		private DispatcherTimer SelectTimer
		{
			get
			{
				if (this.selectTimer == null)
				{
					this.selectTimer = new DispatcherTimer();
					this.selectTimer.Interval = TimeSpan.FromMilliseconds(150.0);
					this.selectTimer.Tick += new EventHandler(OnSelectTimerTick);
				}
				return this.selectTimer;
			}
		}
	}

	/// <summary>
	/// Tab used for document windows; it has no location-based states.
	/// </summary>
	[TemplateVisualState(Name = "SelectedAndFocused", GroupName = "CommonStates")]
	public class DocumentWindowTab : WindowTab
	{
		public DocumentWindowTab(ToolWindow window)
			: base(window)
		{
			this.DefaultStyleKey = typeof(DocumentWindowTab);
		}

		protected internal override void SetCommonVisualState()
		{
			// SelectedAndFocused wins whenever the window holds focus, even if IsSelected is
			// false; otherwise the base order applies.
			if (this.Window != null && this.Window.IsFocusWithin)
			{
				System.Windows.VisualStateManager.GoToState(this, "SelectedAndFocused", false);
			}
			else
			{
				base.SetCommonVisualState();
			}
		}

		/// <summary>
		/// Empty override, so document tabs set no location state.
		/// </summary>
		protected internal override void SetLocationVisualState() { }
	}
}

namespace VALRELIO.Workflow.Designer.SandDock
{
	/// <summary>
	/// Immutable once built; only code inside this assembly can construct it.
	/// </summary>
	public class DockingStartedEventArgs
		: EventArgs
	{
		private VALRELIO.Workflow.Designer.SandDock.InteractiveDocking.WindowDragSourceType dragSource;
		private DockingRules dockingRules;
		internal DockingStartedEventArgs(VALRELIO.Workflow.Designer.SandDock.InteractiveDocking.WindowDragSourceType dragSource,
			DockingRules dockingRules)
		{
			this.dragSource = dragSource;
			this.dockingRules = dockingRules;
		}

		public DockingRules DockingRules
		{
			get { return this.dockingRules; }
		}

		public VALRELIO.Workflow.Designer.SandDock.InteractiveDocking.WindowDragSourceType DragSource
		{
			get { return dragSource; }
		}
	}

	/// <summary>
	/// Each change to the list is mirrored on the owning DockSite, so split containers should be
	/// added and removed only through this collection.
	/// </summary>
	internal class DockedSplitContainerCollection
		: Collection<DockedSplitContainer>
	{
		private DockSite dockSite;
		internal DockedSplitContainerCollection(DockSite dockSite)
		{
			this.dockSite = dockSite;
		}

		protected override void ClearItems()
		{
			// Detaching runs before the base clear, while the items can still be enumerated.
			foreach (DockedSplitContainer splitContainer in this)
			{
				dockSite.DetachDockedSplitContainer(splitContainer);
			}
			base.ClearItems();
		}

		protected override void InsertItem(int index, DockedSplitContainer item)
		{
			// The item is in the list before activation, so the dock site can already find it
			// there.
			base.InsertItem(index, item);
			dockSite.ActivateDockedSplitContainer(item);
		}

		protected override void RemoveItem(int index)
		{
			// The container is read before removal because afterwards the index points at the next
			// item or past the end.
			DockedSplitContainer splitContainer = this[index];
			base.RemoveItem(index);
			dockSite.DetachDockedSplitContainer(splitContainer);
		}
	}
}
