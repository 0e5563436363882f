/*
 * Carries the node item whose properties were just edited to the handlers of PropertyControl's
 * change event.
 */
using System;

namespace BelneVel.EscDiagnosis
{
	public class PropertyChangedEventArgs : EventArgs
	{
		private NodeItem item;

		public NodeItem Item
		{
			get
			{
				return item;
			}
		}

		public PropertyChangedEventArgs(NodeItem item)
		{
			this.item = item;
		}
	}
}
