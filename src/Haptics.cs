/// <summary>
/// Sounds and music by id. Nothing is heard: it keeps which music loops and which sound played
/// last, at what volume, and plays nothing while Clock.SoundDisabled is set.
/// </summary>
public class Haptics
{
	public const int MenuTheme = 0;

	public const int lkp = 1;

	public const int MessagePattern = 2;

	public const int WinPattern = 3;

	public const int LosePattern = 4;

	public const int lkw = 5;

	public const int lla = 6;

	public const int llb = 7;

	public const int llc = 8;

	public const int lld = 9;

	public static int CurrentMusic = -1;

	public static int CurrentSound = -1;

	public static float SoundVolume;

	/// <summary>
	/// Music loops until Stop or StopAll; starting the one already looping changes nothing.
	/// </summary>
	public static void Play(int music)
	{
		if (!Clock.SoundDisabled)
		{
			CurrentMusic = music;
		}
	}

	/// <summary>
	/// A sound once, its volume (0..10 as called) scaled by the master volume.
	/// </summary>
	public static void Play(int sound, float volume)
	{
		if (!Clock.SoundDisabled && VolumeOverlay.Volume > 0)
		{
			CurrentSound = sound;
			SoundVolume = volume / 10f * VolumeOverlay.Volume / 100f;
		}
	}

	public static void Cancel(int sound)
	{
		if (CurrentSound == sound)
		{
			CurrentSound = -1;
		}
	}

	public static void Stop()
	{
		CurrentMusic = -1;
	}

	public static void StopAll()
	{
		CurrentMusic = -1;
		CurrentSound = -1;
	}
}
