/*
 * Shows a horizontal strip of 60×60 menu tiles that slide up from the bottom edge one after
 * another, scroll by drag, fling or keys, and slide back down when closed. Initialize lays out the
 * tiles and resets state, and Open does the same for a modal strip. Each frame, HandleInput turns
 * keys and touches into a selection, a scroll target or a close request, Update eases the scroll
 * and tile positions, and Draw renders them. Choosing a tile only schedules it through
 * selectDelay: the countdown in Update either runs the tile's button at once or starts the closing
 * slide, after which Deactivate runs it. The scroll and tile-position fields are static, so every
 * instance shares them.
 */
using System;
using UnityEngine;
public class ItemCarousel
{
	public bool IsOpen = false;
	public ObjectList Items;
	public int SelectedIndex = 0;
	public int StartX = 0;
	public int BaseY = 0;
	public int ItemWidth = 0;
	public int ItemHeight = 0;
	/// <summary>
	/// Per-tile top edge in pixels; it starts at ScreenHeight, off screen, and is animated toward
	/// BaseY when opening and back to ScreenHeight when closing.
	/// </summary>
	public static int[] ItemTops;
	/// <summary>
	/// ScrollTarget is where the strip should rest; ScrollOffset is the drawn position that eases
	/// toward it, and can pass 0 or MaxScroll while a drag stretches past the ends.
	/// </summary>
	public static int ScrollTarget;
	public static int ScrollOffset;
	public static int SpareCount;
	public static int BaseOffset;
	public static int MaxScroll;
	public static int ScrollDecay;
	private MenuButton selectButton = new MenuButton(Strings.LabelSelect(), 0);
	private MenuButton closeButton = new MenuButton(Strings.Close(), 0, GameMain.ScreenWidth - 71, GameMain.ScreenHeight - Screen2.ButtonHeight + 1);
	private MenuButton focusedButton;
	public static Texture2 IconNormal;
	public static Texture2 IconSelected;
	private bool isModal = false;
	public int FrameCounter = 0;
	public int ScrollLimit = 0;
	private int reservedCounter = 0;
	private bool reservedFlag = false;
	private int dragTicks = 0;
	private int dragStartX = 0;
	private int[] dragHistory = new int[3];
	private bool isDragging = false;
	private bool hadMomentum = false;
	private bool isOverDragged = false;
	/// <summary>
	/// Frames to wait before acting on SelectedIndex; Update counts it down once the tiles have
	/// settled and acts when it reaches zero.
	/// </summary>
	private int selectDelay = 0;
	/// <summary>
	/// Fling speed scaled by 100; UpdateMomentum adds momentum / 100 to ScrollTarget each frame.
	/// </summary>
	private int momentum = 0;
	/// <summary>
	/// When set and cancelled is clear, Deactivate runs the selected tile after the closing slide.
	/// </summary>
	private bool activateOnClose = false;
	private bool cancelled = false;
	private int scrollStep = 0;
	private int scrollAccumulator = 0;
	private bool isClosing = false;
	public bool[] itemLoaded;
	public static void LoadIcons()
	{
		IconNormal = GameMain.LoadImage("/gui/menu0.png");
		IconSelected = GameMain.LoadImage("/gui/menu1.png");
	}
	
	public void Open(ObjectList items, int index)
	{
		Initialize(items, index);
		isModal = true;
	}
	
	/// <summary>
	/// Runs the default setup, then places the strip at the given position, lifting BaseY in
	/// 2-pixel steps until the tile's bottom fits on screen.
	/// </summary>
	public void Initialize(ObjectList items, int x, int y)
	{
		Initialize(items, 0);
		StartX = x;
		BaseY = y;
		while (BaseY + ItemHeight > GameMain.ScreenHeight)
		{
			BaseY -= 2;
		}
	}
	
	public void Initialize(ObjectList items, int index)
	{
		// Ignored while already open, so a second call cannot reset a strip mid-animation.
		if (IsOpen)
		{
			return;
		}
		GameMain.ResetTouchState();
		GameMain.ClearKeyState();
		GameMain.ClearKeyHold();
		selectDelay = 0;
		dragTicks = 0;
		isDragging = false;
		hadMomentum = false;
		momentum = 0;
		ScrollTarget = 0;
		ScrollOffset = 0;
		isClosing = false;
		activateOnClose = false;
		cancelled = false;
		FrameCounter = 0;
		// A lone button labelled Camera is run straight away and the strip never opens.
		if (items.GetCount() == 1)
		{
			SelectedIndex = 0;
			MenuButton button = (MenuButton)items.GetAt(0);
			if (button != null && button.Label.Equals("Camera"))
			{
				button.Execute();
				IsOpen = false;
				return;
			}
		}
		itemLoaded = new bool[items.GetCount()];
		int last;
		for (int i = 0; i < itemLoaded.Length; i = last + 1)
		{
			itemLoaded[i] = false;
			last = i;
		}
		isModal = false;
		// With no items the method stops here, leaving Items as it was and the strip closed.
		if (items.GetCount() == 0)
		{
			return;
		}
		Items = items;
		ItemWidth = 60;
		ItemHeight = 60;
		int previous;
		for (int i = 0; i < items.GetCount(); i = previous + 1)
		{
			MenuButton button = (MenuButton)Items.GetAt(i);
			button.IsVisible = false;
			TextStyle.Regular.MeasureWidth(button.Label);
			// Labels are wrapped to the tile width minus 16 pixels; the non-GUI draw path prints
			// these lines.
			button.Tags = TextStyle.Regular.SplitLines(button.Label, ItemWidth - 16);
			previous = i;
		}
		ItemTops = new int[items.GetCount()];
		// Centres the row: on a 320-pixel screen with 3 tiles, StartX = (320 - 180) / 2 = 70; a
		// row wider than the screen starts at 1 and is reached by scrolling.
		StartX = (GameMain.ScreenWidth - items.GetCount() * ItemWidth) / 2;
		if (StartX < 1)
		{
			StartX = 1;
		}
		BaseY = GameMain.ScreenHeight - ItemHeight - (HudLayout.ButtonSpacing + 1) - 1;
		if (GameMain.IsTouchDevice)
		{
			BaseY -= 3;
		}
		BaseY += 27;
		int done;
		// Every tile begins at the bottom edge so Update can slide it up.
		for (int i = 0; i < ItemTops.Length; i = done + 1)
		{
			ItemTops[i] = GameMain.ScreenHeight;
			done = i;
		}
		IsOpen = true;
		SelectedIndex = 0;
		// How far the row overhangs the screen, e.g. 8 tiles on 320 pixels gives 480 - 320 = 160;
		// 0 when it fits.
		MaxScroll = Items.GetCount() * ItemWidth - GameMain.ScreenWidth;
		if (MaxScroll < 0)
		{
			MaxScroll = 0;
		}
		ScrollDecay = 50;
		// The row width capped to the screen; HandleInput uses it as the width of the touch area.
		ScrollLimit = items.GetCount() * ItemWidth - 1;
		if (ScrollLimit > GameMain.ScreenWidth - 2)
		{
			ScrollLimit = GameMain.ScreenWidth - 2;
		}
		// On touch screens nothing is highlighted until a tile is touched.
		if (GameMain.IsTouchDevice)
		{
			SelectedIndex = -1;
		}
	}
		
	/// <summary>
	/// True while the slide is still running, judged by the last tile, which Update starts moving
	/// last.
	/// </summary>
	public bool IsSettling()
	{
		if ((!isClosing && ItemTops[ItemTops.Length - 1] > BaseY) || (isClosing && ItemTops[ItemTops.Length - 1] < GameMain.ScreenHeight))
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Reads keys and the pointer for one frame, doing nothing until the opening slide finishes;
	/// input ends in a SelectedIndex plus a selectDelay for Update, or in a close request.
	/// </summary>
	public void HandleInput()
	{
		if (!IsOpen || IsSettling())
		{
			return;
		}
		bool moved = false;
		// Keys 2 and 4 step left, keys 8 and 6 step right, wrapping at both ends.
		if (GameMain.KeyPressed[2] || GameMain.KeyPressed[4])
		{
			moved = true;
			SelectedIndex--;
			if (SelectedIndex < 0)
			{
				SelectedIndex = Items.GetCount() - 1;
			}
		}
		else if (GameMain.KeyPressed[8] || GameMain.KeyPressed[6])
		{
			moved = true;
			SelectedIndex++;
			if (SelectedIndex > Items.GetCount() - 1)
			{
				SelectedIndex = 0;
			}
		}
		else if (GameMain.KeyPressed[5])
		{
			// A focused button with a positive action goes to the game screen or OnItemChosen;
			// with none, the current tile is scheduled two frames ahead.
			if (focusedButton != null)
			{
				if (focusedButton.ActionId > 0)
				{
					if (focusedButton.Action == GameMain.GameScreenView)
					{
						GameMain.GameScreenView.perform(focusedButton.ActionId, focusedButton.Payload);
					}
					else
					{
						this.OnItemChosen(focusedButton.ActionId, focusedButton.Payload);
					}
				}
			}
			else
			{
				selectDelay = 2;
			}
		}
		else if (GameMain.KeyPressed[12])
		{
			if (IsSettling())
			{
				return;
			}
			if (selectButton.ActionId > 0)
			{
				this.OnItemChosen(selectButton.ActionId, selectButton.Payload);
			}
			else
			{
				selectDelay = 2;
			}
		}
		else if (!isModal && (GameMain.KeyPressed[13] || Screen2.IsHovered(closeButton)))
		{
			if (IsSettling())
			{
				return;
			}
			// Closing by the close key or button counts as a cancel, so Deactivate runs no tile.
			if (!cancelled)
			{
				cancelled = true;
			}
			isClosing = true;
			ChatPopup.Current = null;
		}
		if (moved)
		{
			// Puts the chosen tile's right edge at mid-screen, clamped: index 5 on 320 pixels
			// gives 300 + 60 - 160 = 200. At either end of the row the offset jumps there at once,
			// which covers wrap-around.
			ScrollTarget = SelectedIndex * ItemWidth + ItemWidth - GameMain.ScreenWidth / 2;
			if (ScrollTarget > MaxScroll)
			{
				ScrollTarget = MaxScroll;
			}
			if (ScrollTarget < 0)
			{
				ScrollTarget = 0;
			}
			if (SelectedIndex == Items.GetCount() - 1 || SelectedIndex == 0)
			{
				ScrollOffset = ScrollTarget;
			}
		}
		// A release outside the strip that does not end a drag closes it as a cancel.
		if (!isModal && GameMain.IsPointerReleased && !GameMain.IsTouchInArea(StartX, BaseY, ScrollLimit, ItemHeight) && !isDragging)
		{
			if (!IsSettling())
			{
				dragTicks = (dragStartX = 0);
				isDragging = false;
				GameMain.ResetTouchState();
				isClosing = true;
				cancelled = true;
				if (ChatPopup.Current != null)
				{
					ChatPopup.Current = null;
				}
			}
			return;
		}
		if (GameMain.IsTouched)
		{
			// Touch start inside the strip: the history is filled with the current X so the first
			// delta is zero, and a running fling is noted so this touch only stops it.
			if (!isDragging && GameMain.IsTouchInArea(StartX, BaseY, ScrollLimit, ItemHeight))
			{
				for (int i = 0; i < dragHistory.Length; i++)
				{
					dragHistory[i] = GameMain.PointerX;
				}
				dragStartX = GameMain.PointerX;
				isDragging = true;
				hadMomentum = (momentum != 0);
				if (InterfaceRenderer.GuiEnabled && !hadMomentum)
				{
					SelectedIndex = UnityEngine.Mathf.Clamp((ScrollOffset + GameMain.PointerX - StartX) / ItemWidth, 0, Items.GetCount() - 1);
				}
				momentum = 0;
			}
			else if (isDragging)
			{
				dragTicks++;
				// Holding still for more than 5 frames selects the tile under the finger;
				// dragStartX = -1000 keeps the release from also counting as a tap.
				if (dragTicks > 5 && dragStartX == GameMain.PointerX && !hadMomentum)
				{
					dragStartX = -1000;
					SelectedIndex = (ScrollTarget + GameMain.PointerX - StartX) / ItemWidth;
				}
				int delta = GameMain.PointerX - dragHistory[0];
				// Any movement drops the highlight, so a drag never selects.
				if (delta != 0 && SelectedIndex != -1)
				{
					SelectedIndex = -1;
				}
				for (int j = dragHistory.Length - 1; j > 0; j--)
				{
					dragHistory[j] = dragHistory[j - 1];
				}
				dragHistory[0] = GameMain.PointerX;
				// The target stays in range, but the drawn offset follows the finger past the ends
				// at half speed, a rubber-band stretch that the release snaps back.
				ScrollTarget -= delta;
				if (ScrollTarget < 0)
				{
					ScrollTarget = 0;
				}
				if (ScrollTarget > MaxScroll)
				{
					ScrollTarget = MaxScroll;
				}
				if (ScrollOffset < 0 || ScrollOffset > MaxScroll)
				{
					delta /= 2;
				}
				ScrollOffset -= delta;
				if (ScrollOffset < -(GameMain.ScreenHeight / 3))
				{
					isOverDragged = true;
				}
				else
				{
					isOverDragged = false;
				}
			}
		}
		if (GameMain.IsPointerReleased && isDragging)
		{
			// Compared with the last recorded position, so this is the movement during the final
			// frame.
			int releaseDelta = GameMain.PointerX - dragHistory[0];
			GameMain.IsPointerReleased = false;
			// Tap: under 20 pixels both in the last frame and since the touch began, with no fling
			// interrupted. It stops scrolling and selects the tile under the finger after 10
			// frames.
			if (GameUtil.Abs(releaseDelta) < 20 && GameUtil.Abs(GameMain.PointerX - dragStartX) < 20 && !hadMomentum)
			{
				momentum = 0;
				ScrollTarget = ScrollOffset;
				dragStartX = -1000;
				SelectedIndex = (ScrollTarget + GameMain.PointerX - StartX) / ItemWidth;
				dragTicks = 0;
				selectDelay = 10;
			}
			else if (SelectedIndex != -1 && dragTicks > 5)
			{
				// After a long press the selected tile fires on the next countdown frame.
				dragTicks = 0;
				selectDelay = 1;
			}
			else if (SelectedIndex == -1 && !hadMomentum)
			{
				// An over-stretch springs back to the nearest end. Otherwise the last three frame
				// deltas are summed and clipped to -10, 0 or 10; e.g. 15 pixels rightward gives 10
				// and momentum -1000, lowering ScrollTarget by 10 on the first frame.
				if (ScrollOffset < 0)
				{
					ScrollTarget = 0;
				}
				else if (ScrollOffset > MaxScroll)
				{
					ScrollTarget = MaxScroll;
				}
				else
				{
					int flingSpeed = GameMain.PointerX - dragHistory[0] + (dragHistory[0] - dragHistory[1]) + (dragHistory[1] - dragHistory[2]);
					flingSpeed = ((flingSpeed <= 10) ? ((flingSpeed >= -10) ? 0 : -10) : 10);
					momentum = -flingSpeed * 100;
				}
			}
			isDragging = false;
			dragTicks = 0;
			GameMain.IsPointerReleased = false;
		}
		// Key state is consumed every frame so a press is handled only once.
		GameMain.ClearKeyState();
		GameMain.ClearKeyHold();
	}
	
	public void UpdateMomentum()
	{
		if (momentum != 0 && !isDragging)
		{
			ScrollTarget += momentum / 100;
			if (ScrollTarget < 0)
			{
				ScrollTarget = 0;
			}
			else if (ScrollTarget > MaxScroll)
			{
				ScrollTarget = MaxScroll;
			}
			else
			{
				ScrollOffset = ScrollTarget;
			}
			// Momentum loses a tenth each frame and stops below 100, under one pixel per frame;
			// from 1000 it lasts about 22 frames.
			momentum = momentum * 9 / 10;
			if (momentum < 100 && momentum > -100)
			{
				momentum = 0;
			}
		}
		if (ScrollOffset != ScrollTarget && !isDragging)
		{
			// Fixed-point easing with 4 fractional bits: each frame closes a quarter of the gap,
			// and the low bits of scrollAccumulator carry the remainder. A gap of 40 gives 160,
			// moving 10; a gap of -1 gives -4, which shifts to -1 and closes it.
			scrollStep = (ScrollTarget - ScrollOffset << 2);
			scrollAccumulator += scrollStep;
			ScrollOffset += scrollAccumulator >> 4;
			scrollAccumulator &= 15;
		}
	}
	
	/// <summary>
	/// Draws the row shifted left by ScrollOffset, each tile at its animated top; GUI mode draws
	/// frames with a banner on the selected tile, otherwise icons with wrapped label lines.
	/// </summary>
	public void Draw(GuiPainter painter)
	{
		GameMain.ResetTranslation(painter);
		painter.AddOffset(-ScrollOffset, 0);
		for (int i = 0; i < Items.GetCount(); i++)
		{
			if (InterfaceRenderer.GuiEnabled)
			{
				Rect position = new Rect((float)(StartX + i * ItemWidth + 1), (float)(ItemTops[i] + 1), (float)(ItemWidth - 2), (float)(ItemHeight - 2));
				string label = ((MenuButton)Items.GetAt(i)).Label;
				bool selected = i == SelectedIndex;
				int frameStyle = (selected ? 2 : 3);
				InterfaceRenderer.DrawFrameAt(painter, position.x, position.y, position.width, position.height, frameStyle, 7f, false);
				if (selected)
				{
					InterfaceRenderer.DrawGoldBanner(painter, position, label);
				}
				else
				{
					InterfaceRenderer.DrawTextAt(painter, label, new Rect(position.x + 5f, position.y + 5f, position.width - 10f, position.height - 10f), 13, true, TextAnchor.MiddleCenter);
				}
			}
			else
			{
				if (i == SelectedIndex)
				{
					painter.DrawIconAt(IconSelected, StartX + i * ItemWidth + 1, ItemTops[i] + 1, 0, false);
				}
				else
				{
					painter.DrawIconAt(IconNormal, StartX + i * ItemWidth + 1, ItemTops[i] + 1, 0, false);
				}
				string[] lines = ((MenuButton)Items.GetAt(i)).Tags;
				if (lines == null)
				{
					lines = new string[]
					{
						((MenuButton)Items.GetAt(i)).Label
					};
				}
				// Centres the lines at 14 pixels each: two lines start (60 - 28) / 2 + 1 = 17
				// pixels below the tile top.
				int textY = ItemTops[i] + (ItemHeight - lines.Length * 14 >> 1) + 1;
				for (int j = 0; j < lines.Length; j++)
				{
					TextStyle.Regular.DrawString(painter, lines[j], StartX + i * ItemWidth + ItemWidth / 2, textY + j * 14, 2);
				}
			}
		}
		// Removes all translation so later drawing is not shifted.
		painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
	}
	
	/// <summary>
	/// Hides the strip at once, with no slide and no tile run.
	/// </summary>
	public void Close()
	{
		IsOpen = false;
		isClosing = false;
		cancelled = true;
		activateOnClose = false;
		selectDelay = 0;
		isDragging = false;
		dragTicks = 0;
		SelectedIndex = -1;
		GameMain.ResetTouchState();
		GameMain.ClearKeyState();
		GameMain.ClearKeyHold();
	}
	
	/// <summary>
	/// Ends the closing slide: clears tooltips, then runs the selected tile only if it was chosen
	/// for activation, not cancelled, and its index is still in range.
	/// </summary>
	public void Deactivate()
	{
		isClosing = false;
		IsOpen = false;
		if (GameMain.Menu.Tooltip != null)
		{
			GameMain.Menu.Tooltip = null;
		}
		if (GameMain.SubMenu != null && GameMain.SubMenu.Tooltip != null)
		{
			GameMain.SubMenu.Tooltip = null;
		}
		if (cancelled || !activateOnClose || SelectedIndex < 0)
		{
			return;
		}
		if (Items == null)
		{
			return;
		}
		if (SelectedIndex >= Items.GetCount())
		{
			return;
		}
		MenuButton button = (MenuButton)Items.GetAt(SelectedIndex);
		if (button != null)
		{
			button.Execute();
		}
	}
	
	public void ActivateSelected()
	{
		if (SelectedIndex < 0)
		{
			return;
		}
		if (Items == null)
		{
			return;
		}
		if (SelectedIndex >= Items.GetCount())
		{
			return;
		}
		MenuButton button = (MenuButton)Items.GetAt(SelectedIndex);
		if (button != null)
		{
			button.Execute();
		}
	}
	
	/// <summary>
	/// Per-frame step: scroll physics, the slide animation, then the selection countdown. Any
	/// exception is swallowed, ending that frame's update.
	/// </summary>
	public void Update()
	{
		try
		{
			UpdateMomentum();
			if (!isClosing)
			{
				FrameCounter++;
				// Opening: each tile closes half its remaining distance to BaseY, at least 1
				// pixel, and tile i starts only once FrameCounter exceeds i, a one-frame stagger.
				// A tile 100 pixels down moves 50, 25, 12, and so on.
				for (int i = 0; i < ItemTops.Length; i++)
				{
					if (ItemTops[i] > BaseY)
					{
						int step = ItemTops[i] - BaseY >> 1;
						if (step < 1)
						{
							step = 1;
						}
						if (FrameCounter > i)
						{
							ItemTops[i] -= step;
						}
					}
				}
				if (ItemTops[ItemTops.Length - 1] <= BaseY)
				{
					FrameCounter = 0;
				}
			}
			else
			{
				FrameCounter++;
				for (int j = 0; j < ItemTops.Length; j++)
				{
					if (ItemTops[j] < GameMain.ScreenHeight)
					{
						// Closing moves each tile half its distance to the bottom plus 2, so it
						// speeds up, with the same stagger; Deactivate runs once the last tile is
						// off screen.
						int step = (GameMain.ScreenHeight - ItemTops[j] >> 1) + 2;
						if (step < 1)
						{
							step = 1;
						}
						if (FrameCounter > j)
						{
							ItemTops[j] += step;
						}
					}
				}
				if (ItemTops[ItemTops.Length - 1] >= GameMain.ScreenHeight)
				{
					FrameCounter = 0;
					this.Deactivate();
				}
			}
			if (ScrollDecay != 0)
			{
				// Halves each frame: 50, 25, 12, 6, 3, 1, 0.
				ScrollDecay >>= 1;
				if (ScrollDecay < 0)
				{
					ScrollDecay = 0;
				}
			}
			// When the countdown ends on a valid tile whose itemLoaded entry is false, the strip
			// closes first and Deactivate runs the tile afterwards; every entry starts false in
			// Initialize. Otherwise the tile runs now.
			if (!IsSettling() && selectDelay > 0)
			{
				selectDelay--;
				if (selectDelay == 0)
				{
					if (SelectedIndex < 0 || Items == null || SelectedIndex >= Items.GetCount())
					{
						SelectedIndex = -1;
					}
					else if (!itemLoaded[SelectedIndex])
					{
						isClosing = true;
						activateOnClose = true;
					}
					else
					{
						this.ActivateSelected();
					}
				}
			}
		}
		catch (Exception)
		{
		}
	}
	
	public void OnItemChosen(int actionId, object payload)
	{
	}
}
