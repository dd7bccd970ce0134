/// <summary>
/// Turns pointer drags over a rectangular view into a scroll offset, with tap and long-press
/// selection, flinging and eased settling. Update reads GameMain's pointer state, moves the target
/// offset, picks SelectedIndex and clears the shared release flag; Step advances any fling and
/// eases the shown offset toward the target. ItemSize comes from Setup and must be non-zero before
/// any selection is computed. In horizontal mode the pointer's Y coordinate drives TargetX and
/// SmoothX; otherwise the pointer's X drives TargetY and SmoothY.
/// </summary>
public class ListScroller
{
	/// <summary>
	/// Offset the view settles toward; drags and flings clamp it to 0..MaxY.
	/// </summary>
	public int TargetY;

	public int TargetX;

	/// <summary>
	/// Shown offset; during a drag it may pass 0 or MaxY, where moves are halved, and Step pulls it
	/// back to the target.
	/// </summary>
	public int SmoothY;

	public int SmoothX;

	/// <summary>
	/// Four times the remaining gap in sixteenths of a unit, so each Step closes about a quarter of
	/// it.
	/// </summary>
	public int VelocityY;

	public int VelocityX;

	/// <summary>
	/// Carries the sub-unit remainder (low four bits) between Steps so small gaps still close.
	/// </summary>
	public int SubVelocityY;

	public int SubVelocityX;

	/// <summary>
	/// Last three pointer samples on the scroll axis, newest first; a press fills all three with
	/// the press point so the first delta and fling speed start at zero.
	/// </summary>
	private int[] history = new int[3];

	public int ViewX;

	public int ViewY;

	public int ViewWidth;

	public int ViewHeight;

	public int MaxY;

	public int MaxX;

	public static ListScroller Instance;

	/// <summary>
	/// Update calls since the press; more than 5 without leaving the press point selects the item
	/// under the pointer.
	/// </summary>
	private int holdTicks;

	/// <summary>
	/// Pointer coordinate at press; set to -1000 once a selection is made so the long-press
	/// equality check stops matching.
	/// </summary>
	private int pressPosition;

	public bool IsDragging;

	/// <summary>
	/// True when the press interrupted a running fling; such a press neither taps nor long-presses
	/// an item.
	/// </summary>
	public bool WasFlicked;

	/// <summary>
	/// Hundredths of a unit per Step, signed opposite to the finger's motion.
	/// </summary>
	private int flingSpeed;

	/// <summary>
	/// -1 for none; computed as (offset + pointer - view origin) / ItemSize without checking
	/// ItemCount, e.g. TargetX 120, PointerY 90, viewY 50, ItemSize 40 gives 4.
	/// </summary>
	public int SelectedIndex;

	public int ItemSize;

	public int ItemCount;

	public int Columns;

	public bool IsHorizontal = true;

	public bool SnapPending;

	/// <summary>
	/// View origin, item data and any running fling are left as they are.
	/// </summary>
	public void ResetScroll()
	{
		TargetY = 0;
		TargetX = 0;
		SmoothY = 0;
		SmoothX = 0;
		VelocityY = 0;
		VelocityX = 0;
		SubVelocityY = 0;
		SubVelocityX = 0;
		MaxY = 0;
		MaxX = 0;
		ViewWidth = 0;
		ViewHeight = 0;
	}

	public ScrollResult Update()
	{
		if (IsHorizontal)
		{
			return UpdateHorizontal(false);
		}
		return UpdateVertical();
	}

	/// <summary>
	/// Update() behaves as Update(false); the vertical path ignores keepSelection.
	/// </summary>
	public ScrollResult Update(bool keepSelection)
	{
		if (IsHorizontal)
		{
			return UpdateHorizontal(keepSelection);
		}
		return UpdateVertical();
	}

	private ScrollResult UpdateHorizontal(bool keepSelection)
	{
		int viewX = this.ViewX;
		int viewY = this.ViewY;
		int viewWidth = this.ViewWidth;
		int viewHeight = this.ViewHeight;
		if (GameMain.IsPointerDown)
		{
			SnapPending = false;
			// A press that starts outside the view never begins a drag, so it moves nothing until
			// release.
			if (!IsDragging && GameMain.IsTouchInArea(viewX, viewY, viewWidth, viewHeight))
			{
				for (int i = 0; i < history.Length; i++)
				{
					history[i] = GameMain.PointerY;
				}
				pressPosition = GameMain.PointerY;
				IsDragging = true;
				if (!keepSelection)
				{
					SelectedIndex = -1;
				}
				// Records whether this press stopped a fling, then halts it.
				WasFlicked = flingSpeed != 0;
				flingSpeed = 0;
			}
			else if (IsDragging)
			{
				holdTicks++;
				if (holdTicks > 5 && pressPosition == GameMain.PointerY && !WasFlicked)
				{
					pressPosition = -1000;
					if (Columns > 1)
					{
						// With several columns the pointer's Y picks the row and its X the column.
						int row = (TargetX + GameMain.PointerY - viewY) / ItemSize;
						int column = (TargetY + GameMain.PointerX - viewX) / ItemSize;
						SelectedIndex = row * Columns + column;
					}
					else
					{
						SelectedIndex = (TargetX + GameMain.PointerY - viewY) / ItemSize;
					}
				}
				// Any move drops the selection unless keepSelection, which instead re-picks the
				// item under the pointer on every call.
				int delta = GameMain.PointerY - history[0];
				if (!keepSelection)
				{
					if (delta != 0 && SelectedIndex != -1)
					{
						SelectedIndex = -1;
					}
				}
				else
				{
					SelectedIndex = (Columns > 1) ? (TargetX + GameMain.PointerY - viewY) / ItemSize * Columns + (TargetY + GameMain.PointerX - viewX) / ItemSize : (TargetX + GameMain.PointerY - viewY) / ItemSize;
				}
				for (int j = history.Length - 1; j > 0; j--)
				{
					history[j] = history[j - 1];
				}
				history[0] = GameMain.PointerY;
				// The target follows the finger inside 0..MaxX while the shown offset may
				// overshoot at half speed.
				TargetX -= delta;
				if (TargetX < 0)
				{
					TargetX = 0;
				}
				if (TargetX > MaxX)
				{
					TargetX = MaxX;
				}
				if (SmoothX < 0 || SmoothX > MaxX)
				{
					delta /= 2;
				}
				SmoothX -= delta;
			}
		}
		bool didSnap = false;
		if (GameMain.IsPointerReleased && IsDragging)
		{
			int releaseDelta = GameMain.PointerY - history[0];
			GameMain.IsPointerReleased = false;
			// A release within 20 units of both the last sample and the press point is a tap:
			// scrolling stops where shown and the tapped item is selected.
			if (GameUtil.Abs(releaseDelta) < 20 && GameUtil.Abs(GameMain.PointerY - pressPosition) < 20 && !WasFlicked)
			{
				flingSpeed = 0;
				TargetX = SmoothX;
				pressPosition = -1000;
				if (Columns > 1)
				{
					int row = (TargetX + GameMain.PointerY - viewY) / ItemSize;
					int column = (TargetY + GameMain.PointerX - viewX) / ItemSize;
					SelectedIndex = row * Columns + column;
				}
				else
				{
					SelectedIndex = (TargetX + GameMain.PointerY - viewY) / ItemSize;
				}
				holdTicks = 0;
				didSnap = true;
			}
			else if (SelectedIndex != -1 && holdTicks > 5)
			{
				holdTicks = 0;
				didSnap = true;
				SnapPending = true;
			}
			else if ((SelectedIndex == -1 && !WasFlicked) || (keepSelection && SelectedIndex != -1 && !WasFlicked))
			{
				SnapPending = true;
				if (SmoothX < 0)
				{
					TargetX = 0;
				}
				else if (SmoothX > MaxX)
				{
					TargetX = MaxX;
				}
				else
				{
					// The sum telescopes to PointerY - history[2]; anything within ±10 becomes 0
					// and larger moves become ±10, so +25 gives flingSpeed -1000 and +7 gives
					// none.
					int speed = GameMain.PointerY - history[0] + (history[0] - history[1]) + (history[1] - history[2]);
					speed = ((speed <= 10) ? ((speed >= -10) ? 0 : (-10)) : 10);
					flingSpeed = -speed * 100;
				}
			}
			IsDragging = false;
			holdTicks = 0;
			GameMain.IsPointerReleased = false;
		}
		return new ScrollResult
		{
			Index = SelectedIndex,
			DidSnap = didSnap,
			IsDragging = IsDragging
		};
	}

	/// <summary>
	/// Same gestures along the pointer's X driving TargetY, single column only; a press always
	/// clears the selection and SnapPending is never set.
	/// </summary>
	private ScrollResult UpdateVertical()
	{
		int viewX = this.ViewX;
		int viewY = this.ViewY;
		int viewWidth = this.ViewWidth;
		int viewHeight = this.ViewHeight;
		if (GameMain.IsPointerDown)
		{
			if (!IsDragging && GameMain.IsTouchInArea(viewX, viewY, viewWidth, viewHeight))
			{
				for (int i = 0; i < history.Length; i++)
				{
					history[i] = GameMain.PointerX;
				}
				pressPosition = GameMain.PointerX;
				IsDragging = true;
				SelectedIndex = -1;
				WasFlicked = flingSpeed != 0;
				flingSpeed = 0;
			}
			else if (IsDragging)
			{
				holdTicks++;
				if (holdTicks > 5 && pressPosition == GameMain.PointerX && !WasFlicked)
				{
					pressPosition = -1000;
					SelectedIndex = (TargetY + GameMain.PointerX - viewX) / ItemSize;
				}
				int delta = GameMain.PointerX - history[0];
				if (delta != 0 && SelectedIndex != -1)
				{
					SelectedIndex = -1;
				}
				for (int j = history.Length - 1; j > 0; j--)
				{
					history[j] = history[j - 1];
				}
				history[0] = GameMain.PointerX;
				TargetY -= delta;
				if (TargetY < 0)
				{
					TargetY = 0;
				}
				if (TargetY > MaxY)
				{
					TargetY = MaxY;
				}
				if (SmoothY < 0 || SmoothY > MaxY)
				{
					delta /= 2;
				}
				SmoothY -= delta;
			}
		}
		bool didSnap = false;
		if (GameMain.IsPointerReleased && IsDragging)
		{
			int releaseDelta = GameMain.PointerX - history[0];
			GameMain.IsPointerReleased = false;
			if (GameUtil.Abs(releaseDelta) < 20 && GameUtil.Abs(GameMain.PointerX - pressPosition) < 20 && !WasFlicked)
			{
				flingSpeed = 0;
				TargetY = SmoothY;
				pressPosition = -1000;
				SelectedIndex = (TargetY + GameMain.PointerX - viewX) / ItemSize;
				holdTicks = 0;
				didSnap = true;
			}
			else if (SelectedIndex != -1 && holdTicks > 5)
			{
				holdTicks = 0;
				didSnap = true;
			}
			else if (SelectedIndex == -1 && !WasFlicked)
			{
				if (SmoothY < 0)
				{
					TargetY = 0;
				}
				else if (SmoothY > MaxY)
				{
					TargetY = MaxY;
				}
				else
				{
					int speed = GameMain.PointerX - history[0] + (history[0] - history[1]) + (history[1] - history[2]);
					speed = ((speed <= 10) ? ((speed >= -10) ? 0 : (-10)) : 10);
					flingSpeed = -speed * 100;
				}
			}
			IsDragging = false;
			holdTicks = 0;
			GameMain.IsPointerReleased = false;
		}
		return new ScrollResult
		{
			Index = SelectedIndex,
			DidSnap = didSnap,
			IsDragging = IsDragging
		};
	}

	public void Step()
	{
		// Each call moves the target by flingSpeed/100 and keeps nine tenths of the speed: -1000
		// moves 10, then 9 at -900, 8 at -810, and stops once within ±99.
		if (flingSpeed != 0 && !IsDragging)
		{
			if (IsHorizontal)
			{
				TargetX += flingSpeed / 100;
				if (TargetX < 0)
				{
					TargetX = 0;
				}
				else if (TargetX > MaxX)
				{
					TargetX = MaxX;
				}
				else
				{
					// Inside the limits the shown offset jumps with the target; at a limit the
					// target clamps and the easing below catches up.
					SmoothX = TargetX;
				}
			}
			else
			{
				TargetY += flingSpeed / 100;
				if (TargetY < 0)
				{
					TargetY = 0;
				}
				else if (TargetY > MaxY)
				{
					TargetY = MaxY;
				}
				else
				{
					SmoothY = TargetY;
				}
			}
			flingSpeed = flingSpeed * 9 / 10;
			if (flingSpeed < 100 && flingSpeed > -100)
			{
				flingSpeed = 0;
			}
		}
		// Skipped while dragging; Target 100, Smooth 0 moves 25 with remainder 0, then the gap 75
		// moves 18 and carries 12.
		if (SmoothY != TargetY && !IsDragging)
		{
			VelocityY = ((TargetY - SmoothY) << 2);
			SubVelocityY += VelocityY;
			SmoothY += SubVelocityY >> 4;
			SubVelocityY &= 15;
		}
		if (SmoothX != TargetX && !IsDragging)
		{
			VelocityX = ((TargetX - SmoothX) << 2);
			SubVelocityX += VelocityX;
			SmoothX += SubVelocityX >> 4;
			SubVelocityX &= 15;
		}
	}

	public void Setup(int itemCount, int itemSize, int x, int y, int width, int height, bool horizontal, int columns)
	{
		ViewX = x;
		ViewY = y;
		ItemSize = itemSize;
		ItemCount = itemCount;
		ViewWidth = width;
		ViewHeight = height;
		IsHorizontal = horizontal;
		Columns = columns;
		GameUtil.Log("nItem= " + itemCount + " ITEMSIZE= " + itemSize + "x=" + x + " y=" + y + " widtg= " + width + " height= " + height);
		// Rows round up: 10 items in 3 columns of size 50 with height 150 give 4 rows and MaxX 50;
		// columns must be non-zero here. Only this axis's maximum is recomputed, and both are
		// floored at 0.
		if (horizontal)
		{
			int rows = itemCount / columns;
			if (itemCount % columns != 0)
			{
				rows++;
			}
			MaxX = rows * itemSize - height;
		}
		else
		{
			MaxY = columns * itemSize - width;
		}
		if (MaxX < 0)
		{
			MaxX = 0;
		}
		if (MaxY < 0)
		{
			MaxY = 0;
		}
	}

	/// <summary>
	/// Centers the item starting at offset: 300 with ViewHeight 200 and ItemSize 50 gives target
	/// 225 before clamping; Step then eases the view there.
	/// </summary>
	public void SetScrollOffset(int offset)
	{
		if (IsHorizontal)
		{
			offset -= (ViewHeight - ItemSize) / 2;
			TargetX = offset;
			if (TargetX < 0)
			{
				TargetX = 0;
			}
			if (TargetX > MaxX)
			{
				TargetX = MaxX;
			}
		}
		else
		{
			offset -= (ViewWidth - ItemSize) / 2;
			TargetY = offset;
			if (TargetY < 0)
			{
				TargetY = 0;
			}
			if (TargetY > MaxY)
			{
				TargetY = MaxY;
			}
		}
	}

	/// <summary>
	/// Created on first call; later calls return the same object.
	/// </summary>
	public static ListScroller GetInstance()
	{
		if (Instance == null)
		{
			Instance = new ListScroller();
		}
		return Instance;
	}
}
