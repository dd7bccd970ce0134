/// <summary>
/// Integer axis-aligned rectangle that moves by velocities in 1/1024-pixel units and keeps the
/// sub-pixel remainder between calls to Move. Intersects and ContainsPoint use strict comparisons,
/// so rectangles or points that only touch an edge do not count.
/// </summary>
public class MovingRect
{
	public const sbyte DirectionPositive = 1;
	
	public const sbyte DirectionNegative = -1;
	
	public const sbyte DirectionNone = 0;
	
	public static int DefaultWidth = 100;
	
	public static int TotalSpawned;
	
	public static int TotalDestroyed;
	
	public int X;
	
	public int Y;
	
	public int Tag;
	
	public int Width;
	
	public int Height;
	
	public int VelocityX;
	
	public int VelocityY;
	
	public static int DefaultHeight = 196;
	
	public bool IsVisible;
	
	public bool IsActive;
	
	private int subX;

	private int subY;

	public MovingRect()
	{
	}

	public MovingRect(int a, int b, int c, int e)
	{
		SetBounds(a, b, c, e);
	}

	public void SetBounds(int a, int b, int c, int e)
	{
		X = a;
		Y = b;
		Width = c;
		Height = e;
	}

	public void SetPosition(int a, int b)
	{
		X = a;
		Y = b;
	}

	public void SetSize(int a, int b)
	{
		Width = a;
		Height = b;
	}

	public void Move()
	{
		// Fixed point with 10 fraction bits: VelocityX=1536 adds 1 px and keeps 512, then the next
		// call reaches 2048, adds 2 px and keeps 0. The arithmetic shift floors negatives, so
		// subX=-300 moves -1 px and keeps 724.
		subX += VelocityX;
		X += subX >> 10;
		subX &= 1023;
		subY += VelocityY;
		Y += subY >> 10;
		subY &= 1023;
	}

	public bool Intersects(MovingRect a)
	{
		return this.X + this.Width > a.X && this.X < a.X + a.Width && this.Y + this.Height > a.Y && this.Y < a.Y + a.Height;
	}

	public bool Intersects(int a, int b, int c, int e)
	{
		return this.X + this.Width > a && this.X < a + c && this.Y + this.Height > b && this.Y < b + e;
	}

	public bool ContainsPoint(int a, int b)
	{
		return this.X + this.Width > a && this.X < a && this.Y + this.Height > b && this.Y < b;
	}

	public void Reset()
	{
	}

	public virtual void OnDraw(GuiPainter a)
	{
	}
}
