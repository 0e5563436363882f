/*
 * Hosts an EscDiagUi beside a SignalViewer in one window and answers the control's callbacks:
 * keyword texts, softkey button enabling, a softkey-bar label and a message label. The constructor
 * lays out the controls and makes one button per EscDiagUi.SoftKeys value. It assigns every
 * callback before running InitializeComponent2, UpdateLanguage and StartEscDataAquisition, in that
 * order. Clicks flow back through SoftKeyPressed, and new data goes straight to the viewer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace BelneVel.EscDiagnosis.Example
{
	/// <summary>
	/// Does the robot HMI's part for EscDiagUi: softkey buttons, the softkey bar, messages and
	/// the language service, whose stand-in returns the key it is given.
	/// </summary>
	public class MainForm : Form
	{
		private EscDiagUi escDiagUi = new EscDiagUi();
		private SignalViewer signalViewer = new SignalViewer();
		private Label barLabel = new Label();
		private Label messageLabel = new Label();
		/// <summary>
		/// Filled for every enum value in the constructor, so EnableSoftKey finds a button for any
		/// defined key.
		/// </summary>
		private Hashtable buttons = new Hashtable();

		public MainForm()
		{
			Text = "ESC diagnosis";
			barLabel.Location = new Point(0, 0);
			barLabel.AutoSize = true;
			messageLabel.Location = new Point(200, 0);
			messageLabel.AutoSize = true;
			escDiagUi.Location = new Point(0, 24);
			// The viewer is placed from escDiagUi's width and the key panel from the viewer's
			// bottom, so these placements must keep this order.
			signalViewer.Location = new Point(escDiagUi.Right + 8, 24);
			FlowLayoutPanel keys = new FlowLayoutPanel();
			keys.Location = new Point(0, signalViewer.Bottom + 8);
			keys.Size = new Size(signalViewer.Right, 64);
			foreach (EscDiagUi.SoftKeys softKey in Enum.GetValues(typeof(EscDiagUi.SoftKeys)))
			{
				Button button = new Button();
				button.Text = softKey.ToString();
				button.AutoSize = true;
				// The tag carries the key so SoftKey_Click can recover it from the sender alone.
				button.Tag = softKey;
				button.Click += new EventHandler(SoftKey_Click);
				buttons[softKey] = button;
				keys.Controls.Add(button);
			}
			Controls.AddRange(new Control[] {barLabel, messageLabel, escDiagUi, signalViewer, keys});
			ClientSize = new Size(keys.Right, keys.Bottom);

			escDiagUi.TranslationFunction = new EscDiagUi.GetTranslation(Translate);
			escDiagUi.OnEnableSoftKey = new EscDiagUi.EnableSoftKey(EnableSoftKey);
			escDiagUi.SetSoftKeyBarFunction = new EscDiagUi.SetSoftKeyBar(ShowSoftKeyBar);
			escDiagUi.OnEscSendMessage += new EscDiagUi.EscMessageHandler(ShowMessage);
			escDiagUi.OnNewData = new EscDiagUi.OnDataAvailiable(signalViewer.SetData);
			escDiagUi.InitializeComponent2("EscDiagnosis");
			escDiagUi.UpdateLanguage();
			escDiagUi.StartEscDataAquisition();
		}

		private string Translate(string keyWord)
		{
			return keyWord;
		}

		private void EnableSoftKey(EscDiagUi.SoftKeys softKey, bool enable)
		{
			((Button)buttons[softKey]).Enabled = enable;
		}

		private void ShowSoftKeyBar(string keyWord)
		{
			barLabel.Text = keyWord;
		}

		private void ShowMessage(object sender, EscDiagUi.EscMsgEventArgs e)
		{
			// Falls back to the message ID's text when the event carries no message text.
			messageLabel.Text = (e.EscMessage != null) ? e.EscMessage : e.EscMessageID.ToString();
		}

		private void SoftKey_Click(object sender, EventArgs e)
		{
			escDiagUi.SoftKeyPressed((EscDiagUi.SoftKeys)((Button)sender).Tag);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Setting Exit is how the host asks the acquisition to end.
			escDiagUi.AquisitionState = EscDiagUi.AquisitionStateType.Exit;
			base.OnFormClosed(e);
		}

		[STAThread]
		public static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
