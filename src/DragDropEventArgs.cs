/*
 * Carries the source and destination NodeItem of a drag-and-drop operation; both are set once in
 * the constructor and exposed read-only.
 */
using System;

namespace BelneVel.EscDiagnosis
{
	public class DragDropEventArgs:  EventArgs
	{
		private NodeItem sourceItem;
		private NodeItem destinationItem;

		
		public NodeItem SourceItem {
			get {
				return sourceItem;
			}
		}
			
		public NodeItem DestinationItem {
			get {
				return destinationItem;
			}
		}
			

		public DragDropEventArgs(NodeItem srcItem, NodeItem dstItem)
		{
			sourceItem = srcItem;
			destinationItem = dstItem;
		}
	}
}
