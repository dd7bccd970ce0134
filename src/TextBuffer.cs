/// <summary>
/// A ByteReader built empty, over a given signed byte array, or from a string.
/// </summary>
public class TextBuffer : ByteReader
{
	public TextBuffer()
	{
	}

	public TextBuffer(sbyte[] bytes)
	{
		this.data = bytes;
	}

	public TextBuffer(string text) : base(text)
	{
	}
}
