/*
 * Shows one node as a square picture with a name label below it, inside a border panel whose
 * colour marks selection. UpdateItem colours the label from a node status, and repeated calls make
 * error and warning states blink. Clicks, key presses and drops are passed on as events. A drag
 * starts on any left-button mouse move, and a drop is reported only from a present non-control
 * node onto a control node. Resizing keeps the picture square and scales the label font to it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis
{
	/// <summary>
	/// UI-Node for a node image
	/// </summary>
	public class NodeItem : System.Windows.Forms.UserControl
	{
		// node frame width
		private const int constBorderSize = 2;
		// configuration of this node
		private EscConfig.NodeConfig configuration;
		// toggle node label when node state is error
		private bool errorToggle = false;
		// neccessary to switch to standard colors from saved ones (for error behavior)
		private System.Drawing.Color labelBackColor;
		/// <summary>
		/// Label text colour after designer setup; the blinking states fall back to it on every
		/// second call, and ESC_OK restores it.
		/// </summary>
		private System.Drawing.Color labelTextColor;
		// event handling
		private event ItemClickedHandler evtItemClicked;
		private event NodeKeyHandler evtKeyDown;
		private event DragDropHandler evtDragDrop;

		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panelSelect;
		private System.Windows.Forms.Label itemLabel1;
		private System.Windows.Forms.Panel panel1;
		private System.ComponentModel.Container components = null;
		
		// event handler drelegate declaration
		public delegate void ItemClickedHandler(object sender, System.EventArgs e);
		public delegate void NodeKeyHandler(object sender, System.Windows.Forms.KeyEventArgs e);
		public delegate void DragDropHandler(object sender, DragDropEventArgs e);

		[System.ComponentModel.Category("Events"), System.ComponentModel.Description("Fired, when a item has been clicked.")]
		public event ItemClickedHandler OnItemClicked 
		{
			add { evtItemClicked += value; }
			remove { evtItemClicked -= value; }
		}
		[System.ComponentModel.Category("Events"), System.ComponentModel.Description("Fired, when a key has been pressed.")]
		public event NodeKeyHandler OnNavigationKey
		{
			add { evtKeyDown += value; }
			remove { evtKeyDown -= value; }
		}
		[System.ComponentModel.Category("Events"), System.ComponentModel.Description("Fired, when a node item has been dropped.")]
		public event DragDropHandler OnDragDropNodeItem
		{
			add { evtDragDrop += value; }
			remove { evtDragDrop -= value; }
		}

		public EscConfig.NodeConfig Configuration
		{
			get { return configuration; }
			set { configuration = value; }
		}

		public Image Image
		{
			get {return pictureBox1.Image;}
			set {pictureBox1.Image = value;}
		}

		public int NodeWidth {get{return this.Width;}}
		public int NodeHeight {get{return this.Height;}}
		public int LabelHeight {get{return itemLabel1.Height;}}
		/// <summary>
		/// Setting writes both the control name and the label text; reading returns the control
		/// name only.
		/// </summary>
		public string NodeItemName
		{
			get {return this.Name;}
			set {this.Name = value;itemLabel1.Text = value;}
		}
		/// <summary>
		/// The flag lives in the node configuration, so Configuration must be set before this is
		/// used. A selected node shows the active caption colour in the 2-pixel frame around the
		/// picture; otherwise the frame takes the item's own back colour.
		/// </summary>
		public bool Selected
		{
			get {return configuration.IsSelected;}
			set {
				configuration.IsSelected = value;
				panelSelect.BackColor = (configuration.IsSelected) ? SystemColors.ActiveCaption : this.BackColor;
            }
		}
		public Color FrameColor
		{
			get { return pictureBox1.BackColor; }
			set { pictureBox1.BackColor = value;}
		}

		public NodeItem()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			labelBackColor = itemLabel1.BackColor;
			labelTextColor = itemLabel1.ForeColor;
			// Padding of constBorderSize on every side keeps a frame of the select panel visible
			// around the inner panel, which is where the selection colour shows.
			panelSelect.DockPadding.All = constBorderSize;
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.itemLabel1 = new System.Windows.Forms.Label();
			this.panelSelect = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panelSelect.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(36, 29);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.NodeItem_Click);
			this.pictureBox1.DragEnter += new System.Windows.Forms.DragEventHandler(this.NodeItem_DragEnter);
			this.pictureBox1.DragDrop += new System.Windows.Forms.DragEventHandler(this.NodeItem_DragDrop);
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.NodeItem_MouseMove);
			// 
			// itemLabel1
			// 
			this.itemLabel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.itemLabel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.itemLabel1.Location = new System.Drawing.Point(0, 33);
			this.itemLabel1.Name = "itemLabel1";
			this.itemLabel1.Size = new System.Drawing.Size(40, 23);
			this.itemLabel1.TabIndex = 5;
			this.itemLabel1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.itemLabel1.Click += new System.EventHandler(this.NodeItem_Click);
			// 
			// panelSelect
			// 
			this.panelSelect.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.panel1});
			this.panelSelect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelSelect.Name = "panelSelect";
			this.panelSelect.Size = new System.Drawing.Size(40, 33);
			this.panelSelect.TabIndex = 4;
			this.panelSelect.Click += new System.EventHandler(NodeItem_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.pictureBox1});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(2, 2);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(36, 29);
			this.panel1.TabIndex = 0;
			// 
			// NodeItem
			// 

			this.AllowDrop = true;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.panelSelect,
																		  this.itemLabel1});
			this.Name = "NodeItem";
			this.Size = new System.Drawing.Size(40, 56);
			this.Click += new System.EventHandler(this.NodeItem_Click);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.NodeItem_DragEnter);
			this.SizeChanged += new System.EventHandler(this.NodeItem_SizeChanged);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.NodeItem_DragDrop);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.NodeItem_MouseMove);
			this.panelSelect.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		} 
		#endregion

		/// <summary>
		/// ESC_ERROR and ESC_WARNING flip errorToggle on each call, so the first call shows red on
		/// yellow (or yellow on blue) and the next shows a transparent background with the saved
		/// text colour. ESC_OK resets the colours but leaves errorToggle unchanged, and any other
		/// status changes nothing.
		/// </summary>
		public void UpdateItem(EscData.EscNodeStatus status) 
		{
			switch (status)
			{
				case EscData.EscNodeStatus.ESC_ERROR:
					itemLabel1.BackColor = (!errorToggle) ? System.Drawing.Color.Red : System.Drawing.Color.Transparent;
					itemLabel1.ForeColor = (!errorToggle) ? System.Drawing.Color.Yellow : labelTextColor;
					errorToggle = !errorToggle;
					break;

				case EscData.EscNodeStatus.ESC_WARNING:
					itemLabel1.BackColor = (!errorToggle) ? System.Drawing.Color.Yellow	: System.Drawing.Color.Transparent;
					itemLabel1.ForeColor = (!errorToggle) ? System.Drawing.Color.Blue: labelTextColor;
					errorToggle = !errorToggle;
					break;
				
				case EscData.EscNodeStatus.ESC_OK:
					itemLabel1.BackColor = System.Drawing.Color.Transparent;
					itemLabel1.ForeColor = labelTextColor;
					break;
			}
		}

		/// <summary>
		/// Clicks on the picture, the label, the select panel or the item itself all end here and
		/// are reported with this item as sender.
		/// </summary>
		private void NodeItem_Click(object sender, System.EventArgs e)
		{
			if (evtItemClicked != null)
			{
				evtItemClicked(this, new System.EventArgs());
			} 
		}

		private void NodeItem_SizeChanged(object sender, System.EventArgs e)
		{
			// The client area is the select panel minus the border on both sides; the designer
			// size 40x33 gives 36x29, so the image becomes a 29-pixel square.
			int clientWidth = panelSelect.Width - constBorderSize * 2;
			int clientHeight = panelSelect.Height - constBorderSize * 2;
			int imageSize = Math.Min(clientWidth, clientHeight);
			// A panel too small to leave any image area is skipped, which also keeps the font size
			// above zero.
			if (imageSize > 0) 
			{
				pictureBox1.Size = new System.Drawing.Size(imageSize, imageSize);
				// Font size follows the image: 29 px gives 7.25 pt, and the label grows to 150 %
				// of that font height. The font made by the last resize is disposed; the inherited
				// one is not.
				Font oldFont = itemLabel1.Font;
				itemLabel1.Font = new Font("Microsoft Sans Serif", imageSize / 4.0F, 
					System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				if (oldFont != this.Font)
				{
					oldFont.Dispose();
				}
				// Multiplying before dividing keeps the integer result close: a font height of 13
				// gives 19.
				itemLabel1.Height = (itemLabel1.Font.Height) * 150 / 100;
			}
		}

		/// <summary>
		/// Every key is passed to OnNavigationKey, and base.OnKeyDown is not called, so the
		/// control's own KeyDown event is not raised.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (evtKeyDown != null) 
			{
				evtKeyDown(this, e);
			}
		}

		/// <summary>
		/// Declaring the arrow keys as input keys keeps them from moving focus between controls, so
		/// they reach OnKeyDown and the navigation event.
		/// </summary>
		protected override bool IsInputKey(Keys key)
		{
			switch (key)
			{
				case Keys.Right:
				case Keys.Up:
				case Keys.Left:
				case Keys.Down:
					return true;
				default:
					return base.IsInputKey(key);
			}
        }

		private void NodeItem_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left) 
			{
				// DoDragDrop does not return until the drag ends, and it carries this item as the
				// data.
				DoDragDrop(this, DragDropEffects.Move);
			}
		}

		/// <summary>
		/// Only a drop from a present node that is not a control node, onto a control node, is
		/// reported, with the source and this item as target; any other drop is ignored.
		/// </summary>
		private void NodeItem_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(NodeItem)))
			{
				NodeItem itemSource = (NodeItem)e.Data.GetData(typeof(NodeItem));
				if (itemSource.Configuration.NodeType == EscData.EscNodeType.Control) return; // cannot drop a control node
				if (itemSource.Configuration.NodeType == EscData.EscNodeType.None)	return;      // cannot drop a node that is not present
				if (Configuration.NodeType != EscData.EscNodeType.Control) return;			  // only drop to a control node
				if (Configuration.NodeType == EscData.EscNodeType.None)	return;				  // cannot drop to a non existing node
				// send event to delegate
				if (evtDragDrop != null) {
					evtDragDrop(this, new DragDropEventArgs(itemSource, this));
				}
			}
		}

		/// <summary>
		/// Only NodeItem data is accepted, so other drags get no effect and never reach the drop
		/// handler.
		/// </summary>
		private void NodeItem_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(NodeItem)))
			{
				e.Effect = DragDropEffects.Move;
			}
		}
	}
}
