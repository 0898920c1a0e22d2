/*
 * Lays out a dock site inside a panel. The four unpinned trays claim the outer edges first, and
 * the auto-hide hosts overlay the area just inside them. Each visible docked split container and
 * its splitter bar then cut a strip from what remains, and the site's main content fills the rest.
 * Setting DockSite rebuilds the child list, and AddContainer and RemoveContainer keep the children
 * and the container-to-splitter map in step. Measure and arrange walk the same edge order, and
 * arrange stores the leftover rectangle, which splitter dragging reads at drag start before
 * writing a clamped ContentSize back to the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VALRELIO.Workflow.Designer.Licensing;
using System.Windows.Browser;
namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
	/// <summary>
	/// Docks children edge by edge. Unpinned trays come first, then the visible split containers in
	/// DockedSplitContainers order, and VisualContent gets whatever rectangle is left over.
	/// </summary>
	public class DockSitePanel : Panel
	{
		/// <summary>
		/// Raised after a split container is added or removed.
		/// </summary>
		internal event EventHandler LayoutChanged;

		/// <summary>
		/// Maps each docked container to the splitter bar made for it. Measure, arrange and
		/// dragging index it directly, so every container in DockedSplitContainers must have gone
		/// through AddContainer first or the lookup throws.
		/// </summary>
		Dictionary<DockedSplitContainer, Splitter> splitters = new Dictionary<DockedSplitContainer, Splitter>();

		/// <summary>
		/// Faint overlay text for the bottom-right corner; it is only added to the children when
		/// the license check fails.
		/// </summary>
		TextBlock watermark = new TextBlock();
		
		public DockSitePanel()
		{
			// A z-index of 999 keeps it above siblings with a lower z-index, and it is not
			// hit-testable, so it never takes the mouse.
			Canvas.SetZIndex(watermark, 999);
			watermark.Text = "";
			// An alpha of 30 out of 255 gives a faint black.
			watermark.Foreground = new SolidColorBrush(Color.FromArgb(30, 0, 0, 0));
			watermark.FontSize = 16;
			watermark.HorizontalAlignment = HorizontalAlignment.Right;
			watermark.VerticalAlignment = VerticalAlignment.Bottom;
			watermark.IsHitTestVisible = false;
			watermark.Padding = new Thickness(8);
			// The text stays empty unless the code runs in a browser page whose lower-cased host
			// name contains the given substring.
			if (HtmlPage.IsEnabled && HtmlPage.Document.DocumentUri.Host.ToLower().IndexOf("samplevendor") != -1)
			{
				watermark.Text = "Demo";
			}
		}
		
		DockSite dockSite;
		public DockSite DockSite
		{
			get
			{
				return dockSite;
			}
			internal set
			{
				if (value == dockSite)
					return;

				// Children are rebuilt from scratch on each change. The order of the adds below
				// also sets the default drawing order, so later children draw over earlier ones.
				Children.Clear();

				dockSite = value;

				if (dockSite != null)
				{
					Children.Add(dockSite.GetUnpinnedTray(DockSide.Left));
					Children.Add(dockSite.GetUnpinnedTray(DockSide.Right));
					Children.Add(dockSite.GetUnpinnedTray(DockSide.Top));
					Children.Add(dockSite.GetUnpinnedTray(DockSide.Bottom));
					
					// Each container brings its splitter through AddContainer, which also raises
					// LayoutChanged once per container.
					foreach (DockedSplitContainer splitContainer in dockSite.DockedSplitContainers)
					{
						AddContainer(splitContainer);
					}
					
					if (dockSite.VisualContent != null)
					{
						Children.Add(dockSite.VisualContent);
					}
					
					// Added after the content so the auto-hide popups draw on top of it.
					Children.Add(dockSite.GetAutoHideHost(DockSide.Left));
					Children.Add(dockSite.GetAutoHideHost(DockSide.Right));
					Children.Add(dockSite.GetAutoHideHost(DockSide.Top));
					Children.Add(dockSite.GetAutoHideHost(DockSide.Bottom));
					
					if ( !LicenseValidator.IsLicenseValid )
					{
						Children.Add(watermark);
					}
				}
			}
		}

		/// <summary>
		/// Filled in by ArrangeOverride as the rectangle given to VisualContent; it is zero-sized
		/// before the first arrange and otherwise keeps its last value.
		/// </summary>
		Rect remainingClientBounds;
		public Rect RemainingClientBounds
		{
			get
			{
				return remainingClientBounds;
			}
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if (DockSite != null)
			{
				// clientBounds starts as the whole panel and shrinks as each edge element claims a
				// strip.
				Rect clientBounds = new Rect(0, 0, finalSize.Width, finalSize.Height);

				// FullDocumentArea ignores the docking and covers the whole panel, but only when
				// it is currently a child.
				if (dockSite.FullDocumentArea != null && Children.Contains(dockSite.FullDocumentArea))
				{
					dockSite.FullDocumentArea.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
				}

				watermark.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));

				UnpinnedTray unpinnedTray = dockSite.GetUnpinnedTray(DockSide.Left);
				// The left tray takes the full height at the left edge, then clientBounds moves
				// right by its width. For example, a width of 800 and a tray of 24 leave X at 24
				// and a width of 776.
				unpinnedTray.Arrange(new Rect(clientBounds.Left, clientBounds.Top, unpinnedTray.DesiredSize.Width, clientBounds.Height));
				clientBounds.X += unpinnedTray.DesiredSize.Width;
				clientBounds.Width -= unpinnedTray.DesiredSize.Width;
				PopupWindowHost popupWindowHost = dockSite.GetAutoHideHost(DockSide.Left);
				// The auto-hide host sits just inside the tray but does not shrink clientBounds,
				// so it overlays the docked area instead of pushing it aside.
				popupWindowHost.Arrange(new Rect(clientBounds.Left, clientBounds.Top, popupWindowHost.DesiredSize.Width, clientBounds.Height));

				unpinnedTray = dockSite.GetUnpinnedTray(DockSide.Right);
				// For the right tray only the width shrinks, since the left edge stays put.
				unpinnedTray.Arrange(new Rect(clientBounds.Right - unpinnedTray.DesiredSize.Width, clientBounds.Top, unpinnedTray.DesiredSize.Width, clientBounds.Height));
				clientBounds.Width -= unpinnedTray.DesiredSize.Width;
				popupWindowHost = dockSite.GetAutoHideHost(DockSide.Right);
				popupWindowHost.Arrange(new Rect(clientBounds.Right - popupWindowHost.DesiredSize.Width, clientBounds.Top, popupWindowHost.DesiredSize.Width, clientBounds.Height));

				unpinnedTray = dockSite.GetUnpinnedTray(DockSide.Top);
				// The top and bottom trays span only the width left after the side trays, so the
				// corners belong to the side trays.
				unpinnedTray.Arrange(new Rect(clientBounds.Left, clientBounds.Top, clientBounds.Width, unpinnedTray.DesiredSize.Height));
				clientBounds.Y += unpinnedTray.DesiredSize.Height;
				clientBounds.Height -= unpinnedTray.DesiredSize.Height;
				popupWindowHost = dockSite.GetAutoHideHost(DockSide.Top);
				popupWindowHost.Arrange(new Rect(clientBounds.Left, clientBounds.Top, clientBounds.Width, popupWindowHost.DesiredSize.Height));

				unpinnedTray = dockSite.GetUnpinnedTray(DockSide.Bottom);
				unpinnedTray.Arrange(new Rect(clientBounds.Left, clientBounds.Bottom - unpinnedTray.DesiredSize.Height, clientBounds.Width, unpinnedTray.DesiredSize.Height));
				clientBounds.Height -= unpinnedTray.DesiredSize.Height;
				popupWindowHost = dockSite.GetAutoHideHost(DockSide.Bottom);
				popupWindowHost.Arrange(new Rect(clientBounds.Left, clientBounds.Bottom - popupWindowHost.DesiredSize.Height, clientBounds.Width, popupWindowHost.DesiredSize.Height));

				// Containers are taken in list order, each taking a strip from the current
				// clientBounds, so earlier containers sit further out and later ones nest inside
				// them.
				foreach (DockedSplitContainer splitContainer in dockSite.DockedSplitContainers)
				{
					double size = splitContainer.ContentSize;

					if (SplitContainer.HasVisibleContent(splitContainer))
					{
						switch (splitContainer.Dock)
						{
							case DockSide.Left:
								// The container gets ContentSize as its width at the left edge,
								// with its splitter right after it, and both widths come off
								// clientBounds, floored at 0. For example, X 24, width 776, size
								// 200 and splitter 4 give X 228 and width 572.
								splitContainer.Arrange(new Rect(clientBounds.Left, clientBounds.Top, size, clientBounds.Height));
								splitters[splitContainer].Arrange(new Rect(clientBounds.Left + size, clientBounds.Top, splitters[splitContainer].DesiredSize.Width, clientBounds.Height));
								clientBounds.X += (size + splitters[splitContainer].DesiredSize.Width);
								clientBounds.Width = Math.Max(clientBounds.Width - (size + splitters[splitContainer].DesiredSize.Width), 0);
								break;
								
							case DockSide.Right:
								// The container sits against the right edge with its splitter just
								// to its left, and X stays the same.
								splitContainer.Arrange(new Rect(clientBounds.Right - size, clientBounds.Top, size, clientBounds.Height));
								splitters[splitContainer].Arrange(new Rect(clientBounds.Right - size - splitters[splitContainer].DesiredSize.Width, clientBounds.Top, splitters[splitContainer].DesiredSize.Width, clientBounds.Height));
								clientBounds.Width = Math.Max(clientBounds.Width - (size + splitters[splitContainer].DesiredSize.Width), 0);
								break;
								
							case DockSide.Top:
								splitContainer.Arrange(new Rect(clientBounds.Left, clientBounds.Top, clientBounds.Width, size));
								splitters[splitContainer].Arrange(new Rect(clientBounds.Left, clientBounds.Top + size, clientBounds.Width, splitters[splitContainer].DesiredSize.Height));
								clientBounds.Y += (size + splitters[splitContainer].DesiredSize.Height);
								clientBounds.Height = Math.Max(clientBounds.Height - (size + splitters[splitContainer].DesiredSize.Height), 0);
								break;
								
							case DockSide.Bottom:
								splitContainer.Arrange(new Rect(clientBounds.Left, clientBounds.Bottom - size, clientBounds.Width, size));
								splitters[splitContainer].Arrange(new Rect(clientBounds.Left, clientBounds.Bottom - size - splitters[splitContainer].DesiredSize.Height, clientBounds.Width, splitters[splitContainer].DesiredSize.Height));
								clientBounds.Height = Math.Max(clientBounds.Height - (size + splitters[splitContainer].DesiredSize.Height), 0);
								break;
						}
					}
					else
					{
						// A container with nothing visible is arranged to an empty rectangle,
						// along with its splitter, so it takes no space.
						splitContainer.Arrange(new Rect(0, 0, 0, 0));
						splitters[splitContainer].Arrange(new Rect(0, 0, 0, 0));
					}
				}

				if (dockSite.VisualContent != null)
				{
					dockSite.VisualContent.Arrange(clientBounds);
				}

				// Saved for splitter dragging, which uses it as the growth limit.
				remainingClientBounds = clientBounds;

				return finalSize;
			}
			else
			{
				return base.ArrangeOverride(finalSize);
			}
		}



		/// <summary>
		/// Follows the same edge order as ArrangeOverride, shrinking availableSize as trays and
		/// visible containers claim space. The returned size adds up only the trays, containers and
		/// splitters; the content's desired size is not included.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			if (DockSite != null)
			{
				double size = 0;
				
				Size returnSize = new Size(0, 0);

				if (dockSite.FullDocumentArea != null && Children.Contains(dockSite.FullDocumentArea))
				{
					dockSite.FullDocumentArea.Measure(availableSize);
				}

				watermark.Measure(availableSize);

				UnpinnedTray unpinnedTray = dockSite.GetUnpinnedTray(DockSide.Left);
				unpinnedTray.Measure(availableSize);
				availableSize.Width -= unpinnedTray.DesiredSize.Width;
				returnSize.Width += unpinnedTray.DesiredSize.Width;
				dockSite.GetAutoHideHost(DockSide.Left).Measure(availableSize);

				unpinnedTray = dockSite.GetUnpinnedTray(DockSide.Right);
				unpinnedTray.Measure(availableSize);
				availableSize.Width -= unpinnedTray.DesiredSize.Width;
				returnSize.Width += unpinnedTray.DesiredSize.Width;
				dockSite.GetAutoHideHost(DockSide.Right).Measure(availableSize);

				unpinnedTray = dockSite.GetUnpinnedTray(DockSide.Top);
				unpinnedTray.Measure(availableSize);
				availableSize.Height -= unpinnedTray.DesiredSize.Height;
				returnSize.Height += unpinnedTray.DesiredSize.Height;
				dockSite.GetAutoHideHost(DockSide.Top).Measure(availableSize);

				unpinnedTray = dockSite.GetUnpinnedTray(DockSide.Bottom);
				unpinnedTray.Measure(availableSize);
				availableSize.Height -= unpinnedTray.DesiredSize.Height;
				returnSize.Height += unpinnedTray.DesiredSize.Height;
				dockSite.GetAutoHideHost(DockSide.Bottom).Measure(availableSize);

				foreach (DockedSplitContainer splitContainer in dockSite.DockedSplitContainers)
				{
					size = splitContainer.ContentSize;

					// Measured with infinite space so the splitter reports its natural size, at
					// least 4 by 4 from its minimums, which the strip math below adds to
					// ContentSize.
					splitters[splitContainer].Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

					if (SplitContainer.HasVisibleContent(splitContainer))
					{
						switch (splitContainer.Dock)
						{
							case DockSide.Left:
							case DockSide.Right:
								// Left and Right are handled alike here, since only the amount of
								// space taken matters, not the side it comes from.
								splitContainer.Measure(new Size(size, availableSize.Height));
								availableSize.Width = Math.Max(availableSize.Width - size - splitters[splitContainer].DesiredSize.Width, 0);
								returnSize.Width += (size + splitters[splitContainer].DesiredSize.Width);
								break;
								
							// This branch covers Top and Bottom.
							default:
								splitContainer.Measure(new Size(availableSize.Width, size));
								availableSize.Height = Math.Max(availableSize.Height - size - splitters[splitContainer].DesiredSize.Height, 0);
								returnSize.Height += (size + splitters[splitContainer].DesiredSize.Height);
								break;
						}
					}
				}

				if (dockSite.VisualContent != null)
				{
					// The content is measured against whatever space is left.
					dockSite.VisualContent.Measure(availableSize);
				}

				return returnSize;
			}
			else
			{
				// Without a dock site the panel asks for all of availableSize.
				return availableSize;
			}
		}

		/// <summary>
		/// Adds the container and then its new splitter, so the splitter draws above the container,
		/// then notifies listeners.
		/// </summary>
		internal void AddContainer(DockedSplitContainer splitContainer)
		{
			Children.Add(splitContainer);
			Children.Add(GetSplitter(splitContainer));

			RaiseLayoutChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Creates a new splitter on each call and records it in the map under the container; Tag
		/// also points back to the container.
		/// </summary>
		Splitter GetSplitter(DockedSplitContainer splitContainer)
		{
			Splitter splitter = new Splitter();
			splitter.MinWidth = 4;
			splitter.MinHeight = 4;
			splitter.Tag = splitContainer;
			
			splitters[splitContainer] = splitter;

			// UpdateCursor reads the map entry, so it must come after the entry is stored.
			UpdateCursor(splitContainer);

			splitter.DragStarted += new DragStartedEventHandler(splitter_DragStarted);
			splitter.DragDelta += new DragDeltaEventHandler(splitter_DragDelta);
			splitter.DragCompleted += new DragCompletedEventHandler(splitter_DragCompleted);
			
			return splitter;
		}

		/// <summary>
		/// Side docks get a left-right resize cursor, and top and bottom docks get an up-down one;
		/// call this again after a container's Dock changes.
		/// </summary>
		internal void UpdateCursor(DockedSplitContainer splitContainer)
		{
			if (splitContainer.Dock == DockSide.Left || splitContainer.Dock == DockSide.Right)
			{
				splitters[splitContainer].Cursor = Cursors.SizeWE;
			}
			else
			{
				splitters[splitContainer].Cursor = Cursors.SizeNS;
			}
		}

		/// <summary>
		/// Holds what a splitter drag needs: the container, its ContentSize at the start, the
		/// leftover area at the start, and the running sum of the drag changes.
		/// </summary>
		class SplitDragState
		{
			public Size originalSize;
			public double startSize;
			public DockedSplitContainer container;
			public double delta;

			public SplitDragState(DockedSplitContainer splitContainer)
			{
				this.container = splitContainer;
				startSize = splitContainer.ContentSize;
			}
		}

		SplitDragState dragInfo;
		void splitter_DragStarted(object sender, DragStartedEventArgs e)
		{
			Splitter splitter = (Splitter)sender;

			// If the sender matches no current container, dragInfo stays null and DragDelta does
			// nothing.
			dragInfo = null;

			foreach (DockedSplitContainer splitContainer in DockSite.DockedSplitContainers)
			{
				if (splitters[splitContainer] == splitter)
				{
					dragInfo = new SplitDragState(splitContainer);
					
					// The leftover area at drag start caps how far the container may grow during
					// this drag.
					dragInfo.originalSize = new Size(RemainingClientBounds.Width, RemainingClientBounds.Height);
				}
			}
		}
		
		void splitter_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			dragInfo = null;
		}

		void splitter_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if (dragInfo != null)
			{
				bool horizontal = (dragInfo.container.Dock == DockSide.Left || dragInfo.container.Dock == DockSide.Right);
				
				// Only the change along the container's axis counts, and it is summed so each step
				// is measured from the drag start.
				dragInfo.delta += (horizontal ? e.HorizontalChange : e.VerticalChange);
				var newResizeSize = dragInfo.delta;

				switch (dragInfo.container.Dock) {
					// For Left and Top a positive sum grows the container. The sum is clamped
					// between 10 - startSize, so the size never drops below 10, and the leftover
					// extent. For example, with startSize 200 and leftover 500, a sum of 40 gives
					// 240, and -250 clamps to -190, giving 10.
					case DockSide.Left:
						newResizeSize = Math.Min(Math.Max(newResizeSize, (10 - dragInfo.startSize)), dragInfo.originalSize.Width);
						break;
					case DockSide.Right:
						// For Right and Bottom, dragging toward the edge shrinks the container, so
						// the sum is clamped and negated. For example, with startSize 200, a sum
						// of -30 becomes +30 and a size of 230, and 250 clamps to 190, becomes
						// -190 and gives 10.
						newResizeSize = -Math.Max(Math.Min(newResizeSize, (dragInfo.startSize - 10)), -dragInfo.originalSize.Width);
						break;
					case DockSide.Top:
						newResizeSize = Math.Min(Math.Max(newResizeSize, (10 - dragInfo.startSize)), dragInfo.originalSize.Height);
						break;
					case DockSide.Bottom:
						newResizeSize = -Math.Max(Math.Min(newResizeSize, (dragInfo.startSize - 10)), -dragInfo.originalSize.Height);
						break;
				}
				
				newResizeSize = dragInfo.startSize + newResizeSize;

				// A size above MaxWidth or MaxHeight is dropped rather than capped, so the
				// container keeps its last accepted size.
				if (dragInfo.container.Dock == DockSide.Left || dragInfo.container.Dock == DockSide.Right)
				{
					if (dragInfo.container.MaxWidth >= newResizeSize)
						dragInfo.container.ContentSize = newResizeSize;
				}
				else if (dragInfo.container.Dock == DockSide.Top || dragInfo.container.Dock == DockSide.Bottom)
				{
					if (dragInfo.container.MaxHeight >= newResizeSize)
						dragInfo.container.ContentSize = newResizeSize;
				}
				else
					dragInfo.container.ContentSize = newResizeSize;
			}
		}
		
		/// <summary>
		/// Invokes LayoutChanged only if it has subscribers.
		/// </summary>
		internal void RaiseLayoutChanged(EventArgs e)
		{
			if (LayoutChanged != null)
			{
				LayoutChanged(this, e);
			}
		}
		
		/// <summary>
		/// Removes the splitter and its map entry before the container; LayoutChanged is raised
		/// before the container leaves Children.
		/// </summary>
		internal void RemoveContainer(DockedSplitContainer splitContainer)
		{
			Children.Remove(splitters[splitContainer]);
			splitters.Remove(splitContainer);
			RaiseLayoutChanged(EventArgs.Empty);

			Children.Remove(splitContainer);
		}
		
	}
}
