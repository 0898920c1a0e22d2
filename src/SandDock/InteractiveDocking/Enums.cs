using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace VALRELIO.Workflow.Designer.SandDock.InteractiveDocking
{
	/// <summary>
	/// Specifies the docking hint that the user wishes to use when drags are active in the Silverlight application.
	/// </summary>
	public enum DockingHintType
	{
		/// <summary>
		/// Represents the docling hint when the user is docking to the left edge of the window.
		/// </summary>
		LeftWindowEdge,

		/// <summary>
		/// Represents the docling hint when the user is docking to the right edge of the window.
		/// </summary>
		RightWindowEdge,

		/// <summary>
		/// Represents the docling hint when the user is docking to the top edge of the window.
		/// </summary>
		TopWindowEdge,

		/// <summary>
		/// Represents the docling hint when the user is docking to the bottom edge of the window.
		/// </summary>
		BottomWindowEdge,

		/// <summary>
		/// Represents the docling hint when the user is docking to the middle of a window.
		/// </summary>
		WindowMiddle,

		/// <summary>
		/// Represents the docking hint when a ToolWindow is docking to a group that contains ToolWindows.
		/// </summary>
		ToolWindowGroupMiddle,

		/// <summary>
		/// Represents the docking hint when a DocumentWindow is docking to a group that contains DocumentWindows.
		/// </summary>
		DocumentWindowGroupMiddle
	}

	/// <summary>
	/// Specifies the type of docking operation preformed in the Silverlight application.
	/// </summary>
	public enum DockingOperationType
	{
		/// <summary>
		/// Represents no docking operation.
		/// </summary>
		None,

		/// <summary>
		/// Represents a window being docked at the outside of the left edge window.
		/// </summary>
		DockLeftOutside,

		/// <summary>
		/// Represents a window being docked at the inside of the left edge window.
		/// </summary>
		DockLeftInside,

		/// <summary>
		/// Represents a window being docked at the outside of the top edge window.
		/// </summary>
		DockTopOutside,

		/// <summary>
		/// Represents a window being docked at the inside of the top edge window.
		/// </summary>
		DockTopInside,

		/// <summary>
		/// Represents a window being docked at the outside of the right edge window.
		/// </summary>
		DockRightOutside,

		/// <summary>
		/// Represents a window being docked at the inside of the right edge window.
		/// </summary>
		DockRightInside,

		/// <summary>
		/// Represents a window being docked at the outside of the bottom edge window.
		/// </summary>
		DockBottomOutside,

		/// <summary>
		/// Represents a window being docked at the inside of the bottom edge window.
		/// </summary>
		DockBottomInside,

		/// <summary>
		/// Represents a window being split and its window group being docked to the left edge window.
		/// </summary>
		SplitGroupLeft,

		/// <summary>
		/// Represents a window being split and its window group being docked to the top edge window.
		/// </summary>
		SplitGroupTop,

		/// <summary>
		/// Represents a window being split and its window group being docked to the right edge window.
		/// </summary>
		SplitGroupRight,

		/// <summary>
		/// Represents a window being split and its window group being docked to the bottom edge window.
		/// </summary>
		SplitGroupBottom,

		/// <summary>
		/// Represents a window being added to an existing window group.
		/// </summary>
		JoinGroup,

		/// <summary>
		/// Represents a DocumentWindow being tabbed with another DocumentWindow.
		/// </summary>
		TabGeneral
	}

	/// <summary>
	/// Specifies a position preview hint type.
	/// </summary>
	public enum PositionPreviewHintType
	{
		/// <summary>
		/// The position preview rectangle is a solid color.
		/// </summary>
		Solid,

		/// <summary>
		/// The position preview rectangle is a tab shape.
		/// </summary>
		TabBottom
	}

	/// <summary>
	/// Specifies have windows can be dragged in a DockSite.
	/// </summary>
	public enum WindowDragSourceType
	{
		/// <summary>
		/// The user can drag a window by the window tab associated with that window in one of the window groups.
		/// </summary>
		WindowTab,

		/// <summary>
		/// The user can drag a window by the header area on the window group that the window is family to.
		/// </summary>
		WindowGroupTitleBar,

		/// <summary>
		/// The user can drag a window by the header area on the floating window that the window is family to.
		/// </summary>
		FloatingWindowTitleBar
	}

	/// <summary>
	/// Internal setting for the feedback shown while a window is dragged.
	/// </summary>
	internal enum DockingFeedbackMode
	{
		/// <summary>
		/// Zero value, so an unset field of this type means no feedback.
		/// </summary>
		Off,
		Outline,
		Ghost
	}
}
