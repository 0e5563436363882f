/*
 * Builds node data and error protocols from raw bytes through SetValues. Checks how a signal
 * follows its two channels and error bit, which error-protocol bits are masked, and that the dirty
 * flag rises only on change.
 */
using Xunit;

namespace BelneVel.EscDiagnosis.Tests
{
	public class EscDataTests
	{
		private static EscData.EscNodeData Node(params uint[] bytes)
		{
			EscData.EscNodeData node = new EscData.EscNodeData(null, EscData.NUM_OF_DIAGBYTES);
			node.SetValues(bytes, 0);
			return node;
		}

		private static EscData.EscErrorProt ErrorProtocol(params uint[] bytes)
		{
			EscData.EscErrorProt errors = new EscData.EscErrorProt(null, EscData.NUM_OF_ERRORBYTES);
			errors.SetValues(bytes, 0);
			return errors;
		}

		[Fact]
		public void SignalWithoutErrorBitFollowsItsChannels()
		{
			// AUTO: bit 0x08 of byte 1 on both channels, no error bit
			Assert.True(Node(0, 0x08, 0, 0, 0, 0).Values["AUTO"].Value);
			// With 0x08 only in bytes 3 and 4, AUTO stays false and raises no two-channel fault,
			// as it has no error bit.
			EscData.BitDescriptor clear = Node(0, 0, 0, 0x08, 0x08, 0).Values["AUTO"];
			Assert.False(clear.Value);
			Assert.False(clear.Error2Channel);
		}

		[Fact]
		public void SignalWithErrorBitNeedsBothChannelsAndTheErrorBit()
		{
			// NA: bit 0x01 of byte 1 (A) and byte 3 (B), error bit 0x01 of byte 4
			EscData.EscNodeData healthy = Node(0, 0x01, 0, 0x01, 0x01, 0);
			Assert.True(healthy.Values["NA"].Value);
			Assert.False(healthy.Values["NA"].Error2Channel);
			Assert.Equal(EscData.EscNodeStatus.ESC_OK, healthy.NodeStatus);

			// Channel B in byte 3 is clear while the error bit is set: the signal is off, yet no
			// fault.
			EscData.EscNodeData oneChannel = Node(0, 0x01, 0, 0, 0x01, 0);
			Assert.False(oneChannel.Values["NA"].Value);
			Assert.False(oneChannel.Values["NA"].Error2Channel);

			// Both channels set but the error bit in byte 4 clear makes a two-channel fault;
			// ErrorNode comes out as 3, the value of byte 0.
			EscData.EscNodeData faulty = Node(0x03, 0x01, 0, 0x01, 0, 0);
			Assert.False(faulty.Values["NA"].Value);
			Assert.True(faulty.Values["NA"].Error2Channel);
			Assert.Equal(EscData.EscNodeStatus.ESC_ERROR, faulty.NodeStatus);
			Assert.Equal(3, faulty.ErrorNode);
		}

		[Fact]
		public void ErrorProtocolMasksLeaveOutBit20OfBytes1And4AndCountOnlyBit01OfByte5()
		{
			// Byte 0 of 0x2A gives ErrorNode 0x0A, while the 0x20 bits in bytes 1 and 4 and 0x02
			// in byte 5 raise nothing.
			EscData.EscErrorProt masked = ErrorProtocol(0x2A, 0x20, 0, 0, 0x20, 0x02);
			Assert.False(masked.HasError);
			Assert.Empty(masked.ErrorList);
			Assert.Equal(0x0A, masked.ErrorNode);

			// Bit 0x02 of byte 1 and bit 0x01 of byte 5 give two errors, listed in that order.
			EscData.EscErrorProt errors = ErrorProtocol(0x0A, 0x02, 0, 0, 0, 0x01);
			Assert.True(errors.HasError);
			Assert.Equal(EscData.EscNodeStatus.ESC_ERROR, errors.NodeStatus);
			Assert.Equal(2, errors.ErrorList.Count);
			Assert.Equal("CRC_ERR", errors.ErrorList[0].Name);
			Assert.Equal("AFAA_QUER", errors.ErrorList[1].Name);

			Assert.True(ErrorProtocol(0, 0, 0x80, 0, 0, 0).HasError);
		}

		[Fact]
		public void DirtyFlagIsSetByAChangeAndClearedOnlyByTheCaller()
		{
			EscData.EscNodeData node = Node(0, 0x01, 0, 0, 0, 0);
			Assert.True(node.IsDirty);
			node.IsDirty = false;
			node.SetValues(new uint[] {0, 0x01, 0, 0, 0, 0}, 0);
			Assert.False(node.IsDirty);
			// A null array leaves the flag clear.
			node.SetValues(null, 0);
			Assert.False(node.IsDirty);
			node.SetValues(new uint[] {9, 9, 0, 0, 0, 0, 0x02, 0, 0, 0}, 2);
			Assert.True(node.IsDirty);
			// Once set, the flag stays set until the caller clears it.
			node.SetValues(new uint[] {0, 0x02, 0, 0, 0, 0}, 0);
			Assert.True(node.IsDirty);
		}
	}
}
