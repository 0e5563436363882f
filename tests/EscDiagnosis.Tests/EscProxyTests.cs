/*
 * Tests EscProxy directly against EscService: node records and signature, PIC versions, error
 * protocols, log lines, MFC revision, reset and a telegram without a data type. Each test serves a
 * telegram text first. Every Read builds its EscData from whatever is currently served, so a later
 * Serve call changes only the reads that follow it.
 */
using System.IO;
using Xunit;

namespace BelneVel.EscDiagnosis.Tests
{
	public class EscProxyTests
	{
		[Fact]
		public void ReadGivesNodeBytesAndSignature()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			EscProxy proxy = new EscProxy();
			Assert.True(proxy.IsConnected);
			Assert.Equal(5, proxy.GetNodes());
			EscData data = proxy.Read(false);
			Assert.Equal(5, data.NodeCount);
			Assert.Equal(EscData.EscDataType.ESC_DATA_DIAG | EscData.EscDataType.ESC_DATA_ERRPROT, data.Type);
			// Each node's DataBuffer holds its record's six bytes, beginning with the node number.
			Assert.Equal(new byte[] {0x02, 0x37, 0x00, 0x37, 0x35, 0x0A}, data.NodeList[2].DataBuffer);
			// The signature has one character per node, five here, and signatureStrings splits it
			// into those characters.
			Assert.Equal("8AA53", data.Signatur);
			Assert.Equal(new string[] {"8", "A", "A", "5", "3"}, data.signatureStrings);
			// The data reports an error from a node even though the error protocol itself holds
			// none.
			Assert.True(data.HasError);
			Assert.False(data.ErrProt.HasError);

			// node 4 turns from type 3 to type 2, the node count stays
			EscService.Serve(EscService.Sample.Replace("37 03", "37 02") + EscService.NoError);
			Assert.Equal("8AA52", proxy.Read(false).Signatur);
		}

		[Fact]
		public void ReadGivesPicVersionsAfterTheDiagnosisRecords()
		{
			// Two nodes, two diagnosis records, then one PIC record per node. Versions are read
			// low byte first: 34 12 gives 0x1234 and 78 56 gives 0x5678, and for node 1, 01 02
			// gives 0x0201.
			EscService.Serve("2\n0C 11 00 00\n00 37 00 37 37 08\n01 37 00 37 37 0A\n00 34 12 78 56 00\n01 01 02 03 04 00\n" + EscService.NoError);
			EscData data = new EscProxy().Read(false);
			Assert.Equal(0x1234u, data.NodeList[0].PicAVersion);
			Assert.Equal(0x5678u, data.NodeList[0].PicBVersion);
			Assert.Equal(0x0201u, data.NodeList[1].PicAVersion);
			// The PIC records leave the diagnosis bytes in place.
			Assert.Equal(0x0A, data.NodeList[1].DataBuffer[5]);
		}

		[Fact]
		public void ErrorProtocolKeepsTheLastSignatureFromTheRegistry()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			new EscProxy().Read(false);
			// A fresh proxy that reads an altered sample with a CRC error still reports the
			// signature of the earlier healthy read.
			EscService.Serve(EscService.Sample.Replace("08\n", "0F\n") + EscService.CrcErrorAtNode0A);
			EscData data = new EscProxy().Read(false);
			Assert.True(data.ErrProt.HasError);
			Assert.Equal("CRC_ERR", data.ErrProt.ErrorList[0].Name);
			Assert.Equal(0x0A, data.ErrProt.ErrorNode);
			Assert.Equal("8AA53", data.Signatur);
		}

		[Fact]
		public void LogLineIsWrittenWhenLoggingIsOnAndANodeChanged()
		{
			string log = Path.GetTempFileName();
			EscService.Serve(EscService.Sample + EscService.NoError);
			EscProxy proxy = new EscProxy();
			proxy.LogFile = log;
			proxy.Read(true);
			string[] lines = File.ReadAllLines(log);
			Assert.Single(lines);
			Assert.Contains(";8AA53;5;03;0;00;37;00;37;37;08;01;", lines[0]);

			// With IsDirty cleared and unchanged data, a logged read writes nothing. A changed
			// read with logging off writes nothing either.
			proxy.ProxyData.IsDirty = false;
			proxy.Read(true);
			EscService.Serve(EscService.Sample.Replace("35 0A", "37 0A") + EscService.NoError);
			proxy.Read(false);
			Assert.Single(File.ReadAllLines(log));
			EscService.Serve(EscService.Sample + EscService.NoError);
			// The original sample differs from the last read, so this logged read adds the second
			// line.
			proxy.Read(true);
			Assert.Equal(2, File.ReadAllLines(log).Length);

			// a log file that cannot be opened, here one in a folder that is a file
			EscProxy unlogged = new EscProxy();
			// The log path lies inside a file, so the log cannot be opened; Read must still return
			// data.
			unlogged.LogFile = Path.Combine(log, "EscDiagnosis.log");
			Assert.NotNull(unlogged.Read(true));
			File.Delete(log);
		}

		[Fact]
		public void MfcRevisionKeepsTheTopThreeBitsOfTheVersion()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			EscProxy proxy = new EscProxy();
			Assert.Equal(EscProxy.MfcRevisionType.MFC3, proxy.MfcRevision());
			// Only the top three bits count: 0x85 is 100 00101, which has the same top bits as
			// 0x80, so it still gives MFC2.
			WNS_EscService.EscFuncProxy.Version = 0x85;
			Assert.Equal(EscProxy.MfcRevisionType.MFC2, proxy.MfcRevision());
		}

		[Fact]
		public void EscResetIsReportedThroughResetExecuted()
		{
			EscService.Serve(EscService.Sample + EscService.NoError);
			EscProxy proxy = new EscProxy();
			proxy.ResetExecuted = false;
			proxy.EscReset();
			Assert.True(proxy.ResetExecuted);
			proxy.ResetExecuted = false;
			Assert.False(proxy.ResetExecuted);
		}

		[Fact]
		public void ReadGivesNullWhenTheTelegramHasNoDataType()
		{
			EscService.Serve("0\n00 00 00 00\n");
			// A telegram with no data type makes Read return null instead of an EscData.
			Assert.Null(new EscProxy().Read(false));
		}
	}
}
