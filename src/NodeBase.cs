/*
 * Provides the common frame for the diagnosis node views: a caption label docked at the top over a
 * sunken panel filling the rest, where derived controls place their content. Clicks on the
 * control, the panel or the caption raise OnNodeSelected. Entering and leaving the control switch
 * the caption between active and inactive caption colours. Derived classes override
 * FocusSelectedItem and UpdateLanguage, and raise the selection and size events through the
 * protected helpers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis
{
	/// <summary>
	/// Base class for all ESC-Diagnosis nodes
	/// </summary>
	public class NodeBase : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// ClickedEventArgs described
		/// Selection is the new selected value: 
		///    Normal selection: selection is 0
		///    MouseClick on Node : selection is -1
		///    MouseClick on Globalfilter: selection is 1
		/// </summary>
		public class ClickedEventArgs : EventArgs
		{
			int newSelection;
			NodeItem selectedItem;
			
			public int Selection 
			{
				get { return newSelection; }
			}
			public NodeItem Item 
			{
				get {return selectedItem;}
			}
			/// <summary>
			/// Reads the configuration of the clicked item, and gives null when the event carries
			/// no item, as every click handled in this class does.
			/// </summary>
			public EscConfig.NodeConfig Config 
			{
				get {
					if (selectedItem != null)
						return selectedItem.Configuration;
					else
						return null;
				}
			}
			public ClickedEventArgs(int newSel, NodeItem item)
			{
				newSelection = newSel;
				selectedItem = item;
			}
		}

		protected bool controlHasFocus = false;

		private EscDiagUi uiParent = null;

		/// <summary>
		/// Backing events for the public OnNodeSelected and OnNodeSizeChanged accessors; derived
		/// classes can reach them, while other code can only add and remove handlers.
		/// </summary>
		protected event NodeSelectionHandler evtNodeSelected;
		protected event NodeSizeChangedHandler evtNodeSizeChanged;

		protected Panel nodePanel;
		protected Label nodeLabel;
		private System.ComponentModel.Container components = null;

		[System.ComponentModel.Category("Events"), System.ComponentModel.Description("Fired, when a node has been selected.")]
		public event NodeSelectionHandler OnNodeSelected 
		{
			add { evtNodeSelected += value; }
			remove { evtNodeSelected -= value; }
		}
		[System.ComponentModel.Category("Events"), System.ComponentModel.Description("Fired, when size has changed.")]
		public event NodeSizeChangedHandler OnNodeSizeChanged 
		{
			add { evtNodeSizeChanged += value; }
			remove { evtNodeSizeChanged -= value; }
		}

		public string Title
		{
			get {return nodeLabel.Text;}
			set {nodeLabel.Text = value;}
		}
		public int TitleHeight 
		{
			get {return nodeLabel.Height;}
		}
		/// <summary>
		/// Does nothing here; NodeInfo overrides it to focus its text box.
		/// </summary>
		public virtual void FocusSelectedItem()
		{
		}
		public EscDiagUi UiParent
		{
			get {return uiParent;}
			set {uiParent = value;}
		}

		/// <summary>
		/// This field is public as well, so code that writes it directly skips any override of
		/// TranslationFunction.
		/// </summary>
		public EscDiagUi.GetTranslation translationFunction = null;

		public virtual EscDiagUi.GetTranslation TranslationFunction
		{
			get {return translationFunction;}
			set {translationFunction = value;}
		}

		/// <summary>
		/// Setting it recolours the caption: active caption colours while focused, inactive ones
		/// otherwise. The Enter and Leave handlers keep it in step with the real focus.
		/// </summary>
		public bool ControlFocused
		{
			get {return controlHasFocus;}
			set 
			{
				controlHasFocus = value;
				if (controlHasFocus)
				{
					nodeLabel.BackColor = SystemColors.ActiveCaption;
					nodeLabel.ForeColor = SystemColors.ActiveCaptionText;
				}
				else
				{
					nodeLabel.BackColor = SystemColors.InactiveCaption;
					nodeLabel.ForeColor = SystemColors.InactiveCaptionText;
				}
			}
		}
		public NodeBase()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		protected void RaiseSelectionEvent(ClickedEventArgs e) 
		{
			if(evtNodeSelected != null)
				evtNodeSelected(this, e);
		}
		/// <summary>
		/// Sends plain EventArgs with this control as sender, and only when a handler is
		/// subscribed.
		/// </summary>
		protected void RaiseNodeSizeChangedEvent() 
		{
			if(evtNodeSizeChanged != null)
				evtNodeSizeChanged(this, new EventArgs());
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ 
			// Init Panel1
			nodePanel = new Panel();
			nodeLabel = new Label();
			this.SuspendLayout();
			nodePanel.BorderStyle = BorderStyle.Fixed3D;
			nodePanel.Dock = DockStyle.Fill;
			nodePanel.Name = "nodePanel";
			nodePanel.Size = new Size(150,150);
			nodePanel.TabIndex = 6;
			nodePanel.Click += new EventHandler(NodeBase_Click);

			// init label
			nodeLabel.BackColor = SystemColors.ActiveCaption;
			nodeLabel.Dock = DockStyle.Top;
			nodeLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
			nodeLabel.ForeColor = SystemColors.ActiveCaptionText;
			nodeLabel.Name = "nodeLabel";
			nodeLabel.Size = new Size(150, 16);
			nodeLabel.TabIndex = 5;
			nodeLabel.Text = "nodeName";
			nodeLabel.Click += new EventHandler(NodeBase_Click);


			// nodeControl
			this.Controls.AddRange(new Control[] {
													 this.nodePanel,
													 this.nodeLabel
												 });
			this.Name = "NodeBase";
			this.Click += new EventHandler(NodeBase_Click);
			this.Enter += new EventHandler(NodeBase_Enter);
			this.Leave += new EventHandler(NodeBase_Leave);
			this.ResumeLayout(false);
		} 

		#endregion

		/// <summary>
		/// Does nothing by default; NodeInfo overrides it to re-read its caption and text from its
		/// bit descriptor.
		/// </summary>
		public virtual void UpdateLanguage()
		{}

		private void NodeBase_Leave(object sender, EventArgs e)
		{
			ControlFocused = false;
		}

		private void NodeBase_Enter(object sender, EventArgs e)
		{
			ControlFocused = true;
		}

		/// <summary>
		/// The frame, the panel and the caption all report selection 0 with no item, so handlers of
		/// these clicks see a null Item and Config.
		/// </summary>
		private void NodeBase_Click(object sender, EventArgs e)
		{
			RaiseSelectionEvent(new ClickedEventArgs(0, null));
		}	

		// event handler drelegate declaration
		public delegate void NodeSelectionHandler(object sender, ClickedEventArgs e);
		public delegate void  NodeSizeChangedHandler(object sender, EventArgs e);
	}
}
