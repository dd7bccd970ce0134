/*
 * A banner that scrolls queued text messages from right to left near the top of the screen, one
 * message at a time. SetMessage appends to the queue and sets the speed. OnSpawn moves the banner
 * each frame and drops the head message once it has passed off the left edge, removing the banner
 * from GameMain.Layers when the queue empties. Render draws the head message, and LoadFrames must
 * run before it because Render indexes four frames.
 */
using System;
using UnityEngine;

public class FlagBanner : Entity
{
	public static void LoadFrames()
	{
		// Frame 0 is the left end, frame 1 the repeated middle tile, and frames 2 and 3 the right
		// end, which Render alternates every 4 frames.
		FlagBanner.flagFrames = new Texture2[4];
		for (int i = 0; i < 4; i++)
		{
			FlagBanner.flagFrames[i] = GameMain.LoadImage("/gui/flag" + i.ToString() + ".png");
		}
	}

	public static FlagBanner GetInstance()
	{
		if (FlagBanner.instance == null)
		{
			return FlagBanner.instance = new FlagBanner();
		}
		return FlagBanner.instance;
	}

	public override void Register()
	{
		// Registers only when no FlagBanner is already in GameMain.Layers, so one is never added
		// twice.
		int num = 0;
		for (int i = 0; i < GameMain.Layers.GetCount(); i++)
		{
			if (GameMain.Layers.GetAt(i) is FlagBanner)
			{
				num = 1;
				break;
			}
		}
		if (num == 0)
		{
			base.Register();
		}
	}

	public void SetMessage(string text)
	{
		this.messages.Add(text);
		// Only the first queued message resets position and sizes; later messages wait until
		// OnSpawn reaches them.
		if (this.messages.GetCount() == 1)
		{
			this.posX = GameMain.ScreenWidth;
			// Scrolling stops once the banner sits 148 px beyond the text width off the left edge.
			this.endX = -TextStyle.WhiteText.MeasureWidth(text) - 148;
			this.textWidth = TextStyle.WhiteText.MeasureWidth((string)this.messages.GetAt(0)) - 20;
			// Text 220 px wide gives textWidth 200 and tileCount 5.
			this.tileCount = this.textWidth / 40;
			Haptics.Play(Haptics.llb, 10f);
		}
		// Speed follows the latest call even if that message is still queued: 3 or 5 for the
		// your-turn text depending on frame rate, otherwise 2.
		if (text.Equals(Strings.YourTurn()))
		{
			if (Screen2.HasHighFrameRate())
			{
				this.scrollSpeed = 3;
			}
			else
			{
				this.scrollSpeed = 5;
			}
		}
		else
		{
			this.scrollSpeed = 2;
		}
		this.mover.Speed = this.scrollSpeed;
	}

	public override void OnSpawn()
	{
		this.mover.Advance();
		this.posX -= this.scrollSpeed;
		// Once posX passes endX, the head message is dropped, and the next one restarts at the
		// right edge with its own sizes.
		if (this.posX < this.endX)
		{
			this.posX = GameMain.ScreenWidth;
			this.messages.RemoveAt(0);
			if (this.messages.GetCount() <= 0)
			{
				GameMain.Layers.RemoveItem(this);
				return;
			}
			Haptics.Play(Haptics.llb, 10f);
			this.endX = -TextStyle.WhiteText.MeasureWidth((string)this.messages.GetAt(0)) - 148;
			this.textWidth = TextStyle.WhiteText.MeasureWidth((string)this.messages.GetAt(0)) - 20;
			this.tileCount = this.textWidth / 40;
		}
	}

	public override void Render(GuiPainter painter)
	{
		// Cancels the current offset so the banner draws in absolute screen coordinates.
		painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
		// The top edge is 17 by default, 20 on the game view, 27 with the menu active or in the
		// boss room, or the HUD height plus 6 on the splash screen outside its menu.
		int num = 17;
		if (GameMain.CurrentScreen == GameMain.GameScreenView)
		{
			num = 20;
		}
		if (GameMain.Menu.isActive || GameMain.CurrentScreen == GameMain.BossRoom)
		{
			num = 27;
		}
		else if (InterfaceRenderer.GuiEnabled && GameMain.CurrentScreen == GameMain.SplashScreen && !GameMain.SplashScreen.IsInMenu)
		{
			num = ActionHud.ComputeRequiredHeight() + 6;
		}
		// At least one message must be queued here.
		string text = (string)this.messages.GetAt(0);
		int num2 = this.posX + 60;
		painter.DrawIconAt(FlagBanner.flagFrames[0], num2, num, 0, false);
		this.mover.Draw(painter, this.posX + 5, num - 6, 0);
		// Tiles start 40 px right of the left end and run for tileCount+1 steps of 40, clipped to
		// textWidth: 6 tiles are clipped to 200 px.
		painter.SetClip(num2 + 40, num, this.textWidth, 30);
		for (int i = 0; i <= this.tileCount; i++)
		{
			num2 += 40;
			painter.DrawIconAt(FlagBanner.flagFrames[1], num2, num, 0, true);
		}
		painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
		if (GameMain.FrameCount % 8 < 4)
		{
			painter.DrawIconAt(FlagBanner.flagFrames[2], this.posX + 100 + this.textWidth, num + 1, 0, false);
		}
		else
		{
			painter.DrawIconAt(FlagBanner.flagFrames[3], this.posX + 100 + this.textWidth, num, 0, false);
		}
		ObjectList lines = new ObjectList();
		int num3 = GameMain.ScreenWidth - 30;
		lines = TextStyle.WhiteText.SplitLinesToList(text, num3);
		for (int j = 0; j < lines.GetCount(); j++)
		{
			string text2 = (string)lines.GetAt(j);
			// Each line after the first is placed one wrap width further right, continuing the
			// strip.
			int num4 = this.posX + 88 + num3 * j;
			if (GameMain.CurrentScreen != GameMain.GameScreenView)
			{
				TextStyle.WhiteText.DrawString(painter, text2, num4, num + 9, 0);
			}
			else
			{
				TextStyle.WhiteText.DrawString(painter, text2, num4, num + 9, 0);
			}
		}
	}

	private static FlagBanner instance;

	public static Texture2[] flagFrames;

	public ObjectList messages = new ObjectList();

	private int posX;

	private int endX;

	private MovingBlock mover = new MovingBlock((sbyte)1, (sbyte)0);

	private int textWidth;

	private int tileCount;

	private int scrollSpeed;
}
