using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace VALRELIO.Workflow.Designer.SandDock
{
	/// <summary>
	/// Specifies the result of a dialog box.
	/// </summary>
	public enum DialogResult
	{
		/// <summary>
		/// The dialog box return value is Nothing (the dialog box was still running).
		/// </summary>
		None,

		/// <summary>
		/// The dialog box return value is OK (usually sent from a button labeled OK).
		/// </summary>
		OK,

		/// <summary>
		/// The dialog box return value is Cancel (usually sent from a button labeled Cancel).
		/// </summary>
		Cancel
	};

	/// <summary>
	/// Specifies the part of the parent DockSite that a window can be docked to.
	/// </summary>
	public enum DockSide
	{
		/// <summary>
		/// Left of the site.
		/// </summary>
		Left,

		/// <summary>
		/// Right of the site.
		/// </summary>
		Right,

		/// <summary>
		/// Top of the site.
		/// </summary>
		Top,

		/// <summary>
		/// Bottom of the site.
		/// </summary>
		Bottom
	};

	/// <summary>
	/// Defines the edges that can be used to snap a window inside a DockSite.
	/// </summary>
	public enum DockSiteEdge
	{
		/// <summary>
		/// Docking operations on internal edges can occur anywhere inside the DockSite.
		/// </summary>
		Inside,

		/// <summary>
		/// Docking operations on internal edges can only occur outside the boundary of another internal window.
		/// </summary>
		Outside
	};

	/// <summary>
	/// Specifies the state of a ToolWindow.
	/// </summary>
	public enum DockSituation
	{
		/// <summary>
		/// The situation of the ToolWindow is unknown.
		/// </summary>
		None,

		/// <summary>
		/// A ToolWindow is currently docked in a DockSite.
		/// </summary>
		Docked,

		/// <summary>
		/// A DocumentWindow is currently docked in a DocumentContainer.
		/// </summary>
		Document,

		/// <summary>
		/// A ToolWindow is currently floating outside of a DockSite.
		/// </summary>
		Floating
	};

	/// <summary>
	/// Specifies the position of the next window opened in a DocumentContainer.
	/// </summary>
	public enum DocumentContainerWindowOpenPosition
	{
		/// <summary>
		/// Windows will be opened at the first position in the window group. 
		/// </summary>
		First,

		/// <summary>
		/// Windows will be opened at the last position in the window group.
		/// </summary>
		Last
	}

	/// <summary>
	/// Defines an initial position for a window when it is floated.
	/// </summary>
	public enum InitialWindowPosition
	{
		/// <summary>
		/// No initial position.
		/// </summary>
		Manual,

		/// <summary>
		/// Places the initial position of the element in the canvas coordinates of the Silverlight application.
		/// </summary>
		CenterCanvas,

		/// <summary>
		/// Places the initial position of the element in the parent container coordinates of the element.
		/// </summary>
		CenterParent
	}

	/// <summary>
	/// Defines the popups animation type used on a ToolWindow.
	/// </summary>
	public enum PopupAnimationType
	{
		/// <summary>
		/// Animation is disabled.
		/// </summary>
		None,

		/// <summary>
		/// The window slides into view/closed.
		/// </summary>
		Slide,

		/// <summary>
		/// The window unfurls into view/closed.
		/// </summary>
		Scale,

		/// <summary>
		/// The window fades into view/closed.
		/// </summary>
		Fade,

		/// <summary>
		/// The window moves into view/closed in 3D perspective.
		/// </summary>
		Perspective,

		/// <summary>
		/// Combinatation of Slide, Scale and Fade.
		/// </summary>
		Combined
	}

	/// <summary>
	/// Specifies the resize mode in a ToolWindow.
	/// </summary>
	public enum ResizeMode
	{
		/// <summary>
		/// User may not resize the window.
		/// </summary>
		NoResize,

		/// <summary>
		/// User may minimize the window.
		/// </summary>
		CanMinimize,

		/// <summary>
		/// User may resize, minimize and maximize the window.
		/// </summary>
		CanResize
	}

	/// <summary>
	/// Defines when the DocumentContainer group tabs will show.
	/// </summary>
	public enum ShowWindowGroupTabs
	{
		/// <summary>
		/// The DocumentContainer will always show its grouping tabs.
		/// </summary>
		Always = 0,

		/// <summary>
		/// The DocumentContainer will only show its grouping tabs when more than one group exists.
		/// </summary>
		WhenNecessary = 1
	}

	/// <summary>
	/// Defines the close method in a ToolWindow.
	/// </summary>
	public enum WindowCloseMethod
	{
		/// <summary>
		/// The window will be hidden.
		/// </summary>
		Hide,

		/// <summary>
		/// The window will be detached from the parent.
		/// </summary>
		Detach
	}

	/// <summary>
	/// Specifies the way in which a new DocumentWindow should be opened.
	/// </summary>
	public enum WindowOpenMethod
	{
		/// <summary>
		/// Opens the Window in the background.
		/// </summary>
		Background,

		/// <summary>
		/// Opens the Window and makes it selected.
		/// </summary>
		OpenSelect,

		/// <summary>
		/// Opens the Window, selects it and activates it.
		/// </summary>
		OpenSelectActivate
	}

	/// <summary>
	/// Specifies a ToolWindow state.
	/// </summary>
	public enum WindowState
	{
		/// <summary>
		/// The window will be shown in its normal state, either docked, tabbed or floating.
		/// </summary>
		Restored,

		/// <summary>
		/// The window will be minimized and hidden, shown only in the minimized windows collection.
		/// </summary>
		Minimized,

		/// <summary>
		/// The window will fill its entire parent.
		/// </summary>
		Maximized
	}

	/// <summary>
	/// Specifies the ToolWindow style.
	/// </summary>
	public enum WindowStyle
	{
		/// <summary>
		/// User may resize, minimize and maximize the window.
		/// </summary>
		Normal,

		/// <summary>
		/// User may only dock the window.
		/// </summary>
		ToolWindow
	}

	/// <summary>
	/// Member order differs from DockSide (Left, Top, Right, Bottom against Left, Right, Top,
	/// Bottom), and None shifts every value by one. Casting between the two enums by number
	/// therefore does not map sides, and Center and Floating have no DockSide counterpart.
	/// </summary>
	internal enum DockHitArea
	{
		/// <summary>
		/// Zero value, so it is the default of any unset field of this type.
		/// </summary>
		None,
		Left,
		Top,
		Right,
		Bottom,
		Center,
		Floating
	}

	/// <summary>
	/// Where a split container is placed: on a side of its DockSite, in the document area or in a
	/// floating window.
	/// </summary>
	internal enum DockLocation
	{
		/// <summary>
		/// Zero value: the container is in no site.
		/// </summary>
		None,
		Left,
		Right,
		Top,
		Bottom,
		Fill,
		Document,
		Floating
	}

	/// <summary>
	/// Where the group holding a window is placed, as the window records it.
	/// </summary>
	internal enum ContainerLocation
	{
		/// <summary>
		/// Zero value: the window is in no container.
		/// </summary>
		None,
		Document,
		DockedLeft,
		DockedRight,
		DockedTop,
		DockedBottom,
		Floating
	}

	/// <summary>
	/// How a window group shows its windows: as tool windows, or as documents in the document area.
	/// </summary>
	internal enum BlockMode
	{
		Normal,
		DocumentBlock
	}
}
