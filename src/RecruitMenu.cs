/*
 * Character-creation screen where the player types a name and cycles three equipment categories,
 * with a live preview and starting stats. Each category's selection index picks an id from
 * clothingIds and writes it into Player.Current. The uniform choice (category 1) also sets body,
 * back and hat parts and picks the row of startingStats, to which the weapon's bonuses are added.
 * Choices change on touch release in Update or through action 1001. perform(1000) sends the chosen
 * slots to the server. The constructor fixes the layout once: a 176-pixel panel, or a wide panel
 * on screens of at least 340 by 280.
 */
using System;

public class RecruitMenu : Screen2, IActionHandler
{
	/// <summary>
	/// The Option getters are shared by touch hit-testing and drawing, so changing one moves both.
	/// In the compact layout the column sits 92 pixels in from the panel's right edge, at panelX +
	/// 84.
	/// </summary>
	private int OptionX
	{
		get
		{
			if (!this.isWideLayout)
			{
				return this.panelX + this.panelWidth - 92;
			}
			return this.wideColumnX;
		}
	}

	private int OptionY
	{
		get
		{
			if (!this.isWideLayout)
			{
				return this.panelY + 40;
			}
			return this.wideOptionY;
		}
	}

	private int OptionWidth
	{
		get
		{
			if (!this.isWideLayout)
			{
				return 76;
			}
			return this.wideColumnWidth;
		}
	}

	/// <summary>
	/// Rows are hit-tested as 24 pixels high, so the 4 or 13 pixels between rows select nothing.
	/// </summary>
	private int OptionSpacing
	{
		get
		{
			if (!this.isWideLayout)
			{
				return 28;
			}
			return 37;
		}
	}

	public RecruitMenu()
	{
		this.panelWidth = 176;
		this.panelHeight = 176;
		// Subtraction binds tighter than the shift, so this centres the panel: a 240-wide screen
		// gives panelX 32.
		this.panelX = Screen2.ScreenWidth - this.panelWidth >> 1;
		this.panelY = Screen2.ScreenHeight - this.panelHeight >> 1;
		this.panelY -= 6;
		// Player.Current is replaced before RandomizeOutfit, because RandomizeOutfit writes its
		// slots.
		Player.Current = new Player();
		Player.Current.State = 0;
		this.RandomizeOutfit();
		Player.Current.PosX = this.panelX + 43;
		Player.Current.PosY = this.panelY + 110;
		this.nameField = new ArtSprite();
		this.nameField.X = this.panelX + 16;
		this.nameField.Y = this.panelY + 10;
		this.nameField.Width = 138;
		this.nameField.Height = Screen2.ScreenDensity + 2;
		this.nameField.SetInputType(ArtSprite.InputModeAny);
		this.nameField.Title = "Tên nhân vật";
		this.nameField.Hint = "Tên nhân vật";
		this.nameField.IsFocused = true;
		this.selectedCategory = -1;
		this.LeftButton = (this.startButton = new MenuButton("Bắt đầu", this, 1000, null));
		this.startButton.PosX = GameMain.ScreenWidth / 2 - 38;
		// The start button goes 3 pixels under the panel when its 24-pixel height still fits on
		// screen; otherwise it is pinned to the bottom edge.
		if (this.panelY + this.panelHeight + 3 + 24 <= Screen2.ScreenHeight)
		{
			this.startButton.PosY = this.panelY + this.panelHeight + 3;
		}
		else
		{
			this.startButton.PosY = Screen2.ScreenHeight - 24;
		}
		// The wide layout overrides the compact geometry above. On a 480 by 320 screen: panelWidth
		// 448, panelX 16, panelY max(12, 26) = 26, previewWidth 170, so the option column starts
		// at x 198 and is 252 wide.
		this.isWideLayout = (Screen2.ScreenWidth >= 340 && Screen2.ScreenHeight >= 280);
		if (this.isWideLayout)
		{
			this.panelWidth = Math.Min(460, Screen2.ScreenWidth - 32);
			this.panelHeight = 238;
			this.panelX = (Screen2.ScreenWidth - this.panelWidth) / 2;
			this.panelY = Math.Max(12, (Screen2.ScreenHeight - this.panelHeight - 30) / 2);
			int previewWidth = this.panelWidth * 38 / 100;
			this.wideColumnX = this.panelX + previewWidth + 12;
			this.wideColumnWidth = this.panelWidth - previewWidth - 26;
			this.wideOptionY = this.panelY + 78;
			this.nameField.X = this.wideColumnX;
			this.nameField.Y = this.panelY + 43;
			this.nameField.Width = this.wideColumnWidth;
			Player.Current.PosX = this.panelX + previewWidth / 2;
			Player.Current.PosY = this.panelY + 140;
			this.startButton.PosX = this.panelX + this.panelWidth - this.startButton.Width - 14;
			this.startButton.PosY = this.panelY + this.panelHeight + 4;
		}
		this.LeftButton = this.startButton;
		// Without touch, the centre button fires action 1001, which cycles the highlighted
		// category.
		if (!GameMain.IsTouchDevice)
		{
			this.CenterButton = new MenuButton(string.Empty, this, 1001, null);
		}
		// The table is rebuilt from literals before the bonuses are added, so a previous weapon's
		// bonuses never stack. RandomizeOutfit, Update and perform repeat the same steps. SWAT
		// with K98 (indices 0 and 1) turns row 0 into [400, 0, 125, 0, 0, 250].
		this.startingStats = new int[][]
		{
			new int[]
			{
				400,
				0,
				0,
				0,
				0,
				0
			},
			new int[]
			{
				0,
				20,
				0,
				0,
				0,
				0
			},
			new int[]
			{
				0,
				0,
				20,
				0,
				0,
				0
			},
			new int[]
			{
				0,
				0,
				0,
				40,
				0,
				0
			},
			new int[]
			{
				0,
				0,
				0,
				0,
				40,
				0
			}
		};
		this.startingStats[this.selectedIndices[1]][2] += this.weaponStatBonus2[this.selectedIndices[2]];
		this.startingStats[this.selectedIndices[1]][5] += this.weaponStatBonus5[this.selectedIndices[2]];
	}

	/// <summary>
	/// Category 0, 1 and 2 map to HeadSlot, ArmSlot and GunSlot; any other category changes
	/// nothing.
	/// </summary>
	public void SetClothing(short clothingId, int category)
	{
		GameUtil.Log("set clothes " + clothingId.ToString());
		if (category == 0)
		{
			Player.Current.HeadSlot = clothingId;
		}
		if (category == 1)
		{
			Player.Current.ArmSlot = clothingId;
		}
		if (category == 2)
		{
			Player.Current.GunSlot = clothingId;
		}
	}

	/// <summary>
	/// Item icons are loaded here because both Draw paths render them as stat icons. Touch devices
	/// get a small Back button (action 2000) in the top-left corner; otherwise the right button is
	/// the name field's own action button.
	/// </summary>
	public override void SwitchToMe()
	{
		ActionMenu.LoadItemIcons();
		if (GameMain.IsTouchDevice)
		{
			this.RightButton = new MenuButton(Strings.Back(), this, 2000, null);
			this.RightButton.IsLeftAligned = true;
			this.RightButton.Width = 34;
			this.RightButton.Height = 24;
			this.RightButton.PosX = 5;
			this.RightButton.PosY = 5;
		}
		else
		{
			this.RightButton = this.nameField.ActionButton;
		}
		base.SwitchToMe();
	}

	/// <summary>
	/// Keys reach the name field only while no row is selected. The right button is reassigned
	/// afterwards, so it follows the field's current action button.
	/// </summary>
	public override void OnKeyDown(int keyCode)
	{
		if (this.selectedCategory == -1)
		{
			this.nameField.OnKey(keyCode);
			if (!GameMain.IsTouchDevice)
			{
				this.RightButton = this.nameField.ActionButton;
			}
			else
			{
				this.RightButton = new MenuButton(Strings.Back(), this, 2000, null);
				this.RightButton.IsLeftAligned = true;
				this.RightButton.Width = 34;
				this.RightButton.Height = 24;
				this.RightButton.PosX = 5;
				this.RightButton.PosY = 5;
			}
		}
		base.OnKeyDown(keyCode);
	}

	public override void Update()
	{
		// The preview player is updated every frame before input is read.
		Player.Current.UpdateAiState();
		this.nameField.Update();
		if (GameMain.IsTouchDevice)
		{
			// A tap on the name field focuses it for inline input or opens the keyboard. IsTouched
			// is then cleared so the same tap is not handled again.
			if (GameMain.IsTouchInArea(this.nameField.X, this.nameField.Y, this.nameField.Width, this.nameField.Height) && GameMain.IsTouched)
			{
				if (Clock.InlineTextInput)
				{
					this.nameField.IsFocused = true;
				}
				else
				{
					this.nameField.OpenKeyboard(false);
				}
				GameMain.IsTouched = false;
			}
			// On release, row i is tested at OptionY + i * OptionSpacing. A hit advances that
			// category, wrapping to 0 past the end of its clothingIds row, applies the choice and
			// returns, so base.Update is skipped for that frame.
			if (GameMain.IsPointerReleased)
			{
				this.selectedCategory = -1;
				int rowY = this.OptionY;
				for (int i = 0; i < RecruitMenu.CategoryCount; i++)
				{
					if (!GameMain.IsTouchInArea(this.OptionX, rowY, this.OptionWidth, 24))
					{
						rowY += this.OptionSpacing;
					}
					else
					{
						GameMain.ResetTouchState();
						this.selectedIndices[i]++;
						if (this.selectedIndices[i] > this.clothingIds[i].Length - 1)
						{
							this.selectedIndices[i] = 0;
						}
						int choice = this.selectedIndices[i];
						int clothingId = this.clothingIds[i][choice];
						GameUtil.Log("index= " + choice.ToString());
						this.SetClothing((short)clothingId, i);
						if (i == 1)
						{
							int partId = this.clothingIds[4][choice];
							Player.Current.BodySlot = (short)partId;
							partId = this.clothingIds[3][choice];
							Player.Current.BackSlot = (short)partId;
							partId = this.clothingIds[5][choice];
							Player.Current.HatSlot = (short)partId;
						}
						this.startingStats = new int[][]
						{
							new int[]
							{
								400,
								0,
								0,
								0,
								0,
								0
							},
							new int[]
							{
								0,
								20,
								0,
								0,
								0,
								0
							},
							new int[]
							{
								0,
								0,
								20,
								0,
								0,
								0
							},
							new int[]
							{
								0,
								0,
								0,
								40,
								0,
								0
							},
							new int[]
							{
								0,
								0,
								0,
								0,
								40,
								0
							}
						};
						this.startingStats[this.selectedIndices[1]][2] += this.weaponStatBonus2[this.selectedIndices[2]];
						this.startingStats[this.selectedIndices[1]][5] += this.weaponStatBonus5[this.selectedIndices[2]];
						return;
					}
				}
			}
			else if (GameMain.IsPointerDown)
			{
				int rowY = this.OptionY;
				for (int j = 0; j < RecruitMenu.CategoryCount; j++)
				{
					if (GameMain.IsTouchInArea(this.OptionX, rowY, this.OptionWidth, 24))
					{
						this.selectedCategory = j;
						return;
					}
					rowY += this.OptionSpacing;
				}
				this.selectedCategory = -1;
			}
		}
		else
		{
			// Keys 2 and 8 step selectedCategory through -1, 0, 1, 2 in opposite directions with
			// wrap-around, so key 2 at -1 goes to 2. Returning to -1 refocuses the name field and
			// restores its action button; any row gets a Back button instead.
			if (GameMain.KeyPressed[2])
			{
				GameMain.ClearKeyState();
				this.selectedCategory--;
				if (this.selectedCategory < -1)
				{
					this.selectedCategory = RecruitMenu.CategoryCount - 1;
				}
				if (this.selectedCategory == -1)
				{
					this.nameField.IsFocused = true;
					this.RightButton = this.nameField.ActionButton;
				}
				else
				{
					this.RightButton = new MenuButton(Strings.Back(), this, 2000, null);
					this.nameField.IsFocused = false;
				}
			}
			if (GameMain.KeyPressed[8])
			{
				GameMain.ClearKeyState();
				this.selectedCategory++;
				if (this.selectedCategory > RecruitMenu.CategoryCount - 1)
				{
					this.selectedCategory = -1;
				}
				if (this.selectedCategory == -1)
				{
					this.nameField.IsFocused = true;
					this.RightButton = this.nameField.ActionButton;
				}
				else
				{
					this.RightButton = new MenuButton(Strings.Back(), this, 2000, null);
					this.nameField.IsFocused = false;
				}
			}
		}
		base.Update();
	}

	/// <summary>
	/// Picks a random index per category within the CategoryOptions lengths, then applies each
	/// choice the same way a manual change does.
	/// </summary>
	private void RandomizeOutfit()
	{
		this.selectedIndices[0] = GameUtil.RandomRange(0, RecruitMenu.CategoryOptions[0].Length);
		this.selectedIndices[1] = GameUtil.RandomRange(0, RecruitMenu.CategoryOptions[1].Length);
		this.selectedIndices[2] = GameUtil.RandomRange(0, RecruitMenu.CategoryOptions[2].Length);
		for (int i = 0; i < 3; i++)
		{
			int choice = this.selectedIndices[i];
			int clothingId = this.clothingIds[i][choice];
			this.SetClothing((short)clothingId, i);
			if (i == 1)
			{
				int partId = this.clothingIds[4][choice];
				Player.Current.BodySlot = (short)partId;
				partId = this.clothingIds[3][choice];
				Player.Current.BackSlot = (short)partId;
				partId = this.clothingIds[5][choice];
				Player.Current.HatSlot = (short)partId;
			}
		}
		this.startingStats = new int[][]
		{
			new int[]
			{
				400,
				0,
				0,
				0,
				0,
				0
			},
			new int[]
			{
				0,
				20,
				0,
				0,
				0,
				0
			},
			new int[]
			{
				0,
				0,
				20,
				0,
				0,
				0
			},
			new int[]
			{
				0,
				0,
				0,
				40,
				0,
				0
			},
			new int[]
			{
				0,
				0,
				0,
				0,
				40,
				0
			}
		};
		this.startingStats[this.selectedIndices[1]][2] += this.weaponStatBonus2[this.selectedIndices[2]];
		this.startingStats[this.selectedIndices[1]][5] += this.weaponStatBonus5[this.selectedIndices[2]];
	}

	public override void Draw(GuiPainter g)
	{
		if (this.isWideLayout)
		{
			this.DrawWideLayout(g);
			return;
		}
		BackgroundRenderer.DrawBackground(g);
		// Adding the negated current offsets returns drawing to screen coordinates.
		g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
		Screen2.DrawFramedPanel(g, this.panelX, this.panelY, this.panelWidth, this.panelHeight);
		g.DrawIconAt(Player.ShadowImage, Player.Current.PosX, Player.Current.PosY, 3, false);
		Player.Current.DrawPlayerSprite(g, Player.Current.PosX, Player.Current.PosY);
		TextStyle.Stat.DrawString(g, "Số đạn: " + this.ammoCounts[this.selectedIndices[2]].ToString(), Player.Current.PosX, Player.Current.PosY - 60, 2);
		int rowY = this.OptionY;
		for (int i = 0; i < RecruitMenu.CategoryCount; i++)
		{
			if (this.selectedCategory == i)
			{
				MenuButton.DrawPrimary(g, this.panelX + this.panelWidth - 92, rowY, 76, true);
			}
			else
			{
				MenuButton.DrawPrimary(g, this.panelX + this.panelWidth - 92, rowY, 76, false);
			}
			int choice = this.selectedIndices[i];
			TextStyle.Body.DrawString(g, RecruitMenu.CategoryOptions[i][choice], this.panelX + this.panelWidth - 54, rowY + 6, 2);
			rowY += this.OptionSpacing;
		}
		// Stat icons start below the last option row, where rowY has ended. They sit 53 pixels
		// apart, the line breaks after the third icon, and values come from the uniform's
		// startingStats row.
		int statX = this.panelX + 15;
		for (int j = 0; j < ActionMenu.ItemIcons.Length; j++)
		{
			g.DrawIconAt(ActionMenu.ItemIcons[j], statX, rowY, 0, false);
			int uniform = this.selectedIndices[1];
			// j indexes a six-entry row, so this loop relies on ItemIcons holding at most six
			// icons.
			TextStyle.Stat.DrawString(g, this.startingStats[uniform][j].ToString() ?? "", statX + 25, rowY + 6, 0);
			if (j == 2)
			{
				statX = this.panelX + 15;
				rowY += 24;
			}
			else
			{
				statX += 53;
			}
		}
		this.nameField.Paint(g);
		base.Draw(g);
	}

	private static void FillBox(GuiPainter g, int x, int y, int width, int height, int color)
	{
		g.SetColor(color);
		g.FillRect(x, y, width, height, false);
	}

	private void DrawWideLayout(GuiPainter g)
	{
		// Drawing order: a full-screen fill, 1-pixel grid lines every 24 pixels, a shadow offset 3
		// by 4, then the panel. The preview box with corner marks, the category rows and a
		// six-column stat strip follow.
		g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
		RecruitMenu.FillBox(g, 0, 0, Screen2.ScreenWidth, Screen2.ScreenHeight, 1055782);
		for (int gridX = 0; gridX < Screen2.ScreenWidth; gridX += 24)
		{
			RecruitMenu.FillBox(g, gridX, 0, 1, Screen2.ScreenHeight, 1517363);
		}
		for (int gridY = 0; gridY < Screen2.ScreenHeight; gridY += 24)
		{
			RecruitMenu.FillBox(g, 0, gridY, Screen2.ScreenWidth, 1, 1517363);
		}
		RecruitMenu.FillBox(g, this.panelX + 3, this.panelY + 4, this.panelWidth, this.panelHeight, 659993);
		RecruitMenu.FillBox(g, this.panelX, this.panelY, this.panelWidth, this.panelHeight, 2307909);
		RecruitMenu.FillBox(g, this.panelX, this.panelY, 3, 28, 15972163);
		TextStyle.Title.DrawString(g, "HỒ SƠ TÂN BINH", this.panelX + 13, this.panelY + 8, 0);
		TextStyle.Caption.DrawString(g, "01 / KHỞI TẠO", this.panelX + this.panelWidth - 12, this.panelY + 9, 1);
		int previewWidth = this.panelWidth * 38 / 100;
		int previewX = this.panelX + 10;
		int previewY = this.panelY + 34;
		RecruitMenu.FillBox(g, previewX, previewY, previewWidth - 10, 150, 1452082);
		RecruitMenu.FillBox(g, previewX + 9, previewY + 9, 18, 2, 5079953);
		RecruitMenu.FillBox(g, previewX + 9, previewY + 9, 2, 15, 5079953);
		RecruitMenu.FillBox(g, previewX + previewWidth - 39, previewY + 130, 18, 2, 5079953);
		RecruitMenu.FillBox(g, previewX + previewWidth - 23, previewY + 117, 2, 15, 5079953);
		TextStyle.Caption.DrawString(g, "XEM TRƯỚC", Player.Current.PosX, previewY + 12, 2);
		RecruitMenu.FillBox(g, previewX + 17, this.panelY + 144, previewWidth - 44, 3, 3428704);
		g.DrawIconAt(Player.ShadowImage, Player.Current.PosX, Player.Current.PosY, 3, false);
		Player.Current.DrawPlayerSprite(g, Player.Current.PosX, Player.Current.PosY);
		TextStyle.Body.DrawString(g, RecruitMenu.CategoryOptions[1][this.selectedIndices[1]], Player.Current.PosX, this.panelY + 151, 2);
		TextStyle.Highlight.DrawString(g, "Số đạn: " + this.ammoCounts[this.selectedIndices[2]].ToString(), Player.Current.PosX, this.panelY + 166, 2);
		TextStyle.Caption.DrawString(g, "TÊN NHÂN VẬT", this.wideColumnX, this.panelY + 32, 0);
		this.nameField.Paint(g);
		// Each row's caption sits 10 pixels above its button; the centred label and the ">" marker
		// sit 6 pixels down inside the button.
		for (int category = 0; category < RecruitMenu.CategoryCount; category++)
		{
			int rowY = this.OptionY + category * this.OptionSpacing;
			TextStyle.Caption.DrawString(g, RecruitMenu.categoryTitles[category], this.wideColumnX, rowY - 10, 0);
			MenuButton.DrawPrimary(g, this.wideColumnX, rowY, this.wideColumnWidth, this.selectedCategory == category);
			TextStyle.Body.DrawString(g, RecruitMenu.CategoryOptions[category][this.selectedIndices[category]], this.wideColumnX + this.wideColumnWidth / 2, rowY + 6, 2);
			TextStyle.Body.DrawString(g, ">", this.wideColumnX + this.wideColumnWidth - 12, rowY + 6, 2);
		}
		RecruitMenu.FillBox(g, this.panelX + 10, this.panelY + 191, this.panelWidth - 20, 1, 4350060);
		TextStyle.Caption.DrawString(g, "CHỈ SỐ KHỞI ĐẦU", this.panelX + 12, this.panelY + 194, 0);
		// The stats split the panel's inner width into six equal columns; the loop stops early if
		// fewer icons are loaded.
		int statWidth = (this.panelWidth - 20) / 6;
		for (int statIndex = 0; statIndex < 6 && statIndex < ActionMenu.ItemIcons.Length; statIndex++)
		{
			int statX = this.panelX + 10 + statIndex * statWidth;
			g.DrawIconAt(ActionMenu.ItemIcons[statIndex], statX, this.panelY + 211, 0, false);
			TextStyle.Body.DrawString(g, this.startingStats[this.selectedIndices[1]][statIndex].ToString() ?? "", statX + 23, this.panelY + 216, 0);
		}
		TextStyle.Caption.DrawString(g, "Chạm trang bị để đổi lựa chọn", this.panelX + 10, this.startButton.PosY + 7, 0);
		base.Draw(g);
	}

	public void perform(int action, object data)
	{
		GameUtil.Log("action = " + action.ToString());
		// 10020 closes the confirm dialog. 10019 resets the session and returns to the login
		// screen.
		if (action == 10020)
		{
			GameMain.ClearDialog();
		}
		if (action == 10019)
		{
			AppState.GetInstance().ResetSession();
			GameMain.ClearDialog();
			LoginScreen2.GetInstance().SwitchToMe();
		}
		// Back asks for confirmation only when the login screen has a saved account.
		// Clock.AutoConfirmBack skips the question by calling perform(10019) directly.
		if (action == 2000)
		{
			if (LoginScreen2.GetInstance().hasSavedAccount)
			{
				if (Clock.AutoConfirmBack)
				{
					this.perform(10019, null);
				}
				else
				{
					GameMain.ShowConfirm(Strings.ConfirmQuestion(), new MenuButton(Strings.Yes(), this, 10019, null), new MenuButton(Strings.No(), this, 10020, null));
				}
			}
			else
			{
				AppState.GetInstance().ResetSession();
				LoginScreen2.GetInstance().SwitchToMe();
			}
		}
		if (action == 1000)
		{
			// A wait dialog is shown first. The request then carries the trimmed name and the six
			// slots currently on Player.Current.
			GameMain.ShowDialog(Strings.PleaseWait());
			string text = this.nameField.GetText().Trim();
			ServerMessenger.GetInstance().SendCreateCharacter(text, Player.Current.HeadSlot, Player.Current.BodySlot, Player.Current.ArmSlot, Player.Current.BackSlot, Player.Current.GunSlot, Player.Current.HatSlot);
		}
		// Ignored while the name field has focus.
		if (action == 1001 && this.selectedCategory != -1)
		{
			GameUtil.Log("select=" + this.selectedCategory.ToString());
			this.selectedIndices[this.selectedCategory]++;
			if (this.selectedIndices[this.selectedCategory] > this.clothingIds[this.selectedCategory].Length - 1)
			{
				this.selectedIndices[this.selectedCategory] = 0;
			}
			int choice = this.selectedIndices[this.selectedCategory];
			int clothingId = this.clothingIds[this.selectedCategory][choice];
			this.SetClothing((short)clothingId, this.selectedCategory);
			if (this.selectedCategory == 1)
			{
				int partId = this.clothingIds[4][choice];
				Player.Current.BodySlot = (short)partId;
				partId = this.clothingIds[3][choice];
				Player.Current.BackSlot = (short)partId;
				partId = this.clothingIds[5][choice];
				Player.Current.HatSlot = (short)partId;
			}
			this.startingStats = new int[][]
			{
				new int[]
				{
					400,
					0,
					0,
					0,
					0,
					0
				},
				new int[]
				{
					0,
					20,
					0,
					0,
					0,
					0
				},
				new int[]
				{
					0,
					0,
					20,
					0,
					0,
					0
				},
				new int[]
				{
					0,
					0,
					0,
					40,
					0,
					0
				},
				new int[]
				{
					0,
					0,
					0,
					0,
					40,
					0
				}
			};
			this.startingStats[this.selectedIndices[1]][2] += this.weaponStatBonus2[this.selectedIndices[2]];
			this.startingStats[this.selectedIndices[1]][5] += this.weaponStatBonus5[this.selectedIndices[2]];
		}
	}

	/// <summary>
	/// Set once in the constructor; every layout-dependent getter and the Draw branch read it.
	/// </summary>
	private bool isWideLayout;

	private int wideColumnX;

	private int wideOptionY;

	private int wideColumnWidth;

	private int panelX;

	private int panelY;

	private int panelWidth;

	private int panelHeight;

	private ArtSprite nameField;

	private MenuButton startButton;

	/// <summary>
	/// -1 means the name field has focus; 0 to 2 is the highlighted category row.
	/// </summary>
	private int selectedCategory;

	/// <summary>
	/// Index 1 also picks the startingStats row and the entries of clothingIds rows 3 to 5. Index 2
	/// picks weaponStatBonus2, weaponStatBonus5 and ammoCounts.
	/// </summary>
	private int[] selectedIndices = new int[3];

	/// <summary>
	/// Rows 0 to 2 feed categories 0 to 2 through SetClothing. Rows 3, 4 and 5 give the back, body
	/// and hat ids for the uniform index, so they must stay as long as row 1.
	/// </summary>
	private int[][] clothingIds = new int[][]
	{
		new int[]
		{
			0,
			6,
			11,
			16,
			21
		},
		new int[]
		{
			8,
			2,
			17,
			22,
			12
		},
		new int[]
		{
			57,
			27,
			54
		},
		new int[]
		{
			10,
			4,
			20,
			25,
			15
		},
		new int[]
		{
			7,
			1,
			18,
			23,
			13
		},
		new int[]
		{
			9,
			3,
			19,
			24,
			14
		}
	};

	/// <summary>
	/// Added to column 2 of the uniform's stats row, while weaponStatBonus5 goes to column 5. Both
	/// are indexed by weapon, so each needs one entry per weapon option.
	/// </summary>
	private int[] weaponStatBonus2 = new int[]
	{
		280,
		125,
		70
	};

	private int[] weaponStatBonus5 = new int[]
	{
		280,
		250,
		350
	};

	private int[] ammoCounts = new int[]
	{
		1,
		2,
		3
	};

	/// <summary>
	/// One row per uniform option, six stats per row, recreated whenever a choice changes.
	/// </summary>
	private int[][] startingStats = new int[][]
	{
		new int[]
		{
			400,
			0,
			0,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			20,
			0,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			20,
			0,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			40,
			0,
			0
		},
		new int[]
		{
			0,
			0,
			0,
			0,
			40,
			0
		}
	};

	private static readonly string[] categoryTitles = new string[]
	{
		"NGOẠI HÌNH",
		"QUÂN PHỤC",
		"VŨ KHÍ"
	};

	/// <summary>
	/// Touch hit-testing, key wrap-around and drawing all loop up to this count.
	/// </summary>
	public static int CategoryCount = 3;

	/// <summary>
	/// These lengths set RandomizeOutfit's range, while cycling wraps on clothingIds lengths, so
	/// each pair of lengths must match.
	/// </summary>
	public static string[][] CategoryOptions = new string[][]
	{
		new string[]
		{
			"Tóc xanh",
			"Tóc đen",
			"Tóc cam",
			"Tóc lá cây",
			"Tóc xanh dạ"
		},
		new string[]
		{
			"SWAT",
			"SAS",
			"SEAL",
			"DELTA",
			"CYBER"
		},
		new string[]
		{
			"AT",
			"K98",
			"MG42"
		}
	};
}
