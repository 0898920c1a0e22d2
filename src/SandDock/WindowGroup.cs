/*
 * Hosts a set of ToolWindows as tabs and shows the selected window's content, together with a
 * titlebar, a tab strip, a window-list popup and close, pin and options buttons taken from the
 * control template. Items and the Windows collection are kept in step by OnItemsChanged. The
 * internal LayoutRoot_AddTabForWindow and LayoutRoot_RemoveTabForWindow build or drop each
 * window's tab and place it in the current tab panel. That panel is the template's WindowTabPanel
 * while the group is pinned, or an element from the UnpinnedTray while it is unpinned, in which
 * case the group counts as collapsed. ExtractProperties gives the group its dock site, block mode,
 * tray and container location and passes them on to every window. Dock and Float move the whole
 * group between docked and floating containers through the static DockingManager, while dragging
 * the titlebar starts an interactive docking session.
 */
namespace VALRELIO.Workflow.Designer.SandDock
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using Primitives;
	using Properties;
	using Switching;

	/// <summary>
	/// Four independent visual state groups are driven from code: focus by UpdateFocusVisualState,
	/// window style by UpdateWindowStyleVisualState, titlebar by UpdateTitlebarVisualState and
	/// collapse by UpdateVisualState. Each runs once in OnApplyTemplate and again whenever its
	/// source value changes.
	/// </summary>
	[TemplateVisualState(Name = "FocusWithin", GroupName = "FocusState")]
	[TemplateVisualState(Name = "FocusWithout", GroupName = "FocusState")]
	[TemplateVisualState(Name = "ToolWindow", GroupName = "WindowStyle")]
	[TemplateVisualState(Name = "DocumentWindow", GroupName = "WindowStyle")]
	[TemplateVisualState(Name = "TitlebarShowing", GroupName = "TitlebarState")]
	[TemplateVisualState(Name = "TitlebarHidden", GroupName = "TitlebarState")]
	[TemplateVisualState(Name = "Normal", GroupName = "WindowState")]
	[TemplateVisualState(Name = "Collapsed", GroupName = "WindowState")]
	public class WindowGroup : ItemsControl
	{

		#region Dependency Properties

		/// <summary>
		/// Identifies the <see cref="IsPinned"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsPinnedProperty =
			DependencyProperty.Register(
				"IsPinned",
				typeof(bool),
				typeof(WindowGroup),
				new PropertyMetadata(
					true,
					IsPinnedChanged));

		/// <summary>
		/// Identifies the <see cref="IsCollapsed"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsCollapsedProperty =
			DependencyProperty.Register(
				"IsCollapsed",
				typeof(bool),
				typeof(WindowGroup),
				new PropertyMetadata(
					false,
					IsCollapsedChanged));

		/// <summary>
		/// Identifies the <see cref="SelectedWindow"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedWindowProperty =
			DependencyProperty.Register(
				"SelectedWindow",
				typeof(ToolWindow),
				typeof(WindowGroup),
				new PropertyMetadata(
					null,
					OnSelectedWindowChanged));

		/// <summary>
		/// Identifies the <see cref="ShowTitlebar"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowTitlebarProperty =
			DependencyProperty.Register(
				"ShowTitlebar",
				typeof(bool),
				typeof(WindowGroup),
				new PropertyMetadata(
					true,
					ShowTitlebarChanged));

		/// <summary>
		/// Identifies the <see cref="ShowTabs"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowTabsProperty =
			DependencyProperty.Register(
				"ShowTabs",
				typeof(bool),
				typeof(WindowGroup),
				new PropertyMetadata(
					false,
					ShowTabsChanged));

		/// <summary>
		/// Identifies the <see cref="Title"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(
				"Title",
				typeof(string),
				typeof(WindowGroup),
				new PropertyMetadata(string.Empty));

		/// <summary>
		/// Identifies the <see cref="WorkingSize"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WorkingSizeProperty =
			DependencyProperty.Register(
				"WorkingSize",
				typeof(Size),
				typeof(WindowGroup),
				new PropertyMetadata(
					ProportionalPanel.DefaultPanelSize,
					WorkingSizeChanged));

		/// <summary>
		/// Identifies the <see cref="IsSelected"/> dependency property attached to an element.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.RegisterAttached(
				"IsSelected",
				typeof(bool),
				typeof(WindowGroup),
				new PropertyMetadata(false));

		#endregion




		// Private data.
		private ScrollViewer _scrollViewer;
		/// <summary>
		/// Template part whose drag and double-click events start interactive docking or toggle
		/// between docked and floating.
		/// </summary>
		private Splitter _titlebarSplitter;
		private Button _closeButton;
		/// <summary>
		/// Panel that currently holds the tabs; it is the backing field of LayoutRoot and is either
		/// the template tab panel or an element obtained from the unpinned tray.
		/// </summary>
		private Panel _presenter;
		/// <summary>
		/// Not a position: the sum of drag deltas since the current titlebar drag began, reset to
		/// zero in TitlebarSplitter_DragCompleted.
		/// </summary>
		private Point _titlebarDragStart;
		private ListBox _windowListBox;
		private Button _windowOptionsButton;
		/// <summary>
		/// Cached result of FocusHelper.HasFocusWithin, written through IsFocusWithin so the visual
		/// state only changes when the value does.
		/// </summary>
		private bool _isFocusWithin;
		private DockSite _dockSite;
		private BlockMode _blockMode;
		private ContainerLocation _containerLocation;
		/// <summary>
		/// Tray assigned through ExtractProperties, which UpdateLayoutRoot asks for the unpinned
		/// element.
		/// </summary>
		private UnpinnedTray _unpinnedTray;
		/// <summary>
		/// Tray that currently holds this group's tabs, or null while pinned; the LayoutRoot setter
		/// uses it to take the group out of that tray when the panel changes.
		/// </summary>
		private UnpinnedTray _activeUnpinnedTray;
		private Button _pinButton;
		private ContentPresenter _contentPresenter;
		private WindowTabPanel _windowTabPanel;
		private Button _closeButton2;
		private Popup _windowsPopup;
		private Button _windowsButton;
		private UIElement _tabStrip;
		/// <summary>
		/// Mirror of _blockMode == BlockMode.DocumentBlock; changing it rebuilds every tab, so the
		/// tab class matches the block mode.
		/// </summary>
		private bool _blockModeAsBool;
		/// <summary>
		/// Created lazily by the Identifier getter when no value has been assigned.
		/// </summary>
		private Guid _identifier;
		private WindowCollection _windows;
		/// <summary>
		/// Backing delegate of the SelectedWindowChanged event, raised last in
		/// OnSelectedWindowChanged.
		/// </summary>
		private EventHandler _selectedWindowChanged;


		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		#region public WindowGroup()
		public WindowGroup()
		{
			// Makes the control take its template from the default style keyed on WindowGroup.
			this.DefaultStyleKey = typeof(WindowGroup);

			// Metadata callbacks do not run for a default value, so the handler is called directly
			// to copy the default WorkingSize onto ProportionalPanel. The handler reads only the
			// group's own property, so empty event args are enough.
			WindowGroup.WorkingSizeChanged(this, default(DependencyPropertyChangedEventArgs));

			// Windows is null until this line, so nothing above it may go through the Windows
			// property.
			this._windows = new WindowCollection(this);
		} 
		#endregion


		/// <summary>
		/// Constructs a new instance of this class.
		/// </summary>
		#region public WindowGroup(ToolWindow[] windows)
		public WindowGroup(ToolWindow[] windows) : this()
		{
			// A null array gives an empty group; otherwise windows are added in array order, and
			// the first one added becomes the selected window through LayoutRoot_AddTabForWindow.
			if (windows != null)
			{
				foreach (ToolWindow window in windows)
				{
					this.Windows.Add(window);
				}
			}
		} 
		#endregion


		/// <summary>
		/// Puts the group back into a docked layout when its selected window is not docked, and
		/// does nothing when it already is. VerifyDockSite throws first when there is no selected
		/// window or dock site, so the null test below is already met once it returns.
		/// </summary>
		public void Dock(WindowOpenMethod openMethod)
		{
			this.VerifyDockSite();

			if (this.SelectedWindow != null && this.SelectedWindow.DockSituation != DockSituation.Docked)
			{
				// The group leaves its current container before any new place for it is made.
				DockingManager.RemoveWindowGroup(this);

				// A lone window docks itself through its own Dock, which decides where it goes;
				// with more windows the group is moved as a whole.
				if (this.Windows.Count == 1)
				{
                    this.SelectedWindow.Dock(openMethod);
				}
				else
				{
					// The splitter slot comes from the selected window's dock site and remembered
					// metadata, and the group is sized from the docked size in that metadata
					// before it is inserted there.
					SplitInsertion nextSide = DockingManager.CreateAndInsertSplitter(
                        this.SelectedWindow.DockSite, this.SelectedWindow.Metadata);
					ProportionalPanel.SetWorkingSize(this, this.SelectedWindow.Metadata.DockedTabM.Size);
					nextSide.Container.Items.Insert(nextSide.Position, this);

					// Background leaves the tab unopened; OpenSelectActivate passes true to
					// OpenTab and the remaining methods pass false.
					if (openMethod != WindowOpenMethod.Background)
					{
						this.SelectedWindow.OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
					}
				}
			}
		}


		/// <summary>
		/// Indicates that this <see cref="WindowGroup"/> should pop out as a floating window.
		/// </summary>
		#region public void Float()
		public void Float(WindowOpenMethod openMethod)
		{
			// Floats at the location FindFloatLocation picks, using the selected window's own
			// floating size.
			this.VerifyDockSite();
			this.Float(new Rect(this.SelectedWindow.FindFloatLocation(), this.SelectedWindow.FloatingSize), openMethod);
		}


		/// <summary>
		/// Does nothing when the selected window is already floating. Otherwise the group is
		/// removed from its container, placed in a new FloatingDockWindow from the dock site with a
		/// fresh Guid, given the bounds' position and size and shown on the site's floating canvas.
		/// </summary>
		public void Float(Rect bounds, WindowOpenMethod openMethod)
		{
			this.VerifyDockSite();

			if (this.SelectedWindow.DockSituation != DockSituation.Floating)
			{
				DockingManager.RemoveWindowGroup(this);

				FloatingDockWindow newFloater = this.SelectedWindow.DockSite.CreateWindowManager(Guid.NewGuid());
                newFloater.DockContainer.Items.Add(this);
				newFloater.FloatingLocation = new Point(bounds.X, bounds.Y);
				newFloater.FloatingSize = new Size(bounds.Width, bounds.Height);

				newFloater.Show(this.SelectedWindow.DockSite.FloatingCanvas);
				// The site is laid out after the floater is shown and before the tab is opened, so
				// the new floating content has been measured by then.
				this.DockSite.UpdateLayout();

				if (openMethod != WindowOpenMethod.Background)
				{
					this.SelectedWindow.OpenTab(openMethod == WindowOpenMethod.OpenSelectActivate);
				}
			}
		} 
		#endregion



		/// <summary>
		/// Gets a value indicating whether <paramref name="element"/> is selected.
		/// </summary>
		/// <param name="element">The <see cref="ToolWindow"/> to check.</param>
		/// <returns>True if <paramref name="element"/> is selected; otherwise, false.</returns>
		#region public static bool GetIsSelected(ToolWindow element)
		public static bool GetIsSelected(ToolWindow element)
		{
			// The flag is written only by WindowGroup_SelectWindow, which OnSelectedWindowChanged
			// calls for the old and new selection.
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			return (bool)element.GetValue(WindowGroup.IsSelectedProperty);
		} 
		#endregion


		#region public override void OnApplyTemplate()
		/// <summary>
		/// Can run more than once when the template is reapplied, so handlers are first removed
		/// from the old parts, then the new parts are fetched and wired. The old presenter gives up
		/// the selected window first, because an element can sit in only one parent and
		/// UpdateContentPresenter puts it into the new presenter.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Unwire all event handlers.
			if (this._contentPresenter != null)
				this._contentPresenter.Content = null;

			// Removing a method-group delegate matches the handler that was added with new
			// RoutedEventHandler, so both forms undo each other.
			if (this._closeButton != null)
				this._closeButton.Click -= this.CloseButton_Click;

			if (this._closeButton2 != null)
				this._closeButton2.Click -= this.CloseButton_Click;

			if (this._windowOptionsButton != null)
				this._windowOptionsButton.Click -= new RoutedEventHandler(this.WindowOptionsButton_Click);

			if (this._pinButton != null)
				this._pinButton.Click -= new RoutedEventHandler(this.PinButton_Click);

			if (this._titlebarSplitter != null)
			{
                this._titlebarSplitter.DoubleClick -= new EventHandler(this.TitlebarSplitter_DoubleClick);
                this._titlebarSplitter.DragCompleted -= new DragCompletedEventHandler(this.TitlebarSplitter_DragCompleted); 
                this._titlebarSplitter.DragDelta -= new DragDeltaEventHandler(this.TitlebarSplitter_DragDelta);
			}

			if (this._windowsButton != null)
				this._windowsButton.Click -= new RoutedEventHandler(this.WindowsButton_Click);

			if (this._windowListBox != null)
			{
				this._windowListBox.LostFocus -= new RoutedEventHandler(this.WindowListBox_LostFocus);
				this._windowListBox.MouseLeftButtonUp -= new MouseButtonEventHandler(this.WindowListBox_MouseLeftButtonUp);
				this._windowListBox.KeyDown -= new KeyEventHandler(this.WindowListBox_KeyDown);
			}


			// Fetch the template children.
			this._contentPresenter = this.GetTemplateChild("ContentPresenter") as ContentPresenter;
			// Every part is optional: GetTemplateChild with 'as' gives null for a missing or
			// differently typed part, and each later use checks for null.
			this._windowTabPanel = this.GetTemplateChild("WindowTabPanel") as WindowTabPanel;
			this._closeButton = this.GetTemplateChild("CloseButton") as Button;
			this._closeButton2 = this.GetTemplateChild("CloseButton2") as Button;
			this._pinButton = this.GetTemplateChild("PinButton") as Button;
			this._titlebarSplitter = this.GetTemplateChild("TitlebarSplitter") as Splitter;
			this._tabStrip = this.GetTemplateChild("TabStrip") as UIElement;
			this._scrollViewer = this.GetTemplateChild("ScrollViewer") as ScrollViewer;
			this._windowsButton = this.GetTemplateChild("WindowsButton") as Button;
			this._windowsPopup = this.GetTemplateChild("WindowsPopup") as Popup;
			this._windowListBox = this.GetTemplateChild("WindowsListBox") as ListBox;
			this._windowOptionsButton = this.GetTemplateChild("OptionsButton") as Button;




			// Puts the selected window into the new presenter.
			if (this._contentPresenter != null)
				this.UpdateContentPresenter();

			// Picks the tab panel or tray element as LayoutRoot and moves the tabs into it;
			// without a tab panel this step is skipped.
			if (this._windowTabPanel != null)
				this.UpdateLayoutRoot();

			if (this._tabStrip != null)
				this.UpdateTabStrip();

			if (this._closeButton != null)
				this._closeButton.Click += new RoutedEventHandler(this.CloseButton_Click);

			if (this._closeButton2 != null)
				this._closeButton2.Click += new RoutedEventHandler(this.CloseButton_Click);

			if (this._windowOptionsButton != null)
				this._windowOptionsButton.Click += new RoutedEventHandler(this.WindowOptionsButton_Click);

			if (this._pinButton != null)
				this._pinButton.Click += new RoutedEventHandler(this.PinButton_Click);

			if (this._titlebarSplitter != null)
			{
                this._titlebarSplitter.DoubleClick += new EventHandler(this.TitlebarSplitter_DoubleClick);
                this._titlebarSplitter.DragCompleted += new DragCompletedEventHandler(this.TitlebarSplitter_DragCompleted);
				this._titlebarSplitter.DragDelta += new DragDeltaEventHandler(this.TitlebarSplitter_DragDelta);
			}

			if (this._windowsButton != null)
				this._windowsButton.Click += new RoutedEventHandler(this.WindowsButton_Click);

			if (this._windowListBox != null)
			{
				this._windowListBox.LostFocus += new RoutedEventHandler(this.WindowListBox_LostFocus);
				this._windowListBox.MouseLeftButtonUp += new MouseButtonEventHandler(this.WindowListBox_MouseLeftButtonUp);
				this._windowListBox.KeyDown += new KeyEventHandler(this.WindowListBox_KeyDown);
			}


			// Property callbacks may have run before any template existed, so every visual state
			// and part visibility is brought in line with the current values here.
			this.UpdateTitlebarVisualState();
			this.UpdateFocusVisualState();
			this.UpdateWindowStyleVisualState();
			this.UpdateScrollBarVisibility();
			this.UpdateCloseAvailability();
			this.UpdateWindowOptionsAvailability();
			this.UpdateVisualState();
		} 
		#endregion


		/// <summary>
		/// GotFocus bubbles, so focus arriving on any descendant reaches this override and
		/// re-checks whether focus is within the group.
		/// </summary>
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			this.UpdateFocusWithin();
		}


		/// <summary>
		/// Called whenever the <see cref="ItemsControl.Items"/> collection changes.
		/// </summary>
		/// <param name="e"></param>
		#region protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			// Mirrors Items into Windows. Add takes exactly one ToolWindow; an item already in
			// Windows is left alone, an item added at index 0 goes to the front and any other
			// index is appended. For example, adding at index 2 of a four-item list puts the
			// window last in Windows, at index 4. Remove looks only at the first removed item.
			// Every other action rebuilds Windows from Items.
			base.OnItemsChanged(e);

			ToolWindow oldWindow;
			ToolWindow newWindow;

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Both an empty addition and an addition of several items at once throw.
					if (e.NewItems.Count == 0 || e.NewItems.Count > 1)
					{
						throw new InvalidOperationException(Resources.ExceptionOnlyOneAdditionSupported);
					}

					newWindow = e.NewItems[0] as ToolWindow;

					if (newWindow == null)
					{
						throw new InvalidOperationException(Resources.ExceptionOnlyDockableWindowsAllowed);
					}


					if (!this.Windows.Contains(newWindow))
					{
						// Only the front position is kept; any other insertion index ends up at
						// the end of Windows.
						if (e.NewStartingIndex == 0)
						{
							this.Windows.Insert(0, newWindow);
						}
						else
						{
							this.Windows.Add(newWindow);
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					// Only the first removed item is handled; a window that is not in Windows is
					// ignored.
					oldWindow = e.OldItems[0] as ToolWindow;

					if (oldWindow == null)
					{
						throw new InvalidOperationException(Resources.ExceptionOnlyDockableWindowsAllowed);
					}


					if (this.Windows.Contains(oldWindow))
					{
						this.Windows.Remove(oldWindow);
					}
					break;
				// Replace, Move and Reset all rebuild Windows in the order of Items.
				default:
					this.Windows.Clear();

					// The foreach casts each item to ToolWindow, so a non-null item of another
					// type fails at the cast, and the null check below catches only null entries.
					foreach (ToolWindow innerWindow in this.Items)
					{
						if (innerWindow == null)
						{
							throw new InvalidOperationException(Resources.ExceptionOnlyDockableWindowsAllowed);
						}

						this.Windows.Add(innerWindow);
					}

					break;
			}
		} 
		#endregion


		#region protected override void OnKeyDown(KeyEventArgs e)
		/// <summary>
		/// Ctrl+PageDown and Ctrl+PageUp move the selection one tab and stop at either end instead
		/// of wrapping. With three windows and the last selected, PageDown gives Min(2 + 1, 2) = 2
		/// and the selection stays; with the first selected, PageUp gives Max(-1, 0) = 0.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (!e.Handled)
			{
				// The mask test also accepts Ctrl held with other modifiers such as Shift. The key
				// is marked handled even when no window is selected.
				if (e.Key == System.Windows.Input.Key.PageDown && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					if (this.SelectedWindow != null)
					{
						this.SelectedWindow = this.Windows[Math.Min(this.Windows.IndexOf(this.SelectedWindow) + 1, this.Windows.Count - 1)];
						// Lay out first, because FocusTab scrolls the new tab into view from its
						// measured position. The old window has left the tree with the focus, so
						// the new one takes it and the next key still reaches this group.
						this.UpdateLayout();
						this.SelectedWindow.FocusTab();
					}

					e.Handled = true;
				}


				if (e.Key == System.Windows.Input.Key.PageUp && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
				{
					if (this.SelectedWindow != null)
					{
						this.SelectedWindow = this.Windows[Math.Max(this.Windows.IndexOf(this.SelectedWindow) - 1, 0)];
						// Same layout-before-focus order as the PageDown branch.
						this.UpdateLayout();
						this.SelectedWindow.FocusTab();
					}

					e.Handled = true;
				}
			}
		} 
		#endregion


		#region protected override void OnLostFocus(RoutedEventArgs e)
		/// <summary>
		/// Re-checks on every bubbled LostFocus, since focus may only have moved between children
		/// of the group.
		/// </summary>
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			this.UpdateFocusWithin();
		} 
		#endregion


		/// <summary>
		/// Performs an inline insertion towards a specific side.
		/// </summary>
		/// <param name="element">The element to insert.</param>
		/// <param name="side">The side of this <see cref="WindowGroup"/> to which <paramref name="element"/> will be inserted.</param>
		#region public void SplitForElement(FrameworkElement element, DockSide side)
		public void SplitForElement(FrameworkElement element, DockSide side)
		{
			// The split works only inside a SplitContainer parent; with any other parent the
			// method returns and nothing changes.
			SplitContainer parent = null;
			SplitContainer newContainer = null;
            int index = 0;

            // A null element throws at once; the parent check applies only to a non-null element.
            if (element != null)
            {
                parent = this.Parent as SplitContainer;
                if (parent == null)
                {
                    return;
                }

                // The slot is read before any removal, so a wrapping container can take the
                // group's exact place.
                int position = parent.Items.IndexOf(this);

                // A split across the parent's own direction (Top or Bottom in a parent that is not
                // Horizontal, Left or Right in one that is not Vertical) wraps this group in a new
                // SplitContainer placed where the group was. Otherwise the element goes straight
                // into the parent next to the group.
                if ((side == DockSide.Top || side == DockSide.Bottom) ? parent.CalculateSplitterOrientation() != Orientation.Horizontal : parent.CalculateSplitterOrientation() != Orientation.Vertical)
                {
                    // The wrapper takes over the group's working size, so the proportions of its
                    // siblings in the parent stay the same.
                    newContainer = new SplitContainer();
                    ProportionalPanel.SetWorkingSize(newContainer, ProportionalPanel.GetWorkingSize(this));
                    // After the removal the captured index still names the slot the group held,
                    // because only the items after it shift down.
                    parent.Items.Remove(this);
                    parent.Items.Insert(position, newContainer);
                    newContainer.Items.Add(this);
                }
                else
                {
                    // Right and Bottom put the element after the group.
                    if (side == DockSide.Right || side == DockSide.Bottom)
                    {
                        // Direct insertion example: with a Vertical parent holding [A, group, B]
                        // and side Right, the group is at 1, position becomes 2, and the result is
                        // [A, group, element, B].
                        position++;
                    }
                    parent.Items.Insert(position, element);
                    return;
                }
            }
            else
            {
                throw new ArgumentNullException("element");
            }

            // Right and Bottom put the element after the group in the new container; Left and Top
            // put it first.
            index = (side == DockSide.Right || side == DockSide.Bottom) ? 1 : 0;


			// The group is the wrapper's only child, so the index is 0 or 1; for example Top gives
			// [element, group] and Bottom gives [group, element].
			newContainer.Items.Insert(index, element);

			// Only the wrapping path remeasures and lays out the parent here; the direct path has
			// already returned.
			parent.InvalidateMeasure();
			parent.UpdateLayout();
		}
		#endregion


		/// <summary>
		/// Hides the unpinned window of this group.
		/// </summary>
		/// <param name="animate">True to animate the transition from expanded mode to collapsed mode; otherwise, false.</param>
		#region public void TriggerCollapse(bool animate)
		public void TriggerCollapse(bool animate)
		{
			// Without a tray the group has nothing to hide and the call does nothing.
			if (this._unpinnedTray != null)
			{
				// HideGroup takes the opposite flag, so the value is flipped here.
				this._unpinnedTray.HideGroup(!animate);
			}
		} 
		#endregion




		/// <summary>
		/// Internal access to the close-button update for code outside this class.
		/// </summary>
		internal void RefreshCloseAvailability()
		{
			this.UpdateCloseAvailability();
		}


		/// <summary>
		/// Creates the tab, links the window to this group and inserts the tab at insertIndex in
		/// the current LayoutRoot, which is skipped while there is none. The tab has to exist
		/// before the selection is set, because OnSelectedWindowChanged reads newWindow.Tab and
		/// would fail on null.
		/// </summary>
		internal void LayoutRoot_AddTabForWindow(int insertIndex, ToolWindow window)
		{
			this.AddCanvasItemForWindow(window);
			window.WindowGroup = this;

			this.InsertCanvasItemForWindow(window, insertIndex);

			// The first window added to an empty group becomes the selection, which marks its tab
			// as selected through OnSelectedWindowChanged.
			if (this.SelectedWindow == null)
			{
				this.SelectedWindow = window;
			}

			// Pass the group's current dock site and location on to the new window.
			this.OnDockSiteChanged(window);

			this.UpdateTabVisibility();
		}


		/// <summary>
		/// Detaches the window from any dock site, takes its tab out of the panel and moves the
		/// selection when needed. The selection test uses Windows, so the window must already be
		/// out of Windows for the selection to move.
		/// </summary>
		internal void LayoutRoot_RemoveTabForWindow(ToolWindow window)
		{
			window.OnWindowGroupChanged(null, ContainerLocation.None);

			this.RemoveCanvasItemForWindow(window);

			// A removed selected window is replaced by the first remaining window, or by null when
			// the group is now empty.
			if (this.SelectedWindow != null && !this.Windows.Contains(this.SelectedWindow))
			{
				if (this.Windows.Count != 0)
				{
					this.SelectedWindow = this.Windows[0];
				}
				else
				{
					this.SelectedWindow = null;
				}
			}


			window.WindowGroup = null;

			this.UpdateTabVisibility();
			// The tab is cleared last because the selection change above sets the old window's
			// Tab.IsSelected to false and needs the tab still in place.
			window.Tab = null;
		}


        /// <summary>
        /// Both close buttons follow one rule: visible only when a window is selected and that
        /// window allows closing.
        /// </summary>
        private void UpdateCloseAvailability()
        {
            if (this._closeButton != null)
            {
				this._closeButton.Visibility =
					this.SelectedWindow != null && this.SelectedWindow.AllowClose ?
					Visibility.Visible : Visibility.Collapsed;
            }

            if (this._closeButton2 != null)
            {
				this._closeButton2.Visibility =
					this.SelectedWindow != null && this.SelectedWindow.AllowClose ?
					Visibility.Visible : Visibility.Collapsed;
            }
        }


		/// <summary>
		/// Any block mode other than DocumentBlock uses the tool window look.
		/// </summary>
		private void UpdateWindowStyleVisualState()
		{
			if (this._blockMode == BlockMode.DocumentBlock)
			{
				VisualStateManager.GoToState(this, "DocumentWindow", false);
			}
			else
			{
				VisualStateManager.GoToState(this, "ToolWindow", false);
			}
		}


		/// <summary>
		/// Deltas accumulate across events, and interactive docking starts once the total passes 4
		/// pixels either way on either axis. For example, deltas of (2, 1) and then (3, 0) give (5,
		/// 1), and 5 &gt; 4 starts it. A collapsed group never starts a drag.
		/// </summary>
		private void TitlebarSplitter_DragDelta(object sender, DragDeltaEventArgs e)
		{
			this._titlebarDragStart.X += e.HorizontalChange;
			this._titlebarDragStart.Y += e.VerticalChange;

			if (!this.IsCollapsed && (this._titlebarDragStart.X > 4 || this._titlebarDragStart.Y > 4 ||
				this._titlebarDragStart.X < -4 || this._titlebarDragStart.Y < -4))
			{
				((UIElement)sender).ReleaseMouseCapture();

				// Mouse capture is released first so the new interactive docking session can take
				// the mouse from the splitter.
				new InteractiveDocking.DockingManager(this.DockSite, this).Start();
			}
		}


		/// <summary>
		/// Pinning or unpinning changes how much room the group takes, so the parent is remeasured,
		/// and UpdateLayoutRoot moves the tabs between the tab panel and the tray and sets
		/// IsCollapsed.
		/// </summary>
		private static void IsPinnedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			WindowGroup self = (WindowGroup)dependencyObject;

			FrameworkElement parent = self.Parent as FrameworkElement;
			if (parent != null)
			{
				parent.InvalidateMeasure();
			}

			self.UpdateLayoutRoot();
		}


		/// <summary>
		/// Builds the tab only; placing it in a panel is done separately by
		/// InsertCanvasItemForWindow. The tab class follows the current block mode.
		/// </summary>
		private void AddCanvasItemForWindow(ToolWindow window)
		{
			WindowTab tab;

			// Document blocks get document tabs; everything else gets tool window tabs.

			if (this._blockMode != BlockMode.DocumentBlock)
			{
				tab = new ToolWindowTab(window);
			}
			else
			{
				tab = new DocumentWindowTab(window);
			}

			// Wire up the window's Tab property with the newly-created tab.
			window.Tab = tab;


			// Ensure that this canvas item is in the appropriate selection state.
			if (this.SelectedWindow == window)
			{
				// Only a window that is already selected gets the flag here, as when
				// WireUpWindowTabPanel rebuilds tabs; a newly selected window gets it from
				// OnSelectedWindowChanged.
				window.Tab.IsSelected = true;
			}
		}


		/// <summary>
		/// Does nothing while there is no LayoutRoot; the tab then waits until the LayoutRoot
		/// setter inserts all tabs.
		/// </summary>
		private void InsertCanvasItemForWindow(ToolWindow window, int index)
		{
			if (this.LayoutRoot != null)
			{
				this.LayoutRoot.Children.Insert(index, window.Tab);
				this.UpdateCanvasOrder();
			}
		}


		/// <summary>
		/// Shared by both close buttons; it closes only the selected window, not the whole group.
		/// </summary>
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.SelectedWindow != null)
			{
				this.SelectedWindow.Close();
			}
		}


		/// <summary>
		/// Guards Dock and Float: they need a selected window that has a dock site. The dock state
		/// of windows is corrected before any move begins.
		/// </summary>
		private void VerifyDockSite()
		{
			if (this.SelectedWindow == null || this.SelectedWindow.DockSite == null)
			{
				throw new InvalidOperationException(Resources.ExceptionDockSiteRequired);
			}

			DockingManager.CorrectWindowsDockState();
		}



		/// <summary>
		/// Gives the index in the tab panel at which a dragged tab would be inserted, or -1. Each
		/// child is split at its midpoint along the panel's orientation. With tabs at x 0–80 and
		/// 80–160, x = 100 falls in the left half of the second tab and gives 1, while x = 130
		/// gives 2. Points in gaps between tabs, past the last tab or outside the panel also give
		/// -1.
		/// </summary>
		internal int GetLayoutRootDropPosition(InteractiveDocking.DockingInputArgs args)
		{
			if (this._presenter != null)
			{
                // Panels other than StackPanel and WindowTabPanel are treated as horizontal.
                Orientation orientation = Orientation.Horizontal;

                // A panel with no visual parent is not in the tree, so transforms and positions on
                // it would mean nothing; that case gives -1.
                if (VisualTreeHelper.GetParent(this._presenter) != null)
                {
                    if (this._presenter is StackPanel)
                        orientation = (this._presenter as StackPanel).Orientation;
                    else if (this._presenter is WindowTabPanel)
                        orientation = (this._presenter as WindowTabPanel).Orientation;

                    Point point = args.GetPosition(this._presenter);
                    Rect bounds = new Rect(0, 0, this._presenter.RenderSize.Width, this._presenter.RenderSize.Height);

                    if (bounds.Contains(point))
                    {
                        int index = 0;

                        while (index < this._presenter.Children.Count)
                        {
                            var child = this._presenter.Children[index];
                            // Each child's offset is found through a transform, so the test works
                            // however the panel lays out or shifts its children.
                            var t = child.TransformToVisual(this._presenter);

                            var childPoint = t.Transform(new Point(0, 0));
                            var childBounds = new Rect(childPoint.X, childPoint.Y, this._presenter.Children[index].RenderSize.Width,
                                this._presenter.Children[index].RenderSize.Height);

                            if (orientation == Orientation.Horizontal)
                            {
                                if (point.X >= childBounds.Left && point.X < childBounds.Left + (childBounds.Width / 2))
                                {
                                    return index; // Drop right before this item.
                                }
                                else if (point.X >= childBounds.Left + (childBounds.Width / 2) && point.X < childBounds.Right)
                                {
                                    return index + 1; // Drop after this item.
                                }
                            }
                            else 
                            {
                                if (point.Y >= childBounds.Top && point.Y < childBounds.Top + (childBounds.Height / 2))
                                {
                                    return index; // Drop right before this item.
                                }
                                else if (point.Y >= childBounds.Top + (childBounds.Height / 2) && point.Y < childBounds.Bottom)
                                {
                                    return index + 1; // Drop after this item.
                                }
                            }
                            
                            index++;
                        }
                    }
                }
			}


			return -1;
		}


		/// <summary>
		/// Document tabs may scroll horizontally without a visible bar (Hidden); tool window tabs
		/// are not scrolled and are held to the viewport width (Disabled).
		/// </summary>
		private void UpdateScrollBarVisibility()
		{
			if (this._scrollViewer != null)
			{
				if (this.BlockModeAsBool)
				{
					this._scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
				}
				else
				{
					this._scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
				}
			}
		}


		#region private void WindowOptionsButton_Click(object sender, RoutedEventArgs e)
		/// <summary>
		/// Button bounds are given relative to the group, so the dock site can place its options UI
		/// next to the button.
		/// </summary>
		private void WindowOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DockSite != null && this.SelectedWindow != null)
            {
                Point buttonOffset = this._windowOptionsButton.TransformToVisual(this).Transform(new Point(0, 0));

                Rect buttonBounds = new Rect(buttonOffset, this._windowOptionsButton.RenderSize);
                this.DockSite.OnShowWindowOptions(new ShowWindowOptionsEventArgs(this.SelectedWindow, this, buttonBounds));
            }
        }

		#endregion


		/// <summary>
		/// Updates whether keyboard focus is within this group.
		/// </summary>
		#region private void UpdateFocusWithin()
		private void UpdateFocusWithin()
		{
			// Checked against the whole subtree, so focus on any element inside the group counts.
			this.IsFocusWithin = FocusHelper.HasFocusWithin(this);
		} 
		#endregion


		#region private void UpdateFocusVisualState()
		/// <summary>
		/// Runs from the IsFocusWithin setter only when the value changes, and once from
		/// OnApplyTemplate.
		/// </summary>
		private void UpdateFocusVisualState()
        {
			VisualStateManager.GoToState(this, this.IsFocusWithin ? "FocusWithin" : "FocusWithout", false);
        }
		#endregion


		#region private void UpdateTitlebarVisualState()
		/// <summary>
		/// Runs from ShowTitlebarChanged and from OnApplyTemplate.
		/// </summary>
		private void UpdateTitlebarVisualState()
		{
			if (this.ShowTitlebar)
			{
				VisualStateManager.GoToState(this, "TitlebarShowing", false);
			}
			else
			{
				VisualStateManager.GoToState(this, "TitlebarHidden", false);
			}
		} 
		#endregion


		#region private static void ShowTabsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		/// <summary>
		/// Forwards each ShowTabs change to the tab strip's visibility.
		/// </summary>
		private static void ShowTabsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((WindowGroup)d).UpdateTabStrip();
		} 
		#endregion


		#region private void PinButton_Click(object sender, RoutedEventArgs e)
		/// <summary>
		/// Toggles pinning. Only the pinned-to-unpinned step raises docking events first. Changing
		/// IsPinned runs UpdateLayoutRoot, which collapses the group only when a tray exists, so
		/// exactly one of the two branches below runs: the collapsed one hands the group to the
		/// tray, and the other lays out, fades in and scrolls the selected tab into view.
		/// </summary>
		private void PinButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.DockSite != null)
			{
				if (this.IsPinned)
				{
					this.DockSite.RaiseDockingEvents();
				}


				this.IsPinned = !this.IsPinned;

				if (this.IsCollapsed)
				{
					// This is the unpinned case. The tray shows the group and at once animates it
					// out to its tab.
					this.UnpinnedTray.OnGotFocus(this);
				}

				if (!this.IsCollapsed)
				{
					this.UpdateLayout();
					this.FadeIn();

					if (this.SelectedWindow != null)
					{
						DockingManager.EnsureTabElementVisible(this.SelectedWindow.Tab);
					}
				}
			}
		}
		#endregion

        #region private void WindowsButton_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// Fills the list, opens the popup and lays out so the popup child has an ActualWidth
        /// before AlignWindowsPopupInVisibleSpace reads it. Focus goes to the list last so that
        /// losing it later closes the popup.
        /// </summary>
        private void WindowsButton_Click(object sender, RoutedEventArgs e)
		{
			if (this._windowsPopup != null)
			{
				this.SetWindowListFromWindowGroup();

				this._windowsPopup.IsOpen = true;
				
				this.UpdateLayout();

				this.AlignWindowsPopupInVisibleSpace();

				if (this._windowListBox != null)
				{
					this._windowListBox.Focus();
				}
			}
		}
		#endregion


		#region private void WindowListBox_LostFocus(object sender, RoutedEventArgs e)
		/// <summary>
		/// The popup stays open while focus moves among the list's own items and closes only once
		/// focus has left the list entirely.
		/// </summary>
		private void WindowListBox_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!FocusHelper.HasFocusWithin(this._windowListBox) && this._windowsPopup != null)
			{
				this._windowsPopup.IsOpen = false;
			}
		}
		#endregion


		/// <summary>
		/// Without a tray nothing is shown.
		/// </summary>
		internal void ShowUnpinnedWindow(ToolWindow window, bool animate)
		{
			if (this.UnpinnedTray != null)
			{
				this.UnpinnedTray.ShowWindow(window, animate);
			}
		}


		#region private void WindowListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        /// <summary>
        /// Opening happens on release, after the list box has updated SelectedIndex for the click.
        /// </summary>
        private void WindowListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.SetSelectedWindowFromWindowList();
        }
        #endregion


		/// <summary>
		/// Gets a value indicating whether the mouse is over the titlebar.
		/// </summary>
		internal bool IsMouseOverTitlebar(InteractiveDocking.DockingInputArgs args)
		{
			// The position is read in splitter coordinates and tested against its rendered size; a
			// template without a titlebar splitter never counts.
			if (this._titlebarSplitter != null)
			{
				Rect bounds = new Rect(0, 0, this._titlebarSplitter.RenderSize.Width, this._titlebarSplitter.RenderSize.Height);
				return bounds.Contains(args.GetPosition(this._titlebarSplitter));
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// Gets a value indicating whether the mouse is over the titlebar or the tab strip.
		/// </summary>
		internal bool IsMouseOverTabbingArea(InteractiveDocking.DockingInputArgs args)
		{
			// The tab strip counts only while it is visible, so a collapsed strip cannot take a
			// drop.
			if (this.IsMouseOverTitlebar(args))
			{
				return true;
			}

			return this._tabStrip != null && this._tabStrip.Visibility == Visibility.Visible &&
				new Rect(0, 0, this._tabStrip.RenderSize.Width, this._tabStrip.RenderSize.Height).Contains(args.GetPosition(this._tabStrip));
		}


		/// <summary>
		/// Gets a value indicating whether another window can be tabbed into this group: it has a
		/// tab panel and is not collapsed.
		/// </summary>
		internal bool IsTabRegionAvailable()
		{
			// A collapsed group hosts its tabs in the tray, so windows cannot be tabbed into it.
			return this._windowTabPanel != null && !this.IsCollapsed;
		}


		/// <summary>
		/// Opens the selected tab with the same argument OpenSelectActivate gives in Dock and
		/// Float.
		/// </summary>
		internal void ActivateSelectedWindow()
		{
			if (this.SelectedWindow != null)
			{
				this.SelectedWindow.OpenTab(true);
			}
		}


        #region private void WindowListBox_KeyDown(object sender, KeyEventArgs e)
        /// <summary>
        /// Enter opens the highlighted window, like a mouse click on it.
        /// </summary>
        private void WindowListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.SetSelectedWindowFromWindowList();
            }
        }
        #endregion


        #region private void TitlebarSplitter_DoubleClick(object sender, EventArgs e)
        /// <summary>
        /// A double-click on the titlebar switches between docked and floating.
        /// </summary>
        private void TitlebarSplitter_DoubleClick(object sender, EventArgs e)
        {
            this.ToggleDockSituation();
        }
        #endregion


		/// <summary>
		/// Floats a docked group or docks a floating group, as far as the docking rules of its windows allow.
		/// </summary>
		private void ToggleDockSituation()
		{
			// Rules from all windows are merged so the move happens only as far as the group
			// allows. Docked and document groups float when allowed: a lone window floats itself,
			// several float together only when the dock site's FloatWindowGroups is set, and
			// otherwise nothing happens. Floating groups dock only when the merged rules allow the
			// side last used.
			if (this.SelectedWindow != null)
			{
				// A fixed array of the windows is taken for the notifier, independent of later
				// changes to Windows during the move.
				ToolWindow[] windows = new ToolWindow[this.Windows.Count];
				this.Windows.CopyTo(windows, 0);

				using (new ToolWindow.ToolTabNotifier(windows))
				{
					DockingRules rules = new DockingRules();
					DockingRules[] windowRules = new DockingRules[this.Windows.Count];

					for (int count = 0; count < this.Windows.Count; count++)
					{
						windowRules[count] = this.Windows[count].DockingRules;
					}

					rules.Combine(windowRules);

					switch (this.SelectedWindow.DockSituation)
					{
						case DockSituation.Docked:
						case DockSituation.Document:
							if (rules.AllowFloat)
							{
								if (this.Windows.Count == 1)
								{
									this.SelectedWindow.Float(WindowOpenMethod.OpenSelectActivate);
								}
								else if (this.DockSite.FloatWindowGroups)
								{
									this.Float(WindowOpenMethod.OpenSelectActivate);
								}
							}
							break;
						case DockSituation.Floating:
							// Only the four fixed sides can pass the test below; any other
							// remembered side leaves the group floating.
							DockSide lastSide = this.SelectedWindow.Metadata.LastFixedDockSide;

							if ((lastSide == DockSide.Left && rules.AllowDockLeft) ||
								(lastSide == DockSide.Right && rules.AllowDockRight) ||
								(lastSide == DockSide.Top && rules.AllowDockTop) ||
								(lastSide == DockSide.Bottom && rules.AllowDockBottom))
							{
								WindowGroup group = this;
								// Captured before Dock, because a lone window docks itself and may
								// end up in another group, which then becomes the one to fade in.
								ToolWindow singleWindow = this.Windows.Count == 1 ? this.Windows[0] : null;

								this.Dock(WindowOpenMethod.OpenSelectActivate);

								if (singleWindow != null)
								{
									group = singleWindow.WindowGroup;
								}

								group.FadeIn();
							}
							break;
					}
				}
			}
		}


        #region private void TitlebarSplitter_DragCompleted(object sender, EventArgs e)
        /// <summary>
        /// Brings the selected tab into view and resets the accumulated drag, so the next drag
        /// starts counting from zero.
        /// </summary>
        private void TitlebarSplitter_DragCompleted(object sender, EventArgs e)
        {
            if (this.SelectedWindow != null)
            {
                DockingManager.EnsureTabElementVisible(this.SelectedWindow.Tab);
            }

            this._titlebarDragStart = new Point(0, 0);
        } 
        #endregion


        /// <summary>
        /// Provides a utility method to update the underlying tab strip.
        /// </summary>
        #region private void UpdateTabStrip()
        private void UpdateTabStrip()
        {
            // Collapsed rather than hidden, so an absent tab strip takes no space in the layout.
            if (this._tabStrip != null)
            {
                this._tabStrip.Visibility = this.ShowTabs ? Visibility.Visible : Visibility.Collapsed;
            }
        } 
		#endregion


		/// <summary>
		/// Gets a value indicating whether every window in this group allows merging.
		/// </summary>
		#region internal bool ParentItemsAreMergeable()
		internal bool ParentItemsAreMergeable()
		{
			// An empty group counts as mergeable.
			foreach (ToolWindow window in this.Windows)
			{
				if (window.DockingRules.AllowMerge == false)
				{
					return false;
				}
			}

			return true;
		}
		#endregion


		/// <summary>
		/// The presenter shows the ToolWindow itself as its content, or nothing when no window is
		/// selected.
		/// </summary>
		private void UpdateContentPresenter()
		{
			if (this._contentPresenter != null)
			{
				this._contentPresenter.Content = this.SelectedWindow;
			}
		}


		/// <summary>
		/// Recreates every tab after the block mode changes so each tab has the class
		/// AddCanvasItemForWindow now picks. It writes the _presenter field directly instead of
		/// LayoutRoot, so the setter's tray removal does not run during the rebuild.
		/// </summary>
		private void WireUpWindowTabPanel()
		{
			// Store the current _presenter value.

			var oldRoot = this._presenter;

			// Take the old tabs out of the panel, then detach the presenter while the tabs are
			// recreated.

			foreach (ToolWindow window in this.Windows)
			{
				this.RemoveCanvasItemForWindow(window);
			}

			this._presenter = null;


			// Initialize each window tab for this group's window list.

			foreach (ToolWindow window in this.Windows)
			{
				this.AddCanvasItemForWindow(window);
			}


			// Restore the _presenter to its previous value and put the new tabs in it.

			this._presenter = oldRoot;

			// The new tabs go in at 0, 1, 2 and so on, keeping the order of Windows, which
			// UpdateCanvasOrder relies on.
			int index = 0;
			foreach (ToolWindow window in this.Windows)
			{
				this.InsertCanvasItemForWindow(window, index++);
			}
		}


		/// <summary>
		/// Gets the distance between the edges of this group and its content.
		/// </summary>
		internal Thickness GetContentMargin()
		{
			// Margins come from the presenter's offset and size within the group. For a 200 by 150
			// group whose presenter sits at (4, 24) with size 192 by 122, the result is (4, 24, 4,
			// 4). A template without a presenter gives zero on all sides.
			if (this._contentPresenter != null)
			{
				Point offset = this._contentPresenter.TransformToVisual(this).Transform(new Point(0, 0));

				return new Thickness(
					offset.X,
					offset.Y,
					this.ActualWidth - (offset.X + this._contentPresenter.ActualWidth),
					this.ActualHeight - (offset.Y + this._contentPresenter.ActualHeight));
			}
			else
			{
				return new Thickness(0);
			}
		}


        #region private static void WindowGroup_SelectWindow(ToolWindow element, bool selected)
        /// <summary>
        /// Writes the attached IsSelected flag that GetIsSelected reads.
        /// </summary>
        private static void WindowGroup_SelectWindow(ToolWindow element, bool selected)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(WindowGroup.IsSelectedProperty, selected);
        }
        #endregion

        /// <summary>
        /// Update this <see cref="WindowGroup"/> instance in response to a typical <see cref="WindowGroup.IsCollapsed"/> value change.
        /// </summary>
        #region private static void IsCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        private static void IsCollapsedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Collapsing hides the tabs, since UpdateTabVisibility checks IsCollapsed first, and
            // the split container parent redoes its layout for the new size.
            WindowGroup group = (WindowGroup)d;
            group.UpdateTabVisibility();

            SplitContainer parent = group.Parent as SplitContainer;
            if (parent != null)
            {
                parent.RefreshLayout();
            }

            group.UpdateVisualState();

            // Update the tab visual states so they can make arrows point the proper way if needed.
            foreach (ToolWindow window in group.Windows)
            {
                if (window.Tab != null)
                {
                    window.Tab.SetLocationVisualState();
                }
            }

            // All tab states are updated in the loop above before any window is told its dock
            // situation changed.
            foreach (ToolWindow window in group.Windows)
            {
                window.OnDockSituationChanged(EventArgs.Empty);
            }
        }
        #endregion


		/// <summary>
		/// Called when the group is placed in a container. The location is mapped to a container
		/// location, and all windows are told about the new site and location.
		/// </summary>
		internal void ExtractProperties(DockSite siteToUse, DockLocation location, UnpinnedTray tray)
		{
			this.DockSite = siteToUse;
			// Set block mode and tray after the site. The tray setter runs UpdateLayoutRoot, and
			// that uses the tab types made for the current block mode. Only the document area is
			// a document block.
			this.CurrentBlockMode = location == DockLocation.Document ? BlockMode.DocumentBlock : BlockMode.Normal;
			this.UnpinnedTray = tray;
			// Has to be set before OnDockSiteChanged, which passes _containerLocation to each
			// window.
			this._containerLocation = GetContainerLocation(location);

			// Every window takes this group's site and location.
			this.OnDockSiteChanged();
		}


		/// <summary>
		/// Gives the window location for a container location; Fill and None place no window.
		/// </summary>
		private static ContainerLocation GetContainerLocation(DockLocation location)
		{
			// Maps each dock location to the matching window location; anything not listed falls
			// to None.
			switch (location)
			{
				case DockLocation.Left:
					return ContainerLocation.DockedLeft;
				case DockLocation.Right:
					return ContainerLocation.DockedRight;
				case DockLocation.Top:
					return ContainerLocation.DockedTop;
				case DockLocation.Bottom:
					return ContainerLocation.DockedBottom;
				case DockLocation.Document:
					return ContainerLocation.Document;
				case DockLocation.Floating:
					return ContainerLocation.Floating;
				default:
					return ContainerLocation.None;
			}
		}


		/// <summary>
		/// Passes the current site and location on to every window of the group.
		/// </summary>
		private void OnDockSiteChanged()
		{
			foreach (ToolWindow window in this.Windows)
			{
				this.OnDockSiteChanged(window);
			}
		}


		/// <summary>
		/// Also used for a single new window in LayoutRoot_AddTabForWindow, so a window added later
		/// gets the same site and location as its siblings.
		/// </summary>
		internal void OnDockSiteChanged(ToolWindow window)
		{
			window.OnWindowGroupChanged(this._dockSite, this._containerLocation);
		}


		/// <summary>
		/// Returns the tab's former index in the panel, or -1 when there is no panel or the tab is
		/// not in it, and then refreshes the z-order of the remaining tabs.
		/// </summary>
		private int RemoveCanvasItemForWindow(ToolWindow window)
		{
			if (this._presenter != null)
			{
				int oldIndex = this._presenter.Children.IndexOf(window.Tab);
				this._presenter.Children.Remove(window.Tab);

				this.UpdateCanvasOrder();
				return oldIndex;
			}
			else
			{
				return -1;
			}
		}


		/// <summary>
		/// Updates the WindowsPopup so the list of windows is displaying without any visible portions being cut off.
		/// </summary>
		private void AlignWindowsPopupInVisibleSpace()
		{
			// Shifts the popup's child left by as much as it would overrun the right edge of the
			// host. With a host 800 wide, a popup starting at x 700 and a child 150 wide, 850 >
			// 800 gives a shift of -50. When it fits, a new zero shift replaces any earlier one.
			// Only a MatrixTransform to the root is handled, and its OffsetX is taken as the
			// popup's left edge.
			if (Application.Current != null && Application.Current.Host != null && Application.Current.Host.Content != null)
			{
				var fe = this._windowsPopup.Child as FrameworkElement;
				if (fe != null)
				{
					double hostWidth = Application.Current.Host.Content.ActualWidth;
					double windowWidth = fe.ActualWidth;

					var t = this._windowsPopup.TransformToVisual(null) as MatrixTransform;
					if (t != null)
					{
						var startPoint = t.Matrix.OffsetX;

						var tt = new TranslateTransform();

						if (startPoint + windowWidth > hostWidth)
						{
							tt.X = hostWidth - (startPoint + windowWidth);
						}

						fe.RenderTransform = tt;
					}
				}
			}
		}


        /// <summary>
        /// Updates window tab panel or unpinned area based on whether the window group is pinned.
        /// </summary>
        #region private void UpdateLayoutRoot()
        private void UpdateLayoutRoot()
        {
			// An unpinned group uses the tray's element and counts as collapsed; a pinned group,
			// or an unpinned one without a tray, uses the template tab panel, which is null before
			// a template is applied. LayoutRoot is assigned before _activeUnpinnedTray changes, so
			// the setter still sees the previous tray when it removes the group from it.
			if (!this.IsPinned && this.UnpinnedTray != null)
			{
				this.LayoutRoot = this.UnpinnedTray.GetElement(this);
				this._activeUnpinnedTray = this.UnpinnedTray;
				this.IsCollapsed = true;
			}
			else
			{
				this.LayoutRoot = this._windowTabPanel;
				this._activeUnpinnedTray = null;
				this.IsCollapsed = false;
			}

        }
        #endregion


		#region private void UpdateVisualState()
		/// <summary>
		/// Runs on every IsCollapsed change and once from OnApplyTemplate.
		/// </summary>
		private void UpdateVisualState()
		{
			VisualStateManager.GoToState(this, this.IsCollapsed ? "Collapsed" : "Normal", false);
		} 
		#endregion


		#region private static void OnSelectedWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		/// <summary>
		/// Moves both the attached IsSelected flag and the tab selection from the old window to the
		/// new one; both windows' Tab must be set, since each is read here without a check. The
		/// z-order, content, title and close buttons are then refreshed, the popup host is told its
		/// size may have changed, and the public event is raised last, once the group is already up
		/// to date.
		/// </summary>
		private static void OnSelectedWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowGroup wg = (WindowGroup)d;
			ToolWindow oldWindow = (ToolWindow)e.OldValue;
			ToolWindow newWindow = (ToolWindow)e.NewValue;

			if (oldWindow != null)
			{
				WindowGroup_SelectWindow(oldWindow, false);
				oldWindow.Tab.IsSelected = false;
			}

			if (newWindow != null)
			{
				WindowGroup_SelectWindow(newWindow, true);
				newWindow.Tab.IsSelected = true;
			}

			wg.UpdateCanvasOrder();
			wg.UpdateContentPresenter();
			wg.UpdateTitle();
			wg.UpdateCloseAvailability();

			if (wg.PopupLayoutChanged != null)
			{
				wg.PopupLayoutChanged(wg, EventArgs.Empty);
			}

			wg.OnSelectedWindowChanged(EventArgs.Empty);
        }
		#endregion


		/// <summary>
		/// Raises SelectedWindowChanged through its backing delegate.
		/// </summary>
		private void OnSelectedWindowChanged(EventArgs e)
		{
			if (this._selectedWindowChanged != null)
			{
				this._selectedWindowChanged(this, e);
			}
		}


		#region private void UpdateCanvasOrder()
		/// <summary>
		/// Runs only when the panel holds as many tabs as the group has items, which skips the
		/// states in the middle of adding or removing. The window at index i gets z-index Count -
		/// i, so earlier tabs draw over later ones, and the selected tab gets Count + 1 to lie on
		/// top. With three windows and the second selected: index 0 gets 3, index 2 gets 1 and the
		/// selected tab gets 4.
		/// </summary>
		private void UpdateCanvasOrder()
		{
			if (this._presenter != null && this._presenter.Children.Count == this.Items.Count)
			{
				for (int count = 0; count < this.Windows.Count; count++)
				{
					if (this.Windows[count] != this.SelectedWindow)
					{
						Canvas.SetZIndex(this._presenter.Children[count], this.Windows.Count - count);
					}
				}

				if (this.SelectedWindow != null && this.SelectedWindow.Tab != null)
				{
					Canvas.SetZIndex(this.SelectedWindow.Tab, this.Windows.Count + 1);
				}
			}
		}
		#endregion


        /// <summary>
        /// Updates the visibility of the tabs based on the DockSite's settings.
        /// </summary>
        #region internal void UpdateTabVisibility()
        internal void UpdateTabVisibility()
        {
            // A collapsed group hides its tabs. Without a site, with the site set to Always, or in
            // a document block the tabs are shown; otherwise they appear only once the group holds
            // more than one window, so one tool window shows no tabs and two do.
            if (this.IsCollapsed)
            {
                this.ShowTabs = false;
            }
            else if (this.DockSite == null || this.DockSite.ShowWindowGroupTabs == ShowWindowGroupTabs.Always || _blockMode == BlockMode.DocumentBlock)
            {
                this.ShowTabs = true;
            }
            else
            {
                this.ShowTabs = this.Windows.Count > 1;
            }
        }
        #endregion


		#region public bool IsPinned
		/// <summary>
		/// Gets or sets whether this <see cref="WindowGroup"/> is pinned.
		/// </summary>
		[Category("Common")]
		public bool IsPinned
		{
			// Setting it to a different value runs IsPinnedChanged, which moves the tabs between
			// panel and tray.
			get
			{
				return (bool)this.GetValue(WindowGroup.IsPinnedProperty);
			}
			set
			{
				this.SetValue(WindowGroup.IsPinnedProperty, value);
			}
		}
		#endregion


		#region public bool IsCollapsed
		/// <summary>
		/// Gets whether this <see cref="WindowGroup"/> is currently collapsed as unpinned.
		/// </summary>
		public bool IsCollapsed
		{
			// Written only by UpdateLayoutRoot, so it always follows from IsPinned and whether a
			// tray is present.
			get { return (bool)this.GetValue(WindowGroup.IsCollapsedProperty); }
			private set { this.SetValue(WindowGroup.IsCollapsedProperty, value); }
		}
		#endregion


		#region public bool IsFocusWithin
		/// <summary>
		/// Gets whether the WindowGroup has focus.
		/// </summary>
		public bool IsFocusWithin
		{
			// A plain field rather than a dependency property; the setter updates the visual state
			// only when the value changes.
			get
			{
				return this._isFocusWithin;
			}

			private set
			{
				if (value != this._isFocusWithin)
				{
					this._isFocusWithin = value;
					this.UpdateFocusVisualState();
				}
			}
		}
		#endregion


		#region public ToolWindow SelectedWindow
		/// <summary>
		/// Gets or sets the currently selected window.
		/// </summary>
		public ToolWindow SelectedWindow
		{
			// Setting a different window runs OnSelectedWindowChanged, which also updates tabs,
			// content, title and close buttons.
			get { return (ToolWindow)this.GetValue(WindowGroup.SelectedWindowProperty); }
			set { this.SetValue(WindowGroup.SelectedWindowProperty, value); }
		}
		#endregion


		#region public bool ShowTabs
		/// <summary>
		/// Gets whether the tabs on the window group are displayed.
		/// </summary>
		public bool ShowTabs
		{
			// Set only by UpdateTabVisibility; each change reaches the tab strip through
			// ShowTabsChanged.
			get { return (bool)this.GetValue(WindowGroup.ShowTabsProperty); }
			private set { this.SetValue(WindowGroup.ShowTabsProperty, value); }
		}
		#endregion


		#region public bool ShowTitlebar
		/// <summary>
		/// Gets whether the titlebar for this <see cref="WindowGroup"/> is visible.
		/// </summary>
		public bool ShowTitlebar
		{
			// Each change runs UpdateTitlebarVisualState.
			get { return (bool)this.GetValue(WindowGroup.ShowTitlebarProperty); }
			internal set { this.SetValue(WindowGroup.ShowTitlebarProperty, value); }
		}
		#endregion


		#region public string Title
		/// <summary>
		/// Gets the title of the window group.
		/// </summary>
		public string Title
		{
			// Kept equal to the selected window's title by UpdateTitle, or empty when no window is
			// selected.
			get { return (string)this.GetValue(WindowGroup.TitleProperty); }
			private set { this.SetValue(WindowGroup.TitleProperty, value); }
		}
		#endregion


		#region public Size WorkingSize
		/// <summary>
		/// Gets or sets the size in pixels or the proportion to consume of the parent's total size.
		/// </summary>
		[Category("Common")]
		public Size WorkingSize
		{
			// Each change is copied onto the ProportionalPanel attached working size through
			// WorkingSizeChanged.
			get { return (Size)this.GetValue(WorkingSizeProperty); }
			set { this.SetValue(WorkingSizeProperty, value); }
		}
		#endregion


		#region public WindowCollection Windows
		/// <summary>
		/// Gets a reference to the underlying window collection.
		/// </summary>
		public WindowCollection Windows
		{
			// The same collection for the whole life of the group, created in the constructor.
			get { return this._windows; }
		}
		#endregion


		#region internal Guid Identifier
		/// <summary>
		/// Gets or sets the unique identifier for this WindowGroup.
		/// </summary>
		internal Guid Identifier
		{
			// An identifier that has never been set is replaced with a new Guid on first read, and
			// later reads return that same value.
			get
			{
				if (this._identifier == Guid.Empty)
				{
					this._identifier = Guid.NewGuid();
				}

				return this._identifier;
			}
			set
			{
				this._identifier = value;
			}
		}
		#endregion


		#region private Panel LayoutRoot
		/// <summary>
		/// Gets or sets the panel that hosts the tabs of this WindowGroup.
		/// </summary>
		private Panel LayoutRoot
		{
			// Setting a different panel pulls every tab out of the old panel, removes the group
			// from the tray that held it, then inserts every tab into the new panel in the order
			// of Windows and refreshes the z-order. Setting the same panel again does nothing.
			get { return this._presenter; }
			set
			{
				if (value != this._presenter)
				{
					if (this._presenter != null)
					{
						foreach (ToolWindow window in this.Windows)
						{
							this.RemoveCanvasItemForWindow(window);
						}


                        // _activeUnpinnedTray still names the tray the old panel came from, since
                        // UpdateLayoutRoot changes it only after this setter returns.
                        if (this._activeUnpinnedTray != null)
                        {
                            this._activeUnpinnedTray.RemoveWindow(this);
                        }
					}



					this._presenter = value;




					if (this._presenter != null)
					{
						int startIndex = 0;

						foreach (ToolWindow window in this.Windows)
						{
							this.InsertCanvasItemForWindow(window, startIndex++);
						}

						this.UpdateCanvasOrder();
					}
				}
			}
		}
		#endregion


		#region private bool BlockModeAsBool
		/// <summary>
		/// Gets or sets whether this <see cref="WindowGroup"/> is in a document block.
		/// </summary>
		private bool BlockModeAsBool
		{
			// A change rebuilds every tab and switches the horizontal scroll mode of the tab
			// strip.
			get { return this._blockModeAsBool; }
			set
			{
				if (value != _blockModeAsBool)
				{
					this._blockModeAsBool = value;
					this.WireUpWindowTabPanel();
					this.UpdateScrollBarVisibility();
				}
			}
		}
		#endregion


		/// <summary>
		/// _blockMode is stored before BlockModeAsBool changes, so the tab rebuild it triggers
		/// already creates tabs of the new class. The style visual state and tab visibility follow,
		/// as both depend on the block mode.
		/// </summary>
		private BlockMode CurrentBlockMode
		{
			get { return this._blockMode; }
			set
			{
				if (value != this._blockMode)
				{
					this._blockMode = value;
					this.BlockModeAsBool = value == BlockMode.DocumentBlock;
					this.UpdateWindowStyleVisualState();
					this.UpdateTabVisibility();
				}
			}
		}


		/// <summary>
		/// A new site can change whether tabs are shown and whether the options button is visible,
		/// so both are updated here.
		/// </summary>
		private DockSite DockSite
		{
			get { return this._dockSite; }
			set
			{
				if (value != this._dockSite)
				{
					this._dockSite = value;
					this.UpdateTabVisibility();
					this.UpdateWindowOptionsAvailability();
				}
			}
		}


		/// <summary>
		/// A new tray re-runs UpdateLayoutRoot, which may move the tabs into the tray and collapse
		/// the group.
		/// </summary>
		private UnpinnedTray UnpinnedTray
		{
			get { return this._unpinnedTray; }
			set
			{
				if (value != this._unpinnedTray)
				{
					this._unpinnedTray = value;
					this.UpdateLayoutRoot();
				}
			}
		}


        /// <summary>
        /// The options button appears only when there is a dock site and that site asks for it.
        /// </summary>
        internal void UpdateWindowOptionsAvailability()
        {
            if (this._windowOptionsButton != null)
            {
                if (this._dockSite != null && this._dockSite.ShowWindowOptionsButton)
                    this._windowOptionsButton.Visibility = Visibility.Visible;
                else
                    this._windowOptionsButton.Visibility = Visibility.Collapsed;

            }
        }

		/// <summary>
		/// Sets the group's title from the selected window and, when the group sits in a
		/// SplitContainer inside a FloatingDockWindow, lets that window refresh its own title.
		/// </summary>
		internal void UpdateTitle()
		{
			this.Title = (this.SelectedWindow != null) ? this.SelectedWindow.Title : string.Empty;

            // A group inside a FloatingDockWindow also refreshes that window's title.
            SplitContainer parentContainer = this.Parent as SplitContainer;
            if (parentContainer != null)
            {
                FloatingDockWindow parentWindow = parentContainer.Parent as FloatingDockWindow;
                if (parentWindow != null)
                {
                    parentWindow.UpdateTitle();
                }
            }
		}

		#region private void SetWindowListFromWindowGroup()
		/// <summary>
		/// Builds a fresh WindowInformation array in the order of Windows and preselects the
		/// selected window. The array type matters: SetSelectedWindowFromWindowList casts
		/// ItemsSource back to it.
		/// </summary>
		private void SetWindowListFromWindowGroup()
		{
            var informationList = new WindowInformation[this.Windows.Count];
            for (int count = 0; count < this.Windows.Count; count++)
            {
                informationList[count] = new WindowInformation(this.Windows[count]);
            }

            this._windowListBox.ItemsSource = informationList;
            this._windowListBox.SelectedIndex = this.Windows.IndexOf(this.SelectedWindow);
		}
		#endregion


		#region private void SetSelectedWindowFromWindowList()
		/// <summary>
		/// The list index maps directly into the same array, so the chosen window's tab is opened
		/// and activated. The popup closes even when nothing is highlighted.
		/// </summary>
		private void SetSelectedWindowFromWindowList()
		{
            if (this._windowListBox.SelectedIndex != -1)
            {
                ((WindowInformation[])this._windowListBox.ItemsSource)[this._windowListBox.SelectedIndex].Window.OpenTab(true);
            }

            this._windowsPopup.IsOpen = false;
		}
		#endregion

		#region internal void FadeIn()
		/// <summary>
		/// Animates Opacity from 0 to 1 over 250 ms with a new storyboard on each call, so the
		/// group first drops to fully transparent and then fades in.
		/// </summary>
		internal void FadeIn()
		{
			DoubleAnimation animation = new DoubleAnimation();
			animation.From = 0.0;
			animation.To = 1.0;
			animation.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(250));

			Storyboard.SetTarget(animation, this);
			Storyboard.SetTargetProperty(animation, new System.Windows.PropertyPath(WindowGroup.OpacityProperty));

			Storyboard board = new Storyboard();
			board.Children.Add(animation);
			board.Begin();
		} 
		#endregion






		/// <summary>
		/// Copies WorkingSize onto ProportionalPanel's attached working size; also called directly
		/// from the constructor with empty args.
		/// </summary>
		private static void WorkingSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WindowGroup wg = (WindowGroup)d;
			ProportionalPanel.SetWorkingSize(wg, wg.WorkingSize);
		}


		/// <summary>
		/// Runs on every ShowTitlebar change.
		/// </summary>
		private static void ShowTitlebarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((WindowGroup)d).UpdateTitlebarVisualState();
		}


		/// <summary>
		/// Tells a popup host showing this group that the size it needs may have changed.
		/// </summary>
		internal event EventHandler PopupLayoutChanged;


		#region internal event EventHandler SelectedWindowChanged
		/// <summary>
		/// Notifies anyone listening when the value of SelectedWindow is changed for this WindowGroup.
		/// </summary>
		internal event EventHandler SelectedWindowChanged
		{
			// Accessors forward to _selectedWindowChanged, the delegate that
			// OnSelectedWindowChanged invokes.
			add { this._selectedWindowChanged += value; }
			remove { this._selectedWindowChanged -= value; }
		}
		#endregion
	}
}
