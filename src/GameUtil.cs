/*
 * Static helpers shared across the game: image loading with a storage fallback, whole-degree
 * trigonometry in fixed point where 1024 means 1, angle and distance math, random numbers, number
 * and time formatting, byte decoding and thin Storage wrappers. SinTable is the only built-in
 * table. LoadAssets derives CosTable and TanTable from it, so it must run before Cos, Tan,
 * TanToAngle or Atan2Degrees are called; Sin works at any time. Atan2Degrees and Bearing search
 * TanTable, and Distance builds on IntSqrt.
 */
using System;

public class GameUtil
{
	public static sbyte[] ReadByteArray(ColorBlock block)
	{
		try
		{
			// Reads an int length prefix, then fills a buffer of exactly that many bytes. Any
			// exception, including one from a negative length, is logged with block.Kind and turns
			// into a null return, so callers must check for null.
			int length = block.GetReader().ReadInt();
			GameUtil.Log("lent = " + length.ToString());
			sbyte[] data = new sbyte[length];
			block.GetReader().ReadBytesInto(ref data);
			return data;
		}
		catch (Exception)
		{
			Logger.LogError("readByteArray cres " + block.Kind.ToString());
		}
		return null;
	}

	public static void LoadAssets()
	{
		MainMenu.StoneIcon = GameMain.LoadImage("/gui/stone.png");
		GameUtil.MenuIcon = GameMain.LoadImage("/iconmenu.png");
		GameUtil.CameraIcon = GameMain.LoadImage("/iconcam.png");
		// CosTable[i] is SinTable[90 - i]. TanTable holds sin * 1024 / cos per degree: at 45 both
		// values are 724, which gives 1024. At 90 the cos is 0, so int.MaxValue is stored instead
		// of dividing, and TanToAngle's search always finds an entry.
		GameUtil.CosTable = new short[91];
		GameUtil.TanTable = new int[91];
		for (int i = 0; i <= 90; i++)
		{
			GameUtil.CosTable[i] = GameUtil.SinTable[90 - i];
			if (GameUtil.CosTable[i] == 0)
			{
				GameUtil.TanTable[i] = int.MaxValue;
			}
			else
			{
				GameUtil.TanTable[i] = GameUtil.SinTable[i] * 1024 / (int)GameUtil.CosTable[i];
			}
		}
	}

	public static int Abs(int num)
	{
		if (num > 0)
		{
			return num;
		}
		return -num;
	}

	/// <summary>
	/// Exceptions from Texture2.Create are swallowed, so failure shows only as a null result.
	/// </summary>
	public static Texture2 LoadImage(string path)
	{
		Texture2 result = null;
		try
		{
			result = Texture2.Create(path);
		}
		catch (Exception)
		{
		}
		if (result == null)
		{
			GameUtil.Log("Load image '" + path + "': ERROR!!!");
		}
		return result;
	}

	public static Texture2 LoadImageCached(string path)
	{
		// The path is rebuilt under Platform.res in an "x" plus uiScale folder, so uiScale 2 and
		// "/a.png" give res + "/x2/a.png" before the extension is stripped. If that load throws,
		// the last path segment with the same "x" and scale prefix is used as a Storage key and
		// those bytes are decoded instead. The result is null when both routes fail.
		path = Platform.res + "/x" + GuiPainter.uiScale.ToString() + path;
		path = GameMain.StripPngExtension(path);
		Texture2 result = null;
		try
		{
			result = Texture2.Create(path);
		}
		catch (Exception)
		{
			try
			{
				string[] parts = GameUtil.SplitString(path, "/", 0);
				sbyte[] data = Storage.LoadData("x" + GuiPainter.uiScale.ToString() + parts[parts.Length - 1]);
				if (data != null)
				{
					result = Texture2.Create(data, 0, data.Length);
					data = null;
				}
				else
				{
					Logger.LogError("loadImageRMS1: " + path);
				}
			}
			catch (Exception)
			{
				Logger.LogError("loadImageRMS2: " + path);
			}
		}
		return result;
	}

	/// <summary>
	/// SaveLink and LoadLink share one fixed Storage key, so each save replaces the previous value.
	/// </summary>
	public static void SaveLink(string k)
	{
		Storage.SaveString("PTDCIPlink", k);
	}

	public static string LoadLink()
	{
		return Storage.LoadString("PTDCIPlink");
	}

	/// <summary>
	/// The quadrant picks a mirrored table index and a sign: 210 falls in 180..269, reads
	/// SinTable[30] = 512 and returns -512.
	/// </summary>
	public static int Sin(int a)
	{
		a = GameUtil.NormalizeAngle(a);
		if (a >= 0 && a < 90)
		{
			return (int)GameUtil.SinTable[a];
		}
		if (a >= 90 && a < 180)
		{
			return (int)GameUtil.SinTable[180 - a];
		}
		if (a >= 180 && a < 270)
		{
			return -((int)GameUtil.SinTable[a - 180]);
		}
		return -((int)GameUtil.SinTable[360 - a]);
	}

	/// <summary>
	/// Reads CosTable, which LoadAssets must have filled. For 120 it uses CosTable[60] =
	/// SinTable[30] = 512 and returns -512.
	/// </summary>
	public static int Cos(int a)
	{
		a = GameUtil.NormalizeAngle(a);
		if (a >= 0 && a < 90)
		{
			return (int)GameUtil.CosTable[a];
		}
		if (a >= 90 && a < 180)
		{
			return -((int)GameUtil.CosTable[180 - a]);
		}
		if (a >= 180 && a < 270)
		{
			return -((int)GameUtil.CosTable[a - 180]);
		}
		return (int)GameUtil.CosTable[360 - a];
	}

	/// <summary>
	/// The third quadrant returns the first-quadrant value unnegated, because sin and cos are both
	/// negative there. At 90 and 270 the result is -int.MaxValue.
	/// </summary>
	public static int Tan(int a)
	{
		a = GameUtil.NormalizeAngle(a);
		if (a >= 0 && a < 90)
		{
			return GameUtil.TanTable[a];
		}
		if (a >= 90 && a < 180)
		{
			return -GameUtil.TanTable[180 - a];
		}
		if (a >= 180 && a < 270)
		{
			return GameUtil.TanTable[a - 180];
		}
		return -GameUtil.TanTable[360 - a];
	}

	/// <summary>
	/// Returns the smallest degree whose stored tangent reaches dx, so it rounds up to a whole
	/// degree: dx 1024 gives 45.
	/// </summary>
	public static int TanToAngle(int dx)
	{
		for (int i = 0; i <= 90; i++)
		{
			if (GameUtil.TanTable[i] >= dx)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// (y &lt;&lt; 10) / x is the slope in TanTable's 1024 scale. Its absolute value gives a
	/// first-quadrant angle, and the sign tests move that angle into place. For x = -10 and y = 10
	/// the slope is 1024, the base angle is 45, and 180 - 45 gives 135. When x is 0 the result is
	/// 90 for positive y and 270 otherwise, including y = 0.
	/// </summary>
	public static int Atan2Degrees(int x, int y)
	{
		int angle;
		if (x != 0)
		{
			angle = GameUtil.TanToAngle(MathHelper.Abs((y << 10) / x));
			if (y >= 0 && x < 0)
			{
				angle = 180 - angle;
			}
			if (y < 0 && x < 0)
			{
				angle = 180 + angle;
			}
			if (y < 0 && x >= 0)
			{
				angle = 360 - angle;
			}
		}
		else
		{
			angle = ((y <= 0) ? 270 : 90);
		}
		return angle;
	}

	/// <summary>
	/// Splits seconds into days, hours, minutes and seconds. Negative hours, minutes and seconds
	/// are clamped to 0. The colon form pads to two digits, except hours when no day prefix is
	/// shown: 90061 gives "1n 01:01:01" and 3661 gives "1:01:01". The other form ends at minutes.
	/// </summary>
	public static string FormatTime(int time, bool isColon)
	{
		int days = time / 86400;
		int dayRemainder = time % 86400;
		int hours = dayRemainder / 3600;
		int hourRemainder = dayRemainder % 3600;
		int minutes = hourRemainder / 60;
		int seconds = hourRemainder % 60;
		if (seconds < 0)
		{
			seconds = 0;
		}
		if (minutes < 0)
		{
			minutes = 0;
		}
		if (hours < 0)
		{
			hours = 0;
		}
		if (isColon)
		{
			return ((days <= 0) ? string.Empty : (days.ToString() + "n " + ((hours >= 10) ? string.Empty : "0"))) + hours.ToString() + ":" + ((minutes >= 10) ? string.Empty : "0") + minutes.ToString() + ":" + ((seconds >= 10) ? string.Empty : "0") + seconds.ToString();
		}
		return ((days <= 0) ? string.Empty : (days.ToString() + " ng\u00e0y ")) + string.Empty + hours.ToString() + " gi\u1edd " + minutes.ToString() + " ph\u00fat.";
	}

	/// <summary>
	/// Folds 315..359 down to 45..1, so 350 becomes 10; other angles pass through unchanged.
	/// </summary>
	public static int Bearing(int x, int y)
	{
		int angle = GameUtil.Atan2Degrees(x, y);
		if (angle >= 315)
		{
			angle = 360 - angle;
		}
		return angle;
	}

	/// <summary>
	/// Wraps by at most one turn, so only inputs from -360 to 719 land in 0..359: -30 becomes 330
	/// and 400 becomes 40.
	/// </summary>
	public static int NormalizeAngle(int angle)
	{
		if (angle >= 360)
		{
			angle -= 360;
		}
		if (angle < 0)
		{
			angle += 360;
		}
		return angle;
	}

	/// <summary>
	/// For angles in 0..359 the signed turn is brought into -180..180: 350 to 10 gives -340, which
	/// is returned as 20.
	/// </summary>
	public static int AngleDifference(int _angle1, int _angle2)
	{
		int difference = _angle2 - _angle1;
		if (difference < -180)
		{
			return difference + 360;
		}
		if (difference > 180)
		{
			return difference - 360;
		}
		return difference;
	}

	/// <summary>
	/// Redraws until the remainder is nonzero. Its sign follows NextInt's value, as C# % does.
	/// </summary>
	public static int RandomNonZero(int a)
	{
		int value = 0;
		while (value == 0)
		{
			value = GameUtil.Random.NextInt() % a;
		}
		return value;
	}

	public static int RandomRange(int aMin, int aMax)
	{
		return aMin + GameUtil.Random.NextInt(aMax - aMin);
	}

	public static int RandomRange(int aMax)
	{
		return GameUtil.Random.NextInt() % aMax;
	}

	/// <summary>
	/// Only the single value 16777215 counts as not opaque.
	/// </summary>
	public static bool IsOpaqueColor(int c)
	{
		return c != 16777215;
	}

	/// <summary>
	/// Half-open test: the left and top edges are inside, the right and bottom edges are not.
	/// </summary>
	public static bool PointInRect(int px, int py, int xx, int yy, int wx, int hy)
	{
		return px >= xx && px < xx + wx && py >= yy && py < yy + hy;
	}

	/// <summary>
	/// Edges are inclusive, so rectangles that only touch count as overlapping, as (0,0,10,10) and
	/// (10,0,5,5) do.
	/// </summary>
	public static bool RectsOverlap(int x1, int y1, int w1, int h1, int x2, int y2, int w2, int h2)
	{
		return x1 + w1 >= x2 && x1 <= x2 + w2 && y1 + h1 >= y2 && y1 <= y2 + h2;
	}

	/// <summary>
	/// Integer Newton iteration that stops once the estimate stops shrinking and returns the last
	/// shrinking value, which is the floored root. For 10 the estimates are 5, then 3, then 3
	/// again, so it returns 3. Zero and negative inputs give 0.
	/// </summary>
	public static int IntSqrt(int num)
	{
		if (num <= 0)
		{
			return 0;
		}
		int estimate = (num + 1) / 2;
		int previous;
		for (;;)
		{
			previous = estimate;
			estimate = (estimate + num / estimate) / 2;
			if (estimate >= previous)
			{
				break;
			}
		}
		return previous;
	}

	/// <summary>
	/// Each call peels off one piece. The deepest call allocates an array sized to the piece count,
	/// and each level writes its piece at index on the way back. "a/b/c" split on "/" gives
	/// ["a","b","c"], and a trailing separator adds an empty last piece. Callers pass index 0.
	/// </summary>
	public static string[] SplitString(string input, string sub, int index)
	{
		int position = input.IndexOf(sub);
		string[] parts;
		if (position >= 0)
		{
			parts = GameUtil.SplitString(input.Substring(position + sub.Length), sub, index + 1);
		}
		else
		{
			parts = new string[index + 1];
			position = input.Length;
		}
		parts[index] = input.Substring(0, position);
		return parts;
	}

	public static int Distance(int x1, int y1, int x2, int y2)
	{
		return GameUtil.IntSqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
	}

	public static void SaveInt(string k, int v)
	{
		Storage.SaveInt(k, v);
	}

	public static void SaveStringPair(string filename, string content)
	{
		Storage.SaveString(filename, content);
	}

	public static string LoadStringKey(string k)
	{
		return Storage.LoadString(k);
	}

	public static int ToUnsignedByte(sbyte b)
	{
		return (int)b & 255;
	}

	/// <summary>
	/// Big-endian: sArr[index] is the high byte, so bytes 1 and -1 give 256 + 255 = 511.
	/// </summary>
	public static int ReadUShort(int index, sbyte[] sArr)
	{
		return GameUtil.ToUnsignedByte(sArr[index]) << 8 | GameUtil.ToUnsignedByte(sArr[index + 1]);
	}

	/// <summary>
	/// p.Y is a step of -1 or 1 added to p.X. Moving down, it turns once |X| exceeds speed; moving
	/// up, it turns once X exceeds 5.
	/// </summary>
	public static Hitbox StepBlink(Hitbox p, int speed)
	{
		p.X += p.Y;
		if (p.Y == -1 && MathHelper.Abs(p.X) > speed)
		{
			p.Y *= -1;
		}
		if (p.Y == 1 && p.X > 5)
		{
			p.Y *= -1;
		}
		return p;
	}

	/// <summary>
	/// Builds dot-separated groups of three from the right and zero-pads inner groups. 1234005
	/// becomes ".005", then ".234.005", then "1.234.005". The d &lt; 1000 branch ends the loop.
	/// </summary>
	public static string FormatGrouped(int d)
	{
		string text = string.Empty;
		int groups = d / 1000 + 1;
		for (int i = 0; i < groups; i++)
		{
			if (d < 1000)
			{
				text = d.ToString() + text;
				break;
			}
			int group = d % 1000;
			if (group == 0)
			{
				text = ".000" + text;
			}
			else if (group < 10)
			{
				text = ".00" + group.ToString() + text;
			}
			else if (group < 100)
			{
				text = ".0" + group.ToString() + text;
			}
			else
			{
				text = "." + group.ToString() + text;
			}
			d /= 1000;
		}
		return text;
	}

	/// <summary>
	/// Values of a million or more show the whole part, then one truncated decimal after a comma,
	/// then a suffix from Strings. 1990000 gives "1,9" plus the million suffix, and 2000000 drops
	/// the decimal.
	/// </summary>
	public static string FormatCompactNumber(int d)
	{
		string text = string.Empty;
		string suffix = string.Empty;
		text = string.Empty;
		if (d >= 1000000000)
		{
			suffix = Strings.BillionSuffix();
			long fraction = (long)(d % 1000000000 / 100000000);
			d /= 1000000000;
			text = d.ToString() + string.Empty;
			if (fraction > 0L)
			{
				return text + "," + fraction.ToString() + suffix;
			}
			return text + suffix;
		}
		else if (d >= 1000000)
		{
			suffix = Strings.MillionSuffix();
			long fraction2 = (long)(d % 1000000 / 100000);
			d /= 1000000;
			text = d.ToString() + string.Empty;
			if (fraction2 > 0L)
			{
				return text + "," + fraction2.ToString() + suffix;
			}
			return text + suffix;
		}
		else
		{
			text = d.ToString() + string.Empty;
		}
		return text;
	}

	public static void Log(string s)
	{
	}

	public static void LogWarning(string s)
	{
	}

	public static void DrawEmpty(GuiPainter g)
	{
	}

	public static void Reset()
	{
	}

	public const int ColorCream = 16767817;

	public const int ColorMint = 8040447;

	public const int ColorNavy = 84643;

	public const int ColorSlate = 2276847;

	public const int ColorOlive = 1144763;

	public const int ColorPlum = 2263535;

	public const int ColorSteel = 1133755;

	public static int FlagSetA = GuiPainter.AlignMiddle | GuiPainter.AlignCenterX;

	public static int FlagSetB = GuiPainter.AlignMiddle | GuiPainter.AlignStretch;

	public static int FlagSetC = GuiPainter.AlignMiddle | GuiPainter.AlignRight;

	public static int FlagSetD = GuiPainter.AlignBottom | GuiPainter.AlignCenterX;

	public static int FlagSetE = GuiPainter.AlignBottom | GuiPainter.AlignStretch;

	public static int FlagSetF = GuiPainter.AlignBottom | GuiPainter.AlignRight;

	public static int FlagSetG = GuiPainter.AlignCenterY | GuiPainter.AlignCenterX;

	public static int FlagSetH = GuiPainter.AlignCenterY | GuiPainter.AlignStretch;

	public static int[] Palette = new int[]
	{
		1618168,
		1938102,
		43488,
		16316528,
		1628316,
		3270903,
		3576979,
		6999725,
		14594155,
		8562616,
		16026508,
		1052688,
		13952747,
		15268088,
		1628316,
		6269332,
		3940431,
		3940431
	};

	public static RandomSource Random = new RandomSource();

	/// <summary>
	/// Sine for 0..90 degrees with 1024 as 1: SinTable[30] is 512 and SinTable[90] is 1024.
	/// </summary>
	private static short[] SinTable = new short[]
	{
		0,
		18,
		36,
		54,
		71,
		89,
		107,
		125,
		143,
		160,
		178,
		195,
		213,
		230,
		248,
		265,
		282,
		299,
		316,
		333,
		350,
		367,
		384,
		400,
		416,
		433,
		449,
		465,
		481,
		496,
		512,
		527,
		543,
		558,
		573,
		587,
		602,
		616,
		630,
		644,
		658,
		672,
		685,
		698,
		711,
		724,
		737,
		749,
		761,
		773,
		784,
		796,
		807,
		818,
		828,
		839,
		849,
		859,
		868,
		878,
		887,
		896,
		904,
		912,
		920,
		928,
		935,
		943,
		949,
		956,
		962,
		968,
		974,
		979,
		984,
		989,
		994,
		998,
		1002,
		1005,
		1008,
		1011,
		1014,
		1016,
		1018,
		1020,
		1022,
		1023,
		1023,
		1024,
		1024
	};

	/// <summary>
	/// CosTable and TanTable stay null until LoadAssets runs.
	/// </summary>
	private static short[] CosTable;

	private static int[] TanTable;

	public static Texture2 MenuIcon;

	public static Texture2 CameraIcon;

	public static ObjectList Pool = new ObjectList();
}
