using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis
{
	/// <summary>
	/// zeigt alle Bedienknoten in einem grafischen Netz an.
	/// </summary>
	public class NodeNavigator : NodeBase
	{
		public enum MoveType
		{
			Right,
			Left,
			Up,
			Down
		};
		private ImageList images;

		public ArrayList LevelSortedNodeList
		{
			get
			{
				return levelSortedNodeList;
			}
			set
			{
				levelSortedNodeList = value;
			}
		}

		private Size itemSize = new Size(0,0);
		private int nodesPerRow = 1;
		private NodeItemList items = new NodeItemList();
		private ArrayList levelSortedNodeList = new ArrayList();
		private System.ComponentModel.Container components = null;
	
		public NodeNavigator()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public override void FocusSelectedItem()
		{
			if (this.SelectedItem != null)
			{
				this.SelectedItem.Focus();
			}
		}

		public override void UpdateLanguage()
		{
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AllowDrop = true;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.nodePanel,
																		  this.nodeLabel});
			this.Name = "NodeNavigator";
			this.SizeChanged += new System.EventHandler(this.NodeNavigator_SizeChanged);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Zeichnet alle Bedienknoten in der Ansicht.
		/// </summary>
		public void DrawNodes()
		{ 
			if (items.Count == 0)
				return;
		
			int picsWidth;

			int xLeft;
			int yPos;

			picsWidth = this.ClientSize.Width;
			
			xLeft = 0;
			yPos = 0;

			// Lays out each level as its own block: items wrap within the level, and every level
			// starts at x 0.
			foreach(NodeItemList itemList in levelSortedNodeList)
			{

				foreach(NodeItem item in itemList)
				{
					// Berechnen der Bild Koordinaten
					// Each cell is a square of Width / nodesPerRow; e.g. width 300 with 3 per row
					// gives 100 wide and 100 + LabelHeight tall. nodesPerRow of zero throws
					// DivideByZeroException.
					int fieldsInX = this.Width / nodesPerRow;
				
					item.Size = new Size(fieldsInX, fieldsInX + item.LabelHeight);
					itemSize = item.Size;

					// Sprite an der berechneten Koordinate einfügen
					item.Location = new Point(xLeft, yPos);

					// Berechnen der Origin für die nächste Sprite
					xLeft += itemSize.Width;

					// Überprüfen, ob Ende der aktuellen Ansicht erreicht ist.
					// Falls ja, dann in nächste Zeile springen
					if ((xLeft+itemSize.Width) > picsWidth)
					{
						xLeft = 0;
						yPos += itemSize.Height;
					}
				}
				// Starts the next level 70 pixels lower, or below the level's last row where that
				// row did not wrap and is taller; after a level that just wrapped this comes on top
				// of the added row height.
				yPos += (xLeft != 0) ? Math.Max(70, itemSize.Height) : 70;
				xLeft = 0;
			}
			// Raised even when nothing moved, so listeners should tolerate repeated calls.
			RaiseNodeSizeChangedEvent();
		}

		/// <summary>
		/// Hängt einen neuen Bedienknoten an die Ansicht an.
		/// </summary>
		public void Add(NodeItem node)
		{
			// Uses the same size rule as DrawNodes so a node has its final size before the first
			// layout.
			int fieldsInX = this.Width / nodesPerRow;

			node.FrameColor = System.Drawing.SystemColors.Control;
			node.Size = new Size(fieldsInX, fieldsInX + node.LabelHeight);
			node.TabIndex = 0;
			node.OnItemClicked +=new NodeItem.ItemClickedHandler(this.OnItemClicked);
			// Arrow keys pressed on any node are routed to this navigator's MoveSelection.
			node.OnNavigationKey += new NodeItem.NodeKeyHandler(HandleKCPDialogKey);

			this.nodePanel.Controls.AddRange(new System.Windows.Forms.Control[] {node});

			// Items keep insertion order; Selection, MoveSelection and the click handler all use
			// indices into this list.
			items.Add (node);
		}

		
		/// <summary>
		/// Stellt den selektierten Bedienknoten neu dar.
		/// </summary>
		public void RefreshSelection()
		{
			int i=0, selectedIndex=-1;
			NodeItem foundItem = null;

			// Copies the configured selection flag onto each item; if several are flagged, the
			// last one found is reported.
			foreach(NodeItem nitem in this.items)
			{
				if(nitem.Configuration.IsSelected)
				{
					foundItem = nitem;
					selectedIndex = i;
				}
				nitem.Selected = nitem.Configuration.IsSelected;
				i++;
			}

			// With no configured selection the first node becomes selected both in its
			// configuration and visually, so a non-empty navigator always has one.
			if( selectedIndex == -1 && items.Count > 0)
			{
				selectedIndex = 0;
				foundItem = items[selectedIndex];
				foundItem.Configuration.IsSelected = true;
				foundItem.Selected = true;
			}
			if(selectedIndex >= 0  && selectedIndex < items.Count)
			{
				RaiseSelectionEvent(new ClickedEventArgs(selectedIndex, items[selectedIndex]));
			}
		}

		public void MoveSelection(MoveType direction)
		{
			if (items.Count == 0)
				return ;

			// Selection is -1 when nothing is selected, so Right then picks index 0.
			int sel = this.Selection;
			
			switch (direction)
			{
				// Right and Left wrap around the whole list, not within a row.
				case MoveType.Right:
					sel++;
					if (sel >= items.Count)
						sel = 0;
					break;
				case MoveType.Left:
					sel--;
					// Left from -1 also reaches this wrap and lands on the last item.
					if (sel < 0)
						sel = items.Count -1;
					break;
				// Down and Up move by one row and stay put at the edge; e.g. with 4 per row and 10
				// items, index 7 cannot go down.
				case MoveType.Down:
					// Test for limits!
					if ((sel+nodesPerRow) < items.Count)
						sel += nodesPerRow;
					break;
				case MoveType.Up:
					// Test for limits!
					if ((sel-nodesPerRow) >= 0)
						sel -= nodesPerRow;
					break;
			}
			// Up or Down with nothing selected can leave sel at -1, which Selection ignores.
			this.Selection = sel;
		}

		public int Selection
		{
			// Liefert den/setzt den Selektierten Bedienknoten
			get
			{
				// Position of the first item whose Selected flag is set, or -1 if none.
				int idx = 0;

				foreach (NodeItem item in items)
				{
					if (item.Selected == true)
						return idx;
					idx++;
				}
				return -1;
			}
			set
			{
				// Out-of-range values are ignored rather than throwing.
				if (value >= 0 && value < items.Count)
					SelectItem(value);
			}
		}		
		
		public NodeItem SelectedItem
		{
			// Liefert den selektierten Bedienknoten.
			get
			{
				foreach (NodeItem item in items)
				{
					if (item.Selected == true)
						return item;
				}
				return null;
			}
		}

		/// <summary>
		/// Liefert den Namen (Text) des selektierten Bedienknotens.
		/// </summary>
		public string SelectedItemName
		{
			get
			{
				foreach (NodeItem item in items)
				{
					if (item.Selected == true)
						return item.NodeItemName;
				}
				return null;
			}
		}
		/// <summary>
		/// setzt die Images für die Bedienknöpfe.
		/// </summary>
		public ImageList Images
		{
			set
			{
				images = value;
			}
			get
			{
				return images;
			}
		}

		/// <summary>
		/// Gibt die Anzahl der Bedienknöpfe zurück.
		/// </summary>
		public int Count
		{
			get
			{
				return items.Count;
			}
		}

		[ DescriptionAttribute("How many nodes needs to be displayed in a row."),
		CategoryAttribute("Design")]
		public int NodesPerRow
		{
			get
			{
				return nodesPerRow;
			}
			set
			{
				nodesPerRow = value;
			}
		}

		public Size ItemSize
		{
			get
			{
				return itemSize;
			}
		}

		/// <summary>
		/// liefert eine Aufstellung aller Bedienknöpfe dieser Ansicht in sortierter Reihenfolge zurück.
		/// </summary>
		public NodeItemList Items
		{
			get
			{
				return items;
			}
			set
			{
				items = value;
			}
		}

		/// <summary>
		/// löscht den vorhandenen Inhalt der Ansicht.
		/// </summary>
		public void Clear()
		{
			// Clears the panel, the flat list and the level lists together so none keeps stale
			// nodes.
			nodePanel.Controls.Clear();
			items.Clear();
			levelSortedNodeList.Clear();
		}

		private void OnItemClicked(object sender, System.EventArgs e)
		{
			int i = 0;
			foreach(NodeItem nitem in this.items)
			{
				// Compares by reference to find the clicked node's index.
				if(sender == nitem)
				{
					SelectItem(i);
					return;
				}
				i++;
			}
		}

		private void NodeNavigator_SizeChanged(object sender, EventArgs e)
		{
			DrawNodes();
		}

		/// <summary>
		/// idx must be a valid index; callers check the range first.
		/// </summary>
		private void SelectItem(int idx)
		{
			foreach (NodeItem item in this.items)
			{
				item.Selected = false;
			}

			// neu auswählen
			items[idx].Selected = true;

			// Fokus setzen!
			items[idx].Focus();
			// Focus is set before the event, so handlers already see the new node focused.
			RaiseSelectionEvent(new ClickedEventArgs(idx, items[idx]));
		}
		
		protected void HandleKCPDialogKey (object sender, KeyEventArgs e)
		{
			switch (e.KeyData)
			{
				case Keys.Right:
					this.MoveSelection(MoveType.Right);
					break;
				case Keys.Left:
					this.MoveSelection(MoveType.Left);
					break;
				case Keys.Up:
					this.MoveSelection(MoveType.Up);
					break;
				case Keys.Down:
					this.MoveSelection(MoveType.Down);
					break;
				default:
					break;
			}
		}
	}
}
