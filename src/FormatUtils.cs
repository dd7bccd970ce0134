/*
 * Static helpers for display text and byte payloads: number and time formatting, string splitting,
 * a random number, and reading or building sbyte arrays. The ReadByteArray overloads read an int
 * length, check it against what remains, then copy that many bytes, logging failures and returning
 * null. GetImageBytes flattens a texture into four bytes per pixel through a DataWriter.
 */
using System;

using UnityEngine;

public class FormatUtils
{
	public static void ResetSession()
	{
		GameMain.ClearDialog();
	}

	public void SendPlayerInfo()
	{
		GameMain.ShowMessage(Strings.GetPlayerInfoText());
	}

	/// <summary>
	/// Returns a value in [0, n), using a new RandomSource on each call.
	/// </summary>
	public static int RandomInt(int n)
	{
		RandomSource ninjaRandom = new RandomSource();
		return ninjaRandom.NextInt(n);
	}

	public static sbyte[] GetImageBytes(Texture2 texture)
	{
		int[] array = new int[texture.GetWidth() * texture.GetHeight()];
		sbyte[] result = null;
		try
		{
			// If reading the pixels fails, the error is logged and serialization still goes ahead
			// with the array as it is.
			texture.GetRGB(ref array, 0, texture.GetWidth(), 0, 0, texture.GetWidth(), texture.GetHeight());
		}
		catch (Exception ex)
		{
			Logger.LogError("get_Byte_Array ninjaUtil 1  " + ex.StackTrace);
		}
		DataWriter writer = new DataWriter();
		try
		{
			for (int i = 0; i < array.Length; i++)
			{
				writer.WriteInt32(array[i]);
			}
			result = writer.ToBytes();
			writer.Clear();
			return result;
		}
		catch (Exception ex2)
		{
			Logger.LogError("get_Byte_Array ninjaUtil 2  " + ex2.StackTrace);
			return result;
		}
	}

	public static sbyte[] ReadByteArray(ColorBlock message)
	{
		try
		{
			int length = message.GetReader().ReadInt();
			// Rejects a negative length, or one larger than what remains, before allocating.
			if (length < 0 || length > message.GetReader().Remaining())
			{
				throw new Exception("byte array length out of range");
			}
			sbyte[] array = new sbyte[length];
			message.GetReader().ReadBytesInto(ref array);
			return array;
		}
		catch (Exception ex)
		{
			Logger.LogError("readByteArray ninjaUtil " + ex.StackTrace);
		}
		return null;
	}

	public static sbyte[] ReadByteArray(ByteReader dos)
	{
		try
		{
			int length = dos.ReadInt();
			if (length < 0 || length > dos.Remaining())
			{
				throw new Exception("byte array length out of range");
			}
			sbyte[] array = new sbyte[length];
			dos.ReadBytesInto(ref array);
			return array;
		}
		catch (Exception)
		{
			Logger.LogDebug("LOI DOC readByteArray dos  NINJAUTIL");
		}
		return null;
	}

	public static string ReplaceText(string s, string s2, string s3)
	{
		return s.Replace(s2, s3);
	}

	/// <summary>
	/// Inserts a dot every three digits from the right and keeps a leading minus: "-1234567"
	/// becomes "-1.234.567".
	/// </summary>
	public static string FormatThousands(string str)
	{
		string text = string.Empty;
		string text2 = string.Empty;
		if (str.Equals(string.Empty))
		{
			return text;
		}
		if (str[0] == '-')
		{
			text2 = "-";
			str = str.Substring(1);
		}
		for (int num = str.Length - 1; num >= 0; num--)
		{
			// Here k = str.Length - 1 - num is the count of digits to the right of this one. A dot
			// follows this digit when k is a positive multiple of 3.
			text = ((str.Length - 1 - num) % 3 != 0 || str.Length - 1 - num <= 0) ? (str[num] + text) : (str[num] + "." + text);
		}
		return text2 + text;
	}

	/// <summary>
	/// Treats the argument as seconds since the Unix epoch. Multiplying by 1000 gives milliseconds,
	/// and multiplying again by 10000 gives 100-nanosecond ticks. The output is local
	/// "day/month/year hourh".
	/// </summary>
	public static string FormatDate(int milisec)
	{
		long num = (long)milisec * 1000L;
		DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		dateTime = dateTime.Add(new TimeSpan(num * 10000L));
		DateTime localTime = dateTime.ToLocalTime();
		int hour = localTime.Hour;
		int day = localTime.Day;
		int month = localTime.Month;
		int year = localTime.Year;
		return day + "/" + month + "/" + year + " " + hour + "h";
	}

	/// <summary>
	/// Takes seconds and picks a form by size: above a day "XdYh", above an hour "XhY'", otherwise
	/// "mm:ss". For example, 125 gives "02:05", 3725 gives "1h2'" and 90000 gives "1d1h".
	/// </summary>
	public static string FormatDuration(int _time)
	{
		int num = 0;
		if (_time > 60)
		{
			num = _time / 60;
			_time %= 60;
		}
		int num2 = 0;
		if (num > 60)
		{
			num2 = num / 60;
			num %= 60;
		}
		int num3 = 0;
		if (num2 > 24)
		{
			num3 = num2 / 24;
			num2 %= 24;
		}
		string text = string.Empty;
		if (num3 > 0)
		{
			text = text + num3 + "d";
			return text + num2 + "h";
		}
		if (num2 > 0)
		{
			text = text + num2 + "h";
			return text + num + "'";
		}
		text = ((num <= 9) ? (text + "0" + num) : (text + num));
		text += ":";
		if (_time > 9)
		{
			return text + _time;
		}
		return text + "0" + _time;
	}

	/// <summary>
	/// Groups a number into thousands with dots and zero-pads the inner groups: 1234567 gives
	/// "1.234.567", and 1005 gives "1.005". The loop bound time/1000 + 1 is always at least the
	/// number of groups.
	/// </summary>
	public static string FormatMilliseconds(long time)
	{
		string text = string.Empty;
		long num = time / 1000L + 1;
		for (int i = 0; i < num; i++)
		{
			if (time >= 1000)
			{
				long num2 = time % 1000;
				text = ((num2 == 0) ? (".000" + text) : ((num2 < 10) ? (".00" + num2 + text) : ((num2 >= 100) ? ("." + num2 + text) : (".0" + num2 + text))));
				time /= 1000L;
				continue;
			}
			text = time + text;
			break;
		}
		return text;
	}

	/// <summary>
	/// Same as FormatDuration, except that under an hour it shows whole minutes followed by "ph",
	/// never fewer than 1: 30 gives "1ph", and 125 gives "2ph".
	/// </summary>
	public static string FormatDurationPh(int _time)
	{
		int num = 0;
		if (_time > 60)
		{
			num = _time / 60;
			_time %= 60;
		}
		int num2 = 0;
		if (num > 60)
		{
			num2 = num / 60;
			num %= 60;
		}
		int num3 = 0;
		if (num2 > 24)
		{
			num3 = num2 / 24;
			num2 %= 24;
		}
		string text = string.Empty;
		if (num3 > 0)
		{
			text = text + num3 + "d";
			return text + num2 + "h";
		}
		if (num2 > 0)
		{
			text = text + num2 + "h";
			return text + num + "'";
		}
		if (num == 0)
		{
			num = 1;
		}
		text += num;
		return text + "ph";
	}

	public static void Placeholder(int vol)
	{
	}

	/// <summary>
	/// Splits at each occurrence of the delimiter and keeps empty pieces: "a,,b" split on "," gives
	/// "a", "", "b". A string without the delimiter gives one element.
	/// </summary>
	public static string[] SplitString(string s, string delimiter)
	{
		ObjectList ninjaVector = new ObjectList();
		for (int num = s.IndexOf(delimiter); num >= 0; num = s.IndexOf(delimiter))
		{
			ninjaVector.Add(s.Substring(0, num));
			s = s.Substring(num + delimiter.Length);
		}
		ninjaVector.Add(s);
		string[] array = new string[ninjaVector.GetCount()];
		if (ninjaVector.GetCount() > 0)
		{
			for (int i = 0; i < ninjaVector.GetCount(); i++)
			{
				array[i] = (string)ninjaVector.GetAt(i);
			}
		}
		return array;
	}
}
