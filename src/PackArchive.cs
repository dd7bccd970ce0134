/*
 * Loads an archive of named files, either from a byte array or from a path through ResourceLoader,
 * and serves the files by name. The stream holds an entry count, then for each entry a name
 * length, the name bytes and a content length, and then every content block back to back. Names
 * and contents both pass through getSbyte before use. Each entry's offset into fileData is the
 * running sum of the earlier lengths, so lengths 10 and 4 give offsets 0 and 10 in a 14-byte
 * buffer.
 */
using System;
using System.IO;

public class PackArchive
{
	// key placeholder
	private static readonly sbyte[] KeyCode = new sbyte[] { 0, 0, 0, 0 };

	private string[] fileNames;

	private int[] fileBegining;

	private int[] fileLength;

	private sbyte[] fileData;

	private int bytesRead;

	private int fileSize;

	private string editorPath;

	private AssetReader reader;

	private int encryptionLen = PackArchive.KeyCode.Length;

	public PackArchive(sbyte[] data)
	{
		this.reader = new AssetReader(data);
		int num = 0;
		int num2 = 0;
		this.bytesRead = 0;
		try
		{
			this.fileSize = this.getInt(this.reader.ReadByte());
			this.bytesRead++;
			this.fileNames = new string[this.fileSize];
			this.fileBegining = new int[this.fileSize];
			this.fileLength = new int[this.fileSize];
			for (int i = 0; i < this.fileSize; i++)
			{
				int int2 = this.getInt(this.reader.ReadSByte());
				sbyte[] array = new sbyte[int2];
				this.reader.ReadBytes(ref array);
				this.getSbyte(array);
				this.fileNames[i] = System.Text.Encoding.UTF8.GetString(SByteConversion.ToBytes(array));
				this.fileBegining[i] = num;
				this.fileLength[i] = this.getInt(this.reader.ReadCount());
				num += this.fileLength[i];
				num2 += this.fileLength[i];
				this.bytesRead += int2 + 3;
			}
			this.fileData = new sbyte[num2];
			this.reader.ReadBytes2(ref this.fileData);
			this.getSbyte(this.fileData);
		}
		catch (IOException)
		{
		}
		// Reached even after an IOException, which is swallowed, so the reader always goes to
		// closeGFS.
		this.closeGFS();
	}

	public PackArchive(string path)
	{
		int num = 0;
		int num2 = 0;
		this.editorPath = path;
		this.bytesRead = 0;
		this.liGfs();
		try
		{
			this.fileSize = this.getInt(this.reader.ReadByte());
			this.bytesRead++;
			this.fileNames = new string[this.fileSize];
			this.fileBegining = new int[this.fileSize];
			this.fileLength = new int[this.fileSize];
			for (int i = 0; i < this.fileSize; i++)
			{
				int int2 = this.getInt(this.reader.ReadSByte());
				sbyte[] array = new sbyte[int2];
				this.reader.ReadBytes(ref array);
				this.getSbyte(array);
				this.fileNames[i] = System.Text.Encoding.UTF8.GetString(SByteConversion.ToBytes(array));
				this.fileBegining[i] = num;
				this.fileLength[i] = this.getInt(this.reader.ReadCount());
				num += this.fileLength[i];
				num2 += this.fileLength[i];
				this.bytesRead += int2 + 3;
			}
			this.fileData = new sbyte[num2];
			this.reader.ReadBytes2(ref this.fileData);
			this.getSbyte(this.fileData);
		}
		catch (IOException)
		{
		}
		this.closeGFS();
	}

	private int getInt(int n)
	{
		return n;
	}

	/// <summary>
	/// XORs each byte in place with KeyCode, repeating the key by position; with a 4-byte key, byte
	/// 5 uses KeyCode[1].
	/// </summary>
	private void getSbyte(sbyte[] b)
	{
		int num = b.Length;
		for (int i = 0; i < num; i++)
		{
			b[i] ^= PackArchive.KeyCode[i % this.encryptionLen];
		}
	}

	private void liGfs()
	{
		GameUtil.Log("open filepack");
		this.reader = ResourceLoader.LoadFile(this.editorPath);
	}

	private void closeGFS()
	{
		try
		{
			if (this.reader != null)
			{
				this.reader.Skip();
			}
		}
		catch (IOException)
		{
		}
	}

	/// <summary>
	/// Linear search with string.CompareTo, where the first match wins. Returns a new copy of that
	/// file's bytes and throws when no name matches, while OpenFileReader logs and returns null
	/// instead.
	/// </summary>
	public sbyte[] GetFileBytes(string name)
	{
		for (int i = 0; i < this.fileSize; i++)
		{
			if (this.fileNames[i].CompareTo(name) == 0)
			{
				sbyte[] array = new sbyte[this.fileLength[i]];
				Clock.ArrayCopy(this.fileData, this.fileBegining[i], array, 0, this.fileLength[i]);
				return array;
			}
		}
		throw new Exception("File '" + name + "' not found!");
	}

	public Texture2 OpenFileReader(string name)
	{
		for (int i = 0; i < this.fileSize; i++)
		{
			if (this.fileNames[i].CompareTo(name) == 0)
			{
				return Texture2.CreateImage(this.fileData, this.fileBegining[i], this.fileLength[i]);
			}
		}
		GameUtil.Log("File '" + name + "' not found!");
		return null;
	}
}
