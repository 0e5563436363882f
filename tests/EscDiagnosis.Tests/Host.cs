using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share one ESC service, the registry and the X display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneVel.EscDiagnosis.Tests
{
	/// <summary>
	/// The ESC service stand-in, published once in this process on a port of its own.
	/// </summary>
	internal static class EscService
	{
		public const int Port = 6517;
		/// <summary>
		/// Five nodes, signature 8AA53; node 2 has both ENA channels set and its error bit clear.
		/// </summary>
		public const string Sample = "5\n24 03 00 00\n00 37 00 37 37 08\n01 37 00 37 37 0A\n02 37 00 37 35 0A\n03 37 00 37 37 05\n04 37 00 37 37 03\n";
		public const string NoError = "00 00 00 00 00 00";
		public const string CrcErrorAtNode0A = "0A 02 00 00 00 00";
		private static string dataFile;

		public static void Serve(string telegram)
		{
			if (dataFile == null)
			{
				dataFile = Path.GetTempFileName();
				WNS_EscService.Program.Start(dataFile, Port, 0xA0);
			}
			File.WriteAllText(dataFile, telegram);
			WNS_EscService.EscFuncProxy.Version = 0xA0;
			WNS_EscService.Program.WritePort(Port);
		}
	}

	/// <summary>
	/// Runs EscDiagUi in a form with the callbacks set as the example host sets them.
	/// </summary>
	internal class Host : IDisposable
	{
		public readonly Form Form = new Form();
		public readonly EscDiagUi Ui = new EscDiagUi();
		public readonly SignalViewer Viewer = new SignalViewer();
		public readonly ArrayList Bars = new ArrayList();
		public readonly ArrayList Messages = new ArrayList();
		public readonly Hashtable Enabled = new Hashtable();

		public Host() : this(delegate (string key) { return key; })
		{
		}

		public Host(EscDiagUi.GetTranslation translation)
		{
			Ui.TranslationFunction = translation;
			Ui.OnEnableSoftKey = delegate (EscDiagUi.SoftKeys softKey, bool enable) { Enabled[softKey] = enable; };
			Ui.SetSoftKeyBarFunction = delegate (string bar) { Bars.Add(bar); };
			Ui.OnEscSendMessage += delegate (object sender, EscDiagUi.EscMsgEventArgs e) { Messages.Add(e.EscMessageID); };
			Ui.OnNewData = new EscDiagUi.OnDataAvailiable(Viewer.SetData);
			Viewer.Left = Ui.Right;
			Form.Controls.Add(Ui);
			Form.Controls.Add(Viewer);
			Form.Show();
			Ui.InitializeComponent2("EscDiagnosis");
			Ui.UpdateLanguage();
			Ui.StartEscDataAquisition();
		}

		public NodeNavigator Navigator
		{
			get { return Find<NodeNavigator>(Ui, null); }
		}

		public NodeStatus Status
		{
			get { return Find<NodeStatus>(Ui, null); }
		}

		public ListView StatusList(string name)
		{
			return Find<ListView>(Status, name);
		}

		public void WaitForNetwork()
		{
			WaitFor(delegate { return Navigator.Items.Count == 5; });
		}

		public static T Find<T>(Control root, string name) where T : Control
		{
			foreach (Control child in root.Controls)
			{
				if (child is T && (name == null || child.Name == name))
				{
					return (T)child;
				}
				T found = Find<T>(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Pumps the form's messages, so EscDiagUi's timer runs, until the condition holds.
		/// </summary>
		public static void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		public void Dispose()
		{
			Ui.AquisitionState = EscDiagUi.AquisitionStateType.Exit;
			Ui.AquisitionThread.Join();
			Form.Dispose();
		}
	}
}
