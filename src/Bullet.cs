using System.Collections.Generic;

/// <summary>
/// One projectile of a shot. It flies along the path the server computed (R22/R84), one point per
/// step, and explodes at the last point. Type 49 covers its last leg in a straight dash of
/// csb/csc per step.
/// </summary>
public class Bullet
{
	public static int FlightLimit = 200;

	public static int csb;

	public static int csc;

	private static Texture2 fallbackImage;

	private static readonly Dictionary<int, Texture2> images = new Dictionary<int, Texture2>();

	public sbyte ctf;

	public short[] cti;

	public short[] ctl;

	public int ctm;

	public int cpp;

	public int cpq;

	public int Owner;

	private int velX;

	private int velY;

	private int steps;

	private bool blended;

	public Bullet(int type, short[] xs, short[] ys, int owner)
	{
		this.ctf = (sbyte)type;
		this.cti = xs;
		this.ctl = ys;
		this.Owner = owner;
		this.cpp = xs[0];
		this.cpq = ys[0];
	}

	public static void LoadImages()
	{
		Bullet.fallbackImage = GameMain.LoadImage("/eff/sao.png");
	}

	public static void ClearCache()
	{
		Bullet.images.Clear();
	}

	/// <summary>
	/// Bullet types 6 and 8 take a second force, as guns of those levels have two power slots.
	/// </summary>
	public static bool UsesSecondForce(int bulletType)
	{
		return bulletType == 6 || bulletType == 8;
	}

	/// <summary>
	/// Walks pixel by pixel from (x1, y1) to (x2, y2) and returns the first point on solid ground,
	/// or null when the segment stays in the air.
	/// </summary>
	public static int[] cxl(int x1, int y1, int x2, int y2)
	{
		int dx = MathHelper.Abs(x2 - x1);
		int dy = MathHelper.Abs(y2 - y1);
		int sx = x2 < x1 ? -1 : 1;
		int sy = y2 < y1 ? -1 : 1;
		int error = dx - dy;
		while (true)
		{
			if (BattleScene.Map != null && BattleScene.Map.HitTest(x1, y1))
			{
				return new int[] { x1, y1 };
			}
			if (x1 == x2 && y1 == y2)
			{
				return null;
			}
			int doubled = 2 * error;
			if (doubled > -dy)
			{
				error -= dy;
				x1 += sx;
			}
			if (doubled < dx)
			{
				error += dx;
				y1 += sy;
			}
		}
	}

	/// <summary>
	/// The bullet image of the gun whose level is this type, else the shared fallback.
	/// </summary>
	private Texture2 GetImage()
	{
		Texture2 image;
		if (Bullet.images.TryGetValue(this.ctf, out image))
		{
			return image;
		}
		image = Bullet.fallbackImage;
		for (int i = 0; Gun.pool != null && i < Gun.pool.GetCount(); i++)
		{
			Gun gun = (Gun)Gun.pool.GetAt(i);
			if (gun.Level == this.ctf && gun.Info != null)
			{
				image = gun.Info;
				Bullet.images[this.ctf] = image;
				break;
			}
		}
		return image;
	}

	/// <summary>
	/// One flight step; true once the bullet has exploded or run out of path.
	/// </summary>
	public bool Update()
	{
		if (Screen2.HasHighFrameRate() && GameMain.FrameCount % 2 == 1 && this.ctf != 49)
		{
			return false;
		}
		int last = this.cti.Length - 1;
		int prevX = this.cpp;
		int prevY = this.cpq;
		if (this.ctf == 49 && this.ctm >= last - 1 && last > 0)
		{
			// The dash moves csb/csc per step and stops on the last point.
			this.ctm = last - 1;
			this.cpp = Bullet.Approach(this.cpp, this.cti[last], Bullet.csb);
			this.cpq = Bullet.Approach(this.cpq, this.ctl[last], Bullet.csc);
			if (this.cpp == this.cti[last] && this.cpq == this.ctl[last] || Bullet.csb == 0 && Bullet.csc == 0)
			{
				this.ctm = last;
			}
		}
		else if (this.ctm < last)
		{
			this.ctm++;
			this.cpp = this.cti[this.ctm];
			this.cpq = this.ctl[this.ctm];
		}
		this.velX = this.cpp - prevX;
		this.velY = this.cpq - prevY;
		this.steps++;
		if (GameMain.FrameCount % 3 == 0)
		{
			BattleScene.BombList.AddTrail(this.cpp, this.cpq, Effect2.Smoke);
		}
		if (!this.blended && BattleScene.ActorCommands != null && BattleScene.ActorCommands.IsFocused(this) && BattleScene.ActorCommands.TryBlendTo(this))
		{
			this.blended = true;
		}
		if (this.ctm < last && this.steps < Bullet.FlightLimit)
		{
			return false;
		}
		this.Explode();
		return true;
	}

	private static int Approach(int value, int target, int speed)
	{
		speed = MathHelper.Abs(speed);
		return value < target ? MathHelper.Min(target, value + speed) : MathHelper.Max(target, value - speed);
	}

	/// <summary>
	/// Inside the map: blast, hole, three pieces of debris and a camera shake.
	/// </summary>
	private void Explode()
	{
		if (this.cpp < 0 || this.cpp > MapManager.MapWidth || this.cpq > MapManager.MapHeight)
		{
			return;
		}
		new VisualEffect(this.cpp, this.cpq, 9);
		BattleScene.Map.MakeHole(this.cpp, this.cpq, this.ctf);
		for (int i = 0; i < 3; i++)
		{
			BattleScene.BombList.AddWithVelocity(this.cpp, this.cpq, GameUtil.RandomRange(4 - i), GameUtil.RandomRange(-8, -4), Effect2.Shoot);
		}
		CursorController.ShakeMode = 2;
	}

	/// <summary>
	/// Draws the bullet image at (x, y), turned to its direction of flight.
	/// </summary>
	public void cxj(GuiPainter painter, int x, int y)
	{
		Texture2 image = this.GetImage();
		if (image == null)
		{
			painter.SetColor(16777215);
			painter.FillRect(x - 2, y - 2, 4, 4, false);
			return;
		}
		GuiPainter.DrawRotatedIcon(image, GameUtil.Atan2Degrees(this.velX, -this.velY), painter, x, y, false);
	}
}
