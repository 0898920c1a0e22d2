using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using VALRELIO.Workflow.Designer.SandDock;
using VALRELIO.Workflow.Designer.SandDock.InteractiveDocking;
using VALRELIO.Workflow.Designer.SandDock.Primitives;

namespace VALRELIO.Workflow.Designer.SandDock.Primitives
{
	/// <summary>
	/// Represents a Silverlight split bar. This class inherits from Control.
	/// </summary>
	public class Splitter : Control
	{
		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the Splitter class.
		/// </summary>
		public Splitter()
		{
			this.DefaultStyleKey = typeof(Splitter);
			// Losing mouse capture cancels any drag in progress, so DragCompleted is raised with
			// canceled set to true.
			this.LostMouseCapture += OnLostMouseCapture;
		}

		#endregion Constructors

		#region Fields (7)

		/// <summary>
		/// Identifies the IsDragging dependency property.
		/// </summary>
		public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging", typeof(bool), typeof(Splitter), new PropertyMetadata(OnDependencyPropertyChanged));

		/// <summary>
		/// StartPoint is the press position and LastPoint the last position reported by a move.
		/// Both are in the coordinates of the drag space.
		/// </summary>
		internal Point LastPoint;

		internal Point StartPoint;

		private UIElement _dragTarget;

		private DragDeltaEventHandler _dragDelta;

		private DragStartedEventHandler _dragStarted;

		private bool _isMouseOver;

		private EventHandler _beforeDrag;

		/// <summary>
		/// MinValue makes sure the first press always starts a drag instead of counting as a double
		/// click.
		/// </summary>
		private DateTime _lastClick = DateTime.MinValue;

		private DragCompletedEventHandler _dragCompleted;

		private EventHandler _doubleClick;

		#endregion Fields

		#region Public Events (3)

		/// <summary>
		/// Occurs when the user has stopped dragging the Splitter control.
		/// </summary>
		public event DragCompletedEventHandler DragCompleted
		{
			// Lock-free add: the combined delegate is stored only if the field still holds the
			// value it was built from, otherwise the loop retries. All the event accessors below
			// follow this pattern.
			add
			{
				DragCompletedEventHandler handler;
				DragCompletedEventHandler eventHandler = this._dragCompleted;
				
				do
				{
					handler = eventHandler;
					DragCompletedEventHandler combined = (DragCompletedEventHandler)Delegate.Combine(handler, value);
					eventHandler = Interlocked.CompareExchange<DragCompletedEventHandler>(ref this._dragCompleted, combined, handler);
				} while (eventHandler != handler);
			}
			remove
			{
				DragCompletedEventHandler handler;
				DragCompletedEventHandler eventHandler = this._dragCompleted;
				
				do
				{
					handler = eventHandler;
					DragCompletedEventHandler remaining = (DragCompletedEventHandler)Delegate.Remove(handler, value);
					eventHandler = Interlocked.CompareExchange<DragCompletedEventHandler>(ref this._dragCompleted, remaining, handler);
				} while (eventHandler != handler);
			}
		}

		/// <summary>
		/// Occurs one or more times as the user drags the Splitter control as it is dragged.
		/// </summary>
		public event DragDeltaEventHandler DragDelta
		{
			add
			{
				DragDeltaEventHandler handler;
				DragDeltaEventHandler eventHandler = this._dragDelta;
				do
				{
					handler = eventHandler;
					DragDeltaEventHandler combined = (DragDeltaEventHandler)Delegate.Combine(handler, value);
					eventHandler = Interlocked.CompareExchange<DragDeltaEventHandler>(ref this._dragDelta, combined, handler);
				} while (eventHandler != handler);
			}
			remove
			{
				DragDeltaEventHandler handler;
				DragDeltaEventHandler eventHandler = this._dragDelta;
				
				do
				{
					handler = eventHandler;
					DragDeltaEventHandler remaining = (DragDeltaEventHandler)Delegate.Remove(handler, value);
					eventHandler = Interlocked.CompareExchange<DragDeltaEventHandler>(ref this._dragDelta, remaining, handler);
				} while (eventHandler != handler);
			}
		}

		/// <summary>
		/// Occurs when the user starts dragging the Splitter.
		/// </summary>
		public event DragStartedEventHandler DragStarted
		{
			add
			{
				DragStartedEventHandler handler;
				DragStartedEventHandler eventHandler = this._dragStarted;
				
				do
				{
					handler = eventHandler;
					DragStartedEventHandler combined = (DragStartedEventHandler)Delegate.Combine(handler, value);
					eventHandler = Interlocked.CompareExchange<DragStartedEventHandler>(ref this._dragStarted, combined, handler);
				} while (eventHandler != handler);
			}
			remove
			{
				DragStartedEventHandler handler;
				DragStartedEventHandler eventHandler = this._dragStarted;
				
				do
				{
					handler = eventHandler;
					DragStartedEventHandler remaining = (DragStartedEventHandler)Delegate.Remove(handler, value);
					eventHandler = Interlocked.CompareExchange<DragStartedEventHandler>(ref this._dragStarted, remaining, handler);
				} while (eventHandler != handler);
			}
		}

		/// <summary>
		/// Raised by a press that comes within 500 ms of the last drag start, unless a ToolWindow's
		/// BeforeDoubleClick marks the args handled.
		/// </summary>
		internal event EventHandler DoubleClick
		{
			add
			{
				EventHandler handler;
				EventHandler eventHandler = this._doubleClick;
				
				do
				{
					handler = eventHandler;
					EventHandler combined = (EventHandler)Delegate.Combine(handler, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this._doubleClick, combined, handler);
				} while (eventHandler != handler);
			}
			remove
			{
				EventHandler handler;
				EventHandler eventHandler = this._doubleClick;
				
				do
				{
					handler = eventHandler;
					EventHandler remaining = (EventHandler)Delegate.Remove(handler, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this._doubleClick, remaining, handler);
				} while (eventHandler != handler);
			}
		}

		/// <summary>
		/// Raised before mouse capture is taken and before IsDragging is set.
		/// </summary>
		internal event EventHandler BeforeDrag
		{
			add
			{
				EventHandler handler;
				EventHandler eventHandler = this._beforeDrag;

				do
				{
					handler = eventHandler;

					EventHandler combined = (EventHandler)Delegate.Combine(handler, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this._beforeDrag, combined, handler);
				} while (eventHandler != handler);
			}
			remove
			{
				EventHandler handler;
				EventHandler eventHandler = this._beforeDrag;

				do
				{
					handler = eventHandler;

					EventHandler remaining = (EventHandler)Delegate.Remove(handler, value);
					eventHandler = Interlocked.CompareExchange<EventHandler>(ref this._beforeDrag, remaining, handler);
				} while (eventHandler != handler);
			}
		}

		#endregion Public Events

		#region Public Properties (1)

		/// <summary>
		/// Gets or sets a value indicating whether the splitter
		/// has initiated dragging.
		/// </summary>
		public bool IsDragging
		{
			get { return (bool)GetValue(IsDraggingProperty); }
			internal set { SetValue(IsDraggingProperty, value); }
		}

		#endregion Public Properties

		#region Properties (2)

		/// <summary>
		/// The element whose coordinates are used for drag positions. When null, the logical parent
		/// is used.
		/// </summary>
		internal UIElement CoordinateSpace
		{
			get { return this._dragTarget; }
			set { this._dragTarget = value; }
		}

		/// <summary>
		/// Only updated while the control is enabled, so disabling it during a hover leaves the
		/// last value in place.
		/// </summary>
		internal Boolean IsHovered
		{
			get
			{
				return this._isMouseOver;
			}
			set
			{
				this._isMouseOver = value;
			}
		}

		#endregion Properties

		#region Public Methods (3)

		/// <summary>
		/// Attempts to cancel the current drag operation.
		/// </summary>
		public void CancelDrag()
		{
			// IsDragging is cleared before DragCompleted is raised, so handlers see false and a
			// reentrant call does nothing. Mouse capture is not released here.
			if (this.IsDragging)
			{
				this.IsDragging = false;
				OnDragCompleted(true);
			}
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
		}

		/// <summary>
		/// Raises the BeforeDrag event.
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		protected virtual void OnBeforeDrag(EventArgs e)
		{
			 var handler = this._beforeDrag;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Raises the DoubleClick event.
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		protected virtual void OnDoubleClick(EventArgs e)
		{
			var handler = this._doubleClick;

			if (handler != null)
			{
				handler(this, e);
			}
		}

		#endregion Public Methods

		#region Events (3)

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseEnter"/>
		/// event occurs.
		/// </summary>
		/// <param name="e">
		/// The data for the event.
		/// </param>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);

			if (this.IsEnabled)
			{
				this.IsHovered = true;
			}
		}

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseLeave"/>
		/// event occurs.
		/// </summary>
		/// <param name="e">
		/// The data for the event.
		/// </param>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			if (this.IsEnabled)
			{
				this.IsHovered = false;
			}
		}

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonDown"/>
		/// event occurs.
		/// </summary>
		/// <param name="e">
		/// The data for the event.
		/// </param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			// Presses that are already handled, that come during a drag, or that happen while the
			// control is disabled are ignored.
			if (e.Handled || this.IsDragging || !this.IsEnabled)
			{
			    return;
			}

			// _lastClick is set only when a drag starts, so the 500 ms window is measured from the
			// last drag start. Example: drag starts at t=0 and the next press comes at t=300 ms,
			// so it is a double click; a press at t=600 ms starts a new drag.
			if (DateTime.Now > this._lastClick.AddMilliseconds(500))
			{
				// Initialise dragging mode
				e.Handled = true;
				OnBeforeDrag(e);
				// Capture is taken first so that moves outside the bar still arrive. LastPoint
				// starts equal to StartPoint, so the first delta is measured from the press point.
				this.CaptureMouse();
				this.IsDragging = true;
				this.LastPoint = this.StartPoint = e.GetPosition(this.GetDragSpace());
				var dragStarted = false;
				try
				{
					var handler = this._dragStarted;
					
					if (handler != null)
					{
						handler(this, new DragStartedEventArgs(this.StartPoint.X, this.StartPoint.Y));
					}

					dragStarted = true;
				}
				finally
				{
					// If a DragStarted handler throws, the drag is canceled with
					// DragCompleted(canceled: true) and the exception keeps propagating.
					// _lastClick is then left unchanged.
					if (!dragStarted)
					{
						this.CancelDrag();
					}
				}

				_lastClick = DateTime.Now;
			}
			else
			{
				// For a multicast delegate, Target is the target of the last handler added. The
				// owning ToolWindow receives the args first and can set Handled to suppress
				// DoubleClick.
				if(this._dragDelta != null && this._dragDelta.Target != null && this._dragDelta.Target is FloatingDockWindow)
				{
					var tw = (this._dragDelta.Target as FloatingDockWindow).ToolWindow;
					if (tw != null && tw.BeforeDoubleClick != null) tw.BeforeDoubleClick(tw, e);
				}

				if (!e.Handled) OnDoubleClick(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseLeftButtonUp"/> event occurs.
		/// </summary>
		/// <param name="e">The data for the event.</param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);

			// A release with no drag in progress, for example after a cancel, does nothing.
			if (e.Handled || !this.IsDragging || !this.IsEnabled)
			{
                return;
			}

			e.Handled = true;
			// IsDragging is cleared before capture is released. The LostMouseCapture that follows
			// then finds no drag to cancel, so only one DragCompleted, with canceled set to false,
			// is raised.
			this.IsDragging = false;
			this.ReleaseMouseCapture();
			OnDragCompleted(false);
		}

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseMove"/> event occurs.
		/// </summary>
		/// <param name="e">The data for the event.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (!this.IsDragging)
			{
			    return;
			}

			// Move the splitter
			var position = e.GetPosition(this.GetDragSpace());
			
			// An unchanged position is skipped, so DragDelta never reports a zero change.
			if (position == this.LastPoint)
			{
			    return;
			}

			var dragDelta = this._dragDelta;
			
			if (dragDelta != null)
			{
				// The change is measured from the previous move, not from the start. Example:
				// moves from 10 to 14 and then to 20 report 4 and then 6.
				dragDelta(this, new DragDeltaEventArgs(position.X - this.LastPoint.X, position.Y - this.LastPoint.Y));
			}

			this.LastPoint = position;
		}

		private UIElement GetDragSpace()
		{
			if (this.CoordinateSpace != null)
			{
				return this.CoordinateSpace;
			}

			// The cast throws when the logical parent is not a UIElement.
			return (UIElement)this.Parent;
		}

		private void OnDependencyPropertyChanged()
		{
		}

		private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as Splitter).OnDependencyPropertyChanged();
		}

		private void OnDragCompleted(bool canceled)
		{
			var dragCompleted = this._dragCompleted;
			
			if (dragCompleted != null)
			{
				// The total is measured from the press point. In the example above, a drag that
				// began at 10 and ended at 20 reports 10.
				var args = new DragCompletedEventArgs(this.LastPoint.X - this.StartPoint.X, this.LastPoint.Y - this.StartPoint.Y, canceled);
				dragCompleted(this, args);
			}
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			this.CancelDrag();
		}
		
		#endregion Events
	}
}
