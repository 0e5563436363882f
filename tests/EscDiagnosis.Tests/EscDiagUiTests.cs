/*
 * Drives the whole diagnosis UI inside a Host against data served by EscService, checking
 * navigator layout and blinking, signal and error pages, soft-key bars and enabling, translation
 * and short-cut editing. Most tests serve a telegram, build a Host and call WaitForNetwork before
 * touching controls, because the navigator and status lists are filled only after the first data
 * arrives. A later Serve call changes only what the next poll returns. Host.WaitFor polls a
 * condition until an asynchronous UI update has happened, and host.Ui.OnNewData can be replaced to
 * intercept each tick.
 */
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BelneVel.EscDiagnosis.Tests
{
	public class EscDiagUiTests
	{
		/// <summary>
		/// Returns the ordinals of a level's items in list order; ArrayList.ToArray(typeof(int))
		/// unboxes them so Assert.Equal can compare them with an int array.
		/// </summary>
		private static int[] Ordinals(NodeItemList items)
		{
			ArrayList ordinals = new ArrayList();
			foreach (NodeItem item in items)
			{
				ordinals.Add(item.Configuration.Ordinal);
			}
			return (int[])ordinals.ToArray(typeof(int));
		}

		/// <summary>
		/// The name label is the child control "itemLabel1"; its BackColor is what turns red for a
		/// node in error.
		/// </summary>
		private static Label NameLabel(NodeItem item)
		{
			return Host.Find<Label>(item, "itemLabel1");
		}

		[Fact]
		public void FirstDataBuildsOneGroupPerLevelAndBlinksTheFaultyNode()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			using (Host host = new Host())
			{
				host.WaitForNetwork();
				// The sample has five nodes. Ordinals 0, 1 and 4 sort into the first level and 2
				// and 3 into the second, while Items keeps ordinal order, as the names show.
				ArrayList levels = host.Navigator.LevelSortedNodeList;
				Assert.Equal(2, levels.Count);
				Assert.Equal(new int[] {0, 1, 4}, Ordinals((NodeItemList)levels[0]));
				Assert.Equal(new int[] {2, 3}, Ordinals((NodeItemList)levels[1]));
				EscConfig.NetConfig net = (EscConfig.NetConfig)host.Ui.Config.NetLibrary[0];
				Assert.Equal("RC0", ((EscConfig.NodeConfig)net.ChildNodes[0]).ShortCut);
				Assert.Equal("RC1", ((EscConfig.NodeConfig)net.ChildNodes[1]).ShortCut);
				Assert.Equal(new string[] {"MFC3", "KPS", "ESCCI2", "KPS", "CI"}, new string[] {
					host.Navigator.Items[0].NodeItemName, host.Navigator.Items[1].NodeItemName, host.Navigator.Items[2].NodeItemName,
					host.Navigator.Items[3].NodeItemName, host.Navigator.Items[4].NodeItemName});

				// The first node of the second level is ordinal 2. Blinking runs on a timer, so
				// the test waits for this label to turn red and then checks that no other name
				// label is red.
				NodeItem faulty = ((NodeItemList)levels[1])[0];
				Host.WaitFor(delegate { return NameLabel(faulty).BackColor == Color.Red; });
				foreach (NodeItem item in host.Navigator.Items)
				{
					if (item != faulty)
					{
						Assert.NotEqual(Color.Red, NameLabel(item).BackColor);
					}
				}

				// nodes taller than 70 pixels: the second level starts below the first
				host.Ui.Width = 1200;
				Assert.True(((NodeItemList)levels[0])[0].Height > 70);
				Assert.True(faulty.Top >= ((NodeItemList)levels[0])[0].Bottom);
			}
		}

		[Fact]
		public void AChangeReadWhileATickShowsTheDataIsShownOnALaterTick()
		{
			string healthy = EscService.Sample.Replace("35 0A", "37 0A") + EscService.NoError;
			// node1Changed differs from healthy only in node 1's record, so serving it makes the
			// next tick deliver new data to OnNewData.
			string node1Changed = healthy.Replace("01 37 00", "01 33 00");
			EscService.Serve(healthy);
			using (Host host = new Host())
			{
				host.WaitForNetwork();
				// panelTable is private, so reflection reads it; it is indexed as [bit row, node].
				Panel[,] bits = (Panel[,])typeof(SignalViewer).GetField("panelTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Viewer);
				bool first = true;
				host.Ui.OnNewData = delegate (EscData data)
				{
					host.Viewer.SetData(data);
					if (first)
					{
						// node 0 changes while this tick still shows the data
						first = false;
						// On the first tick this serves a change to node 0, turning byte 1 from
						// 0x37 to 0x36 and so clearing bit 0. It then sleeps 2.5 s, so the change
						// is read while this tick is still running.
						EscService.Serve(node1Changed.Replace("00 37 00", "00 36 00"));
						Thread.Sleep(2500);
					}
				};
				EscService.Serve(node1Changed);
				// Passes only if a later tick delivers node 0's change: bit row 0 of node 0 turns
				// Crimson because the bit is now clear.
				Host.WaitFor(delegate { return bits[0, 0] != null && bits[0, 0].BackColor == Color.Crimson; });
			}
		}

		[Fact]
		public void SelectedNodeListsItsSignalsAndTheSelectedRowShowsInNodeInfo()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			using (Host host = new Host())
			{
				host.WaitForNetwork();
				// From the starting selection, one move left lands on the node with ordinal 3.
				host.Navigator.MoveSelection(NodeNavigator.MoveType.Left);
				NodeItem selected = host.Navigator.SelectedItem;
				Assert.Equal(3, selected.Configuration.Ordinal);

				ListView list = host.StatusList("listViewData");
				Assert.True(list.Visible);
				Assert.Equal(selected.Configuration.SignalList.Count, list.Items.Count);
				// Row 9 of this node's list carries its BitDescriptor in Tag. Its subitems are the
				// name key, the state key and an empty third column.
				ListViewItem row = list.Items[9];
				EscData.BitDescriptor ena = (EscData.BitDescriptor)row.Tag;
				Assert.Equal("ENA", ena.Name);
				Assert.Equal(new string[] {"ESCDiagEStopX", "ESCDiagEStopXTrue", ""},
					new string[] {row.SubItems[0].Text, row.SubItems[1].Text, row.SubItems[2].Text});

				// Selecting the row makes NodeInfo show the same descriptor, its title and its
				// help key. The selected entry is placed below the title area.
				row.Selected = true;
				NodeInfo info = Host.Find<NodeInfo>(host.Ui, null);
				Assert.Same(ena, info.Bit);
				Assert.Equal("ESCDiagEStopX", info.Title);
				Assert.Equal("ESCDiagHelp7", info.Info);
				Assert.True(info.SelectedItem.Parent.Top + info.SelectedItem.Top >= info.TitleHeight);
			}
		}

		[Fact]
		public void ErrorProtocolSwitchesToTheErrorPageUntilSelectData()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			using (Host host = new Host())
			{
				host.WaitForNetwork();
				// Serving a CRC error switches the status to the error page with no soft key
				// pressed. The test waits because this happens on a later poll.
				EscService.Serve(EscService.Sample + EscService.CrcErrorAtNode0A);
				ListView errors = host.StatusList("listViewErrorProtocol");
				Host.WaitFor(delegate { return errors.Visible && errors.Items.Count > 0; });
				Assert.Equal(NodeStatus.ShowPageType.ErrorProtocol, host.Status.ShowProperties);
				Assert.Single(errors.Items);
				Assert.Equal("ESCDiagErrCRCErr", errors.Items[0].SubItems[0].Text);
				Assert.Equal("Node-0A", errors.Items[0].SubItems[1].Text);
				Assert.False(host.StatusList("listViewData").Visible);

				// SelectData leads back from the error page: the error list hides and the signal
				// list shows.
				host.Ui.SoftKeyPressed(EscDiagUi.SoftKeys.SelectData);
				Assert.Equal(NodeStatus.ShowPageType.ShowSignalData, host.Status.ShowProperties);
				Assert.True(host.StatusList("listViewData").Visible);
				Assert.False(errors.Visible);
			}

			// the error page before the host has set a translation function
			new NodeStatus().ShowProperties = NodeStatus.ShowPageType.ErrorProtocol;
		}

		[Fact]
		public void LogAndPageSoftKeysGiveTheFourBars()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			using (Host host = new Host())
			{
				// No network wait is needed here. Each soft key press records one bar name in
				// host.Bars, so five presses give five names in press order.
				host.Ui.SoftKeyPressed(EscDiagUi.SoftKeys.SelectLogOn);
				Assert.True(host.Ui.Logging);
				host.Ui.SoftKeyPressed(EscDiagUi.SoftKeys.SelectError);
				host.Ui.SoftKeyPressed(EscDiagUi.SoftKeys.SelectLogOff);
				Assert.False(host.Ui.Logging);
				host.Ui.SoftKeyPressed(EscDiagUi.SoftKeys.SelectData);
				host.Ui.SoftKeyPressed(EscDiagUi.SoftKeys.SelectEscData);
				Assert.Equal(new string[] {"skMain3", "skMain4", "skMain2", "skMain", "skESCDATA"}, host.Bars.ToArray(typeof(string)));
			}
		}

		[Fact]
		public void ResetIsOfferedAgainOnlyOnMfc3()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			using (Host host = new Host())
			{
				host.WaitForNetwork();
				// Reset disables its key at once and enables it again once the reset is done; the
				// test then waits for the network to be loaded again.
				host.Ui.SoftKeyPressed(EscDiagUi.SoftKeys.SelectReset);
				Assert.False((bool)host.Enabled[EscDiagUi.SoftKeys.SelectReset]);
				Host.WaitFor(delegate { return (bool)host.Enabled[EscDiagUi.SoftKeys.SelectReset]; });
				host.WaitForNetwork();
			}
			EscService.Serve(EscService.Sample + EscService.NoError);
			// Version 0x80 makes the proxy report MFC2. Enabled is cleared after the reset so that
			// the next enabling report can be caught, and that report leaves Reset disabled.
			WNS_EscService.EscFuncProxy.Version = 0x80;
			using (Host host = new Host())
			{
				Assert.Equal(EscProxy.MfcRevisionType.MFC2, host.Ui.MfcRevision);
				host.Ui.SoftKeyPressed(EscDiagUi.SoftKeys.SelectReset);
				host.Enabled.Clear();
				Host.WaitFor(delegate { return host.Enabled.Count > 0; });
				Assert.False((bool)host.Enabled[EscDiagUi.SoftKeys.SelectReset]);
			}
		}

		[Fact]
		public void WithoutServiceTheHostIsToldInternalError11()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			// Writes a port one above the served one, so the UI finds no service; the finally
			// block writes the served port back so that later tests connect.
			WNS_EscService.Program.WritePort(EscService.Port + 1);
			try
			{
				using (Host host = new Host())
				{
					// With no service the host receives ESCInternalERR11 and the navigator stays
					// empty.
					Host.WaitFor(delegate { return host.Messages.Contains(EscDiagUi.Messages.ESCInternalERR11); });
					Assert.Empty(host.Navigator.Items);
				}
			}
			finally
			{
				WNS_EscService.Program.WritePort(EscService.Port);
			}
		}

		[Fact]
		public void UpdateLanguageTranslatesCaptionsSignalsAndNodeNames()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			// The translation function prefixes every key with "de:", so each translated text
			// reads as its key with that prefix.
			using (Host host = new Host(delegate (string key) { return "de:" + key; }))
			{
				host.WaitForNetwork();
				host.Ui.UpdateLanguage();
				Assert.Equal("de:ESCDiagViewState", host.Status.Title);
				ListView list = host.StatusList("listViewData");
				Assert.Equal("de:ESCDiagState", list.Columns[0].Text);
				Assert.Equal("de:ESCDiagDrivesActiv", list.Items[0].Text);
				Assert.Equal("de:MFC3", host.Navigator.Items[0].Configuration.NodeName);
				Assert.Equal("de:SHORTCUT", Host.Find<Label>(host.Status, "lblShortCut").Text);
			}
		}

		[Fact]
		public void EditedShortCutRenamesTheNavigatorItem()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			using (Host host = new Host())
			{
				host.WaitForNetwork();
				host.Navigator.Selection = 1;
				NodeItem item = host.Navigator.SelectedItem;
				// The short-cut box shows the selected item's ShortCut. Typing into it writes
				// through to the configuration and renames the navigator item at once, with no
				// confirming step.
				TextBox shortCut = Host.Find<TextBox>(host.Status, "tbShortCut");
				Assert.Equal("KPS", shortCut.Text);

				shortCut.Text = "KPS-1";
				Assert.Equal("KPS-1", item.Configuration.ShortCut);
				Assert.Equal("KPS-1", item.NodeItemName);
			}
		}
	}
}
