/*
 * Checks that NodeConfig's control-node constructor builds one child per signature character. Also
 * checks that EscConfig.Load fills the icon table, drops earlier networks, and empties the table
 * when the file is missing.
 */
using System.Collections;
using System.IO;
using Xunit;

namespace BelneVel.EscDiagnosis.Tests
{
	public class EscConfigTests
	{
		[Fact]
		public void ControlNodeHasOneChildPerSignatureCharacter()
		{
			Hashtable icons = new Hashtable();
			icons[EscData.EscNodeType.MFC3] = 8;
			icons[EscData.EscNodeType.KPS] = 10;
			// Longer than the signature; only the first three entries are read.
			int[] indices = new int[] {0, 1, 4, 0, 0};
			EscConfig.NodeConfig control = new EscConfig.NodeConfig("Robot Control 0", "RC0", "8A3", icons, indices);
			// Changing the array afterwards must not move the children: their ordinals stay 0, 1
			// and 4.
			indices[0] = 2;

			Assert.Equal(EscData.EscNodeType.Control, control.NodeType);
			Assert.Equal(3, control.ChildNodes.Count);
			EscConfig.NodeConfig mfc3 = (EscConfig.NodeConfig)control.ChildNodes[0];
			EscConfig.NodeConfig kps = (EscConfig.NodeConfig)control.ChildNodes[1];
			EscConfig.NodeConfig ci2 = (EscConfig.NodeConfig)control.ChildNodes[2];
			Assert.Equal(new object[] {EscData.EscNodeType.MFC3, EscData.EscNodeType.KPS, EscData.EscNodeType.ESCCI2},
				new object[] {mfc3.NodeType, kps.NodeType, ci2.NodeType});
			Assert.Equal(new int[] {0, 1, 4}, new int[] {mfc3.Ordinal, kps.Ordinal, ci2.Ordinal});
			// ESCCI2 has no entry in the icon table, so its index keeps the default 0.
			Assert.Equal(new int[] {8, 10, 0}, new int[] {mfc3.IconIndex, kps.IconIndex, ci2.IconIndex});
			Assert.Equal("KPS", kps.ShortCut);
			// Each child gets one enabled signal per bit descriptor of a fresh node, 18 here.
			Assert.Equal(18, kps.SignalList.Count);
			EscConfig.EscSignal first = (EscConfig.EscSignal)kps.SignalList[0];
			Assert.Equal("AA", first.Tag);
			Assert.True(first.Enable);
		}

		[Fact]
		public void LoadReadsTheIconOfEachNodeTypeAndAMissingFileLeavesNone()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<EscDiagnosis><Icon NodeType=\"KPS\" Index=\"3\" /><Icon NodeType=\"CI\" Index=\"7\" /></EscDiagnosis>");
			EscConfig config = new EscConfig();
			config.NetLibrary.Add(new EscConfig.NetConfig());
			config.Load("EscDiagnosis", file);
			// The network added before Load is gone even though the file exists.
			Assert.Empty(config.NetLibrary);
			Assert.Equal(2, config.Icons.Count);
			Assert.Equal(3, config.Icons[EscData.EscNodeType.KPS]);
			Assert.Equal(7, config.Icons[EscData.EscNodeType.CI]);

			// A missing file clears the icons before returning.
			config.Load("EscDiagnosis", file + ".missing");
			Assert.Empty(config.Icons);
			File.Delete(file);
		}
	}
}
