/*
 * Shows the name and help text of one bit descriptor as a node view. Assigning Bit copies
 * DisplayName into the caption and DisplayHelp into a read-only multiline text box, or clears both
 * when it is null. UpdateLanguage copies them again so that the current texts of the descriptor
 * show.
 */
using System;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis
{
	public class NodeInfo : NodeBase
	{
		private TextBox infoText;
		private System.ComponentModel.IContainer components = null;

		public TextBox SelectedItem
		{
			get { return infoText;}
		}

		public string Info
		{
			get { return infoText.Text; }
			set { infoText.Text = value; }
		}

		private EscData.BitDescriptor bit = null;
		public EscData.BitDescriptor Bit
		{
			get { return bit;}
			set 
			{ 
				bit = value; 
				if(bit != null)
				{
					Title = bit.DisplayName;
					Info = bit.DisplayHelp;
				}
				else
				{
					Title = string.Empty;
					Info = string.Empty;
				}
			}
		}

		/// <summary>
		/// Moves keyboard focus into the text box; the null check only matters if the box has not
		/// been created.
		/// </summary>
		public override void FocusSelectedItem()
		{
			TextBox edit = SelectedItem;
			if(edit != null)
			{
				edit.Focus();
			}
		}

		public NodeInfo()
		{
			// This call is required by the Windows.Forms Designer.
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

		private void InitializeComponent()
		{
			this.infoText = new System.Windows.Forms.TextBox();
			this.nodePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// nodePanel
			// 
			this.nodePanel.Controls.AddRange(new System.Windows.Forms.Control[] {this.infoText});
			this.nodePanel.Location = new System.Drawing.Point(0, 19);
			this.nodePanel.Size = new System.Drawing.Size(152, 157);
			// 
			// nodeLabel
			// 
			this.nodeLabel.Size = new System.Drawing.Size(152, 19);
			this.nodeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// infoText
			// 
			this.infoText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.infoText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.infoText.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.infoText.Multiline = true;
			this.infoText.Name = "infoText";
			this.infoText.ReadOnly = true;
			this.infoText.Size = new System.Drawing.Size(148, 153);
			this.infoText.TabIndex = 0;
			this.infoText.Text = "textBox1";
			// 
			// NodeInfo
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.nodePanel,this.nodeLabel});
			this.Name = "NodeInfo";
			this.Size = new System.Drawing.Size(152, 176);
			this.nodePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public override void UpdateLanguage()
		{
			// With no descriptor assigned it leaves the caption and text unchanged, unlike the Bit
			// setter, which clears them for null.
			if(Bit != null)
			{
				Title = Bit.DisplayName;
				Info  = Bit.DisplayHelp;
			}

		}
	}
}
