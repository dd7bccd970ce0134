/*
 * Reads big-endian values from a signed-byte buffer, which comes either from a given array or from
 * a text asset's bytes, and advances one shared position cursor. ReadSByte is the checked
 * primitive that most other readers build on, while ReadShort, ReadUShort, ReadInt and ReadLong
 * index data directly. Strings are a two-byte length followed by that many UTF-8 bytes. Mark saves
 * the cursor and Reset returns to it, so a caller can re-read from a saved point.
 */
using System;
using System.Text;

using UnityEngine;

public class ByteReader
{
	public sbyte[] data;

	private int position;

	private int markPosition = 0;

	public ByteReader()
	{
	}

	public ByteReader(sbyte[] t)
	{
		this.data = t;
	}

	public ByteReader(string file_name)
	{
		TextAsset textAsset = (TextAsset)AssetLoader.Load(file_name, typeof(TextAsset));
		this.data = SByteConversion.ToSBytes(textAsset.bytes);
	}

	/// <summary>
	/// At the end of data this pins position to data.Length before throwing, so Remaining then
	/// reports 0.
	/// </summary>
	public sbyte ReadSByte()
	{
		if (this.position < this.data.Length)
		{
			return this.data[this.position++];
		}
		int x = this.data.Length;
		this.position = x;
		throw new Exception(" loi doc sbyte eof ");
	}

	public sbyte ReadSByteAgain()
	{
		return this.ReadSByte();
	}

	public sbyte ReadSByteAlias()
	{
		return this.ReadSByte();
	}

	public void Mark(int limit)
	{
		this.markPosition = this.position;
	}

	public void Reset()
	{
		this.position = this.markPosition;
	}

	public byte ReadByte()
	{
		return ByteReader.ToUnsigned(this.ReadSByte());
	}

	/// <summary>
	/// Big-endian: bytes 0x01,0x02 give 258, and bytes 0xFF,0xFE give -2. The 255 mask strips sign
	/// extension from each sbyte before it is OR-ed in.
	/// </summary>
	public short ReadShort()
	{
		short num = 0;
		for (int i = 0; i < 2; i++)
		{
			num <<= 8;
			num |= (short)((int)(byte)(255 & (int)this.data[this.position++]));
		}
		return num;
	}

	public ushort ReadUShort()
	{
		ushort num = 0;
		for (int i = 0; i < 2; i++)
		{
			num <<= 8;
			num |= (ushort)(255 & (int)this.data[this.position++]);
		}
		return num;
	}

	public int ReadInt()
	{
		int num = 0;
		for (int i = 0; i < 4; i++)
		{
			num <<= 8;
			num |= 255 & (int)this.data[this.position++];
		}
		return num;
	}

	public long ReadLong()
	{
		long num = 0L;
		for (int i = 0; i < 8; i++)
		{
			num <<= 8;
			// Masking with 255L keeps a negative sbyte from filling the upper bits with ones.
			num |= 255L & (long)((int)this.data[this.position++]);
		}
		return num;
	}

	public bool ReadBool()
	{
		return this.ReadSByte() > 0;
	}

	public bool ReadFlag()
	{
		return this.ReadSByte() > 0;
	}

	/// <summary>
	/// The length is a signed two-byte prefix that counts bytes, not characters; e.g. prefix
	/// 0x00,0x03 followed by three bytes decodes exactly those three bytes.
	/// </summary>
	public string ReadString()
	{
		short length = this.ReadShort();
		byte[] array = new byte[(int)length];
		for (int i = 0; i < (int)length; i++)
		{
			array[i] = ByteReader.ToUnsigned(this.ReadSByte());
		}
		return new UTF8Encoding().GetString(array);
	}

	public string ReadUtf8String()
	{
		short length = this.ReadShort();
		byte[] array = new byte[(int)length];
		for (int i = 0; i < (int)length; i++)
		{
			array[i] = ByteReader.ToUnsigned(this.ReadSByte());
		}
		return new UTF8Encoding().GetString(array);
	}

	public string ReadText()
	{
		return this.ReadUtf8String();
	}

	/// <summary>
	/// Returns -1 at the end of data instead of throwing.
	/// </summary>
	public int TryReadSByte()
	{
		if (this.position < this.data.Length)
		{
			return (int)this.ReadSByte();
		}
		return -1;
	}

	public int ReadBytesInto(ref sbyte[] t)
	{
		if (t == null)
		{
			return 0;
		}
		int num = 0;
		for (int i = 0; i < t.Length; i++)
		{
			t[i] = this.ReadSByte();
			if (this.position > this.data.Length)
			{
				return -1;
			}
			num++;
		}
		return num;
	}

	/// <summary>
	/// Reads only when the whole block fits in what remains; otherwise t and position are left
	/// unchanged.
	/// </summary>
	public void ReadBlock(ref sbyte[] t)
	{
		if (t != null && t.Length + this.position <= this.data.Length)
		{
			for (int i = 0; i < t.Length; i++)
			{
				t[i] = this.ReadSByte();
			}
		}
	}

	public int Remaining()
	{
		return this.data.Length - this.position;
	}

	/// <summary>
	/// Keeps the bit pattern and reads it as unsigned: -1 becomes 255, and 5 stays 5.
	/// </summary>
	public static byte ToUnsigned(sbyte b)
	{
		if (b > 0)
		{
			return (byte)b;
		}
		return (byte)((int)b + 256);
	}

	public static byte[] ToUnsigned(sbyte[] t)
	{
		byte[] array = new byte[t.Length];
		for (int i = 0; i < t.Length; i++)
		{
			if (t[i] > 0)
			{
				array[i] = (byte)t[i];
			}
			else
			{
				array[i] = (byte)((int)t[i] + 256);
			}
		}
		return array;
	}

	public void Release()
	{
		this.data = null;
	}

	public void Clear()
	{
		this.data = null;
	}

	/// <summary>
	/// Fills b from index startpos onward, so b must hold at least startpos + size elements.
	/// </summary>
	public void ReadBytesRange(ref sbyte[] b, int startpos, int size)
	{
		if (b == null)
		{
			return;
		}
		for (int i = 0; i < size; i++)
		{
			b[i + startpos] = this.ReadSByte();
			if (this.position > this.data.Length)
			{
				break;
			}
		}
	}
}
