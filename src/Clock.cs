using System;

/// <summary>
/// Time, copy and conversion helpers; the device level (low levels lose the settings item, the sound
/// toggle and costly effects); sound on/off; the server notice (R121); the battle clock's state;
/// and the connection callbacks that GameBootstrap hands on.
/// </summary>
public class Clock
{
	public const int LevelNormal = 0;

	public const int LevelLow = 1;

	public const int LevelLowest = 2;

	public static int CurrentLevel;

	public static bool CanRotate = true;

	public static bool pixelCacheEnabled = true;

	/// <summary>
	/// The pixel value of a carved hole: fully transparent.
	/// </summary>
	public static int holeColor = 0;

	/// <summary>
	/// Fields take typing in place (a physical keyboard) instead of opening the on-screen one.
	/// </summary>
	public static bool InlineTextInput;

	/// <summary>
	/// Going back with a saved account skips the confirmation when set.
	/// </summary>
	public static bool AutoConfirmBack;

	/// <summary>
	/// Extra pixels the money texts of the status bar are raised by.
	/// </summary>
	public static int liu;

	public static bool SoundDisabled;

	public static string liv;

	public static string liw;

	public static string NoticeText;

	private static bool noticeOpen;

	public static Texture2 IconDefault;

	public static Texture2 Icon60;

	public static Texture2 Icon70;

	public static Texture2 Icon90;

	public static long Ticks;

	public static bool Paused;

	public static bool Stopped;

	public static long TimerStart = -1L;

	/// <summary>
	/// The level follows the screen in game pixels: below 320x240 is lowest, below 480x320 low.
	/// </summary>
	public static void Initialize()
	{
		int pixels = ScreenHost.Instance.GetScaledWidth() * ScreenHost.Instance.GetScaledHeight();
		Clock.CurrentLevel = (pixels < 76800) ? LevelLowest : ((pixels < 153600) ? LevelLow : LevelNormal);
		Clock.CanRotate = Clock.CurrentLevel == LevelNormal;
		Clock.pixelCacheEnabled = Clock.CurrentLevel != LevelLowest;
		Clock.InlineTextInput = global::Platform.isPC;
		Clock.IconDefault = GameMain.LoadImage("/gui/arc.png");
		Clock.Icon60 = GameMain.LoadImage("/gui/arc60.png");
		Clock.Icon70 = GameMain.LoadImage("/gui/arc70.png");
		Clock.Icon90 = GameMain.LoadImage("/gui/arc90.png");
	}

	public static long CurrentTimeMillis()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	public static void ArrayCopy(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
	{
		Array.Copy(source, sourceIndex, destination, destinationIndex, length);
	}

	/// <summary>
	/// Collects garbage after big images or maps are dropped.
	/// </summary>
	public static void ljo()
	{
		GC.Collect();
	}

	/// <summary>
	/// The notice arrived: liv is its title and liw its text.
	/// </summary>
	public static void ljd()
	{
		Clock.NoticeText = string.IsNullOrEmpty(Clock.liv) ? Clock.liw : (Clock.liv + "\n" + Clock.liw);
		Clock.noticeOpen = false;
	}

	public static bool NoticeReady
	{
		get
		{
			return !string.IsNullOrEmpty(Clock.NoticeText) && !Clock.noticeOpen;
		}
	}

	public static void SetNoticeOpen(bool open)
	{
		Clock.noticeOpen = open;
	}

	/// <summary>
	/// The battle clock counts frames while neither paused nor stopped.
	/// </summary>
	public static void Tick()
	{
		if (!Clock.Paused && !Clock.Stopped)
		{
			Clock.Ticks++;
		}
	}

	/// <summary>
	/// One tick even while paused, as when a burst ends.
	/// </summary>
	public static void Pulse()
	{
		Clock.Ticks++;
	}

	public static void Pause()
	{
		Clock.Paused = true;
	}

	public static void Resume()
	{
		Clock.Paused = false;
		Clock.Stopped = false;
	}

	/// <summary>
	/// A redraw request restarts a stopped clock but leaves a pause in place.
	/// </summary>
	public static void Wake()
	{
		Clock.Stopped = false;
	}

	public static void Stop()
	{
		Clock.Stopped = true;
	}

	public static void Reset()
	{
		Clock.Ticks = 0L;
		Clock.Paused = false;
		Clock.Stopped = false;
	}

	public static void ResetTimer()
	{
		Clock.TimerStart = Clock.CurrentTimeMillis();
	}

	public static void StopTimer()
	{
		Clock.TimerStart = -1L;
	}

	/// <summary>
	/// Connected: the session timer starts.
	/// </summary>
	public static void ljv()
	{
		Clock.ResetTimer();
	}

	/// <summary>
	/// The connection could not be made.
	/// </summary>
	public static void lju()
	{
		GameMain.ShowMessage("Không thể kết nối tới máy chủ. Vui lòng thử lại sau.");
	}

	/// <summary>
	/// The connection dropped: back to the login screen with a message.
	/// </summary>
	public static void ljw()
	{
		Clock.StopTimer();
		LoginScreen2.GetInstance().SwitchToMe();
		GameMain.ShowMessage("Mất kết nối với máy chủ.");
	}

	/// <summary>
	/// A status text from the server (R4).
	/// </summary>
	public static void ljz(string text)
	{
		GameMain.ShowMessage(text);
	}
}
