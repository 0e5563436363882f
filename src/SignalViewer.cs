/*
 * Shows diagnostic signals as a grid of small coloured panels: one row per node with 32 bit
 * columns, plus a block on the right with eight bits for each error-protocol byte. Whenever the
 * node count changes, SetData disposes the previous panels and labels and rebuilds them through
 * DrawPanels. It then colours every panel from the current data, lime for true and crimson for
 * false. Rows are ordered by node level and then by node index, with a small gap between levels.
 * Hovering an error panel shows its signal name in label1.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis
{
	public class SignalViewer : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Flag stored for callers; nothing in this control reads it.
		/// </summary>
		public bool WasHidenOnError
		{
			get
			{
				return wasHidenOnError;
			}
			set
			{
				wasHidenOnError = value;
			}
		}

		const BorderStyle panelBorder = BorderStyle.Fixed3D;

		/// <summary>
		/// Pixel layout of the node grid: labels start at x 8, panels at x 64, with 10 px between
		/// bit columns and 9 px between rows; the values suffixed 2 place the error-protocol block
		/// at x 410 and 460.
		/// </summary>
		const int xStartLabel = 8;
		const int yStartLabel = 55;

		const int xStartPanel = 64;
		const int yStartPanel = 57; 

		const int yStartLabel2 = 0;

		const int yIncrementLabel = 9;
	
		const int xIncrementPanel = 10;
		const int yIncrementPanel = 9;

		const int xStartLabel2 = 410;
		const int xStartPanel2 = 460;
	
		const int xIncrementPanel2 = 10;

		bool wasHidenOnError;

		/// <summary>
		/// Indexed [bit, node index] and [bit, error byte]; entries stay null until DrawPanels
		/// creates them.
		/// </summary>
		Panel[,] panelTable;
		Panel[,] panelTable2;

		/// <summary>
		/// Rotated column headings: 32 for the node bits and 8 for the error bits.
		/// </summary>
		LabelEx[]  labelTable;
		LabelEx[]  labelTable2;
		
		/// <summary>
		/// Row captions, one per node index and one per error byte.
		/// </summary>
		Label[] nodeTable;
		Label[] errTable;

		/// <summary>
		/// Target of the hover text for the error panels; it is re-added with a new font on every
		/// rebuild.
		/// </summary>
		private System.Windows.Forms.Label label1;

		private System.ComponentModel.IContainer components;
		
		private int tabIndex;
		/// <summary>
		/// Number of nodes the current controls were built for; 0 means nothing has been drawn yet.
		/// </summary>
		private int nodeCount;

		public SignalViewer()
		{
			InitializeComponent();

			// no of Bits in CIUX Prot.
			panelTable = new Panel[8*4, EscData.NUM_OF_DIAGNODES];
			// Fixed sizes: node indices must stay below NUM_OF_DIAGNODES and error bytes below
			// NUM_OF_ERRORBYTES, or the later table lookups go out of range.
			panelTable2 = new Panel[8, EscData.NUM_OF_ERRORBYTES];

			labelTable = new LabelEx[32];
			labelTable2 = new LabelEx[8];

			nodeTable = new Label[EscData.NUM_OF_DIAGNODES];
			errTable = new Label[EscData.NUM_OF_ERRORBYTES];
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// SignalViewer
			// 
			this.Name = "SignalViewer";
			this.Size = new System.Drawing.Size(608, 472);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Indices outside 0..31 are ignored, so a bit position that fits no column leaves every
		/// heading unchanged; it is only called after DrawPanels has filled labelTable.
		/// </summary>
		public void SetLabel(int idx, string info)
		{
			if (idx < 0 || idx >= this.labelTable.GetLength(0))
			{
				return;
			} // if

			this.labelTable[idx].Info = info;
		} // SetLabel
		
		/// <summary>
		/// Lime for true, crimson for false; a null panel is left alone.
		/// </summary>
		private void SetPanel(Panel panel, bool val)
		{
			// check for null to verify that CIOP signals are avaible
			if (panel != null)
			{
				if (val == true)
				{
					panel.BackColor = Color.Lime;
				}
				else
				{
					panel.BackColor = Color.Crimson;
				}
			}
		} // SetPanel

		/// <summary>
		/// Same colouring, taken from the descriptor's Value.
		/// </summary>
		private void SetPanel(Panel panel, EscData.BitDescriptor bit)
		{
			// check for null to verify that CIOP signals are avaible
			if (panel != null)
			{
				if (bit.Value == true)
				{
					panel.BackColor = Color.Lime;
				}
				else
				{
					panel.BackColor = Color.Crimson;
				}
			}
		} // SetPanel

		/// <summary>
		/// Removes a control that a rebuild replaces, with its window handle and the font it was
		/// given; like Controls.Remove, a null or already removed entry is skipped.
		/// </summary>
		private void DisposeControl(Control control)
		{
			if (control != null && !control.IsDisposed)
			{
				// Only a font that is not the viewer's own Font object is disposed, so the shared
				// font stays usable.
				if (control.Font != this.Font)
				{
					control.Font.Dispose();
				} // if
				// Disposing a child also removes it from the viewer's Controls collection.
				control.Dispose();
			} // if
		} // DisposeControl

		/// <summary>
		/// Scans the nodes up to signatureStrings.Length and returns their highest Level, never
		/// less than 0; for example, levels 0, 2 and 1 give 2.
		/// </summary>
		private int getMaxNodeLevel(EscData actData)
		{
			int maxLevel = 0;

			for (int j = 0; j < actData.signatureStrings.Length; j++)
			{
				if (actData.NodeList[j].Level > maxLevel)
				{
					maxLevel = actData.NodeList[j].Level;
				} // if
			} // for j

			return maxLevel;
		} // getMaxNodeLevel
		
		/// <summary>
		/// Null data is ignored. The rebuild runs before the colouring so that panelTable matches
		/// the current node list.
		/// </summary>
		public void SetData(EscData actData)
		{
			// data available ?
			if (actData == null)
			{
				return;
			} // if

			// redraw data if new nodes added
			if (nodeCount != actData.Signatur.Length)
			{
				// first removal not needed because nodeCountwas initialized with 0
				if (nodeCount != 0)
				{
					// label1 lives in a field and DrawPanels re-adds it, so here it is only
					// removed, and its font is released before a new one is assigned.
					this.Controls.Remove(this.label1);
					this.label1.Font.Dispose();
					
					// Clears every control of the previous build; DisposeControl skips entries
					// that are missing.
					for (int idx = 0; idx < 32; idx++)
					{
						DisposeControl(this.labelTable[idx]);
					} // for idx
					for (int j = 0; j < nodeCount; j++)
					{
						DisposeControl(this.nodeTable[j]);

						for (int k = 0; k < 32; k++)
						{
							DisposeControl(this.panelTable[k, j]);
						} // for k
					} // for j

					for (int col = 0; col < EscData.NUM_OF_ERRORBYTES; col++)
					{
						for (int i = 0; i < 8; i++)
						{
							DisposeControl(this.panelTable2[i, col]);
						} // for i
					} // for col

					for (int j = 0; j < EscData.NUM_OF_ERRORBYTES; j++)
					{
						DisposeControl(this.errTable[j]);
					} // for j

					for (int i = 0; i < 8; i++)
					{
						DisposeControl(this.labelTable2[i]);
					} // for i
				} // if

				// Records the new count before drawing, so a later call with the same count skips
				// the rebuild.
				nodeCount = actData.NodeCount;

				// draw panels
				DrawPanels(actData);
			} // if

			// Panels are coloured level by level, which covers every node whose level lies between
			// 0 and the maximum.
			for (int l = 0; l <= getMaxNodeLevel(actData); l++)
			{
				// set panels
				for (int j = 0; j < actData.signatureStrings.Length; j++)
				{
					if (actData.NodeList[j].Level == l)
					{
						// iterate over all signals
						foreach (EscData.BitDescriptor bit in actData.NodeList[j].Values)
						{
								// Each descriptor colours its channel A and B columns in node
								// column j; a BitPosErr of -1 means there is no second-channel
								// error bit.
								SetPanel(panelTable[bit.BitPosA , j], bit.ValChanA);
								SetPanel(panelTable[bit.BitPosB , j], bit.ValChanB);

								if (bit.BitPosErr != -1)
								{
									SetPanel(panelTable[bit.BitPosErr, j], bit.Error2ChannelBitSet);
								} // if
						} // foreach
					}
				} // for j
			} // for l

			// Column col is error byte col; i = 0 tests the top bit 0x80 and i = 7 tests 0x01.
			for (int col = 0; col < actData.ErrProt.DataBuffer.GetLength(0); col++)
			{
				byte mask = 0x80;

				for (int i = 0; i < 8; i++)
				{
					// With no error, all panels are lime; otherwise a clear bit is lime and a set
					// bit crimson, so a byte of 0x41 makes panels 1 and 7 crimson.
					if (actData.ErrProt.HasError == false)
					{
						SetPanel(panelTable2[i, col], true);
					}
					else
					{
						SetPanel(panelTable2[i,col], (actData.ErrProt.DataBuffer[col] & mask) == 0);
					}

					mask >>= 1;
				} // for i
			} // for col
		} // SetData
		
		/// <summary>
		/// Creates all child controls for actData and stores them in the tables that SetData and
		/// the next rebuild use. The bit headings take their names from NodeList[0], so every node
		/// row shares those headings.
		/// </summary>
		private void DrawPanels(EscData actData)
		{
			this.label1.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
			this.label1.Location = new Point(xStartLabel2, 120);
			this.label1.Name = "label1";
			this.label1.Size = new Size(128, 90);
			this.label1.TabIndex = 0;
			this.Controls.AddRange(new Control[] {this.label1});

			// InitBitLabels
			for (int j = 0; j < 32; j++)
			{
				LabelEx labelEx1 = new LabelEx();
				labelEx1.Angle = 90;
				// nib adds 4 px after every group of eight bits; for example, bit 9 sits at 4 + 64
				// + 90 = 158 and its heading 3 px further left.
				int nib = (j / 8) * 4;
				// The heading is the byte number and bit number, so j = 9 gives "Bit11" and j = 31
				// gives "Bit37".
				labelEx1.Info = "Bit" + (j / 8).ToString("X") + (j % 8).ToString("X");
				labelEx1.Location = new Point(nib + xStartPanel + xIncrementPanel * (j) - 3 , 0);
				labelEx1.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
				labelEx1.Name = String.Concat("labelEx", j);
				labelEx1.Size = new Size(11, 54);
				labelEx1.TabIndex = this.tabIndex++;
				this.labelTable[j] = labelEx1;

				Controls.AddRange(new Control[]{labelEx1});
			} // for j
		
			// copy names to labels
			foreach (EscData.BitDescriptor val in actData.NodeList[0].Values)
			{
				// set labels
				if (val.BitPosB != val.BitPosA)
				{
					// A two-channel signal gets separate A and B headings, while a single-channel
					// one uses a single column.
					SetLabel(val.BitPosA, val.Name + "-A");
					SetLabel(val.BitPosB, val.Name + "-B");
				}
				else
				{
					SetLabel(val.BitPosA, val.Name);
				}
				if (val.BitPosErr != -1)
				{
					// The second-channel error bit is headed CH2- followed by the signal name.
					SetLabel(val.BitPosErr, "CH2-" + val.Name);
				}
			} // foreach

			int row = 0; // index into row

			int yOfs = 0; // y offset

			// Set after each level below the maximum, so the first row of the next level is pushed
			// down 3 px.
			bool oldLevel = false;

			for (int l = 0; l <= getMaxNodeLevel(actData); l++)
			{
				for (int j = 0; j < actData.signatureStrings.Length; j++)
				{
					if (actData.NodeList[j].Level == l)
					{
						Label labelPb = new System.Windows.Forms.Label();
						labelPb.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));

						int nib = (j / 8) * 4;

						// j is 0 here, so nib is 0 and yOfs starts at 0.
						if (l == 0 && j == 0)
						{
							yOfs = nib;
						}							
						if (oldLevel == true) // last node had another level ?
						{
							yOfs += 3;
							oldLevel = false;
						} // if

						// Rows are counted in display order, not by node index; the third row
						// after one level change sits at y 55 + 18 + 3 = 76.
						labelPb.Location = new Point(xStartLabel, yStartLabel + row * yIncrementLabel + yOfs);

						labelPb.Name = "label" + j.ToString("D02");
						labelPb.Size = new Size(56, 10);
						labelPb.TabIndex = this.tabIndex++;

						// The signature string is parsed as a hex byte and shown as the matching
						// EscNodeType name; a value with no name shows as its number, and a
						// non-hex string throws.
						byte nodeId = Byte.Parse(actData.signatureStrings[j], System.Globalization.NumberStyles.HexNumber);
						EscData.EscNodeType nodeType = (EscData.EscNodeType)nodeId;

						labelPb.Text = nodeType.ToString();

						this.Controls.AddRange(new Control[] {labelPb});

						this.nodeTable[j] = labelPb;

						for (int i = 0; i < 32; i++)
						{
							int nib2 = (i / 8) * 4;

							Panel panel1 = new System.Windows.Forms.Panel();

							panel1.BackColor = System.Drawing.Color.Crimson;
							panel1.BorderStyle = panelBorder;
							// Panels line up under their headings and sit 2 px below their row
							// label.
							panel1.Location = new System.Drawing.Point(nib2 + xStartPanel + xIncrementPanel * (i), yStartPanel + row * yIncrementPanel + yOfs);
							panel1.Name = "panel1";
							panel1.Size = new System.Drawing.Size(8, 8);
							panel1.TabIndex = this.tabIndex++;

							// copy panels
							this.panelTable[i, j] = panel1;

							this.Controls.AddRange(new Control[] {panel1});
						} // for i
						row++;
					}
				} // for j

				if (l < getMaxNodeLevel(actData))
				{
					oldLevel = true;
				} // if
			} // for l

			// draw error protocol panels	
			for (int col = 0; col < EscData.NUM_OF_ERRORBYTES; col++)
			{
				// mask walks from 0x80 down to 0x01, so panel i matches bit 7 - i, the same order
				// SetData uses.
				byte mask = 0x80;

				for (int i = 0; i < 8; i++)
				{
					Panel panel1 = new System.Windows.Forms.Panel();

					panel1.BackColor = System.Drawing.Color.Crimson;
					panel1.BorderStyle = panelBorder;
					// Each error byte gets its own row, 9 px apart, starting level with the first
					// node row.
					panel1.Location = new System.Drawing.Point(xStartPanel2 + xIncrementPanel2 * (i), yStartPanel + col * yIncrementPanel);
					panel1.Name = "panel1";
					panel1.Size = new System.Drawing.Size(8, 8);
					panel1.TabIndex = this.tabIndex++;
					panel1.MouseEnter += new EventHandler(panel_MouseEnter);
					panel1.MouseLeave += new EventHandler(panel_MouseLeave);
					panel1.Tag = null;

					// find signal
					foreach (EscData.BitDescriptor val in actData.ErrProt.Values)
					{
						// The first descriptor whose byte index and mask both match becomes the
						// tag the hover handler reads; a panel with no match keeps a null tag and
						// changes nothing on hover.
						if (col == val.IndexA && mask == val.MaskA)
						{
							panel1.Tag = val;
							break;
						} // if
					} // foreach

					// copy panels
					this.panelTable2[i, col] = panel1;

					this.Controls.AddRange(new Control[] {panel1});

					mask >>= 1;
				} // for i
			} // for col

			// InitBitLabels
			for (int i = 0; i < 8; i++)
			{
				LabelEx labelEx1 = new LabelEx();
				labelEx1.Angle = 90;
				// Headings run from Bit7 to Bit0 to match the mask order.
				labelEx1.Info = "Bit" + (7 - i).ToString();
				labelEx1.Location = new Point(xStartPanel2 + xIncrementPanel * (i), yStartLabel2);
				labelEx1.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
				labelEx1.Name = String.Concat("labelEx", i);
				labelEx1.Size = new Size(11, 50);
				labelEx1.TabIndex = this.tabIndex++;
				this.labelTable2[i] = labelEx1;
		
				Controls.AddRange(new Control[]{labelEx1});
			} // for i

			// Write Error-Message
			for (int i = 0; i < EscData.NUM_OF_ERRORBYTES; i++)
			{
				Label labelPb = new Label();
				labelPb.Font = new Font("Microsoft Sans Serif", 7F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
				// Error-byte captions use the same row spacing as the node labels but sit in the
				// right-hand block.
				labelPb.Location = new Point(xStartLabel2, yStartLabel + i * yIncrementLabel);
				labelPb.Name = "label" + i.ToString("D02");
				labelPb.Size = new Size(56, 10);
				labelPb.TabIndex = this.tabIndex++;
				labelPb.Text = "ErrProt " + i.ToString();

				this.Controls.AddRange(new Control[] {labelPb});

				this.errTable[i] = labelPb;
			}	
		} // DrawPanels

		/// <summary>
		/// Shows the hovered panel descriptor's DisplayName, or its Name when DisplayName is empty.
		/// </summary>
		private void panel_MouseEnter(object sender, System.EventArgs e)
		{
			Panel panel = sender as Panel;

			if (panel != null)
			{
				EscData.BitDescriptor bd = panel.Tag as EscData.BitDescriptor;
				
				if (bd != null)
				{
					if (bd.DisplayName == string.Empty)
					{
						this.label1.Text = bd.Name;
					}
					else
					{
						this.label1.Text = bd.DisplayName;
					} // if
				} // if
			} // if
		} // panel_MouseEnter

		private void panel_MouseLeave(object sender, System.EventArgs e)
		{
			// Leaving any error panel clears the hover text.
			this.label1.Text = string.Empty;
		} // panel_MouseLeave
	} // SignalViewer
} // namespace BelneVel.EscDiagnosis
