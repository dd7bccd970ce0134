/*
 * Builds a big-endian message in a growable signed-byte buffer, using the same layout the reader
 * expects. Checked writers call EnsureCapacity before storing. WriteRaw stores without growing, so
 * multi-byte writers reserve their whole size first and then emit each byte through it. Strings go
 * out as a two-byte length prefix followed by their bytes. ToArray copies out only the bytes
 * written so far, and Reset rewinds for reuse without shrinking the buffer.
 */
using System;
using System.Text;

public class ByteWriter
{
	public sbyte[] buffer = new sbyte[2048];

	private int position = 0;

	private int capacity = 2048;

	public void Reset()
	{
		this.position = 0;
	}

	public void WriteSByte(sbyte _value)
	{
		this.EnsureCapacity(1);
		this.buffer[this.position++] = _value;
	}

	/// <summary>
	/// No capacity check here: callers must already have reserved room with EnsureCapacity.
	/// </summary>
	public void WriteRaw(sbyte _value)
	{
		this.buffer[this.position++] = _value;
	}

	public void WriteSByteValue(sbyte _value)
	{
		this.WriteSByte(_value);
	}

	public void WriteSByteValue(int _value)
	{
		this.WriteSByte((sbyte)_value);
	}

	/// <summary>
	/// Emits a zero byte, then only the low eight bits of the character.
	/// </summary>
	public void WriteChar(char _value)
	{
		this.WriteSByte(0);
		this.WriteSByte((sbyte)_value);
	}

	public void WriteUByte(byte _value)
	{
		this.WriteSByte((sbyte)_value);
	}

	public void WriteByteArray(byte[] _values)
	{
		this.EnsureCapacity(_values.Length);
		for (int i = 0; i < _values.Length; i++)
		{
			this.WriteRaw((sbyte)_values[i]);
		}
	}

	public void WriteSBytes(sbyte[] _values)
	{
		this.EnsureCapacity(_values.Length);
		for (int i = 0; i < _values.Length; i++)
		{
			this.WriteRaw(_values[i]);
		}
	}

	public void WriteShort(short _value)
	{
		this.EnsureCapacity(2);
		// Most significant byte first: 0x0102 is written as 0x01, 0x02.
		for (int i = 1; i >= 0; i--)
		{
			this.WriteRaw((sbyte)(_value >> i * 8));
		}
	}

	public void WriteShortFromInt(int _value)
	{
		this.EnsureCapacity(2);
		short num = (short)_value;
		for (int i = 1; i >= 0; i--)
		{
			this.WriteRaw((sbyte)(num >> i * 8));
		}
	}

	public void WriteUShort(ushort _value)
	{
		this.EnsureCapacity(2);
		for (int i = 1; i >= 0; i--)
		{
			this.WriteRaw((sbyte)(_value >> i * 8));
		}
	}

	public void WriteInt(int _value)
	{
		this.EnsureCapacity(4);
		for (int i = 3; i >= 0; i--)
		{
			this.WriteRaw((sbyte)(_value >> i * 8));
		}
	}

	public void WriteLong(long _value)
	{
		this.EnsureCapacity(8);
		for (int i = 7; i >= 0; i--)
		{
			this.WriteRaw((sbyte)(_value >> i * 8));
		}
	}

	public void WriteBool(bool _value)
	{
		this.WriteSByte((sbyte)((!_value) ? 0 : 1));
	}

	public void WriteFlag(bool _value)
	{
		this.WriteSByte((sbyte)((!_value) ? 0 : 1));
	}

	/// <summary>
	/// The prefix is the character count, and each character is cut to its low byte, so the prefix
	/// equals the byte count and the text round-trips only for characters below 256.
	/// </summary>
	public void WriteString(string _value)
	{
		char[] array = _value.ToCharArray();
		this.WriteShort((short)array.Length);
		this.EnsureCapacity(array.Length);
		for (int i = 0; i < array.Length; i++)
		{
			this.WriteRaw((sbyte)array[i]);
		}
	}

	/// <summary>
	/// Code page 65001 is UTF-8, and the prefix counts encoded bytes, so "é" writes a length of 2
	/// followed by two bytes.
	/// </summary>
	public void WriteUtf8String(string _value)
	{
		Encoding unicode = Encoding.Unicode;
		Encoding encoding = Encoding.GetEncoding(65001);
		byte[] bytes = unicode.GetBytes(_value);
		byte[] bytes2 = Encoding.Convert(unicode, encoding, bytes);
		this.WriteShort((short)bytes2.Length);
		this.EnsureCapacity(bytes2.Length);
		for (int i = 0; i < bytes2.Length; i++)
		{
			sbyte value = (sbyte)bytes2[i];
			this.WriteRaw(value);
		}
	}

	public void WriteRawSByte(sbyte _value)
	{
		this.WriteSByte(_value);
	}

	public void WriteRawSBytes(sbyte[] _value)
	{
		this.WriteSBytes(_value);
	}

	public sbyte[] ToArray()
	{
		// Returns null, not an empty array, when nothing has been written.
		if (this.position <= 0)
		{
			return null;
		}
		sbyte[] array = new sbyte[this.position];
		for (int i = 0; i < this.position; i++)
		{
			array[i] = this.buffer[i];
		}
		return array;
	}

	/// <summary>
	/// Grows by 1024 plus the request and copies the old contents: at capacity 2048, position 2047
	/// and add_size 4, the new capacity is 3076.
	/// </summary>
	public void EnsureCapacity(int add_size)
	{
		if (this.position + add_size > this.capacity)
		{
			sbyte[] array = new sbyte[this.capacity + 1024 + add_size];
			for (int i = 0; i < this.capacity; i++)
			{
				array[i] = this.buffer[i];
			}
			this.buffer = null;
			this.capacity += 1024 + add_size;
			this.buffer = array;
		}
	}

	public byte ToUnsigned(sbyte b)
	{
		if (b > 0)
		{
			return (byte)b;
		}
		return (byte)((int)b + 256);
	}

	public byte[] ToUnsigned(sbyte[] t)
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
		this.buffer = null;
	}

	public void Clear()
	{
		this.buffer = null;
	}
}
