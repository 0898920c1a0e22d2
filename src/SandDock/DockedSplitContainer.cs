using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

using VALRELIO.Workflow.Designer.SandDock.Primitives;

namespace VALRELIO.Workflow.Designer.SandDock
{
	/// <summary>
	/// Represents a dockable site Splitter.
	/// </summary>
	public class DockedSplitContainer : SplitContainer
	{
		#region Fields (2)

		/// <summary>
		/// Identifies the ContentSize dependency property.
		/// </summary>
		public static readonly DependencyProperty ContentSizeProperty = DependencyProperty.Register("ContentSize", typeof(double), typeof(DockedSplitContainer), new PropertyMetadata(200.0, OnDependencyPropertyChanged));

		/// <summary>
		/// Identifies the Dock dependency property.
		/// </summary>
		public static readonly DependencyProperty DockProperty = DependencyProperty.Register("Dock", typeof(DockSide), typeof(DockedSplitContainer), new PropertyMetadata(DockSide.Right, OnDockPropertyChanged));

		#endregion Fields

		#region Public Properties (2)

		/// <summary>
		/// Gets or sets the desired pixel size of the DockedSplitContainer's associated content.
		/// </summary>
		[Category("Common")]
		public double ContentSize
		{
			get { return (double)GetValue(ContentSizeProperty); }
			set { SetValue(ContentSizeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the side of the parent dock site that the DockedSplitcontainer is docked to.
		/// </summary>
		[Category("Common")]
		public DockSide Dock
		{
			get { return (DockSide)GetValue(DockProperty); }
			set { SetValue(DockProperty, value); }
		}

		#endregion Public Properties

		#region Public Methods (1)

		/// <summary>
		/// Returns a String that represents the current DockedSplitContainer.
		/// </summary>
		public override string ToString()
		{
			// For the default Dock this appends " {Dock = Right}" to the base type's string.
			return base.ToString() + " {Dock = " + this.Dock + "}";
		}

		#endregion Public Methods

		#region Event Handlers (2)

		/// <summary>
		/// Runs for ContentSize changes. The logical parent DockSite and the visual parent
		/// DockSitePanel are each asked to re-measure; either one may be absent, and then its step
		/// is skipped.
		/// </summary>
		private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var splitContainer = (DockedSplitContainer)d;

			var dockSite = splitContainer.Parent as DockSite;
			if (dockSite != null) dockSite.InvalidateMeasure(splitContainer);

			var panel = VisualTreeHelper.GetParent(splitContainer) as DockSitePanel;
			if (panel != null) panel.InvalidateMeasure();
		}

		/// <summary>
		/// Runs for Dock changes. The site is asked to re-measure only when it already lists this
		/// container among its children.
		/// </summary>
		private static void OnDockPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var splitContainer = (DockedSplitContainer)d;

			var dockSite = splitContainer.Parent as DockSite;
			if (dockSite != null && dockSite.DockedSplitContainers.Contains(splitContainer))
			{
				dockSite.InvalidateMeasure(splitContainer);
			}

			var panel = VisualTreeHelper.GetParent(splitContainer) as DockSitePanel;
			if (panel != null)
			{
				// The panel's cursor for this container is refreshed on every Dock change, before
				// the panel re-measures.
				panel.UpdateCursor(splitContainer);
				panel.InvalidateMeasure();
			}
		}

		#endregion Event Handlers
	}
}
