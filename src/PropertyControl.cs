/*
 * Edits the configuration of one node item. Assigning NodeItem copies its name, shortcut, config
 * name, node type and icon index into the child controls. Each control's change handler writes its
 * value straight back into nodeItem.Configuration and raises OnPropertyChanged with that same
 * item. Images must be assigned before NodeItem, because the icon list is built only while the
 * dialog is being filled. Labels keep their built-in texts until UpdateLanguage is called, and the
 * SelectFocus methods only move keyboard focus to one editor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis
{
	public class PropertyControl : UserControl
	{
		public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs e);

		/// <summary>
		/// Backing delegate for OnPropertyChanged; it stays null while no handler is subscribed,
		/// which RaisePropertyChangedEvent checks before invoking.
		/// </summary>
		private event PropertyChangedHandler evtPropertyChanged;

		[Category("Events"), Description("Fired, when the properties of a node item has been changed.")]
		public event PropertyChangedHandler OnPropertyChanged
		{
			add
			{
				evtPropertyChanged += value;
			}
			remove
			{
				evtPropertyChanged -= value;
			}
		} // OnPropertyChanged

		// needed to invoke GetTranslation() dynamicly
		public EscDiagUi.GetTranslation TranslationFunction;

		/// <summary>
		/// Source of the icons offered in cBIcon; while it is null the icon list stays empty and no
		/// preview is shown.
		/// </summary>
		private System.Windows.Forms.ImageList imageList1;
		private NodeItem nodeItem;
		private System.Windows.Forms.Label lblControlName;
		private System.Windows.Forms.TextBox tbControlName;
		private System.Windows.Forms.Label lblNodeType;
		private System.Windows.Forms.ComboBox cBNodeType;
		private System.Windows.Forms.Label lblIcon;
		private System.Windows.Forms.ComboBox cBIcon;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TextBox tbShortCut;
		private System.Windows.Forms.Label lblShortCut;
		private System.Windows.Forms.Label lblConfigName;
		private System.Windows.Forms.TextBox tbConfigName;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Write-only; takes effect at the next NodeItem assignment, which rebuilds the icon list
		/// from it.
		/// </summary>
		public System.Windows.Forms.ImageList Images
		{
			set
			{
				imageList1 = value;
			}
		} // Images

		/// <summary>
		/// Setting null leaves the editors showing the previous item's values, and the text, type
		/// and icon-value handlers then return without writing or raising the event.
		/// </summary>
		public NodeItem NodeItem
		{
			set
			{
				nodeItem = value;
			
				if (nodeItem != null)
				{
					this.WritePropertiesToDialog();
				} // if
			}
		} // NodeItem

		public PropertyControl()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblControlName = new System.Windows.Forms.Label();
			this.tbControlName = new System.Windows.Forms.TextBox();
			this.tbShortCut = new System.Windows.Forms.TextBox();
			this.lblShortCut = new System.Windows.Forms.Label();
			this.lblNodeType = new System.Windows.Forms.Label();
			this.cBNodeType = new System.Windows.Forms.ComboBox();
			this.lblIcon = new System.Windows.Forms.Label();
			this.cBIcon = new System.Windows.Forms.ComboBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblConfigName = new System.Windows.Forms.Label();
			this.tbConfigName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblControlName
			// 
			this.lblControlName.Location = new System.Drawing.Point(8, 8);
			this.lblControlName.Name = "lblControlName";
			this.lblControlName.Size = new System.Drawing.Size(72, 24);
			this.lblControlName.TabIndex = 0;
			this.lblControlName.Text = "Name";
			this.lblControlName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbControlName
			// 
			this.tbControlName.Location = new System.Drawing.Point(80, 8);
			this.tbControlName.Name = "tbControlName";
			this.tbControlName.Size = new System.Drawing.Size(168, 20);
			this.tbControlName.TabIndex = 1;
			this.tbControlName.Text = "";
			this.tbControlName.TextChanged += new System.EventHandler(this.tbControlName_TextChanged);
			// 
			// tbShortCut
			// 
			this.tbShortCut.Location = new System.Drawing.Point(80, 40);
			this.tbShortCut.Name = "tbShortCut";
			this.tbShortCut.Size = new System.Drawing.Size(72, 20);
			this.tbShortCut.TabIndex = 3;
			this.tbShortCut.Text = "";
			this.tbShortCut.TextChanged += new System.EventHandler(this.tbShortCut_TextChanged);
			// 
			// lblShortCut
			// 
			this.lblShortCut.Location = new System.Drawing.Point(8, 40);
			this.lblShortCut.Name = "lblShortCut";
			this.lblShortCut.Size = new System.Drawing.Size(72, 24);
			this.lblShortCut.TabIndex = 2;
			this.lblShortCut.Text = "Kürzel";
			this.lblShortCut.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblNodeType
			// 
			this.lblNodeType.Location = new System.Drawing.Point(8, 104);
			this.lblNodeType.Name = "lblNodeType";
			this.lblNodeType.Size = new System.Drawing.Size(72, 24);
			this.lblNodeType.TabIndex = 6;
			this.lblNodeType.Text = "Typ";
			this.lblNodeType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblNodeType.Visible = false;
			// 
			// cBNodeType
			// 
			this.cBNodeType.Location = new System.Drawing.Point(80, 104);
			this.cBNodeType.Name = "cBNodeType";
			this.cBNodeType.Size = new System.Drawing.Size(72, 21);
			this.cBNodeType.TabIndex = 7;
			this.cBNodeType.Visible = false;
			this.cBNodeType.SelectedValueChanged += new System.EventHandler(this.cBNodeType_SelectedValueChanged);
			// 
			// lblIcon
			// 
			this.lblIcon.Location = new System.Drawing.Point(8, 72);
			this.lblIcon.Name = "lblIcon";
			this.lblIcon.Size = new System.Drawing.Size(72, 24);
			this.lblIcon.TabIndex = 4;
			this.lblIcon.Text = "Icon";
			this.lblIcon.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cBIcon
			// 
			this.cBIcon.Location = new System.Drawing.Point(80, 72);
			this.cBIcon.Name = "cBIcon";
			this.cBIcon.Size = new System.Drawing.Size(72, 21);
			this.cBIcon.TabIndex = 5;
			this.cBIcon.SelectedValueChanged += new System.EventHandler(this.cBIcon_SelectedValueChanged);
			this.cBIcon.SelectedIndexChanged += new System.EventHandler(this.cBIcon_SelectedIndexChanged);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pictureBox1.Location = new System.Drawing.Point(160, 40);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(88, 88);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 8;
			this.pictureBox1.TabStop = false;
			// 
			// lblConfigName
			// 
			this.lblConfigName.Location = new System.Drawing.Point(8, 136);
			this.lblConfigName.Name = "lblConfigName";
			this.lblConfigName.Size = new System.Drawing.Size(72, 24);
			this.lblConfigName.TabIndex = 8;
			this.lblConfigName.Text = "Konfig.Name";
			this.lblConfigName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbConfigName
			// 
			this.tbConfigName.Location = new System.Drawing.Point(80, 136);
			this.tbConfigName.Name = "tbConfigName";
			this.tbConfigName.Size = new System.Drawing.Size(168, 20);
			this.tbConfigName.TabIndex = 9;
			this.tbConfigName.Text = "";
			this.tbConfigName.TextChanged += new System.EventHandler(this.tbConfigName_TextChanged);
			// 
			// PropertyControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tbConfigName,
																		  this.lblConfigName,
																		  this.cBIcon,
																		  this.lblIcon,
																		  this.cBNodeType,
																		  this.lblNodeType,
																		  this.tbShortCut,
																		  this.lblShortCut,
																		  this.tbControlName,
																		  this.lblControlName,
																		  this.pictureBox1});
			this.Name = "PropertyControl";
			this.Size = new System.Drawing.Size(256, 184);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Requires nodeItem to be non-null. Setting each Text raises TextChanged when the value
		/// differs, so the handlers write the same values back into the configuration and raise
		/// OnPropertyChanged during the fill.
		/// </summary>
		void WritePropertiesToDialog()
		{
			// Both stay -1 when nothing matches, and assigning SelectedIndex -1 clears the
			// selection.
			int iconIndex  = -1;
			int indexPos   = -1;

			tbControlName.Text = nodeItem.Configuration.NodeName;		
			tbShortCut.Text    = nodeItem.Configuration.ShortCut;

			tbConfigName.Text  = nodeItem.Configuration.ConfigName;

			// controls only
			lblNodeType.Visible  = !(nodeItem.Configuration.NodeType == EscData.EscNodeType.Control);
			// The type selector and the config name are mutually exclusive: a Control node shows
			// the config name, any other node shows the type list.
			cBNodeType.Visible   = !(nodeItem.Configuration.NodeType == EscData.EscNodeType.Control);

			lblConfigName.Visible  = (nodeItem.Configuration.NodeType == EscData.EscNodeType.Control);
			tbConfigName.Visible    = (nodeItem.Configuration.NodeType == EscData.EscNodeType.Control);
			
			// For a Control node the type list is not refilled and indexPos stays -1, so the
			// selection below is cleared.
			if (!(nodeItem.Configuration.NodeType == EscData.EscNodeType.Control))
			{
				string [] typeNames = Enum.GetNames(typeof(EscData.EscNodeType));
				int typeIdx = 0;

				this.cBNodeType.Items.Clear();

				foreach (string s in typeNames)
				{
					// Items.Add returns the new item's index, and the item whose name equals the
					// current NodeType becomes the selection; for example, the third enum name
					// gives index 2.
					typeIdx = this.cBNodeType.Items.Add(s);

					if (s == nodeItem.Configuration.NodeType.ToString())
					{
						indexPos = typeIdx;
					} // if
				} // foreach
			} // if

			// Changing the selection raises SelectedValueChanged, whose handler parses the shown
			// text back into NodeType.
			this.cBNodeType.SelectedIndex = indexPos;

			// fill icon list
			this.cBIcon.Items.Clear();

			int i;

			if (this.imageList1 != null)
			{
				// Each item's text is its own image index, so three images give "0", "1", "2"; an
				// IconIndex of 5 then matches nothing and the selection is cleared.
				for (i = 0; i < this.imageList1.Images.Count; i++)
				{
					this.cBIcon.Items.Add(i.ToString());

					if (nodeItem.Configuration.IconIndex == i)
					{
						iconIndex = i;
					}  // if
				} // for

				// Selecting an item raises both icon handlers, which update the preview and store
				// the index back.
				this.cBIcon.SelectedIndex = iconIndex;
			} // if
		} // WritePropertiesToDialog

		/// <summary>
		/// Passes nodeItem, whose configuration the calling handler has already updated.
		/// </summary>
		protected void RaisePropertyChangedEvent()
		{
			if (evtPropertyChanged != null)
			{
				evtPropertyChanged(this, new PropertyChangedEventArgs(nodeItem));
			}
		} // RaisePropertyChangedEvent

		/// <summary>
		/// SelectedItem is null once the selection is cleared (index -1); then there is no icon
		/// to show.
		/// </summary>
		private void cBIcon_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.imageList1 == null || this.cBIcon.SelectedItem == null)
			{
				return;
			} // if

			// Item texts were written as decimal indices, so parsing one recovers the image index;
			// the range check guards the image lookup.
			int index = int.Parse(this.cBIcon.SelectedItem.ToString());

			if (index < this.imageList1.Images.Count && index >= 0)
			{
				this.pictureBox1.Image = this.imageList1.Images[index];

				if (this.nodeItem.Configuration != null)
				{
					this.nodeItem.Configuration.IconIndex = index;
				} // if
			} // if
		} // cBIcon_SelectedIndexChanged

		/// <summary>
		/// Every keystroke writes the name into the configuration and raises the event.
		/// </summary>
		private void tbControlName_TextChanged(object sender, System.EventArgs e)
		{
			if (nodeItem == null)
			{
				return;
			} // if

			this.nodeItem.Configuration.NodeName = this.tbControlName.Text;

			RaisePropertyChangedEvent();
		} // tbControlName_TextChanged

		private void tbShortCut_TextChanged(object sender, System.EventArgs e)
		{
			if (this.nodeItem == null)
			{
				return;
			} // if

			this.nodeItem.Configuration.ShortCut = this.tbShortCut.Text;

			RaisePropertyChangedEvent();
		} // tbShortCut_TextChanged

		private void cBNodeType_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (this.nodeItem == null)
			{
				return;
			} // if

			try
			{
				// An empty or unknown text makes Enum.Parse throw; the exception is only traced,
				// so NodeType keeps its value and no event is raised.
				this.nodeItem.Configuration.NodeType = (EscData.EscNodeType)Enum.Parse(typeof(EscData.EscNodeType), this.cBNodeType.Text);

				RaisePropertyChangedEvent();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Exception @ cBNodeType_SelectedValueChanged : " + ex.Message, System.Diagnostics.TraceLevel.Error.ToString());
			} // try
		} // cBNodeType_SelectedValueChanged

		private void cBIcon_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (this.nodeItem == null)
			{
				return;
			} // if

			try
			{
				// Stores the same index that cBIcon_SelectedIndexChanged stores, and also raises
				// the event; an empty or non-numeric text is traced instead.
				this.nodeItem.Configuration.IconIndex = int.Parse(this.cBIcon.Text);
	
				RaisePropertyChangedEvent();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Exception @ cBIcon_SelectedValueChanged : " + ex.Message, System.Diagnostics.TraceLevel.Error.ToString());
			} // try
		} // cBIcon_SelectedValueChanged

		private void tbConfigName_TextChanged(object sender, System.EventArgs e)
		{
			if (this.nodeItem == null)
			{
				return;
			} // if

			this.nodeItem.Configuration.ConfigName = this.tbConfigName.Text;

			RaisePropertyChangedEvent();
		} // tbConfigName_TextChanged

		/// <summary>
		/// Focus helpers that let callers jump straight to one editor.
		/// </summary>
		public void SelectFocusName()
		{
			this.tbControlName.Focus();
		} // SelectFocusName

		public void SelectFocusShortCut()
		{
			this.tbShortCut.Focus();
		} // SelectFocusShortCut

		public void SelectFocusType()
		{
			this.cBNodeType.Focus();
		} // SelectFocusType

		public void SelectFocusIcon()
		{
			this.cBIcon.Focus();
		} // SelectFocusIcon

		public void SelectCfgName()
		{
			this.tbConfigName.Focus();
		} // SelectCfgName

		// replace all labels with language specific strings
		public void UpdateLanguage()
		{
			// TranslationFunction must be assigned first; each key is looked up once and the
			// result replaces that label's text.
			this.lblControlName.Text  = this.TranslationFunction("NAME");
			this.lblShortCut.Text     = this.TranslationFunction("SHORTCUT");
			this.lblNodeType.Text     = this.TranslationFunction("TYPE");
			this.lblIcon.Text         = this.TranslationFunction("ICON");
			this.lblConfigName.Text  = this.TranslationFunction("CFGNAME");
		}
	} // class PropertyControl
} // BelneVel.EscDiagnosis
