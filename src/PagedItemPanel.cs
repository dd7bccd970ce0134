/// <summary>
/// Shows one page of ClanEmblem.ClanImages entries in a centred, scrollable panel with Select and
/// Close buttons, and sends ServerMessenger requests to change page or act on the chosen row. Open
/// or OpenWithMode set flags and then call Layout, which sizes the panel and rebuilds the
/// ListScroller. UpdateScroll, HandleInput and Draw then all work from that shared state. A page
/// change comes from a touch overscroll past 50 px, from the key cursor stepping past either end,
/// or from ChangePageBy, and it always wraps around. Close slides the panel off to the left by
/// raising targetX.
/// </summary>
public class PagedItemPanel : IActionHandler
{
	/// <summary>
	/// Sizes and centres the panel (170x118 as a popup, 170x170 otherwise), rebuilds the scroller
	/// from the current ClanImages count, and resets the cursor and selection. Set isPopup and
	/// isScrolling before calling it.
	/// </summary>
	public void Layout()
	{
		if (this.isPopup)
		{
			this.panelWidth = 170;
			this.panelHeight = 118;
			this.panelX = GameMain.ScreenWidth / 2 - this.panelWidth / 2;
			this.panelY = GameMain.ScreenHeight / 2 - this.panelHeight / 2;
		}
		else
		{
			this.panelWidth = 170;
			this.panelHeight = 170;
			this.panelX = GameMain.ScreenWidth / 2 - this.panelWidth / 2;
			this.panelY = GameMain.ScreenHeight / 2 - this.panelHeight / 2;
			// Short screens lift the full panel by 10 px. For example, a 320x200 screen gives
			// panelX 160 - 85 = 75 and panelY 100 - 85 - 10 = 5.
			if (GameMain.ScreenHeight < 240)
			{
				this.panelY -= 10;
			}
		}
		// Unless a slide is already set up, the panel starts shifted by panelX and UpdateScroll
		// eases scrollX to 0, which gives a slide-in. Open sets isScrolling first so this is
		// skipped.
		if (!this.isScrolling)
		{
			this.scrollX = this.panelX;
			this.targetX = 0;
		}
		this.itemCount = ClanEmblem.ClanImages.GetCount();
		this.scroller = new ListScroller();
		// The list area starts below the 20-px header, so the scroller only covers panelHeight -
		// headerHeight, with rows of rowHeight (24 px).
		this.scroller.Setup(this.itemCount, this.rowHeight, this.panelX, this.panelY + this.headerHeight, this.panelWidth, this.panelHeight - this.headerHeight, true, 1);
		this.scroller.SmoothX = (this.scroller.TargetX = 0);
		this.cursorIndex = 0;
		this.selectedIndex = -1;
		// Touch devices start with no cursor (-1). Both buttons sit 5 px below the panel, and the
		// right one is placed 68 px in from the panel's right edge.
		if (GameMain.IsTouchDevice)
		{
			this.cursorIndex = -1;
			this.leftButton.PosX = this.panelX;
			this.leftButton.PosY = this.panelY + this.panelHeight + 5;
			this.rightButton.PosX = this.panelX + this.panelWidth - 68;
			this.rightButton.PosY = this.panelY + this.panelHeight + 5;
		}
	}

	/// <summary>
	/// isPopup must be set before Layout runs, because Layout sizes the panel by it. scrollX and
	/// targetX are zeroed afterwards, so the panel appears without any slide.
	/// </summary>
	public void Open(bool popup)
	{
		if (Player.Current.Clan != null)
		{
			this.hasClan = true;
		}
		this.isScrolling = true;
		this.isPopup = popup;
		this.Layout();
		this.scrollX = (this.targetX = 0);
	}

	/// <summary>
	/// Makes Draw use DrawTransition instead of the list, and keeps whatever isPopup value was
	/// already set for Layout.
	/// </summary>
	public void OpenWithMode(int mode)
	{
		this.isScrolling = true;
		this.isItemMode = true;
		this.mode = mode;
		this.Layout();
	}

	/// <summary>
	/// Starts the close slide: UpdateScroll eases scrollX up to panelX + panelWidth, which moves
	/// the panel's right edge to x = 0. Dropping the scroller stops list input and page requests.
	/// </summary>
	public void SnapToEnd()
	{
		this.targetX = this.panelX + this.panelWidth;
		this.scroller = null;
	}

	public void DrawTransition(GuiPainter painter)
	{
	}

	public void DrawPage(GuiPainter painter)
	{
		// AddOffset is cumulative. This horizontal shift and the vertical scroll added below are
		// both undone by the reset after the row loop, so the buttons draw unshifted.
		painter.AddOffset(-this.scrollX, 0);
		// The frame reaches 17 px above panelY to hold the title. The title shows currentPage + 1
		// over pageCount, so page index 0 of 3 reads 1/3.
		Screen2.DrawFramedPanel(painter, this.panelX, this.panelY - 17, this.panelWidth, this.panelHeight + 17);
		TextStyle.Highlight.DrawString(painter, Strings.ClanListTitle() + " (" + (PagedItemPanel.currentPage + 1).ToString() + "/" + PagedItemPanel.pageCount.ToString() + ")", this.panelX + this.panelWidth / 2, this.panelY - 7, 2);
		painter.SetClip(this.panelX, this.panelY + this.headerHeight - 5, this.panelWidth, this.panelHeight - this.headerHeight - 5);
		// Overscroll feedback uses the same 50-px thresholds as UpdateScroll. Within 50 px past
		// either end a page hint shows, and beyond that the cursor marks that a page request will
		// fire.
		if (PagedItemPanel.pageCount > 1 && GameMain.IsTouchDevice && this.scroller != null)
		{
			if (this.scroller.SmoothX < -50)
			{
				GameMain.DrawCursor(this.panelX + this.panelWidth / 2, this.panelY + 30, painter);
			}
			else if (this.scroller.SmoothX < 0)
			{
				TextStyle.Hint.DrawString(painter, Strings.PreviousPageHint(), this.panelX + this.panelWidth / 2, this.panelY + 15, 2);
			}
			else if (this.scroller.MaxX >= 0)
			{
				if (this.scroller.SmoothX > this.scroller.MaxX + 50)
				{
					GameMain.DrawCursor(this.panelX + this.panelWidth / 2, this.panelY + this.panelHeight - 30, painter);
				}
				else if (this.scroller.SmoothX > this.scroller.MaxX)
				{
					TextStyle.Hint.DrawString(painter, Strings.NextPageHint(), this.panelX + this.panelWidth / 2, this.panelY + this.panelHeight - 25, 2);
				}
			}
		}
		if (this.scroller != null)
		{
			painter.AddOffset(0, -this.scroller.SmoothX);
		}
		// Rows sit rowHeight apart below the header. After the scroll is subtracted, rows wholly
		// above the list top or starting past the bottom bound are skipped, and the clip trims the
		// rest.
		for (int i = 0; i < this.itemCount; i++)
		{
			int x = this.panelX + 10;
			int y = this.panelY + i * this.rowHeight + this.headerHeight;
			if (y + this.rowHeight - ((this.scroller != null) ? this.scroller.SmoothX : 0) < this.panelY + this.headerHeight)
			{
				continue;
			}
			if (y - ((this.scroller != null) ? this.scroller.SmoothX : 0) > this.panelY + this.headerHeight + this.panelHeight)
			{
				continue;
			}
			ClanEmblem clan = (ClanEmblem)ClanEmblem.ClanImages.GetAt(i);
			// A non-negative ClanId draws the sprite with that id. Otherwise row i shows a 12x6
			// swatch of ColorPalette[i + 1] inside a 1-px border, so row 0 uses index 1
			// (16777215).
			if (clan.ClanId >= 0)
			{
				SpriteCache.DrawSprite(painter, (int)clan.ClanId, (float)x, (float)(y + 3), 0, 0, true);
			}
			else
			{
				painter.SetColor(0);
				// A zero palette entry gets a 16777215 border instead of a 0 one, so the swatch
				// still stands out.
				if (PagedItemPanel.ColorPalette[i + 1] == 0)
				{
					painter.SetColor(16777215);
				}
				painter.FillRect(x - 1, y - 1 + 3, 14, 8, true);
				painter.SetColor(PagedItemPanel.ColorPalette[i + 1]);
				painter.FillRect(x, y + 3, 12, 6, true);
			}
			TextStyle style = TextStyle.Normal;
			if (i == this.selectedIndex)
			{
				style = TextStyle.Highlight;
			}
			if (clan.ClanName != null)
			{
				style.DrawString(painter, clan.ClanName, x + 20, y, 0);
			}
			// The right column shows Mark if it is positive, else Rank if that is positive, else
			// the none label.
			if (clan.Mark > 0)
			{
				style.DrawString(painter, clan.Mark.ToString() + " " + Strings.MarkUnit(), x + this.panelWidth - 20, y, TextStyle.AlignRight);
			}
			else if (clan.Rank > 0)
			{
				style.DrawString(painter, clan.Rank.ToString() + " " + Strings.RankUnit(), x + this.panelWidth - 20, y, TextStyle.AlignRight);
			}
			else
			{
				style.DrawString(painter, Strings.NoneLabel(), x + this.panelWidth - 20, y, TextStyle.AlignRight);
			}
		}
		// Subtracting the current offset cancels every AddOffset above in one call. The clip then
		// returns to the full screen.
		painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
		painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
		GameMain.Hud.DrawButtons(painter, this.leftButton, this.centerButton, this.rightButton);
	}

	public void Draw(GuiPainter painter)
	{
		if (!this.isItemMode)
		{
			this.DrawPage(painter);
		}
		else
		{
			this.DrawTransition(painter);
		}
	}

	/// <summary>
	/// Advances page snapping, the list scroller and the horizontal slide by one step each. List
	/// work is skipped while scroller is null.
	/// </summary>
	public void UpdateScroll()
	{
		if (this.scroller != null)
		{
			// A flagged release more than 50 px past either end asks for the neighbouring page,
			// wrapping from the first page to the last and back. Clearing SnapPending first keeps
			// it to one request per gesture. Type 1 is sent without a clan and type 3 with one.
			if (PagedItemPanel.pageCount > 1 && this.scroller.SnapPending)
			{
				if (this.scroller.SmoothX < -50)
				{
					this.scroller.SnapPending = false;
					if (PagedItemPanel.currentPage <= 0)
					{
						ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, (sbyte)(PagedItemPanel.pageCount - 1));
					}
					else
					{
						ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, (sbyte)(PagedItemPanel.currentPage - 1));
					}
				}
				else if (this.scroller.SmoothX > this.scroller.MaxX + 50)
				{
					this.scroller.SnapPending = false;
					if (PagedItemPanel.currentPage >= PagedItemPanel.pageCount - 1)
					{
						ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, 0);
					}
					else
					{
						ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, (sbyte)(PagedItemPanel.currentPage + 1));
					}
				}
			}
			this.scroller.Step();
		}
		if (this.scrollX != this.targetX)
		{
			// Each step adds four times the remaining gap to the momentum, moves by an eighth of
			// it, and keeps only its low 4 bits. The panel therefore covers about half the gap per
			// call: from 75 toward 0 it goes 75, 37, 19, 9, and then the under-10 check snaps it
			// to 0.
			this.scrollAccel = this.targetX - this.scrollX << 2;
			this.scrollMomentum += this.scrollAccel;
			this.scrollX += this.scrollMomentum >> 3;
			this.scrollMomentum &= 15;
		}
		if (MathHelper.Abs(this.targetX - this.scrollX) < 10)
		{
			this.scrollX = this.targetX;
		}
		// Both values sitting near panelX + panelWidth means the SnapToEnd slide has finished, so
		// the panel is no longer marked as scrolling.
		if (this.scrollX >= this.panelX + this.panelWidth - 10 && this.targetX >= this.panelX + this.panelWidth - 10)
		{
			this.isScrolling = false;
		}
	}

	/// <summary>
	/// Buttons fire on key indexes 12, 13 and 5, or on hover. Cursor movement runs only for the
	/// full panel with a live scroller. The early return for a null scroller, and each page
	/// request, skip the key-state clearing at the end.
	/// </summary>
	public void HandleInput()
	{
		if (this.leftButton != null && (GameMain.KeyPressed[12] || Screen2.IsHovered(this.leftButton)))
		{
			this.leftButton.Execute();
		}
		if (this.rightButton != null && (GameMain.KeyPressed[13] || Screen2.IsHovered(this.rightButton)))
		{
			this.rightButton.Execute();
		}
		if (this.centerButton != null && (GameMain.KeyPressed[5] || Screen2.IsHovered(this.centerButton)))
		{
			this.centerButton.Execute();
		}
		if (!this.isPopup)
		{
			if (this.scroller == null)
			{
				return;
			}
			// On touch the scroller drives the cursor from its own SelectedIndex.
			if (GameMain.IsTouchDevice)
			{
				this.scroller.Update();
				this.cursorIndex = this.scroller.SelectedIndex;
			}
			// Key index 2 is consumed and moves the cursor back one row. Past the first row it
			// requests the previous page (wrapping to the last) when there are several pages;
			// otherwise it wraps to the last row.
			if (GameMain.KeyPressed[2])
			{
				GameMain.KeyPressed[2] = false;
				this.cursorIndex--;
				if (this.cursorIndex < 0)
				{
					if (PagedItemPanel.pageCount > 1)
					{
						if (PagedItemPanel.currentPage <= 0)
						{
							ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, (sbyte)(PagedItemPanel.pageCount - 1));
							return;
						}
						ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, (sbyte)(PagedItemPanel.currentPage - 1));
						return;
					}
					this.cursorIndex = this.itemCount - 1;
				}
				// Scrolls so the cursor row sits at the list top; for example, row 3 gives an
				// offset of 3 × ItemSize.
				this.scroller.SetScrollOffset(this.cursorIndex * this.scroller.ItemSize);
			}
			// Key index 8 does the same going forward: past the last row it requests the next
			// page, wrapping to page 0, or it wraps to row 0.
			if (GameMain.KeyPressed[8])
			{
				GameMain.KeyPressed[8] = false;
				this.cursorIndex++;
				if (this.cursorIndex > this.itemCount - 1)
				{
					if (PagedItemPanel.pageCount > 1)
					{
						if (PagedItemPanel.currentPage >= PagedItemPanel.pageCount - 1)
						{
							ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, 0);
							return;
						}
						ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, (sbyte)(PagedItemPanel.currentPage + 1));
						return;
					}
					this.cursorIndex = 0;
				}
				this.scroller.SetScrollOffset(this.cursorIndex * this.scroller.ItemSize);
			}
			// A cursor of -1, such as a touch with no row picked, keeps the previous selection.
			if (this.cursorIndex != -1)
			{
				this.selectedIndex = this.cursorIndex;
			}
		}
		GameMain.ClearKeyHold();
		GameMain.ClearKeyState();
	}

	/// <summary>
	/// Action 2 starts the close slide. Action 1 acts only outside the popup, on a selected row
	/// within range. It either drops the scroller at once (GUI enabled) or starts the slide. It
	/// then sends type 2 with the row's ClanId and selectedText when the player has no clan, or
	/// type 4 with an empty string when they do.
	/// </summary>
	public void perform(int actionId, object data)
	{
		if (actionId == 2)
		{
			this.SnapToEnd();
		}
		if (actionId != 1 || this.isPopup)
		{
			return;
		}
		if (!this.isItemMode)
		{
			if (this.selectedIndex >= 0 && this.selectedIndex < ClanEmblem.ClanImages.GetCount())
			{
				if (InterfaceRenderer.GuiEnabled)
				{
					this.ClearScroller();
				}
				else
				{
					this.SnapToEnd();
				}
				if (Player.Current.Clan == null)
				{
					ServerMessenger.GetInstance().SendClanUpdate(2, ((ClanEmblem)ClanEmblem.ClanImages.GetAt(this.selectedIndex)).ClanId, this.selectedText, -1);
					return;
				}
				ServerMessenger.GetInstance().SendClanUpdate(4, ((ClanEmblem)ClanEmblem.ClanImages.GetAt(this.selectedIndex)).ClanId, string.Empty, -1);
				return;
			}
		}
		else if (this.selectedIndex >= 0)
		{
			Item item = (Item)this.itemList.GetAt(this.cursorIndex);
		}
	}

	/// <summary>
	/// Both buttons are built with this panel as handler: the left one with action id 1 and the
	/// right one with action id 2.
	/// </summary>
	public PagedItemPanel()
	{
		this.leftButton = new MenuButton(Strings.LabelSelect(), this, 1, null);
		this.rightButton = new MenuButton(Strings.Close(), this, 2, null);
	}

	/// <summary>
	/// Setting moves the cursor and the selection together, while getting returns only the
	/// selection.
	/// </summary>
	internal int HighlightIndex
	{
		get
		{
			return this.selectedIndex;
		}
		set
		{
			this.selectedIndex = (this.cursorIndex = value);
		}
	}

	/// <summary>
	/// Stops list input, page requests and list scrolling at once, without the slide-out that
	/// SnapToEnd starts.
	/// </summary>
	internal void ClearScroller()
	{
		this.isScrolling = false;
		this.scroller = null;
	}

	/// <summary>
	/// Adding pageCount before the modulo keeps backward steps non-negative for deltas down to
	/// -pageCount. For example, page 0 with delta -1 and 3 pages gives (0 - 1 + 3) % 3 = 2.
	/// </summary>
	internal void ChangePageBy(int delta)
	{
		if (PagedItemPanel.pageCount <= 1)
		{
			return;
		}
		ServerMessenger.GetInstance().SendClanUpdate((sbyte)((Player.Current.Clan == null) ? 1 : 3), -1, null, (sbyte)(((int)PagedItemPanel.currentPage + delta + (int)PagedItemPanel.pageCount) % (int)PagedItemPanel.pageCount));
	}

	private int rowHeight = 24;

	private int headerHeight = 20;

	/// <summary>
	/// Static, so every panel shares the zero-based page index and the page count used by the title
	/// and by page requests.
	/// </summary>
	public static sbyte currentPage;

	public static sbyte pageCount;

	/// <summary>
	/// Swatch colour values for rows without a ClanId, indexed by row + 1. ColorNames holds a label
	/// at each matching index, and index 0 has an empty name.
	/// </summary>
	public static int[] ColorPalette = new int[]
	{
		0,
		16777215,
		16580535,
		16187136,
		16765814,
		16756224,
		10447872,
		16739693,
		16715021,
		11666950,
		11141027,
		5308227,
		1167362,
		10335999,
		5078015,
		70112,
		11008767,
		2618111,
		53212,
		14657791,
		12603903,
		9769952,
		12500670,
		6250335,
		0
	};

	public int itemCount;

	private int panelX;

	private int panelY;

	private int panelWidth;

	private int panelHeight;

	private MenuButton leftButton;

	private MenuButton rightButton;

	private MenuButton centerButton;

	public static string[] ColorNames = new string[]
	{
		string.Empty,
		"Trắng",
		"Vàng nhạt",
		"Vàng đậm",
		"Cam nhạt",
		"Cam",
		"Nâu",
		"Đỏ nhạt",
		"Đỏ",
		"Đỏ đậm",
		"Lá cây nhạt",
		"Lá cây",
		"Lác cây đậm",
		"Dương nhạt",
		"Dương",
		"Dương đậm",
		"Xanh dạ nhạt",
		"Xanh dạ",
		"Xanh dạ đậm",
		"Tím nhạt",
		"Tím",
		"Tím đậm",
		"Xám nhạt",
		"Xám đậm",
		"Đen"
	};

	public ListScroller scroller;

	/// <summary>
	/// Horizontal slide target and current offset. DrawPage shifts everything left by scrollX, so 0
	/// is the resting position and panelX + panelWidth is fully slid out.
	/// </summary>
	public int targetX;

	public int scrollX;

	public int scrollAccel;

	/// <summary>
	/// Only the low 4 bits survive each UpdateScroll step, carrying the rounding remainder forward.
	/// </summary>
	public int scrollMomentum;

	/// <summary>
	/// While true, Layout leaves scrollX and targetX alone.
	/// </summary>
	public bool isScrolling;

	public bool isPopup;

	public string selectedText;

	private bool isItemMode;

	private bool hasClan;

	public ObjectList itemList = new ObjectList("vItems");

	private int mode;

	/// <summary>
	/// Cursor row, where -1 means no row. selectedIndex follows it whenever it is not -1, and that
	/// selection is the row action 1 acts on.
	/// </summary>
	private int cursorIndex;

	private int selectedIndex;

	private ScrollResult scrollResult;

	private sbyte pendingSlot;
}
