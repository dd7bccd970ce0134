/*
 * Simulates a screen-wide layer of particles for kind 1 (KindLeaves) or kind 3 (KindSnow); other
 * kinds create particles but never update or draw them. Each particle is a Hitbox whose position
 * is stored in tenths of a pixel. Update moves particles by fall speed and BattleScene wind, and
 * recycles each one that leaves its bounds to a new random spot above the view. After Stop,
 * recycling removes particles instead, so the field empties over time. Sheets are built from the
 * images that LoadImages sets, when the first field of that kind is constructed.
 */
using System;
using UnityEngine;

public class ParticleField : EffectBase
{


	private sbyte kind;


	private int count;


	private static TileSheet leafSheet;


	private static TileSheet snowSheet;


	private static Texture2 snowImage;


	private static Texture2 leafImage;


	private ObjectList particles = new ObjectList();


	private bool stopping;


	private const sbyte KindNone = 0;


	private const sbyte KindLeaves = 1;


	private const sbyte KindSnow = 3;


	public ParticleField(sbyte a, bool flag, int i, int num)
	{
		kind = a;
		count = i;
		if (a != 1)
		{
			if (a == 3)
			{
				if (snowSheet == null)
				{
					snowSheet = new TileSheet(snowImage, 5, 5);
				}
			}
		}
		else
		{
			// Leaf fields always create 10 particles, but only the first count of them (at most
			// 10) are updated and drawn.
			count = Math.Min(count, 10);
			i = 10;
			if (leafSheet == null)
			{
				leafSheet = new TileSheet(leafImage, 16, 10);
			}
		}
		for (int j = 0; j < i; j++)
		{
			Hitbox hitbox = null;
			// Start X spans from ViewX - 20 across ScreenWidth + 40 in 5 px steps, and Y spans the
			// screen height; both are scaled by 10 for tenth-pixel storage.
			hitbox = new Hitbox((CursorController.ViewX - 20 + GameUtil.RandomRange((GameMain.ScreenWidth + 40) / 5) * 5) * 10, (CursorController.ViewY - 20 + GameUtil.RandomRange(GameMain.ScreenHeight / 5) * 5) * 10);
			if (a == 3)
			{
				if (this == BattleScene.FrontParticles)
				{
					hitbox.Flags = 0;
				}
				else
				{
					// For snow, Flags is a depth layer that drives fall speed and parallax; Draw
					// skips particles whose Flags is 0.
					hitbox.Flags = GameUtil.RandomRange(2) + 1;
				}
			}
			else
			{
				hitbox.Flags = GameUtil.RandomRange(4);
			}
			// Tag is 16 plus a multiple of 4 and sets the leaf animation cycle length. Depth is
			// the starting phase within that cycle, and Layer scales extra horizontal drift in
			// UpdateLeaves.
			hitbox.Tag = 16 + GameUtil.RandomRange(3) * 4;
			hitbox.Layer = GameUtil.RandomRange(-1, 1);
			hitbox.Depth = GameUtil.RandomRange(hitbox.Tag);
			particles.Add(hitbox);
		}
	}


	public static void LoadImages()
	{
		snowImage = GameMain.LoadImage("/tuyet.png");
		leafImage = GameMain.LoadImage("/cobay.png");
	}


	public void Stop()
	{
		stopping = true;
	}


	public override void Draw(GuiPainter g)
	{
		// Cancels the painter's current offset so particles draw in screen space. The clip is
		// widened 200 px above the screen so particles entering from the top stay visible.
		g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
		g.SetClip(0, -200, GameMain.ScreenWidth, 200 + GameMain.ScreenHeight);
		if (kind != 1)
		{
			if (kind != 3)
			{
				return;
			}
			for (int i = 0; i < count; i++)
			{
				Hitbox hitbox = (Hitbox)particles.GetAt(i);
				if (hitbox.Flags > 0)
				{
					// Parallax offset: Flags 1 gives ViewX/6 - ViewX and Flags 2 gives -ViewX, so
					// layers shift by different amounts as the view scrolls.
					int num = CursorController.ViewX * ((2 - hitbox.Flags) * 20) / 120 - CursorController.ViewX;
					snowSheet.DrawTile(hitbox.Flags, num + hitbox.X / 10, hitbox.Y / 10 - CursorController.ViewY, 2, 0, g, false);
				}
			}
			return;
		}
		else
		{
			this.DrawLeaves(g);
			return;
		}
	}


	public override void Update()
	{
		if (kind != 1)
		{
			if (kind == 3)
			{
				this.UpdateSnow();
			}
			return;
		}
		this.UpdateLeaves();
	}


	private void DrawLeaves(GuiPainter g)
	{
		for (int i = 0; i < count; i++)
		{
			Hitbox hitbox = (Hitbox)particles.GetAt(i);
			// The frame is Depth / (Tag / 4), which gives 0 to 3 because Depth stays below Tag;
			// e.g. Tag 20 and Depth 13 give frame 2.
			leafSheet.DrawTile(hitbox.Depth / (hitbox.Tag / 4), hitbox.X / 10 - CursorController.ViewX, hitbox.Y / 10 - CursorController.ViewY, 0, 3, g, false);
		}
	}


	private void SpawnBurst(int num, int num2)
	{
		// Sets up a one-off sprite at the given point with a random tile and a life counter
		// starting at 200. Its callbacks draw that tile and count the life down.
		ParticleField.Burst burst = new ParticleField.Burst();
		burst.X = num;
		burst.Y = num2;
		burst.Particle = new Hitbox(burst.X, burst.Y);
		burst.Particle.Tag = 200;
		burst.Particle.Priority = GameUtil.RandomRange(4);
		burst.Particle.Owner = new CallbackInvoker();
		burst.Particle.Owner.OnRequest = new DrawHandler(burst.DrawBurst);
		burst.Particle.Owner.OnCompleted = new NoArgCallback(burst.StepLife);
	}


	private void Recycle(Hitbox hitbox)
	{
		// After Stop, a particle that leaves is removed and count shrinks to match, so the Update
		// and Draw loops cover fewer items.
		if (stopping)
		{
			particles.RemoveItem(hitbox);
			count = particles.GetCount();
			return;
		}
		hitbox.X = (CursorController.ViewX - 20 + GameUtil.RandomRange((GameMain.ScreenWidth + 40) / 5) * 5) * 10;
		// Re-enters above the view, starting half a screen up, on the same 5 px grid the
		// constructor uses.
		hitbox.Y = (CursorController.ViewY - GameMain.HalfHeight + GameUtil.RandomRange(GameMain.ScreenHeight / 5) * 5) * 10;
		if (kind == 3)
		{
			hitbox.Flags = GameUtil.RandomRange(3);
			return;
		}
		hitbox.Flags = GameUtil.RandomRange(4);
	}


	private void WrapHorizontally(Hitbox hitbox)
	{
		// Wraps by ScreenWidth + 20 px once the particle, shifted by the same parallax term Draw
		// uses, leaves a 10 px margin on either side of the view.
		int num = CursorController.ViewX * ((2 - hitbox.Flags) * 20) / 120;
		if (hitbox.X / 10 + num < CursorController.ViewX - 10)
		{
			hitbox.X += (GameMain.ScreenWidth + 20) * 10;
		}
		if (hitbox.X / 10 + num > CursorController.ViewX + GameMain.ScreenWidth + 10)
		{
			hitbox.X -= (GameMain.ScreenWidth + 20) * 10;
		}
	}


	private void UpdateLeaves()
	{
		// Wind angles strictly between 90 and 270 degrees push left by 15 tenths per tick, and
		// other angles push right. WindSpeed shifted right by 3 (divided by 8 when non-negative)
		// adds to the fall.
		bool flag = BattleScene.WindAngle > 90 && BattleScene.WindAngle < 270;
		int num = BattleScene.WindSpeed >> 3;
		for (int i = 0; i < count; i++)
		{
			Hitbox hitbox = (Hitbox)particles.GetAt(i);
			hitbox.Y += 10 + num;
			hitbox.X += hitbox.Layer * 10 + (flag ? -15 : 15);
			hitbox.Depth++;
			if (hitbox.Depth >= hitbox.Tag)
			{
				hitbox.Depth = 0;
			}
			// The lower bound depends on Flags: each step of Flags lets the particle fall 40 px
			// further before it is recycled.
			if (hitbox.Y / 10 > CursorController.ViewY + GameMain.ScreenHeight - (3 - hitbox.Flags) * 40 || hitbox.Y / 10 < CursorController.ViewY - 200 || hitbox.X / 10 < CursorController.ViewX - GameMain.HalfWidth || hitbox.X / 10 > CursorController.ViewX + GameMain.ScreenWidth + GameMain.HalfWidth)
			{
				// A burst is spawned only when the particle is more than 24 px down.
				if (hitbox.Y / 10 > 24)
				{
					this.SpawnBurst(hitbox.X / 10 + CursorController.ViewX, hitbox.Y / 10 + CursorController.ViewY);
				}
				this.Recycle(hitbox);
			}
		}
	}


	private void UpdateSnow()
	{
		bool flag = BattleScene.WindAngle > 90 && BattleScene.WindAngle < 270;
		int num = BattleScene.WindSpeed >> 3;
		// The field held in BattleScene.BackParticles ignores wind in its fall speed.
		if (this == BattleScene.BackParticles)
		{
			num = 0;
		}
		for (int i = 0; i < count; i++)
		{
			Hitbox hitbox = (Hitbox)particles.GetAt(i);
			// Higher Flags falls and drifts faster; e.g. Flags 2 falls 15 tenths per tick plus
			// wind, while Flags 0 falls 5.
			hitbox.Y += (hitbox.Flags + 1) * 5 + num;
			hitbox.X += (hitbox.Flags + 1) * 2 + (flag ? -15 : 15);
			if (hitbox.Y / 10 > CursorController.ViewY + GameMain.ScreenHeight - (3 - hitbox.Flags) * 30)
			{
				this.Recycle(hitbox);
			}
			if (hitbox.Y / 10 < CursorController.ViewY - 200)
			{
				this.Recycle(hitbox);
			}
			this.WrapHorizontally(hitbox);
		}
	}


	private sealed class Burst
	{

		public Hitbox Particle;


		public int X;


		public int Y;


		internal void DrawBurst(GuiPainter g, int num, int num2)
		{
			// Draws at the burst's stored X and Y, ignoring the two coordinates passed in.
			ParticleField.leafSheet.DrawTile(Particle.Priority, X, Y, 0, 3, g, false);
		}


		internal void StepLife()
		{
			Particle.Tag--;
		}
	}
}
