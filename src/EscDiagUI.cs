/*
 * A Windows Forms user control that shows diagnosis data for a node network in three views: a
 * navigator grid of nodes, a status view and an info view. A background thread started by
 * StartEscDataAquisition connects to the proxy and stores a fresh snapshot in ActData about once
 * per second. The 500 ms UI timer picks up snapshots that are dirty or have errors, builds a
 * level-sorted node configuration from the first one, recolours the nodes, switches to the error
 * page when needed and passes the snapshot to OnNewData. The thread and the timer coordinate
 * through TimerBlocked, whose lock each tick holds for its whole run. The host supplies the soft
 * key callbacks, forwards key presses to SoftKeyPressed and must call InitializeComponent2 before
 * use.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis
{
	/// <summary>
	/// Gemeinsame Zusammenfassung für EscDiagUi.
	/// </summary>
	public class EscDiagUi : System.Windows.Forms.UserControl
	{
		#region Events
		/// <summary>
		/// Signature of the host's message handler; the event args carry either a text or a message
		/// id, never both.
		/// </summary>
		public delegate void EscMessageHandler(Object sender, EscMsgEventArgs e);
		/// <summary>
		/// Backing delegate for OnEscSendMessage; it is raised only through the two EscSendMessage
		/// overloads, which do nothing while it has no subscriber.
		/// </summary>
		private event EscMessageHandler evtSendMessage;
		[Description("Fired, when a message needs to be sent.")]
		[Category("Events")]
		public event EscMessageHandler OnEscSendMessage
		{
			add   
			{
				this.evtSendMessage += value;
			}
			remove
			{
				this.evtSendMessage -= value;
			}
		}
		#endregion // Events
		#region EnableSoftKey
		/// <summary>
		/// Host callback that enables or disables one soft key; SoftKeyEnable calls it only when it
		/// is set.
		/// </summary>
		public delegate void EnableSoftKey(SoftKeys softKey, bool enable);

		// Set-Methode
		private EnableSoftKey enableSoftKey = null;
		public EnableSoftKey OnEnableSoftKey
		{
			get { return this.enableSoftKey; }
			set { enableSoftKey = value; }
		}
		#endregion
		#region SetSoftKeyBar
		/// <summary>
		/// Host callback that switches the soft key bar by keyword, such as skMain to skMain4 or
		/// skESCDATA.
		/// </summary>
		public delegate void SetSoftKeyBar(string keyWord);

		// Set-Methode
		private SetSoftKeyBar setSoftKeyBar = null;
		public SetSoftKeyBar SetSoftKeyBarFunction
		{
			get { return this.setSoftKeyBar; }
			set { setSoftKeyBar = value; }
		}
		#endregion
		#region EventArgsclass
		/// <summary>
		/// Holds exactly one payload: the text constructor sets the id to None, and the id
		/// constructor sets the text to null.
		/// </summary>
		public class EscMsgEventArgs: EventArgs
		{
			private string escMessage;
			private Messages messageId;

			public string EscMessage
			{
				get { return escMessage; }
			}

			public Messages EscMessageID
			{
				get { return messageId; }
			}

			public EscMsgEventArgs(string msg)
			{
				escMessage = msg;
				messageId = Messages.None;
			}

			public EscMsgEventArgs(Messages id)
			{
				escMessage = null;
				messageId = id;
			}
		}
		#endregion
		#region TranslationFunction
		/// <summary>
		/// Translation delegate that UpdateLanguage and the acquisition thread hand on to the
		/// config, the three views and the proxy data; GetLanguageString does not use it.
		/// </summary>
		public delegate string GetTranslation(string keyWord);

		private GetTranslation translationFunction = null;
		public GetTranslation TranslationFunction
		{
			get { return this.translationFunction; }
			set { translationFunction = value; }
		}
		#endregion
		#region OnNewData
		/// <summary>
		/// Callback the timer tick runs on the UI thread with each snapshot it has processed.
		/// </summary>
		public delegate void OnDataAvailiable(EscData actData);

		private OnDataAvailiable onNewData = null;
		public OnDataAvailiable OnNewData
		{
			get { return this.onNewData; }
			set { onNewData = value; }
		}
		#endregion
		#region private data
		/// <summary>
		/// Guards actData and its hand-off to nodeStatus1, because the acquisition thread writes
		/// the snapshot while the UI thread reads it.
		/// </summary>
		private object actDataLock = new object();
		/// <summary>
		/// timer1_Tick holds this lock for its whole run, so the acquisition thread's TimerBlocked
		/// = true waits until a running tick has finished.
		/// </summary>
		private object timerBlockedLock = new object();
		/// <summary>
		/// True while the acquisition thread connects, reads or waits; any tick that sees it
		/// returns at once.
		/// </summary>
		private bool timerBlocked = false;
		/// <summary>
		/// While true, every tick without data raises ESCInternalERR11, which means every 500 ms
		/// until a snapshot arrives.
		/// </summary>
		public bool showESCInternalERR11 = true;
		/// <summary>
		/// Passed to escProxy.Read on each pass; setting it through Logging also flips showSkLogOn.
		/// </summary>
		private bool logging = false;
		private EscProxy escProxy = new EscProxy();
		/// <summary>
		/// Run reads data, Wait idles with ticks blocked, and Exit ends the acquisition loop.
		/// </summary>
		public enum AquisitionStateType {Run, Wait, Exit};
		private AquisitionStateType aquisitionState = AquisitionStateType.Run;
		private System.Threading.Thread aquisitionThread = null;
		private EscConfig escConfig = null;
		private string actSignatur = string.Empty;
		/// <summary>
		/// Network configuration built by the tick from the first snapshot; null makes the next
		/// processed tick rebuild it, which a proxy reset forces.
		/// </summary>
		private EscConfig.NetConfig actConfig = null;
		private EscData actData = null;
		/// <summary>
		/// Focus ring of the three views in the order navigator, status, info;
		/// ReInitializeComponent fills it and NextFocus cycles through it in that order.
		/// </summary>
		private ArrayList nodeList = new ArrayList();
		/// <summary>
		/// Cached revision; NONE means not yet known or the last query failed, so the MfcRevision
		/// property asks the proxy again.
		/// </summary>
		private EscProxy.MfcRevisionType mfcRevision = EscProxy.MfcRevisionType.NONE;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Panel nodePanel;
		private NodeNavigator nodeNavigator2;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Panel statusPanel;
		private NodeStatus nodeStatus1;
		private NodeInfo nodeInfo1;
		private System.Windows.Forms.Splitter splitter3;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;
		#endregion //private data
		#region INIT and DISPOSAL
		/// <summary>
		/// Kept so that ReInitializeComponent can reload the configuration again after a proxy
		/// reset.
		/// </summary>
		private string AssemblyName = string.Empty;

		/// <summary>
		/// timer1 is created enabled, so ticks start at once; until the acquisition thread delivers
		/// data they take the null-data path.
		/// </summary>
		public EscDiagUi()
		{
			InitializeComponent();
		    this.escConfig = new EscConfig();
			this.actData = null;
		}

		/// <summary>
		/// Initializes the user control.
		/// </summary>
		/// <param name="assemblyName"></param>
		public void InitializeComponent2(string assemblyName)
		{
			AssemblyName = assemblyName;
			// Loads the configuration and registers the views; ActConfig and the navigator items
			// are built later, from the first snapshot.
			ReInitializeComponent();
		}

		/// <summary>
		/// Reloads the configuration and uses this control's image list when the icon counts
		/// differ. It then rebuilds the focus ring, focuses the navigator and sets Logging to
		/// false, which also makes the log-on key show again.
		/// </summary>
		public void ReInitializeComponent()
		{
			this.escConfig.Load(AssemblyName, null);
			if(this.escConfig.IconLibrary.Images.Count != this.imageList1.Images.Count)
			{
				this.escConfig.IconLibrary = this.imageList1;
			}
			this.nodeList.Clear();
			this.nodeList.Add(this.nodeNavigator2);
			this.nodeList.Add(this.nodeStatus1);
			this.nodeList.Add(this.nodeInfo1);
			this.ResetFocus();
			this.nodeNavigator2.UiParent = this;
			this.nodeStatus1.UiParent = this;
			this.nodeInfo1.UiParent = this;
			Logging = false;
		}
		/// <summary> 
		/// Die verwendeten Ressourcen bereinigen.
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

		/// <summary>
		/// Reports the four arrow keys as input keys, so Windows Forms delivers them to this
		/// control instead of using them to move focus.
		/// </summary>
		protected override bool IsInputKey(Keys key)
		{
			if(key == Keys.Right)
			{
				return true;
			}
			else if(key == Keys.Up)
			{
				return true;
			}
			else if(key == Keys.Left)
			{
				return true;
			}
			else if(key == Keys.Down)
			{
				return true;
			}
			return base.IsInputKey (key);
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EscDiagUi));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.nodePanel = new System.Windows.Forms.Panel();
			this.statusPanel = new System.Windows.Forms.Panel();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.nodeInfo1 = new BelneVel.EscDiagnosis.NodeInfo();
			this.nodeStatus1 = new BelneVel.EscDiagnosis.NodeStatus();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.nodeNavigator2 = new BelneVel.EscDiagnosis.NodeNavigator();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.nodePanel.SuspendLayout();
			this.statusPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 500;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// nodePanel
			// 
			this.nodePanel.Controls.Add(this.statusPanel);
			this.nodePanel.Controls.Add(this.splitter2);
			this.nodePanel.Controls.Add(this.nodeNavigator2);
			this.nodePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nodePanel.Location = new System.Drawing.Point(0, 0);
			this.nodePanel.Name = "nodePanel";
			this.nodePanel.Size = new System.Drawing.Size(568, 464);
			this.nodePanel.TabIndex = 71;
			this.nodePanel.SizeChanged += new System.EventHandler(this.nodePanel_SizeChanged);
			// 
			// statusPanel
			// 
			this.statusPanel.Controls.Add(this.splitter3);
			this.statusPanel.Controls.Add(this.nodeInfo1);
			this.statusPanel.Controls.Add(this.nodeStatus1);
			this.statusPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusPanel.Location = new System.Drawing.Point(370, 0);
			this.statusPanel.Name = "statusPanel";
			this.statusPanel.Size = new System.Drawing.Size(281, 464);
			this.statusPanel.TabIndex = 73;
			this.statusPanel.SizeChanged += new System.EventHandler(this.statusPanel_SizeChanged);
			// 
			// splitter3
			// 
			this.splitter3.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter3.Location = new System.Drawing.Point(0, 333);
			this.splitter3.Name = "splitter3";
			this.splitter3.Size = new System.Drawing.Size(281, 3);
			this.splitter3.TabIndex = 76;
			this.splitter3.TabStop = false;
			// 
			// nodeInfo1
			// 
			this.nodeInfo1.Bit = null;
			this.nodeInfo1.ControlFocused = false;
			this.nodeInfo1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.nodeInfo1.Info = "textBox1";
			this.nodeInfo1.Location = new System.Drawing.Point(0, 333);
			this.nodeInfo1.Name = "nodeInfo1";
			this.nodeInfo1.Size = new System.Drawing.Size(281, 131);
			this.nodeInfo1.TabIndex = 75;
			this.nodeInfo1.Title = "nodeName";
			this.nodeInfo1.TranslationFunction = null;
			this.nodeInfo1.UiParent = null;
			this.nodeInfo1.OnNodeSelected += new BelneVel.EscDiagnosis.NodeBase.NodeSelectionHandler(this.nodeInfo1_OnNodeSelected);
			// 
			// nodeStatus1
			// 
			this.nodeStatus1.ActData = null;
			this.nodeStatus1.ControlFocused = false;
			this.nodeStatus1.Dock = System.Windows.Forms.DockStyle.Top;
			this.nodeStatus1.Location = new System.Drawing.Point(0, 0);
			this.nodeStatus1.Name = "nodeStatus1";
			this.nodeStatus1.SelectedObject = null;
			this.nodeStatus1.ShowProperties = BelneVel.EscDiagnosis.NodeStatus.ShowPageType.ShowSignalData;
			this.nodeStatus1.Size = new System.Drawing.Size(281, 333);
			this.nodeStatus1.TabIndex = 73;
			this.nodeStatus1.Title = "Status";
			this.nodeStatus1.TranslationFunction = null;
			this.nodeStatus1.UiParent = null;
			this.nodeStatus1.OnStatusGridSelected += new BelneVel.EscDiagnosis.NodeStatus.StatusGridSelectionHandler(this.nodeStatus1_OnStatusGridSelected);
			this.nodeStatus1.OnNodeSelected += new BelneVel.EscDiagnosis.NodeBase.NodeSelectionHandler(this.nodeStatus1_OnNodeSelected);
			this.nodeStatus1.OnPropertyChanged += new BelneVel.EscDiagnosis.NodeStatus.PropertyChangedHandler(this.nodeStatus1_OnPropertyChanged);
			// 
			// splitter2
			// 
			this.splitter2.Location = new System.Drawing.Point(367, 0);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(3, 464);
			this.splitter2.TabIndex = 72;
			this.splitter2.TabStop = false;
			// 
			// nodeNavigator2
			// 
			this.nodeNavigator2.AllowDrop = true;
			this.nodeNavigator2.ControlFocused = false;
			this.nodeNavigator2.Dock = System.Windows.Forms.DockStyle.Left;
			this.nodeNavigator2.Images = null;
			this.nodeNavigator2.Location = new System.Drawing.Point(0, 0);
			this.nodeNavigator2.Name = "nodeNavigator2";
			this.nodeNavigator2.NodesPerRow = 8;
			this.nodeNavigator2.Selection = -1;
			this.nodeNavigator2.Size = new System.Drawing.Size(367, 464);
			this.nodeNavigator2.TabIndex = 71;
			this.nodeNavigator2.Title = "ESC";
			this.nodeNavigator2.TranslationFunction = null;
			this.nodeNavigator2.UiParent = null;
			this.nodeNavigator2.OnNodeSelected += new BelneVel.EscDiagnosis.NodeBase.NodeSelectionHandler(this.nodeNavigator2_OnNodeSelected);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// EscDiagUi
			// 
			this.Controls.Add(this.nodePanel);
			this.Name = "EscDiagUi";
			this.Size = new System.Drawing.Size(568, 464);
			this.SizeChanged += new System.EventHandler(this.EscDiagUi_SizeChanged);
			this.nodePanel.ResumeLayout(false);
			this.statusPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		/// <summary>
		/// Runs only on the acquisition thread. It returns false when the proxy is not connected
		/// after Connect, or when Init or the revision query throws; an exception from Connect
		/// itself is not caught here.
		/// </summary>
		private bool ConnectToProxy()
		{
			this.escProxy.Connect();
			this.escProxy.ProxyData.TranslationFunction = this.TranslationFunction;
			this.escProxy.LogFile = "C:\\KRC\\Roboter\\Log\\EscDiagnosis.log";
			if(!this.escProxy.IsConnected)
			{
				return false;
			}
			try
			{
				this.escProxy.Init();
				mfcRevision = this.escProxy.MfcRevision();
			}
			catch(Exception e)
			{
				Trace.WriteLine("Exception @ EscDiagUi:ConnectToProxy() : " + e.Message, TraceLevel.Error.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Queries the proxy lazily while the cache is NONE; a failed query leaves NONE, so the
		/// next read tries again.
		/// </summary>
		public EscProxy.MfcRevisionType MfcRevision
		{
			get
			{
				if(this.mfcRevision == EscProxy.MfcRevisionType.NONE)
				{
					//try to get Revision and, if this fails, a default
					try
					{
						this.mfcRevision = this.escProxy.MfcRevision();
					}
					catch (Exception e)
					{
						Trace.WriteLine("Exception @ EscDiagUi:escProxy.MfcRevision() : " + e.Message, TraceLevel.Error.ToString());
						this.mfcRevision = EscProxy.MfcRevisionType.NONE;
					}
				}
				return this.mfcRevision;
			}
		}

		/// <summary>
		/// The reset key can be enabled only on revision MFC3; on any other revision, including
		/// NONE, it is always disabled.
		/// </summary>
		private void EnableResetSoftKey(bool enable)
		{
			if(MfcRevision == EscProxy.MfcRevisionType.MFC3)
			{
				SoftKeyEnable(SoftKeys.SelectReset, enable);
			}
			else
			{
				SoftKeyEnable(SoftKeys.SelectReset, false);
			}
		}

		/// <summary>
		/// Disabling the key first keeps a reset from being started twice; the tick enables it
		/// again once the proxy reports ResetExecuted.
		/// </summary>
		private void ResetMfc()
		{
			//Reset not visible twice
			EnableResetSoftKey(false);
			this.escProxy.EscReset();
		}

		/// <summary>
		/// Returns ESC_ERROR when nodeIndex is the error node of the itemIndex entry or of the
		/// error protocol, and that entry's status is ESC_ERROR. Example: with
		/// NodeList[3].ErrorNode == 3 and an error status, (3, 3) gives ESC_ERROR.
		/// </summary>
		private EscData.EscNodeStatus GetItemStatus(int nodeIndex, int itemIndex)
		{
			EscData.EscNodeStatus status = EscData.EscNodeStatus.ESC_OK;
			if(nodeIndex == this.actData.NodeList[itemIndex].ErrorNode)
			{
				if(this.actData.NodeList[itemIndex].NodeStatus == EscData.EscNodeStatus.ESC_ERROR)
				{
					status = EscData.EscNodeStatus.ESC_ERROR;
				}
			}
			if(nodeIndex ==	this.actData.ErrProt.ErrorNode)
			{
				if(this.actData.ErrProt.NodeStatus == EscData.EscNodeStatus.ESC_ERROR)
				{
					status = EscData.EscNodeStatus.ESC_ERROR;
				}
			}
			return status;
		}
		/// <summary>
		/// Returns the index of the first focused view in the ring, or -1 when none is focused.
		/// </summary>
		private int GetSelectedWindowIndex()
		{
			int selectedWindow = -1;
			for(int windowIndex = 0; windowIndex < this.nodeList.Count; windowIndex++)
			{
				NodeBase nodeWindow = (NodeBase) this.nodeList[windowIndex];
				if(nodeWindow.ControlFocused)
				{
					selectedWindow = windowIndex;
					break;
				}
			}
			return selectedWindow;
		}

		/// <summary>
		/// Marks only the given view as focused and clears the flag on the others; the chosen view
		/// also focuses its selected item.
		/// </summary>
		private void SetFocus(NodeBase nodeWindow)
		{
			for(int windowIndex = 0; windowIndex < this.nodeList.Count; windowIndex++)
			{
				NodeBase win = (NodeBase) this.nodeList[windowIndex];
				bool select = (nodeWindow == win);
				win.ControlFocused = select;
				if(select)
				{
					win.FocusSelectedItem();
				}
			}
		}

		/// <summary>
		/// The text passes through GetLanguageString, which returns it unchanged, before the event
		/// is raised.
		/// </summary>
		private void EscSendMessage(string msg)
		{
			if(evtSendMessage != null)
			{
				msg = GetLanguageString(msg);
				this.evtSendMessage(this, new EscMsgEventArgs(msg));
			}
		}

		private void EscSendMessage(Messages id)
		{
			if(evtSendMessage != null)
			{
				this.evtSendMessage(this, new EscMsgEventArgs(id));
			}
		}

		/// <summary>
		/// Call this method every time the UI is started or reset, e.g. after Connect/Disconnect.
		/// </summary>
		public void ResetFocus()
		{
			SetFocus(this.nodeNavigator2);
		}

		/// <summary>
		/// The user pressed a menue key
		/// </summary>
		/// <param name="softKey"></param>
		public void SoftKeyPressed(SoftKeys softKey)
		{
			// SelectLogging has no case here, so that key, like any unlisted value, does nothing.
			Trace.WriteLine("SoftKeyPressed: " + softKey.ToString());
			// focus changed
			switch(softKey)
			{
				case SoftKeys.SelectNextWindow:
					NextFocus();
					break;

				case SoftKeys.SelectReset:
					ResetMfc();
					break;

				// Logging also sets showSkLogOn, so the redrawn bar shows the opposite log key.
				case SoftKeys.SelectLogOn:
					this.Logging = true;
					this.ShowNewSoftKeyBar();
					break;

				case SoftKeys.SelectLogOff:
					this.Logging = false;
					this.ShowNewSoftKeyBar();
					break;

				case SoftKeys.SelectBack:
					this.NextFocus();
					this.ShowNewSoftKeyBar();
					break;
				// Clearing ShowSkError selects a bar without the error key (skMain2 or skMain4),
				// then the status view shows the error protocol for the navigator's selection.
				case SoftKeys.SelectError:
					this.ShowSkError = false;
					this.ShowNewSoftKeyBar();
					this.SelectErrorPage();
					break;

				case SoftKeys.SelectData:
					this.ShowSkError = true;
					this.ShowNewSoftKeyBar();
					this.SelectStatePage();
					break;
				
				// Marks the snapshot dirty so that the next tick processes it again.
				case SoftKeys.SelectEscData:
					if(this.ActData != null)
					{
						this.ActData.IsDirty = true;
					}
					this.SoftKeyBarSet("skESCDATA");
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Assigns each node a nesting Level, starting at index start. Outside a section, a KPS
		/// entry opens a section, and a CI, ESCCI2 or ESCCI3 entry lowers the level. Inside a
		/// section, a CI-type entry closes it at the current level and records that level. A second
		/// KPS inside a section recurses from its own index at level + 1 and returns that result.
		/// Example: KPS, A, CI, KPS, B, KPS, C, CI gives levels 0,0,0,0,0,1,1,1 and returns 1.
		/// </summary>
		private int SetLevels(int start, int level)
		{
			bool sectionOpen = false;
			EscData data = this.ActData;
			int retVal = 0;
			for(int i=start; i<data.signatureStrings.Length; i++)
			{
				if(!sectionOpen)
				{
					data.NodeList[i].Level = level;
					// Types are matched against the uppercase hex text of the enum's byte value,
					// without padding, as the signature strings hold them.
					if(data.signatureStrings[i] == ((byte)EscData.EscNodeType.KPS).ToString("X"))
					{
						sectionOpen = true;
					}
					else if(data.signatureStrings[i] == ((byte)EscData.EscNodeType.CI).ToString("X") || 
						data.signatureStrings[i] == ((byte)EscData.EscNodeType.ESCCI2).ToString("X") || 
						data.signatureStrings[i] == ((byte)EscData.EscNodeType.ESCCI3).ToString("X"))
					{
						level--;
						data.NodeList[i].Level = level;
					}
				}
				else if(data.signatureStrings[i] == ((byte)EscData.EscNodeType.CI).ToString("X") || 
						data.signatureStrings[i] == ((byte)EscData.EscNodeType.ESCCI2).ToString("X") || 
						data.signatureStrings[i] == ((byte)EscData.EscNodeType.ESCCI3).ToString("X"))
				{
					data.NodeList[i].Level = level;
					sectionOpen = false;
					retVal = level;
				}
				else if(data.signatureStrings[i] == ((byte)EscData.EscNodeType.KPS).ToString("X"))
				{
					return (SetLevels(i, level + 1));
				}
				else
				{
					data.NodeList[i].Level = level;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Together with showSkLogOn, this flag picks one of the four main soft key bars in
		/// ShowNewSoftKeyBar.
		/// </summary>
		private bool showSkError= true;
		private bool ShowSkError
		{
			get
			{
				return this.showSkError;
			}
			set
			{
				this.showSkError = value;
			}
		}

		private bool showSkLogOn = true;
		private bool ShowSkLogOn
		{
			get
			{
				return this.showSkLogOn;
			}
			set
			{
				this.showSkLogOn = value;
			}
		}

		/// <summary>
		/// Go to the next UI component.
		/// </summary>
		public void NextFocus()
		{
			int focusWindow = this.GetSelectedWindowIndex();
			// Moves to the next view and wraps around; -1 (no focus) starts at 0. Example: with
			// three views and focus on 2, (2 + 1) % 3 gives 0.
			focusWindow = (focusWindow == - 1) ? 0 : (focusWindow + 1) % this.nodeList.Count;
			NodeBase nodeWindow = (NodeBase) this.nodeList[focusWindow];
			// Skips hidden views, trying at most as many times as there are views; if all are
			// hidden it stops on a hidden one.
			for(int i = 0; !nodeWindow.Visible && i < this.nodeList.Count; ++i)
			{
				focusWindow = (focusWindow + 1) % this.nodeList.Count;
				nodeWindow = (NodeBase) this.nodeList[focusWindow];
			}
			this.SetFocus(nodeWindow);
			ShowNewSoftKeyBar();
		}

		/// <summary>
		/// Returns the tag unchanged; no translation happens here.
		/// </summary>
		public string GetLanguageString(string tag)
		{
			return(tag);
		}

		/// <summary>
		/// Does nothing without a translation function. Otherwise it pushes the function to the
		/// config, the views and the proxy data, then refreshes each view.
		/// </summary>
		public void UpdateLanguage()
		{
			Trace.WriteLine("EscDiagUi.UpdateLanguage()");
			if (this.TranslationFunction != null)
			{
				this.escConfig.UpdateLanguage(TranslationFunction);
				this.nodeNavigator2.TranslationFunction = TranslationFunction;
				this.nodeStatus1.TranslationFunction = TranslationFunction;
				this.nodeInfo1.TranslationFunction = TranslationFunction;
				if (this.escProxy != null)
				{
					if (this.escProxy.ProxyData != null)
					{
						this.escProxy.ProxyData.TranslationFunction = TranslationFunction;
						this.escProxy.ProxyData.UpdateLanguage();
					}
				}
				this.nodeNavigator2.UpdateLanguage();
				this.nodeStatus1.UpdateLanguage();
				this.nodeStatus1.ShowNodeStatus(true);
				this.nodeInfo1.UpdateLanguage();
			}
		}

		#region Events handling
		/* ----------------------- node control ------------------------- */

		private void nodeNavigator2_OnNodeSelected(object sender, NodeBase.ClickedEventArgs e)
		{
			// A click on empty space keeps the previous object but still redraws the status view
			// and focuses the navigator.
			if((e.Item != null))
			{
				this.nodeStatus1.SelectedObject = e.Item;
			}

			this.nodeStatus1.ShowNodeStatus(true);
			this.SetFocus(nodeNavigator2);
		}

		private void nodeStatus1_OnNodeSelected(object sender, NodeBase.ClickedEventArgs e)
		{
			this.SetFocus(nodeStatus1);
			this.ShowNewSoftKeyBar();
		}

		private void nodeInfo1_OnNodeSelected(object sender, NodeBase.ClickedEventArgs e)
		{
			this.SetFocus(nodeInfo1);
		}
		#endregion // Events handling

		/* ----------------------- EscDiagUi ------------------------- */

		private void EscDiagUi_SizeChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Keeps 284 pixels for the status panel. Example: a client width of 568 gives the
		/// navigator a width of 284.
		/// </summary>
		private void nodePanel_SizeChanged(object sender, System.EventArgs e)
		{
			System.Drawing.Size size = this.ClientSize;
			int width = size.Width - 284;

			this.nodeNavigator2.Size = new Size(width, this.nodeNavigator2.Size.Height);
		}

		/// <summary>
		/// The status view takes 80% of the panel height. Example: 464 * 80 / 100 = 371 pixels.
		/// </summary>
		private void statusPanel_SizeChanged(object sender, System.EventArgs e)
		{
			this.nodeStatus1.Size = new Size(this.nodeStatus1.Size.Width, this.statusPanel.Height * 80 / 100);
		}

		private void nodeStatus1_OnStatusGridSelected(object sender, EventArgs e)
		{
			ListView view = sender as ListView;
			// The info view is cleared first, so any selection other than one item tagged with a
			// BitDescriptor leaves it empty.
			this.nodeInfo1.Bit = null;
			if(view == null)
			{
				return;
			}
			if(view.SelectedItems == null)
			{
				return;
			}
			if(view.SelectedItems.Count != 1)
			{
				return;
			}
			ListViewItem item = view.SelectedItems[0];
			if(item == null)
			{
				return;
			}
			EscData.BitDescriptor d = item.Tag as EscData.BitDescriptor;
			if(d == null)
			{
				return;
			}
			this.nodeInfo1.Bit = d;
		}

		/// <summary>
		/// After an edit, the item's icon and short name are refreshed from its configuration; for
		/// a Control node the active network also takes the configuration's name.
		/// </summary>
		private void nodeStatus1_OnPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			NodeItem item = e.Item as NodeItem;
			if(item != null)
			{
				EscConfig.NodeConfig config = item.Configuration;
				if(config != null)
				{
					item.Image = this.escConfig.IconLibrary.Images[config.IconIndex];
					item.NodeItemName = config.ShortCut;
					if(config.NodeType == EscData.EscNodeType.Control)
					{
						this.actConfig.NodeName = config.ConfigName;
					}
				}
			}
		}


		public AquisitionStateType AquisitionState
		{
			get{return this.aquisitionState;}
			set{this.aquisitionState = value;}
		}

		public Thread AquisitionThread
		{
			get{return this.aquisitionThread;}
		}

		public EscConfig Config
		{
			get{return this.escConfig;}
		}

		/// <summary>
		/// Setting this only stores the value and flips showSkLogOn; the soft key bar is not
		/// redrawn here.
		/// </summary>
		public bool Logging
		{
			get{return this.logging;}
			set
			{
				this.logging = value;
				this.showSkLogOn = !(value);
			}
		}

		/// <summary>
		/// The setter acts on edges. Rising acts like pressing SelectError, and falling acts like
		/// SelectData. An unchanged value only redraws the status view with ShowNodeStatus(false).
		/// The tick feeds in the error protocol's HasError flag.
		/// </summary>
		public bool ErrorTrigger
		{
			get
			{
				return this.errorTrigger;
			}
			set
			{
				if(value && !this.errorTrigger)
				{
					SoftKeyPressed(SoftKeys.SelectError);
					this.errorTrigger = value;
				}
				else if(!value && this.errorTrigger)
				{
					SoftKeyPressed(SoftKeys.SelectData);
					this.errorTrigger = value;
				}
				else
				{
					this.errorTrigger = value;
					this.nodeStatus1.ShowNodeStatus(false);
				}
			}
		}
		bool errorTrigger = false;

		public bool TimerBlocked
		{
			get
			{
				bool ret;
				lock(this.timerBlockedLock)
				{
					ret = this.timerBlocked;
				}
				return ret;
			}
			set
			{
				lock(this.timerBlockedLock)
				{
					this.timerBlocked = value;
				}
			}
		}

		/// <summary>
		/// The setter also hands the same snapshot to the status view while holding the lock.
		/// </summary>
		public EscData ActData
		{
			get
			{
				EscData data;
				lock(this.actDataLock)
				{
					data = this.actData;
				}
				return data;
			}
			set
			{
				lock(this.actDataLock)
				{
					this.actData = value;
					this.nodeStatus1.ActData = value;
				}
			}
		}

	    /// <summary>
	    /// Null only stores. A non-null value clears the navigator and adds one item per grandchild
	    /// node, with the icon at its IconIndex. The items of each child node are grouped into one
	    /// list for LevelSortedNodeList, and the navigator is then redrawn.
	    /// </summary>
	    EscConfig.NetConfig ActConfig
		{
			get
			{
				return this.actConfig;
			}
			set
			{
				this.actConfig = value;
				if(this.actConfig != null)
				{
					ArrayList list = new ArrayList();
					nodeNavigator2.Clear();
					foreach(EscConfig.NodeConfig node in this.actConfig.ChildNodes)
					{
						NodeItemList itemList = new NodeItemList();
						foreach(EscConfig.NodeConfig item in node.ChildNodes)
						{
							NodeItem nodeItem = new NodeItem();
							nodeItem.Image = this.escConfig.IconLibrary.Images[item.IconIndex];
							nodeItem.NodeItemName = item.ShortCut;
							nodeItem.Configuration = item;
							nodeNavigator2.Add(nodeItem);
							itemList.Add(nodeItem);
						}
						list.Add(itemList);
					}
					nodeNavigator2.LevelSortedNodeList = list;
					nodeNavigator2.DrawNodes();
				}
			}
		}

		/* ------------------- SoftKeyBar control -------------------- */

		private void SelectStatePage()
		{
			this.nodeStatus1.ShowProperties = NodeStatus.ShowPageType.ShowSignalData;
			this.SelectPropertyItem(this.nodeNavigator2);
		}

		private void SelectErrorPage()
		{
			this.nodeStatus1.ShowProperties = NodeStatus.ShowPageType.ErrorProtocol;
			this.SelectPropertyItem(this.nodeNavigator2);
		}

		private void SelectPropertyItem(NodeNavigator navigatorWindow)
		{
			this.nodeStatus1.SelectedObject = navigatorWindow.SelectedItem;
		}

		private void SoftKeyEnable(SoftKeys softKey, bool enable)
		{
			if(enableSoftKey != null)
			{
				enableSoftKey(softKey, enable);
			}
		}

		private void SoftKeyBarSet(string skBar)
		{
			if(setSoftKeyBar !=null)
			{
				setSoftKeyBar(skBar);
			}
		}

		/// <summary>
		/// Both flags true gives skMain; error hidden with log-on shown gives skMain2; error shown
		/// with log-off gives skMain3; both false gives skMain4.
		/// </summary>
		private void ShowNewSoftKeyBar()
		{
			if(this.ShowSkError == true && this.showSkLogOn == true)
			{
				this.setSoftKeyBar("skMain");
			}
			else if(this.ShowSkError == false && this.showSkLogOn == true)
			{
				this.setSoftKeyBar("skMain2");
			}
			else if(this.ShowSkError	== true && this.showSkLogOn == false)
			{
				this.setSoftKeyBar("skMain3");
			}
			else if(this.ShowSkError == false && this.showSkLogOn == false)
			{
				this.setSoftKeyBar("skMain4");
			}
		}

		/* ------------------- AquisitionLoop control ----------------- */
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			// The whole tick holds the lock of TimerBlocked, so the acquisition thread cannot start
			// a read, which changes the snapshot in place, while a tick shows it; a tick that comes
			// during a read returns here.
			lock(this.timerBlockedLock)
			{
				if(this.timerBlocked)
				{
					return;
				}
				if(this.escProxy == null)
				{
					Trace.WriteLine("timer1_Tick : (this.escProxy == null).");
					return;
				}
				try
				{
					// After a proxy reset, the tick enables the reset key again and drops the
					// configuration so it is rebuilt. It marks the data dirty, reloads, and skips
					// the rest of this tick. Exceptions are only logged.
					if(this.escProxy.ResetExecuted)
					{
						this.escProxy.ResetExecuted = false;
						EnableResetSoftKey(true);
						this.ActConfig = null;
						if(this.ActData != null)
						{
							this.ActData.IsDirty = true;
						}
						this.ReInitializeComponent();
						return;
					}
				}
				catch(Exception e1)
				{
					Trace.WriteLine("EscDiagUI.timer1_Tick: @ this.escProxy.ResetExecuted: " + e1.ToString());
				}

				if(this.ActData == null)
				{
					if(this.showESCInternalERR11)
					{
						this.EscSendMessage(Messages.ESCInternalERR11);
					}
					Trace.WriteLine("timer1_Tick : (this.ActData == 0).");
					return;
				}

				// Nothing new: the snapshot is neither dirty nor in error.
				if(!this.ActData.IsDirty && !this.ActData.HasError)
				{
					return;
				}
				// Ticks are switched off while this one processes the snapshot and switched on
				// again at the end.
				this.timer1.Enabled = false;

				// Builds one node group per level, from 0 to max. Each group joins the signatures
				// of the nodes at that level and puts their NodeList positions in the first c
				// slots of indices. Example: levels 0,0,1 give RC0 with positions 0 and 1, and RC1
				// with position 2.
				if(this.actConfig == null)
				{
					EscConfig.NetConfig config = new EscConfig.NetConfig();
					int max = this.SetLevels(0, 0);
					int[] indices = new int[this.ActData.signatureStrings.Length];
					for(int i = 0; i <= max; i++)
					{
						string s = string.Empty;
						int c = 0;
						for (int j = 0; j < this.ActData.signatureStrings.Length; j++)
						{
							if (this.actData.NodeList[j].Level == i)
							{
								s += this.ActData.signatureStrings[j];
								indices[c] = j;
								c++;
							}
						}
						EscConfig.NodeConfig node = new EscConfig.NodeConfig("Robot Control " + i, "RC" + i, s, this.escConfig.Icons, indices);
						config.ChildNodes.Add(node);
					}
					this.ActConfig = config;
					this.escConfig.NetLibrary.Add(this.ActConfig);
					// Selects the first navigator item so the status view has something to show.
					this.nodeNavigator2.Selection = 0;
				}
				foreach(NodeItem item in nodeNavigator2.Items)
				{
					// Each item is checked against its own ordinal, both as the node index and as
					// the entry to look up.
					EscData.EscNodeStatus nodeStatus = this.GetItemStatus(item.Configuration.Ordinal, item.Configuration.Ordinal);
					item.UpdateItem(nodeStatus);
				}
				if(nodeNavigator2.SelectedItem != null)
				{
					nodeStatus1.SelectedObject = nodeNavigator2.SelectedItem;
					// Passing the error flag through ErrorTrigger switches to the error page or
					// back only when the flag changes.
					this.ErrorTrigger = this.actData.ErrProt.HasError; 
				}

				if(this.onNewData != null)
				{
					this.onNewData(this.ActData);
				}

				// Cleared so that later ticks skip until a new read or the SelectEscData key marks
				// the snapshot again.
				this.ActData.IsDirty = false;
				this.timer1.Enabled = true;
			}
		}
		
		/// <summary>
		/// Creates and starts a new thread on each call, in state Run.
		/// </summary>
		public void StartEscDataAquisition()
		{
			this.aquisitionThread = new Thread(new ThreadStart(AquisitionLoop));
			AquisitionState = AquisitionStateType.Run;
			this.aquisitionThread.Start();
		}

		/// <summary>
		/// Each pass sleeps one second. In Run it blocks ticks, connects if needed and reads. A
		/// failed connect clears ActData and retries on the next pass. A null read keeps the
		/// previous snapshot. Wait leaves ticks blocked, and Exit ends the thread.
		/// </summary>
		private void AquisitionLoop()
		{
			try
			{
				// Any exception here is ignored, so the loop starts even if the proxy data cannot
				// be set up yet.
				this.escProxy.ProxyData.TranslationFunction = this.TranslationFunction;
				this.escProxy.LogFile = "C:\\KRC\\Roboter\\Log\\EscDiagnosis.log";
			}
			catch
			{
			}
			bool run = true;
			while(run)
			{
				switch(AquisitionState)
				{
					case AquisitionStateType.Exit:
						run = false;
						break;

					case AquisitionStateType.Wait:
						TimerBlocked = true;
						Thread.Sleep(1000);
						break;

					case AquisitionStateType.Run:
						TimerBlocked = true;
						if(!this.escProxy.IsConnected)
						{
							if(this.ConnectToProxy())
							{
								this.escProxy.ProxyData.TranslationFunction = this.TranslationFunction;
								this.escProxy.ProxyData.UpdateLanguage();
							}
							else
							{
								this.ActData = null;
								TimerBlocked = false;
								Thread.Sleep(1000);
								break;
							}
						}
						EscData data = this.escProxy.Read(this.logging);
						if(data != null)
						{
							this.ActData = data;
						}
						TimerBlocked = false;
						Thread.Sleep(1000);
						break;
				}
			}
		}

		/// <summary>
		/// Pausing leaves the thread alive in Wait and stops the timer; resuming sets Run and
		/// restarts the timer.
		/// </summary>
		public void RunAquisition(bool run)
		{
			if(run)
			{
				this.AquisitionState = AquisitionStateType.Run;
				this.timer1.Enabled = true;
			}
			else
			{
				this.AquisitionState = AquisitionStateType.Wait;
				this.timer1.Enabled = false;
			}
		}

		public enum SoftKeys : int
		{
			SelectNextWindow = 10,
			SelectReset = 13,
			SelectLogOn = 18,
			SelectLogOff = 19,
			SelectBack = 22,
			SelectError = 23,
			SelectData = 24,
			SelectLogging = 25,
			SelectEscData = 30 // softkey level switch
		}

		/// <summary>
		/// ESCInternalERR11 is raised by the tick while no snapshot is available and
		/// showESCInternalERR11 is set.
		/// </summary>
		public enum Messages : int
		{
			None = 0,
			ESCErrSignature = 1,
			ESCInternalERR11 = 122
		}
	}
}
