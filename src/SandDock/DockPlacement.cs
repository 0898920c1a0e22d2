/*
 * Holds a dock side and an integer index together as one mutable value type.
 */
using System;

namespace VALRELIO.Workflow.Designer.SandDock
{
	internal struct DockPlacement
	{
		public int Index;

		/// <summary>
		/// A default instance has Side equal to DockSide.Left, the enum's zero value, and Index 0.
		/// </summary>
		public DockSide Side;
	}
}
