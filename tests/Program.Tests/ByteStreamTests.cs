/*
 * Checks that values written through a ColorBlock's ByteWriter come back unchanged from a reader
 * over its bytes, that short reads behave as pinned here, and how a color is built from three
 * signed bytes.
 */
using Xunit;

public class ByteStreamTests
{
	[Fact]
	public void WriterAndReaderRoundTripBigEndianValuesAndUtf8Text()
	{
		ColorBlock block = new ColorBlock(-98);
		ByteWriter w = block.GetWriter();
		w.WriteSByteValue(-5);
		w.WriteShort(-300);
		w.WriteInt(-2);
		w.WriteLong(1L << 40);
		w.WriteBool(true);
		w.WriteUtf8String("Đăng nhập");
		sbyte[] bytes = block.GetBytes();
		// After one sbyte and a two-byte short, bytes 3 to 6 hold the int -2 with its high byte
		// first, which pins big-endian order.
		Assert.Equal(new sbyte[] { -1, -1, -1, -2 }, bytes[3..7]);
		ByteReader r = new ColorBlock(block.Kind, bytes).GetReader();
		Assert.Equal(-5, r.ReadSByte());
		Assert.Equal(-300, r.ReadShort());
		Assert.Equal(-2, r.ReadInt());
		Assert.Equal(1L << 40, r.ReadLong());
		Assert.True(r.ReadBool());
		Assert.Equal("Đăng nhập", r.ReadText());
		Assert.Equal(0, r.Remaining());
		// Once nothing is left, a plain read throws rather than returning a default.
		Assert.Throws<System.Exception>(() => r.ReadSByte());
	}

	[Fact]
	public void ReadBlockLeavesThePositionWhenTheBlockDoesNotFit()
	{
		ByteReader r = new ByteReader(new sbyte[] { 1, 2, 3 });
		sbyte[] big = new sbyte[4];
		r.ReadBlock(ref big);
		Assert.Equal(3, r.Remaining());
		sbyte[] two = new sbyte[2];
		Assert.Equal(2, r.ReadBytesInto(ref two));
		Assert.Equal(new sbyte[] { 1, 2 }, two);
		Assert.Equal(3, r.TryReadSByte());
		Assert.Equal(-1, r.TryReadSByte());
	}

	[Fact]
	public void ColorIsReadBlueGreenRedShiftedBy128()
	{
		ColorBlock block = new ColorBlock((sbyte)1, new sbyte[] { -128, -128, 127 });
		// Each byte gets 128 added, so -128 becomes 0 and 127 becomes 255; the last byte becomes
		// the top byte, which gives 0xFF0000.
		Assert.Equal(0xFF0000, block.ReadColor());
	}
}
