/// <summary>
/// Pairs a kind code with a ByteWriter for building bytes or, through the (sbyte, sbyte[])
/// constructor only, a ByteReader over given data; GetBytes needs the first kind of block,
/// GetReader and ReadColor the second.
/// </summary>
public class ColorBlock
{
	public ColorBlock(int kind)
	{
		this.Kind = (sbyte)kind;
		this.writer = new ByteWriter();
	}

	public ColorBlock()
	{
		this.writer = new ByteWriter();
	}

	public ColorBlock(sbyte kind)
	{
		this.Kind = kind;
		this.writer = new ByteWriter();
	}

	public ColorBlock(sbyte kind, sbyte[] data)
	{
		this.Kind = kind;
		this.reader = new ByteReader(data);
	}

	public sbyte[] GetBytes()
	{
		return this.writer.ToArray();
	}

	public ByteReader GetReader()
	{
		return this.reader;
	}

	public ByteWriter GetWriter()
	{
		return this.writer;
	}

	public sbyte Kind;

	/// <summary>
	/// Each byte is shifted from -128..127 to 0..255 and the first one read is the low byte, so
	/// bytes -128, -128, 127 give 255 * 65536 = 16711680.
	/// </summary>
	public int ReadColor()
	{
		int blue = (int)(this.reader.ReadSByteAlias() + 128);
		int green = (int)(this.reader.ReadSByteAlias() + 128);
		return ((int)(this.reader.ReadSByteAlias() + 128) * 256 + green) * 256 + blue;
	}

	public void Flush()
	{
	}

	private ByteReader reader;

	private ByteWriter writer;

	internal int Id = -1;
}
