/*
 * Shows up to three side-by-side columns of menu rows, each deeper column to the right, that can
 * be dragged or flung horizontally and tapped. PushColumn stores a column's labels and calls
 * RecomputeLayout, which positions it and sizes the overall touch area. HandleInput turns a tap
 * into ActiveColumn, a row in SelectedRows and a selectDelay. ProcessSelection, which also drives
 * UpdateScroll, counts that delay down and passes the column and row to MainMenu's HandleSelect.
 * Scroll state and ActiveColumn are static, so all instances share them.
 */
using System;
using UnityEngine;
public class PopupMenu
{
	public static int ColumnCount = 3;
	private int columnWidth = 96;
	public int[] ColumnXs = new int[ColumnCount];
	public int[] ColumnYs = new int[ColumnCount];
	public int[] ColumnWidths = new int[ColumnCount];
	public int[] ColumnHeights = new int[ColumnCount];
	private int areaX;
	private int areaY;
	private int areaWidth;
	private int areaHeight;
	/// <summary>
	/// Stores a column's labels and their measured pixel widths, kept in ItemIds, without changing
	/// the open level or the layout.
	/// </summary>
	public void SetColumnItems(int column, string[] items)
	{
		ColumnItems[column] = new string[items.Length];
		ItemIds[column] = new int[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			ColumnItems[column][i] = items[i];
			ItemIds[column][i] = TextStyle.Regular.MeasureWidth(items[i]);
		}
	}

		
	public static int TargetScroll = 0;
	public static int ScrollX = 0;
	public static int ScrollSpeed = 0;
	public static int ScrollVelocity = 0;
	public static int MaxScroll = 0;
	public string[][] ColumnItems = new string[ColumnCount][];
	public int[] SelectedRows = new int[3];
	public static int ActiveColumn = 0;
	private int currentLevel = 0;
	private int spareLevel = 0;
	private bool spareLevelFlag = false;
	public int DragTicks;
	public int DragStartX;
	public int[] DragHistory = new int[3];
	public int[][] ItemIds = new int[3][];
	public bool IsDragging = false;
	public bool HadMomentum = false;
	public bool IsOverDragged = false;
	private int selectDelay = 0;
	private int momentum = 0;
	public static int[] ColumnTargets = new int[ColumnCount];
	public static int[] ColumnOffsets = new int[ColumnCount];
	public static int[] ColumnAccelerations = new int[ColumnCount];
	public static int[] ColumnVelocities = new int[ColumnCount];
	private bool spareFlag = false;
	private bool spareFlag2 = false;
	/// <summary>
	/// Makes this column the deepest level; when moving to a shallower column, only the old deepest
	/// column is cleared.
	/// </summary>
	public void PushColumn(int column, string[] items)
	{
		if (currentLevel > column)
		{
			ColumnItems[currentLevel] = null;
		}
		currentLevel = column;
		ColumnItems[column] = new string[items.Length];
		ItemIds[column] = new int[items.Length];
		int previous;
		for (int i = 0; i < items.Length; i = previous + 1)
		{
			ColumnItems[column][i] = items[i];
			ItemIds[column][i] = TextStyle.Regular.MeasureWidth(items[i]);
			previous = i;
		}
		this.RecomputeLayout();
	}
	
	public void RecomputeLayout()
	{
		// Columns sit 98 pixels apart from x = 10, so levels 0, 1 and 2 start at 10, 108 and 206.
		ColumnXs[currentLevel] = currentLevel * (columnWidth + 2) + 10;
		// Centres a 180-pixel block, or 176 on screens under 200 high; on taller screens the top
		// is then raised to at least 69, e.g. height 240 gives 30, pushed to 69.
		ColumnYs[currentLevel] = ((GameMain.ScreenHeight >= 200) ? (GameMain.ScreenHeight - 180 >> 1) : (GameMain.ScreenHeight - 176 >> 1));
		ColumnWidths[currentLevel] = columnWidth;
		// 26 pixels per row plus 20 of padding.
		ColumnHeights[currentLevel] = ColumnItems[currentLevel].Length * 26 + 20;
		if (GameMain.ScreenHeight > 200)
		{
			while (ColumnYs[currentLevel] - 69 < 0)
			{
				ColumnYs[currentLevel]++;
			}
		}
		// The touch area starts at column 0 and is as tall as the tallest open column; areaWidth
		// adds areaX to the width of the open columns.
		areaX = ColumnXs[0];
		areaY = ColumnYs[0];
		areaWidth = areaX + (columnWidth + 2) * (currentLevel + 1);
		areaHeight = ColumnHeights[currentLevel];
		for (int c = 0; c < currentLevel; c++)
		{
			if (ColumnHeights[c] > areaHeight)
			{
				areaHeight = ColumnHeights[c];
			}
		}
		int margin = 90;
		if (GameMain.ScreenWidth < 200)
		{
			margin = 82;
		}
		// Overhang past the screen less a margin: on 320 pixels with three columns, 304 - 230 =
		// 74. TargetScroll aims at the newest column and is capped there, e.g. 196 + 224 = 420
		// becomes 74.
		MaxScroll = areaWidth - (GameMain.ScreenWidth - margin);
		if (MaxScroll < 0)
		{
			MaxScroll = 0;
		}
		TargetScroll = (columnWidth + 2) * currentLevel + GameMain.ScreenWidth - columnWidth;
		if (TargetScroll > MaxScroll)
		{
			TargetScroll = MaxScroll;
		}
	}
	
	/// <summary>
	/// Draws columns from last to first, so column 0 ends on top, each with its own ColumnOffsets
	/// shift added; errors are logged, not thrown.
	/// </summary>
	public void Draw(GuiPainter painter)
	{
		try
		{
			painter.AddOffset(-ScrollX, 0);
			for (int i = ColumnCount - 1; i >= 0; i--)
			{
				if (ColumnItems[i] != null && ColumnItems[i].Length != 0)
				{
					painter.AddOffset(-ColumnOffsets[i], 0);
					Screen2.DrawPopupBox(painter, ColumnXs[i], ColumnYs[i], ColumnItems[i].Length);
					for (int j = 0; j < ColumnItems[i].Length; j++)
					{
						if (SelectedRows[i] == j)
						{
							// Row j sits 26 pixels below row j - 1, its label centred at half the
							// column width.
							MenuButton.DrawPrimary(painter, ColumnXs[i] + 10, ColumnYs[i] + 10 + j * 26, 76, true);
						}
						else
						{
							MenuButton.DrawPrimary(painter, ColumnXs[i] + 10, ColumnYs[i] + 10 + j * 26, 76, false);
						}
						TextStyle.Regular.DrawStringBordered(painter, ColumnItems[i][j], ColumnXs[i] + (columnWidth >> 1), ColumnYs[i] + 17 + j * 26, 2);
					}
				}
			}
			painter.AddOffset(-painter.GetOffsetX(), 0);
		}
		catch (Exception ex)
		{
			Logger.LogError("menupopUp: " + ex.StackTrace.ToString());
		}
	}
	
	/// <summary>
	/// Applies a fling to TargetScroll, momentum / 100 per frame and decaying by a tenth until
	/// under 100. ScrollX and each column offset then ease by a quarter of the gap per frame, with
	/// the low 4 bits of the velocity carrying the remainder.
	/// </summary>
	public void UpdateScroll()
	{
		if (momentum != 0 && !IsDragging)
		{
			TargetScroll += momentum / 100;
			if (TargetScroll < 0)
			{
				TargetScroll = 0;
			}
			else if (TargetScroll > MaxScroll)
			{
				TargetScroll = MaxScroll;
			}
			else
			{
				ScrollX = TargetScroll;
			}
			momentum = momentum * 9 / 10;
			if (momentum < 100 && momentum > -100)
			{
				momentum = 0;
			}
		}
		if (ScrollX != TargetScroll && !IsDragging)
		{
			ScrollSpeed = (TargetScroll - ScrollX << 2);
			ScrollVelocity += ScrollSpeed;
			ScrollX += ScrollVelocity >> 4;
			ScrollVelocity &= 15;
		}
		for (int i = 0; i < ColumnCount; i++)
		{
			if (ColumnOffsets[i] != ColumnTargets[i])
			{
				ColumnAccelerations[i] = (ColumnTargets[i] - ColumnOffsets[i] << 2);
				ColumnVelocities[i] += ColumnAccelerations[i];
				ColumnOffsets[i] += ColumnVelocities[i] >> 4;
				ColumnVelocities[i] &= 15;
			}
		}
	}
	
	/// <summary>
	/// Called each frame; when the tap delay expires on a real row, columns right of ActiveColumn
	/// are closed and the layout recomputed before MainMenu handles the row.
	/// </summary>
	public void ProcessSelection()
	{
		this.UpdateScroll();
		if (selectDelay > 0)
		{
			selectDelay--;
			if (selectDelay == 0 && SelectedRows[ActiveColumn] != -1)
			{
				GameUtil.Log("curr level = " + ActiveColumn + " level= " + currentLevel);
				if (ActiveColumn >= currentLevel)
				{
					MainMenu.GetInstance().CurrentMenu = ActiveColumn;
					MainMenu.GetInstance().SelectedIndex = SelectedRows[ActiveColumn];
					MainMenu.GetInstance().HandleSelect();
				}
				else
				{
					for (int i = ActiveColumn + 1; i <= currentLevel; i++)
					{
						ColumnItems[i] = null;
					}
					currentLevel = ActiveColumn;
					this.RecomputeLayout();
					MainMenu.GetInstance().CurrentMenu = ActiveColumn;
					MainMenu.GetInstance().SelectedIndex = SelectedRows[ActiveColumn];
					MainMenu.GetInstance().HandleSelect();
				}
			}
		}
	}
	
	public void HandleInput()
	{
		// A release outside the columns that does not end a drag collapses the menu back to the
		// root items.
		if (GameMain.IsPointerReleased && !GameMain.IsTouchInArea(areaX, areaY, areaWidth, areaHeight) && !IsDragging)
		{
			for (int i = 0; i < ColumnCount; i++)
			{
				ColumnItems[i] = null;
			}
			PushColumn(0, MainMenu.RootMenuItems);
			DragTicks = (DragStartX = 0);
			IsDragging = false;
			GameMain.ResetTouchState();
			return;
		}
		if (GameMain.IsTouched)
		{
			if (!IsDragging && GameMain.IsTouchInArea(areaX, areaY, areaWidth, areaHeight))
			{
				for (int j = 0; j < DragHistory.Length; j++)
				{
					DragHistory[j] = GameMain.PointerX;
				}
				DragStartX = GameMain.PointerX;
				IsDragging = true;
				HadMomentum = (momentum != 0);
				momentum = 0;
			}
			else if (IsDragging)
			{
				DragTicks++;
				// A still press over 10 frames at high frame rate, or 5 otherwise, clears the
				// active column's selection; dragStartX = -1000 stops the release counting as a
				// tap.
				if (DragTicks > (Screen2.HasHighFrameRate() ? 10 : 5) && DragStartX == GameMain.PointerX && !HadMomentum)
				{
					DragStartX = -1000;
					SelectedRows[ActiveColumn] = -1;
				}
				int delta = GameMain.PointerX - DragHistory[0];
				// Moving over a column that has a selection clears the deepest column's selection.
				for (int k = 0; k < ColumnCount; k++)
				{
					if (GameMain.IsTouchInArea(ColumnXs[k] - ScrollX, ColumnYs[k] + 10, ColumnWidths[k], ColumnHeights[k]) && delta != 0 && SelectedRows[k] != -1)
					{
						SelectedRows[currentLevel] = -1;
						break;
					}
				}
				for (int l = DragHistory.Length - 1; l > 0; l--)
				{
					DragHistory[l] = DragHistory[l - 1];
				}
				DragHistory[0] = GameMain.PointerX;
				// The target stays within 0..MaxScroll while ScrollX follows the finger past the
				// ends at half speed.
				TargetScroll -= delta;
				if (TargetScroll < 0)
				{
					TargetScroll = 0;
				}
				if (TargetScroll > MaxScroll)
				{
					TargetScroll = MaxScroll;
				}
				if (ScrollX < 0 || ScrollX > MaxScroll)
				{
					delta /= 2;
				}
				ScrollX -= delta;
				if (ScrollX < -(GameMain.ScreenHeight / 3))
				{
					IsOverDragged = true;
				}
				else
				{
					IsOverDragged = false;
				}
			}
		}
		if (GameMain.IsPointerReleased && IsDragging)
		{
			int releaseDelta = GameMain.PointerX - DragHistory[0];
			GameMain.IsPointerReleased = false;
			// Tap: the open column under the pointer and its row are found at 26 pixels per row
			// from 10 below the column top, e.g. top 69 and pointer 120 give (120 - 79) / 26 = 1.
			// The padding below the last row gives an index past the end, stored as -1; the row
			// fires after 10 ProcessSelection calls.
			if (GameUtil.Abs(releaseDelta) < 20 && GameUtil.Abs(GameMain.PointerX - DragStartX) < 20 && !HadMomentum)
			{
				momentum = 0;
				TargetScroll = ScrollX;
				for (int m = 0; m <= currentLevel; m++)
				{
					if (ColumnItems[m] != null && GameMain.IsTouchInArea(ColumnXs[m] - ScrollX, ColumnYs[m] + 10, ColumnWidths[m], ColumnHeights[m]))
					{
						int row = (GameMain.PointerY - (ColumnYs[m] + 10)) / 26;
						SelectedRows[m] = (row < ColumnItems[m].Length) ? row : -1;
						ActiveColumn = m;
					}
				}
				DragStartX = -1000;
				DragTicks = 0;
				selectDelay = 10;
			}
			else if (SelectedRows[currentLevel] != -1 && DragTicks > 5)
			{
				// After a long press with a row selected in the deepest column, it fires on the
				// next ProcessSelection call.
				DragTicks = 0;
				selectDelay = 1;
			}
			else if (SelectedRows[currentLevel] == -1 && !HadMomentum)
			{
				// Otherwise an over-stretch springs back, or the last three frame deltas, summed
				// and clipped to -10, 0 or 10, start a fling of -100 times that.
				if (ScrollX < 0)
				{
					TargetScroll = 0;
				}
				else if (ScrollX > MaxScroll)
				{
					TargetScroll = MaxScroll;
				}
				else
				{
					int flingSpeed = GameMain.PointerX - DragHistory[0] + (DragHistory[0] - DragHistory[1]) + (DragHistory[1] - DragHistory[2]);
					flingSpeed = ((flingSpeed <= 10) ? ((flingSpeed >= -10) ? 0 : -10) : 10);
					momentum = -flingSpeed * 100;
				}
			}
			IsDragging = false;
			DragTicks = 0;
			GameMain.IsPointerReleased = false;
		}
		// Key state is consumed every frame.
		GameMain.ClearKeyState();
		GameMain.ClearKeyHold();
	}
}
