/*
 * Tests NodeNavigator selection movement, the bounds of NodeItemList.Swap, and which drag-and-drop
 * onto a NodeItem raises OnDragDropNodeItem. Items are built straight from NodeConfig objects,
 * which get one child node per signature character, with no host or service involved.
 */
using System.Collections;
using System.Windows.Forms;
using Xunit;

namespace BelneVel.EscDiagnosis.Tests
{
	public class NavigatorTests
	{
		/// <summary>
		/// Subclass that exists only to reach the protected OnDragDrop; it wraps the dragged item
		/// in a DataObject as a Move.
		/// </summary>
		private class DropTarget : NodeItem
		{
			public void Drop(NodeItem source)
			{
				OnDragDrop(new DragEventArgs(new DataObject(source), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
			}
		}

		private static EscConfig.NodeConfig Control(string signature)
		{
			// The signature sets the number of child nodes: "8AA53" gives five, "8A" gives two.
			return new EscConfig.NodeConfig("Robot Control 0", "RC0", signature, new Hashtable(), new int[] {0, 1, 2, 3, 4});
		}

		private static NodeItem Item(EscConfig.NodeConfig config)
		{
			NodeItem item = new NodeItem();
			item.Configuration = config;
			return item;
		}

		[Fact]
		public void MoveSelectionWrapsSidewaysAndStopsAtTheTopAndBottomRows()
		{
			NodeNavigator navigator = new NodeNavigator();
			// With two nodes per row, the five items form the rows 0 1, 2 3 and 4.
			navigator.NodesPerRow = 2;
			foreach (EscConfig.NodeConfig config in Control("8AA53").ChildNodes)
			{
				navigator.Add(Item(config));
			}
			// Nothing is selected at first (-1) and Up leaves it so; Right then selects 0.
			navigator.MoveSelection(NodeNavigator.MoveType.Up);
			Assert.Equal(-1, navigator.Selection);
			navigator.MoveSelection(NodeNavigator.MoveType.Right);
			Assert.Equal(0, navigator.Selection);
			// Left from 0 wraps to the last item, 4, and Right from 4 wraps back to 0.
			navigator.MoveSelection(NodeNavigator.MoveType.Left);
			Assert.Equal(4, navigator.Selection);
			navigator.MoveSelection(NodeNavigator.MoveType.Right);
			Assert.Equal(0, navigator.Selection);
			navigator.MoveSelection(NodeNavigator.MoveType.Up);
			Assert.Equal(0, navigator.Selection);
			// Down moves by one row: 0 to 2 to 4. From 3, Down would reach 5, past the end, so 3
			// stays; Up goes to 1.
			navigator.MoveSelection(NodeNavigator.MoveType.Down);
			navigator.MoveSelection(NodeNavigator.MoveType.Down);
			Assert.Equal(4, navigator.Selection);
			navigator.Selection = 3;
			navigator.MoveSelection(NodeNavigator.MoveType.Down);
			Assert.Equal(3, navigator.Selection);
			navigator.MoveSelection(NodeNavigator.MoveType.Up);
			Assert.Equal(1, navigator.Selection);
		}

		[Fact]
		public void SwapOutOfRangeChangesNothing()
		{
			NodeItemList list = new NodeItemList();
			NodeItem first = new NodeItem();
			NodeItem second = new NodeItem();
			list.Add(first);
			list.Add(second);
			// Either index out of range returns false and leaves the list as it was.
			Assert.False(list.Swap(-1, 1));
			Assert.False(list.Swap(0, 2));
			Assert.Same(first, list[0]);
			Assert.True(list.Swap(0, 1));
			Assert.Same(second, list[0]);
			Assert.Same(first, list[1]);
		}

		[Fact]
		public void DropIsReportedOnlyForAPresentNodeOnAControlNode()
		{
			EscConfig.NodeConfig control = Control("8A");
			DropTarget onControl = new DropTarget();
			onControl.Configuration = control;
			DropTarget onNode = new DropTarget();
			onNode.Configuration = (EscConfig.NodeConfig)control.ChildNodes[1];
			ArrayList drops = new ArrayList();
			DragDropEventArgs last = null;
			NodeItem.DragDropHandler record = delegate (object sender, DragDropEventArgs e) { drops.Add(sender); last = e; };
			onControl.OnDragDropNodeItem += record;
			onNode.OnDragDropNodeItem += record;

			NodeItem present = Item((EscConfig.NodeConfig)control.ChildNodes[0]);
			onControl.Drop(present);
			Assert.Same(present, last.SourceItem);
			Assert.Same(onControl, last.DestinationItem);

			// Three drops that must not be reported: onto a child node, of a control node, and of
			// a node whose NodeType is None.
			onNode.Drop(present);
			onControl.Drop(Item(Control("A")));
			EscConfig.NodeConfig absent = (EscConfig.NodeConfig)Control("8").ChildNodes[0];
			absent.NodeType = EscData.EscNodeType.None;
			onControl.Drop(Item(absent));
			// Only the first drop, a present child onto the control node, reached the handler.
			Assert.Equal(new object[] {onControl}, drops.ToArray());
		}
	}
}
