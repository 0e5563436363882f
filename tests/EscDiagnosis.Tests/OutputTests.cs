/*
 * Tests the signal viewer's bit colors and panel rebuild, and what TraceViewListener sends over
 * the network. The viewer's private panel table is read through reflection. The listener is
 * pointed at a local TcpListener on a free port so that its output can be captured.
 */
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace BelneVel.EscDiagnosis.Tests
{
	public class OutputTests
	{
		[Fact]
		public void SignalViewerShowsSetBitsLimeAndClearBitsCrimson()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			using (Host host = new Host())
			{
				host.WaitForNetwork();
				Panel[,] bits = (Panel[,])typeof(SignalViewer).GetField("panelTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Viewer);
				Host.WaitFor(delegate { return bits[0, 0] != null; });
				// node 2: byte 1 is 0x37, byte 4 is 0x35
				Assert.Equal(Color.Lime, bits[0, 2].BackColor);
				Assert.Equal(Color.Crimson, bits[3, 2].BackColor);
				Assert.Equal(Color.Lime, bits[24, 2].BackColor);
				Assert.Equal(Color.Crimson, bits[25, 2].BackColor);
				Assert.Equal(Color.Lime, bits[25, 0].BackColor);

				// fewer nodes: the panels are drawn anew and the old ones released
				Panel old = bits[0, 0];
				EscData twoNodes = new EscData();
				twoNodes.NodeCount = 2;
				twoNodes.Signatur = "8A";
				twoNodes.initSignatureStrings();
				host.Viewer.SetData(twoNodes);
				Assert.True(old.IsDisposed);
			}
		}

		[Fact]
		public void TraceViewListenerSendsLoginThenTraceMessages()
		{
			// Port 0 makes the system choose a free port, which is read back from LocalEndpoint.
			TcpListener viewer = new TcpListener(IPAddress.Loopback, 0);
			viewer.Start();
			int port = ((IPEndPoint)viewer.LocalEndpoint).Port;
			TraceViewListener listener = new TraceViewListener("127.0.0.1", port, 60);
			Assert.True(listener.IsConnected);
			using (TcpClient client = viewer.AcceptTcpClient())
			{
				listener.WriteLine("node 2 in error", "Info");
				client.ReceiveTimeout = 5000;
				StringBuilder received = new StringBuilder();
				byte[] buffer = new byte[1024];
				// Reads until the closing Trace tag, since TCP may split the text over several
				// reads; a read of 0 bytes means the connection closed early.
				while (!received.ToString().EndsWith("</Trace>"))
				{
					int count = client.GetStream().Read(buffer, 0, buffer.Length);
					Assert.True(count > 0);
					received.Append(Encoding.ASCII.GetString(buffer, 0, count));
				}
				// The listener sends a Login element first, then each message as a Trace element
				// with its timestamp and category.
				Assert.Matches("^<Login>[0-9]+</Login><Trace><Message Date=\"[0-9]{4}-[0-9]{2}-[0-9]{2} [0-9:]{8}\" Category=\"Info\">node 2 in error</Message></Trace>$", received.ToString());
			}
			listener.Close();
			viewer.Stop();

			// a viewer name that cannot be resolved leaves the listener disconnected
			Assert.False(new TraceViewListener("viewer..local", port, 60).IsConnected);
		}
	}
}
