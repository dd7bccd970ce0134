/// <summary>
/// Counts down in whole seconds. Overlay effects live in MainScene.Overlays and others in
/// Player.Countdowns. Tick removes each from its list once Minutes goes below zero.
/// </summary>
public class CountdownEffect
{
	/// <summary>
	/// Starts at 100 so a progress bar is drawn full before the first Tick. Each decrement then
	/// sets it to Remaining as a whole percentage of Total.
	/// </summary>
	private int progressPercent = 100;

	public short Id;

	public int Seconds;

	public int Minutes;

	private long currentTime;

	private long lastTickTime;

	private bool isOverlay;

	private bool isPermanent;

	private string label;

	private bool showsProgressBar;

	public int Total;

	public int Remaining;

	public CountdownEffect()
	{
	}

	public CountdownEffect(short id, int seconds)
	{
		Id = id;
		// Splits the total into whole minutes and leftover seconds, for example 125 gives Minutes
		// 2 and Seconds 5.
		Minutes = seconds / 60;
		Seconds = seconds % 60;
		Total = seconds;
		Remaining = seconds;
		// Both timestamps start at construction time, so the first decrement comes one second
		// later.
		currentTime = (lastTickTime = Clock.CurrentTimeMillis());
		// Only id 14 makes DrawStatus draw a bar instead of the label and time text.
		showsProgressBar = id == 14;
	}

	public void Start(sbyte id, string text, int seconds)
	{
		// A value of -1 marks the effect as permanent. In C#, -1 / 60 is 0 and -1 % 60 is -1, so
		// Minutes turns negative on the first decrement. Even so, Tick keeps a permanent effect in
		// MainScene.Overlays, and DrawStatus hides its time.
		if (seconds == -1)
		{
			isPermanent = true;
		}
		else
		{
			isPermanent = false;
		}
		// Tick uses this flag to pick the list to remove from: MainScene.Overlays when it is set,
		// Player.Countdowns when it is not.
		isOverlay = true;
		Minutes = seconds / 60;
		Seconds = seconds % 60;
		Id = id;
		Total = seconds;
		Remaining = seconds;
		label = text;
		currentTime = (lastTickTime = Clock.CurrentTimeMillis());
		showsProgressBar = Id == 14;
	}

	/// <summary>
	/// Scans Player.Countdowns and stops at the first entry whose Id matches.
	/// </summary>
	public static bool IsActive(int id)
	{
		for (int i = 0; i < Player.Countdowns.GetCount(); i++)
		{
			if (((CountdownEffect)Player.Countdowns.GetAt(i)).Id == id)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Scans MainScene.Overlays and returns the first entry with a matching Id, or null if none
	/// matches.
	/// </summary>
	public static CountdownEffect FindArchived(int id)
	{
		for (int i = 0; i < MainScene.Overlays.GetCount(); i++)
		{
			CountdownEffect effect = (CountdownEffect)MainScene.Overlays.GetAt(i);
			if (effect.Id == id)
			{
				return effect;
			}
		}
		return null;
	}

	public static bool IsArchivedId(int id)
	{
		for (int i = 0; i < MainScene.Overlays.GetCount(); i++)
		{
			if (((CountdownEffect)MainScene.Overlays.GetAt(i)).Id == id)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same scan as IsActive, but returns the matching entry from Player.Countdowns, or null.
	/// </summary>
	public static CountdownEffect FindActive(int id)
	{
		for (int i = 0; i < Player.Countdowns.GetCount(); i++)
		{
			CountdownEffect effect = (CountdownEffect)Player.Countdowns.GetAt(i);
			if (effect.Id == id)
			{
				return effect;
			}
		}
		return null;
	}

	/// <summary>
	/// Total is left unchanged, so later progress percentages are still measured against the
	/// original length.
	/// </summary>
	public void SetTime(int seconds)
	{
		Minutes = seconds / 60;
		Seconds = seconds % 60;
		Remaining = seconds;
		currentTime = (lastTickTime = Clock.CurrentTimeMillis());
	}

	public void DrawBadge(GuiPainter painter, int x, int y)
	{
		SpriteCache.DrawSprite(painter, Id, x, y, 0, 3, false);
		string text = string.Empty;
		text = Minutes + "'";
		// Minutes are shown with an apostrophe, and seconds with "s" once Minutes is 0. For
		// example, 2 minutes shows "2'" and 0 minutes 45 seconds shows "45s".
		if (Minutes == 0)
		{
			text = Seconds + "s";
		}
		TextStyle.YellowBold11.DrawString(painter, text, x, y + 15, 2, TextStyle.BlackText);
	}

	public void DrawStatus(GuiPainter painter, int x, int y)
	{
		if (showsProgressBar)
		{
			if (GameBootstrap2.Navigator != null)
			{
				// The bar is 80 px wide, centred on the screen and 80 px above its bottom edge. A
				// grey track is drawn first, then a white fill of 80 * progressPercent / 100 px;
				// at 50 percent that is 40 px.
				int barWidth = 80;
				int barX = GameMain.ScreenWidth / 2 - barWidth / 2;
				int barY = GameMain.ScreenHeight - 80;
				painter.SetColor(8421504);
				painter.FillRect(barX, barY, barWidth, 2);
				painter.SetColor(16777215);
				if (progressPercent > 0)
				{
					painter.FillRect(barX, barY, barWidth * progressPercent / 100, 2);
				}
			}
			return;
		}
		string text = string.Empty;
		text = Minutes + "'";
		if (Minutes < 1)
		{
			text = Seconds + "s";
		}
		// A negative minute count or a permanent effect blanks the time, so only the label and a
		// trailing space are drawn.
		if (Minutes < 0)
		{
			text = string.Empty;
		}
		if (isPermanent)
		{
			text = string.Empty;
		}
		TextStyle.YellowBold11.DrawString(painter, label + " " + text, x, y, 0, TextStyle.BlackText);
	}

	public void Tick()
	{
		currentTime = Clock.CurrentTimeMillis();
		// A decrement happens only once 1000 ms have passed. lastTickTime is then reset to now, so
		// time beyond the second is not carried over.
		if (currentTime - lastTickTime >= 1000)
		{
			lastTickTime = Clock.CurrentTimeMillis();
			Seconds--;
			Remaining--;
			// At 0, Seconds wraps to 60 and borrows a minute. For 65 seconds, 5 ticks give Minutes
			// 0 and Seconds 60, and 60 more give Minutes -1, which triggers removal.
			if (Seconds <= 0)
			{
				Seconds = 60;
				Minutes--;
			}
			// Skipped when Total is 0 or negative (permanent), which avoids a division by zero.
			// For example, Remaining 30 of Total 120 gives 25.
			if (Total > 0)
			{
				progressPercent = Remaining * 100 / Total;
			}
		}
		// Removal is checked on every call, not only on calls that decrement.
		if (Minutes < 0 && !isOverlay)
		{
			Player.Countdowns.RemoveItem(this);
		}
		if (Minutes < 0 && isOverlay && !isPermanent)
		{
			MainScene.Overlays.RemoveItem(this);
		}
	}
}
