/*
 * Models a sprite block that moves horizontally across the screen and animates between frames.
 * Kind 0, when built with the second constructor, also pulls a vertical rail. The constructors set
 * size and speed by kind. Advance is the per-tick step that moves and animates the block. Respawn
 * sends a block that has left the screen back in from a random side after a pause. Draw uses
 * shared static images: LoadImages supplies kinds 0 and 1, the kind-2 constructor loads
 * FrameSpecial, and kind 2 also uses AnimSheet, which nothing here assigns.
 */
using System;
using UnityEngine;

public class MovingBlock
{


	/// <summary>
	/// In Advance, 2 moves right and any other value moves left. Draw lays parts out one way for 0
	/// and mirrored for any other value, and also passes this as the sprite transform argument.
	/// </summary>
	private int Direction;


	public int PosX;


	public int PosY;


	public int Width;


	public int Height;


	public int HalfWidth;


	public int HalfHeight;


	/// <summary>
	/// Pixels added to or subtracted from PosX on each unpaused Advance.
	/// </summary>
	public int Speed;


	public static Texture2 FrameIdle;


	public static Texture2 FrameOne;


	public static Texture2 FrameTwo;


	public static Texture2 FrameThree;


	public static Texture2 FrameLarge;


	public static Texture2 FrameLargeAlt;


	public static Texture2 FrameSpecial;


	public static TileSheet AnimSheet;


	public bool IsActive;


	/// <summary>
	/// While positive, Advance only counts it down, and the block neither moves nor animates.
	/// </summary>
	private int PauseTicks;


	public MovingBlock.Track Rail;


	private int Kind;


	private int FrameIndex;


	/// <summary>
	/// Number of animation frames; FrameIndex cycles from 0 to FrameCount - 1 and stays 0 when this
	/// is 1.
	/// </summary>
	private int FrameCount;


	private int AnimTick;


	private int Spare;


	public const sbyte KindSmall = 0;


	public const sbyte KindMedium = 1;


	public const sbyte KindLarge = 2;


	public const sbyte PresetSmall = 0;


	public const sbyte PresetLarge = 2;


	public MovingBlock(sbyte kind, sbyte direction)
	{
		Kind = kind;
		Direction = direction;
		FrameCount = 1;
		// Kinds 0 and 1 alternate two frames, while kind 2 keeps one frame and animates through
		// AnimTick instead. Kinds outside 0 to 2 leave size and speed at 0.
		switch (kind)
		{
		case 0:
			FrameCount = 2;
			Width = 64;
			Height = 48;
			Speed = 1;
			break;
		case 1:
			FrameCount = 2;
			Width = 59;
			Height = 47;
			Speed = 10;
			break;
		case 2:
			if (FrameSpecial == null)
			{
				// Loaded lazily and shared by every kind-2 block.
				FrameSpecial = GameMain.LoadImage("/mb/mb2.png");
			}
			Width = 64;
			Height = 48;
			Speed = 30;
			break;
		}
		HalfWidth = Width / 2;
		HalfHeight = Height / 2;
	}

	public MovingBlock(sbyte direction, int bottom)
	{
		Kind = 0;
		Direction = direction;
		FrameCount = 1;
		if (Kind == 0)
		{
			FrameCount = 2;
			Width = 64;
			Height = 48;
			Speed = 1;
		}
		// The rail starts at the current player's X and spans vertically from bottom - 108 (Min)
		// to bottom (Current), so it begins fully extended.
		this.Rail = new MovingBlock.Track(PlayerManager.GetCurrentPlayer().PosX, bottom - 108, PlayerManager.GetCurrentPlayer().PosX, bottom);
		HalfWidth = Width / 2;
		HalfHeight = Height / 2;
	}


	public static void LoadImages()
	{
		try
		{
			FrameIdle = GameMain.LoadImage("/mb/mb00.png");
			FrameOne = GameMain.LoadImage("/mb/mb01.png");
			FrameTwo = GameMain.LoadImage("/mb/mb02.png");
			FrameThree = GameMain.LoadImage("/mb/mb03.png");
			FrameLarge = GameMain.LoadImage("/mb/mb10.png");
			FrameLargeAlt = GameMain.LoadImage("/mb/mb11.png");
		}
		catch (Exception)
		{
		}
	}


	public void SetPosition(int x, int y)
	{
		PosX = x;
		PosY = y;
	}


	public void SetPause(int ticks)
	{
		PauseTicks = ticks;
	}


	public void Advance()
	{
		if (PauseTicks > 0)
		{
			PauseTicks--;
			return;
		}
		if (Kind == 0 && Rail != null)
		{
			// The rail follows the block, anchored 30 px right of PosX, while Current retracts 5
			// px per tick toward Min.
			Rail.Start = PosX + 30;
			Rail.Target = Rail.Start;
			if (!GameMain.GameScreenView.IsIntroPlaying)
			{
				// Clamps at Min instead of overshooting; e.g. with Min 100, Current 103 goes to
				// 100 rather than 98.
				if (Rail.Current - 5 < Rail.Min)
				{
					Rail.Current = Rail.Min;
					Speed = 3;
					if (CursorController.CurrentMode != 0 && CursorController.CurrentMode != 9 && Speed == 0)
					{
						BattleScene.ActorCommands.SelectUnit(PlayerManager.ActiveSlot);
					}
				}
				else
				{
					Rail.Current -= 5;
				}
			}
			if (Direction == 2)
			{
				PosX += Speed;
			}
			else
			{
				PosX -= Speed;
			}
		}
		else if (Direction == 2)
		{
			PosX += Speed;
		}
		else
		{
			PosX -= Speed;
		}
		if (Kind == 2)
		{
			// Cycles from 0 to 8; Draw halves it to pick tiles 0 to 4.
			AnimTick++;
			if (AnimTick > 8)
			{
				AnimTick = 0;
			}
		}
		if (FrameCount != 1)
		{
			FrameIndex++;
			if (FrameIndex > FrameCount - 1)
			{
				FrameIndex = 0;
			}
		}
	}


	public void Respawn()
	{
		if (Direction == 2)
		{
			if (PosX > GameMain.ScreenWidth)
			{
				// After a rightward exit, the block gets a random pause and a coin flip picks its
				// re-entry side. Leftward blocks restart at ScreenWidth + 100 and rightward ones
				// at -100. Both spots sit just outside the exit tests, so the block is not
				// respawned again at once.
				int num = GameUtil.RandomRange(100, 200);
				SetPause(num);
				if (GameUtil.RandomRange(0, 2) == 0)
				{
					Direction = 0;
					PosX = GameMain.ScreenWidth + 100;
				}
				else
				{
					Direction = 2;
					PosX = -100;
				}
				PosY = GameUtil.RandomRange(20, 100);
				return;
			}
		}
		else if (PosX < -100)
		{
			int num2 = GameUtil.RandomRange(100, 200);
			SetPause(num2);
			if (GameUtil.RandomRange(0, 2) == 0)
			{
				Direction = 0;
				PosX = GameMain.ScreenWidth + 100;
			}
			else
			{
				Direction = 2;
				PosX = -100;
			}
			PosY = GameUtil.RandomRange(20, 100);
		}
	}


	public void Draw(GuiPainter g)
	{
		switch (this.Kind)
		{
		case 0:
			// Draws the rail column down from Min in 20 px tiles, then a 1-px-wide slice for the
			// remainder; e.g. a length of 47 gives tiles at Min and Min + 20 and a 7 px slice at
			// Min + 40.
			if (this.Rail != null && this.Rail.Min != this.Rail.Current)
			{
				int num = this.Rail.Current - this.Rail.Min;
				int num2 = this.Rail.Min;
				if (num >= 20)
				{
					int i = 0;
					while (i < num / 20)
					{
						g.DrawIconAt(BattleScene.DayThungImage, this.Rail.Start, num2, 0, false);
						num2 += 20;
						i++;
					}
				}
				int num3 = num % 20;
				g.DrawIcon(BattleScene.DayThungImage, 0, 0, 1, num3, 0, this.Rail.Start, num2, 0, false);
			}
			// For Direction 0 the parts anchor at PosX; otherwise they shift right so the layout
			// mirrors within Width.
			g.DrawIcon(MovingBlock.FrameIdle, 0, 0, 43, 48, this.Direction, (this.Direction == 0) ? this.PosX : (this.PosX + this.Width - 43), this.PosY, 0, false);
			g.DrawIcon((this.FrameIndex == 0) ? MovingBlock.FrameOne : MovingBlock.FrameTwo, 0, 0, 32, 31, this.Direction, (this.Direction == 0) ? (this.PosX + 32) : this.PosX, this.PosY + 1, 0, false);
			g.DrawIcon(MovingBlock.FrameThree, 0, 0, 64, 15, (this.FrameIndex == 0) ? 0 : 2, (this.Direction == 0) ? (this.PosX + this.Width - 59) : (this.PosX - 5), this.PosY - 4, 0, false);
			return;
		case 1:
			g.DrawIcon(MovingBlock.FrameLarge, 0, 0, 59, 47, this.Direction, this.PosX, this.PosY, 0, false);
			g.DrawIcon(MovingBlock.FrameLargeAlt, 0, 0, 15, 32, (this.FrameIndex == 0) ? 0 : 2, (this.Direction == 0) ? (this.PosX - 3) : (this.PosX + this.Width + 3 - 15), this.PosY + 11, 0, false);
			return;
		case 2:
			g.DrawIcon(MovingBlock.FrameSpecial, 0, 0, 64, 48, this.Direction, (this.Direction == 0) ? this.PosX : (this.PosX + this.Width - 64), this.PosY, 0, false);
			MovingBlock.AnimSheet.DrawTile(this.AnimTick >> 1, (this.Direction == 0) ? (this.PosX + 63) : (this.PosX + this.Width - 63), this.PosY + 23, this.Direction, (this.Direction == 0) ? 6 : 10, g, false);
			break;
		default:
			return;
		}
	}


	public void Draw(GuiPainter g, int num, int num2, int num3)
	{
		// Mode 3 treats the given point as the block's center; other modes use it as the top-left
		// corner. This overload draws no rail.
		if (num3 == 3)
		{
			num -= this.HalfWidth;
			num2 -= this.HalfHeight;
		}
		switch (this.Kind)
		{
		case 0:
			g.DrawIcon(MovingBlock.FrameIdle, 0, 0, 43, 48, this.Direction, (this.Direction == 0) ? num : (num + this.Width - 43), num2, 0, false);
			g.DrawIcon((this.FrameIndex == 0) ? MovingBlock.FrameOne : MovingBlock.FrameTwo, 0, 0, 32, 31, this.Direction, (this.Direction == 0) ? (num + 32) : num, num2 + 1, 0, false);
			g.DrawIcon(MovingBlock.FrameThree, 0, 0, 64, 15, (this.FrameIndex == 0) ? 0 : 2, (this.Direction == 0) ? (num + this.Width - 59) : (num - 5), num2 - 4, 0, false);
			return;
		case 1:
			g.DrawIcon(MovingBlock.FrameLarge, 0, 0, 59, 47, this.Direction, num, num2, 0, false);
			g.DrawIcon(MovingBlock.FrameLargeAlt, 0, 0, 15, 32, (this.FrameIndex == 0) ? 0 : 2, (this.Direction == 0) ? (num - 3) : (num + this.Width + 3 - 15), num2 + 11, 0, false);
			return;
		case 2:
			g.DrawIcon(MovingBlock.FrameSpecial, 0, 0, 64, 48, this.Direction, (this.Direction == 0) ? num : (num + this.Width - 64), num2, 0, false);
			MovingBlock.AnimSheet.DrawTile(this.AnimTick >> 1, (this.Direction == 0) ? (num + 63) : (num + this.Width - 63), num2 + 23, this.Direction, (this.Direction == 0) ? 6 : 10, g, false);
			break;
		default:
			return;
		}
	}


	public class Track
	{


		public int Start;


		public int Min;


		public int Target;


		public int Current;


		/// <summary>
		/// Parameter order is start, min, target, current: Min is the second argument and Target
		/// the third.
		/// </summary>
		public Track(int num, int num2, int num3, int num4)
		{
			Start = num;
			Target = num3;
			Min = num2;
			Current = num4;
		}
	}
}
