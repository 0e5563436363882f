/*
 * Shows data for one selected node item in one of two list views that share a panel with a
 * property control. One view lists the node's enabled signals with their value and a two-channel
 * error marker; the other is an error protocol. SelectedObject looks up the node's data and error
 * record in ActData, so ActData must be set first. ShowNodeStatus and the ShowProperties setter
 * then go through ShowListView to the page chosen by ShowProperties. Selection changes in either
 * list, and changes in the property control, are raised again as this control's events.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace BelneVel.EscDiagnosis
{
	public class NodeStatus : NodeBase
	{
		public delegate void StatusGridSelectionHandler(object sender, EventArgs e);

		/// <summary>
		/// The add and remove accessors forward to the private evtGridSelected, which is raised
		/// from the SelectedIndexChanged handler shared by both list views.
		/// </summary>
		[ DescriptionAttribute("Fired, when a grid item has been selected."),
		CategoryAttribute("Events")]
		public event StatusGridSelectionHandler OnStatusGridSelected
		{
			add
			{
				this.evtGridSelected += value;
			}
			remove
			{
				this.evtGridSelected -= value;
			}
		}

		public delegate void PropertyChangedHandler(object sender, PropertyChangedEventArgs e);

		[ DescriptionAttribute("Fired, when the properties of a node item has been changed."),
		CategoryAttribute("Events")]
		public event PropertyChangedHandler OnPropertyChanged
		{
			add
			{
				this.evtPropertyChanged += value;
			}
			remove
			{
				this.evtPropertyChanged -= value;
			}
		}
		public enum ShowPageType { ShowSignalData, ErrorProtocol };

		/// <summary>
		/// Defaults to ShowSignalData, the first enum value.
		/// </summary>
		private ShowPageType showProperties;
		
		private NodeItem selectedObject;

		private System.Windows.Forms.ListView listViewData;
		private System.Windows.Forms.ColumnHeader chSource;
		private System.Windows.Forms.ColumnHeader chDescription;
		private System.Windows.Forms.ColumnHeader ch2Kerror;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The selected node's data record, taken from ActData.NodeList in the SelectedObject
		/// setter; ShowNodeStatus draws nothing while it is null.
		/// </summary>
		private EscData.IEscData actNodeData;
		/// <summary>
		/// Holds ActData.ErrProt only while it reports HasError, otherwise null, so the error
		/// protocol stays empty.
		/// </summary>
		private EscData.IEscData actNodeError;
		private EscData actData;
		private System.Windows.Forms.ListView listViewErrorProtocol;
		private System.Windows.Forms.ColumnHeader colHdr1ErrorProtocol;
		private System.Windows.Forms.ColumnHeader colHdr2Source;
		private PropertyControl propertyControl1;
		private event StatusGridSelectionHandler evtGridSelected;
		private event PropertyChangedHandler evtPropertyChanged;

		public override EscDiagUi.GetTranslation TranslationFunction {
			get {
				return base.TranslationFunction;
			}
			set {
				base.TranslationFunction = value;
			}
		}			

		/// <summary>
		/// Must be assigned before a non-null SelectedObject, because that setter reads NodeList
		/// and ErrProt from it.
		/// </summary>
		public EscData ActData
		{
			get
			{
				return actData;
			}
			set
			{
				actData = value;
			}
		}
		
		/// <summary>
		/// setzt/liefert das aktuelle im Erfassungsbereich befindlichen ausgewähltem Steuergerätes
		/// das durch die Setup-View dargestellt werden soll.
		/// </summary>
		public NodeItem SelectedObject
		{
			get
			{
				return selectedObject;
			}
			// The property control is rebound only to a new non-null item. Assigning null clears
			// selectedObject but keeps the previous actNodeData and actNodeError.
			set
			{
				if (value != null && value != selectedObject)
				{
					propertyControl1.Images = UiParent.Config.IconLibrary;
					propertyControl1.NodeItem = value;
				}
				selectedObject = value;
				if (value != null)
				{
					// The item's Configuration.Ordinal is the index into NodeList.
					actNodeData = actData.NodeList[this.selectedObject.Configuration.Ordinal];
					actNodeError = (actData.ErrProt.HasError) ? actData.ErrProt : null;
				}
			}
		}

		/// <summary>
		/// Focuses whichever list is visible, checking the signal list first.
		/// </summary>
		public override void FocusSelectedItem()
		{
			if (this.listViewData != null && this.listViewData.Visible)
			{
				this.listViewData.Focus();
			}
			else if (this.listViewErrorProtocol != null && this.listViewErrorProtocol.Visible)
			{
				this.listViewErrorProtocol.Focus();
			}
		}


		/// <summary>
		/// Text placed in the 2KE column for descriptors with Error2Channel set; UpdateLanguage
		/// replaces it with a translation.
		/// </summary>
		private string txt2ChErr = "Error";

		public NodeStatus()
		{
		    //
			// Required for Win Form Designer support
			//
			InitializeComponent();
			// Both lists fill the panel, and ShowSignalData and ShowErrorProtocol switch which one
			// is visible.
			listViewErrorProtocol.Dock = DockStyle.Fill;
			listViewData.Dock = DockStyle.Fill;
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NodeStatus));
			this.listViewData = new System.Windows.Forms.ListView();
			this.chSource = new System.Windows.Forms.ColumnHeader();
			this.chDescription = new System.Windows.Forms.ColumnHeader();
			this.ch2Kerror = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.listViewErrorProtocol = new System.Windows.Forms.ListView();
			this.colHdr1ErrorProtocol = new System.Windows.Forms.ColumnHeader();
			this.colHdr2Source = new System.Windows.Forms.ColumnHeader();
			this.propertyControl1 = new BelneVel.EscDiagnosis.PropertyControl();
			this.nodePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// nodePanel
			// 
			this.nodePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.listViewData,
																					this.listViewErrorProtocol,
																					this.propertyControl1});
			this.nodePanel.Location = new System.Drawing.Point(0, 16);
			this.nodePanel.Size = new System.Drawing.Size(281, 317);
			// 
			// nodeLabel
			// 
			this.nodeLabel.Size = new System.Drawing.Size(281, 16);
			// 
			// listViewData
			// 
			this.listViewData.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listViewData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.chSource,
																							this.chDescription,
																							this.ch2Kerror});
			this.listViewData.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.listViewData.FullRowSelect = true;
			this.listViewData.GridLines = true;
			this.listViewData.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewData.HideSelection = false;
			this.listViewData.LabelWrap = false;
			this.listViewData.MultiSelect = false;
			this.listViewData.Name = "listViewData";
			this.listViewData.StateImageList = this.imageList1;
			this.listViewData.TabIndex = 0;
			this.listViewData.View = System.Windows.Forms.View.Details;
			this.listViewData.SizeChanged += new System.EventHandler(this.listViewData_SizeChanged);
			this.listViewData.SelectedIndexChanged += new System.EventHandler(this.listViewData_SelectedIndexChanged);
			// 
			// chSource
			// 
			this.chSource.Text = "Source";
			// 
			// chDescription
			// 
			this.chDescription.Text = "Description";
			// 
			// ch2Kerror
			// 
			this.ch2Kerror.Text = "2KE";
			this.ch2Kerror.Width = 30;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 12);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// listViewErrorProtocol
			// 
			this.listViewErrorProtocol.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listViewErrorProtocol.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									this.colHdr1ErrorProtocol,
																									this.colHdr2Source});
			this.listViewErrorProtocol.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.listViewErrorProtocol.FullRowSelect = true;
			this.listViewErrorProtocol.GridLines = true;
			this.listViewErrorProtocol.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewErrorProtocol.HideSelection = false;
			this.listViewErrorProtocol.LabelWrap = false;
			this.listViewErrorProtocol.MultiSelect = false;
			this.listViewErrorProtocol.Name = "listViewErrorProtocol";
			this.listViewErrorProtocol.StateImageList = this.imageList1;
			this.listViewErrorProtocol.TabIndex = 7;
			this.listViewErrorProtocol.View = System.Windows.Forms.View.Details;
			this.listViewErrorProtocol.Visible = false;
			this.listViewErrorProtocol.SizeChanged += new System.EventHandler(this.listViewData_SizeChanged);
			this.listViewErrorProtocol.SelectedIndexChanged += new System.EventHandler(this.listViewData_SelectedIndexChanged);
			// 
			// colHdr1ErrorProtocol
			// 
			this.colHdr1ErrorProtocol.Text = "Source";
			// 
			// colHdr2Source
			// 
			this.colHdr2Source.Text = "Source";
			// 
			// propertyControl1
			// 
			this.propertyControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.propertyControl1.Name = "propertyControl1";
			this.propertyControl1.TabIndex = 8;
			this.propertyControl1.OnPropertyChanged += new BelneVel.EscDiagnosis.PropertyControl.PropertyChangedHandler(this.propertyControl1_OnPropertyChanged);
			// 
			// NodeStatus
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.nodePanel,
																		   this.nodeLabel});
			this.Name = "NodeStatus";
			this.Size = new System.Drawing.Size(281, 333);
			this.nodePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Passes the same translation function to the property control before calling its
		/// UpdateLanguage, then forces a redraw so that existing rows pick up the new texts.
		/// </summary>
		public override void UpdateLanguage()
		{
			Title = base.TranslationFunction("ESCDiagViewState");
			chSource.Text = base.TranslationFunction("ESCDiagState");
			chDescription.Text = base.TranslationFunction("ESCDiagValue");
			ch2Kerror.Text = base.TranslationFunction("ESCDiagErr2CH");
			txt2ChErr = base.TranslationFunction("ESCDiagError");
			colHdr1ErrorProtocol.Text = base.TranslationFunction("ESCDiagError");
			colHdr2Source.Text = base.TranslationFunction("ESCDiagNodeError");
			propertyControl1.TranslationFunction = base.TranslationFunction;
			propertyControl1.UpdateLanguage();
			ShowNodeStatus(true);
		}

		public void ShowNodeStatus(bool forceRedraw)
		{
			if (actNodeData == null)
			{
				Trace.WriteLine("NodeStatus.ShowNodeStatus: actNodeData == null", TraceLevel.Info.ToString());
				return;
			}

			if (selectedObject == null)
			{
				Trace.WriteLine("NodeStatus.ShowNodeStatus: selectedObject == null", TraceLevel.Info.ToString());
				return;
			}

			// Skips the redraw when the data reports IsDirty false and no redraw is forced.
			if (!actNodeData.IsDirty && forceRedraw==false)
			{
				return;
			}

			ShowListView(forceRedraw);
		}

		private void listViewData_SizeChanged(object sender, EventArgs e)
		{
			// Splits the data list's client width into 2/5, 2/5 and 1/5, minus 2 pixels each; a
			// width of 300 gives 118, 118 and 58. The error columns take half each, minus 2. Both
			// lists use this handler, so a resize of either one recomputes all five columns.
			chSource.Width = listViewData.ClientSize.Width / 5 * 2 - 2;
			chDescription.Width = listViewData.ClientSize.Width / 5 * 2 - 2;
			ch2Kerror.Width = listViewData.ClientSize.Width / 5 - 2;

			colHdr1ErrorProtocol.Width = listViewErrorProtocol.ClientSize.Width / 2 - 2;
			colHdr2Source.Width = listViewErrorProtocol.ClientSize.Width / 2 - 2;
		}

		public void ShowSignalData(bool forceRedraw)
		{
			if (this.TranslationFunction == null)
			{
				return;
			}
			if (forceRedraw)
			{
				Title = base.TranslationFunction("ESCDiagViewState");

				listViewErrorProtocol.Visible = false;
				listViewData.Visible = true;
				listViewData.CheckBoxes = false;
				listViewData.StateImageList = imageList1;
			}

			// First tries to update existing rows in place. If any enabled signal with a
			// descriptor has no matching row, the list counts as stale and is rebuilt below.
			bool itemsAreSame = true;

			if(selectedObject != null)
			{
				foreach(EscConfig.EscSignal es in selectedObject.Configuration.SignalList)
				{
					if(es.Enable == true)
					{
						EscData.BitDescriptor bDesc = actNodeData.Values[es.Tag];
						if(bDesc != null)
						{
							ListViewItem item = ItemIsInDataListView(bDesc);
							if (item == null)
							{
								itemsAreSame = false;
								break;
							}

							string err2CH = bDesc.Error2Channel ? txt2ChErr: string.Empty;
							item.SubItems[1].Text = bDesc.DisplayValue;
							item.SubItems[2].Text = err2CH;
							// Picks the signal's IconOn or IconOff index according to the
							// descriptor's Value; the index refers to imageList1, the state image
							// list.
							item.StateImageIndex = bDesc.Value ? es.IconOn: es.IconOff;
						}
					}
				}
			}

			// With no selected object itemsAreSame stays true, so the rebuild, which reads
			// selectedObject, does not run.
			if (!itemsAreSame)
			{   
				listViewData.Items.Clear();
				foreach(EscConfig.EscSignal es in selectedObject.Configuration.SignalList)
				{
					if(es.Enable == true)
					{
						EscData.BitDescriptor bDesc = actNodeData.Values[es.Tag];
						// Signals whose tag has no descriptor are traced and get no row.
						if(bDesc == null)
						{
							Trace.WriteLine("NodeStatus.ShowSignalData() : this.actNodeData.Values[\"" + es.Tag + "\"] not found.", TraceLevel.Info.ToString());
							continue;
						}

						string err2CH = bDesc.Error2Channel ? txt2ChErr: string.Empty;
						ListViewItem item = new ListViewItem(new string[] {bDesc.DisplayName, bDesc.DisplayValue, err2CH});
						item.StateImageIndex = bDesc.Value ? es.IconOn: es.IconOff;
						item.Tag = bDesc;
						listViewData.Items.Add(item);
					}
				}
			}

			// Selects the first row whenever rows exist and none is selected.
			if(listViewData.SelectedItems.Count == 0 && listViewData.Items.Count != 0)
			{
				listViewData.Items[0].Selected = true;
			}
		}

		/// <summary>
		/// Matches rows by reference between their Tag and the descriptor, and also refreshes the
		/// matched row's first-column text.
		/// </summary>
		private ListViewItem ItemIsInDataListView(EscData.BitDescriptor bDesc)
		{
			foreach (ListViewItem lvitem in listViewData.Items)
			{
				if (lvitem.Tag == bDesc)
				{
					lvitem.Text = bDesc.DisplayName;
					return lvitem;
				}
			}
			
			return null;
		}

		public void ShowErrorProtocol()
		{
			// Like ShowSignalData, returns while no translation function is set.
			if (this.TranslationFunction == null)
			{
				return;
			}
			// Title and visibility are switched before the null check, so with no selected object
			// the error list is shown with its earlier rows.
			Title = base.TranslationFunction("ESCDiagViewError");

			listViewData.Visible = false;
			listViewErrorProtocol.Visible = true;

			if(selectedObject == null)
			{
				Trace.WriteLine("NodeStatus.ShowErrorProtocol(): selectedObject == null", TraceLevel.Info.ToString());
				return;
			}

			listViewErrorProtocol.Items.Clear();

			// Without a recorded error, actNodeError is null and the list stays empty.
			if(actNodeError != null)
			{
				try
				{
					foreach(EscData.BitDescriptor bDesc in actNodeError.ErrorList)
					{
						// This signal object is built per row only to supply the IconOn or IconOff
						// index.
						EscConfig.EscSignal es = new EscConfig.EscSignal(bDesc.LanguageObject.MsgName, true, 0, 2);
						string errorSource;
						// With an empty message name the source column shows DisplayTrue or
						// DisplayFalse, depending on Value; otherwise it shows DisplayName.
						if(bDesc.LanguageObject.MsgName == string.Empty)
							errorSource = bDesc.Value ? bDesc.DisplayTrue : bDesc.DisplayFalse;
						else
							errorSource = bDesc.DisplayName;

						string nodeFunction;
					
						// With an empty parameter the column shows ErrorNode as two-digit
						// uppercase hex; for example, 10 becomes "Node-0A".
						if(bDesc.LanguageObject.MsgParameter == string.Empty)
							nodeFunction = "Node-" + this.actNodeError.ErrorNode.ToString("X02");
						else
							nodeFunction = bDesc.DisplayParameter;
					
						ListViewItem item = new ListViewItem(new string[] {errorSource ,nodeFunction});
						item.StateImageIndex = bDesc.Value ? es.IconOn: es.IconOff;
						item.Tag = bDesc;
						listViewErrorProtocol.Items.Add(item);
					}

					// Any exception in the loop or here is traced at error level, and rows added
					// before it stay in the list.
					if(listViewErrorProtocol.SelectedItems.Count == 0)
					{
						listViewErrorProtocol.Items[0].Selected = true;
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine("NodeStatus.ShowErrorProtocol(): Exception : " + e.Message, TraceLevel.Error.ToString());
				}
			}
		}

		/// <summary>
		/// The setter always forces a full redraw of the chosen page, even when the value does not
		/// change.
		/// </summary>
		public ShowPageType ShowProperties
		{
			get 
			{ 
				return showProperties;
			}
			set 
			{	
				showProperties = value;
				ShowListView(true);
			}
		}

		private void ShowListView(bool forceRedraw)
		{
			switch(this.showProperties)
			{
				case ShowPageType.ShowSignalData:
					this.ShowSignalData(forceRedraw);
					break;
				case ShowPageType.ErrorProtocol:
					this.ShowErrorProtocol();
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// The sender is whichever list view changed its selection, passed on unchanged.
		/// </summary>
		private void listViewData_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.evtGridSelected != null)
			{
				this.evtGridSelected(sender, e);
			}
		}

		/// <summary>
		/// Raises the property control's change again with the original sender and arguments.
		/// </summary>
		private void propertyControl1_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(this.evtPropertyChanged != null)
			{
				this.evtPropertyChanged(sender, e);
			}
		}
	}
}
