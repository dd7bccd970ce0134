/*
 * GameMain is the hub that ties the game's screens to the host. Construction wipes stored records
 * once and then loads every shared image, sizes the screen and shows the loader. After that,
 * RunFrame runs once per frame: it handles connection flags, advances timers and layers, and
 * updates whichever of the dialog, carousel or popup menu is on top before the current screen.
 * Render draws those same pieces back to front. The host's touch and key callbacks write shared
 * static pointer and key state, which screens read through the area tests and the key arrays.
 * Button presses from dialogs and menus come back through perform as numeric action ids.
 */
using System;
using UnityEngine;

public class GameMain : IActionHandler
{
	public static bool ShowAgeRating;

	public static RegisterScreen RegisterView;

	public static bool StateFlag1;

	public static bool IsMediumScreen;

	public static bool IsSmallScreen;

	public static bool IsLargeScreen;

	public static bool StateFlag2;

	public static GameMain Instance;

	public static int FrameCount;

	public static long TimeStamp;

	public static int ScreenWidth;

	public static int ScreenHeight;

	public static int HalfHeight;

	public static int HalfWidth;

	public static Screen2 CurrentScreen;

	public static LoaderScreen Loader;

	public static BattleScene GameScreenView;

	public static BossRoomScreen BossRoom;

	public static MainMenu2 MainMenuView;

	public static RecruitMenu RecruitView;

	public static bool StateFlag3;

	public static CardEntryDialog CardEntry;

	public static ItemCarousel Scene;

	public static bool StateFlag4;

	public static bool StateFlag6;

	public static bool StateFlag7;

	public static MenuButton PendingButton;

	public static ButtonScreen ActiveDialog;

	public static ActionMenu Menu;

	public static SunFlare Pages;

	public static ActionMenu SubMenu;

	public static FlagBanner Banner;

	public static int Cooldown;

	public static HudLayout Hud;

	public static sbyte[] PendingData;

	public static int TouchX;

	public static int TouchY;

	public static int PressX;

	public static int PressY;

	public static int TouchDownX;

	public static int TouchDownY;

	public static int PointerX;

	public static int PointerY;

	public static bool IsPointerDown;

	public static bool IsPointerStill;

	public static bool IsPointerReleased;

	public static SaveController SaveManager;

	public static int LoadStep;

	public static Texture2[] BusyIcons;

	/// <summary>
	/// Holds the integer stored under the key "3.8.1"; any value other than 1 makes the constructor
	/// clear the record store.
	/// </summary>
	private static int versionFlag;

	public static SlotGroup[] PartGroups;

	public static bool StateFlag9;

	public static MainScene SplashScreen;

	public static bool IsCountingDown;

	/// <summary>
	/// Counts frames while IsCountingDown is set; RunFrame stops the clock on the frame where it
	/// equals CountdownLimit.
	/// </summary>
	public static int CountdownTicks;

	/// <summary>
	/// Counts frames in a row with the on-screen keyboard visible; it decides when the GUI is
	/// shifted up to stay clear of the keyboard.
	/// </summary>
	public static int KeyboardTicks;

	public static bool IsSubMenuFocused;

	public bool IsDirty;

	public static int CountdownLimit;

	private int tickCount;

	public static Texture2 AgeRatingIcon;

	public static int LastKeyCode;

	public static bool IsKeyReleased;

	public static sbyte ConfigByte1;

	public static sbyte ConfigByte2;

	public static sbyte ConfigByte3;

	public static sbyte ConfigByte4;

	public static sbyte ConfigByte5;

	public static sbyte ConfigByte6;

	private bool wasLoaded;

	public static Texture2 ExtraImage;

	public static bool IsBlockingDialog;

	public static int DialogStartFrame;

	public static int GuidePage;

	public static sbyte TopUpType;

	public static bool StateFlag10;

	public static string[] GoldGuide;

	public static string[] DiamondGuide;

	public static string GoldCardHint;

	public static string DiamondCardHint;

	private static int retryCount;

	public static bool StateFlag11;

	/// <summary>
	/// TouchOriginX and TouchOriginY hold the touch-down point that TrackDrag measures from. They
	/// are separate from TouchDownX/Y, which the stillness and menu checks use.
	/// </summary>
	public static int TouchOriginX;

	public static int TouchOriginY;

	public static bool IsTracking;

	public static bool HasDragged;

	public GuiPainter Painter = new GuiPainter();

	public GameMain()
	{
		// Reading and rewriting the flag makes the record-store wipe happen only on the first run;
		// later runs find 1 and keep saved data.
		versionFlag = Storage.LoadInt("3.8.1");
		if (versionFlag != 1)
		{
			Platform.main.doClearRMS();
			Storage.SaveInt("3.8.1", 1);
		}
		// Initialize also registers this instance and builds the loader, so the object is ready as
		// soon as the constructor returns.
		Initialize();
	}

	public static void ResetTranslation(GuiPainter painter)
	{
		// Adding the negated current offset brings the accumulated translation back to zero,
		// whatever it was. The clip is then reset to the full scaled screen.
		painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
		painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
	}

	/// <summary>
	/// Record layout is a signed byte count, then for each level a string, a 32-bit int and a
	/// 16-bit int, in that order. Passing null makes it read the bytes saved under "dataLevel"
	/// instead.
	/// </summary>
	public static void LoadLevelData(sbyte[] data)
	{
		AssetReader reader = null;
		try
		{
			reader = ((data != null) ? new AssetReader(data) : new AssetReader(Storage.LoadData("dataLevel")));
			sbyte count = reader.ReadSByte();
			GameUtil.Log("lent ex= " + count.ToString());
			// The three Player arrays are parallel: index i in each describes the same level. A
			// count above 127 cannot be stored in the signed byte.
			Player.LevelNames = new string[(int)count];
			Player.LevelExp = new int[(int)count];
			Player.LevelImageIds = new short[(int)count];
			for (int i = 0; i < (int)count; i++)
			{
				Player.LevelNames[i] = reader.ReadString();
				Player.LevelExp[i] = reader.ReadInt32();
				Player.LevelImageIds[i] = reader.ReadInt16();
				GameUtil.Log("level img= " + Player.LevelImageIds[i].ToString());
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Layout is a 16-bit group count. Each group then has a signed-byte slot count followed by
	/// that many slots, and each slot is a 16-bit Amount, a signed-byte MinLevel and a signed-byte
	/// Tier. A null argument reads the saved "dataPart" bytes.
	/// </summary>
	public static void LoadPartData(sbyte[] data)
	{
		AssetReader reader = null;
		try
		{
			reader = ((data != null) ? new AssetReader(data) : new AssetReader(Storage.LoadData("dataPart")));
			int groupCount = (int)reader.ReadInt16();
			GameMain.PartGroups = new SlotGroup[groupCount];
			GameUtil.Log("sum= " + groupCount.ToString());
			for (int i = 0; i < groupCount; i++)
			{
				int slotCount = (int)reader.ReadSByte();
				GameMain.PartGroups[i] = new SlotGroup(slotCount);
				// The inner loop runs over the Slots array created by SlotGroup, not over
				// slotCount directly, so the number of records read per group follows that array's
				// length.
				for (int j = 0; j < GameMain.PartGroups[i].Slots.Length; j++)
				{
					GameMain.PartGroups[i].Slots[j] = new SlotData();
					GameMain.PartGroups[i].Slots[j].Amount = reader.ReadInt16();
					GameMain.PartGroups[i].Slots[j].MinLevel = reader.ReadSByte();
					GameMain.PartGroups[i].Slots[j].Tier = reader.ReadSByte();
				}
			}
		}
		catch (Exception ex)
		{
			Logger.LogError("readPart :" + ex.StackTrace.ToString());
		}
		finally
		{
			try
			{
				reader.Skip();
			}
			catch (System.IO.IOException ex2)
			{
				Logger.LogError("readPart2 :" + ex2.StackTrace.ToString());
			}
		}
	}

	public void OnStop()
	{
	}

	public static bool IsBlocked()
	{
		return false;
	}

	/// <summary>
	/// Order matters here. Instance must be set before ResizeScreen, and ResizeScreen must run
	/// before the cloud offsets, because those read Screen2.ScreenWidth, which ResizeScreen
	/// assigns.
	/// </summary>
	public void Initialize()
	{
		ScreenHost.Instance.SetGame(this);
		BackgroundRenderer.IsDisabled = (Storage.LoadInt("graphic") == 1);
		Storage.LoadInt("drag");
		Player.EnableDrag = false;
		BattleScene.ShowChat = (Storage.LoadInt("drawchat") != 1);
		GameMain.ScreenWidth = ScreenHost.Instance.GetScaledWidth();
		GameMain.ScreenHeight = ScreenHost.Instance.GetScaledHeight();
		GameMain.HalfWidth = GameMain.ScreenWidth / 2;
		GameMain.HalfHeight = GameMain.ScreenHeight / 2;
		GameMain.IsTouchDevice = true;
		// The three size flags overlap. A width of 240–319 sets both IsMediumScreen and
		// IsSmallScreen, and 320 or more sets IsMediumScreen and IsLargeScreen. Below 240 only
		// IsSmallScreen is set; for example, 176 gives small only.
		if (GameMain.ScreenWidth >= 240)
		{
			GameMain.IsMediumScreen = true;
		}
		if (GameMain.ScreenWidth < 320)
		{
			GameMain.IsSmallScreen = true;
		}
		if (GameMain.ScreenWidth >= 320)
		{
			GameMain.IsLargeScreen = true;
		}
		GameMain.Instance = this;
		this.ResizeScreen(true);
		Screen2.ButtonHeight = 26;
		GameMain.Scene = new ItemCarousel();
		GameMain.Menu = new ActionMenu();
		GameMain.Pages = new SunFlare();
		BulletHole.LoadTextures();
		BulletHole.ResetCache();
		Screen2.LoadImages();
		BattleScene.LoadLineTextures();
		BackgroundRenderer.IsDisabled = (Storage.LoadInt("graphic") == 1);
		this.LoadCommonImages();
		ParticleField.LoadImages();
		BossRoomScreen.LoadIcons();
		ActionMenu.LoadPopupIcons();
		ArtSprite.LoadImages();
		FlagBanner.LoadFrames();
		MovingBlock.LoadImages();
		Player.LoadSprites();
		Effect2.LoadStaticTextures();
		ItemCarousel.LoadIcons();
		TrainingTutorial.LoadGuardIcon();
		Bullet.LoadImages();
		Clock.Initialize();
		IconSet.LoadImages();
		ShootingController.LoadSprite();
		Item.LoadIcon();
		LoginScreen2.LoadRememberIcon();
		MapManager.LoadRockTextures();
		MainMenu.LoadStoneIcon();
		VisualEffect.LoadMarkTexture();
		MainMenu.LoadKillIcons();
		Player.LoadFireFrames();
		GameMain.AgeRatingIcon = GameMain.LoadImage("/gui/12+.png");
		// Cloud x positions are spread around the screen centre. With a width of 480 they come out
		// as 200, 280, 140, 160 and 120, paired by index with CloudHeights.
		BackgroundRenderer.CloudOffsets = new int[]
		{
			Screen2.ScreenWidth / 2 - 40,
			Screen2.ScreenWidth / 2 + 40,
			Screen2.ScreenWidth / 2 - 100,
			Screen2.ScreenWidth / 2 - 80,
			Screen2.ScreenWidth / 2 - 120
		};
		BackgroundRenderer.CloudHeights = new int[]
		{
			130,
			100,
			150,
			140,
			80
		};
		Clock.SoundDisabled = (Storage.LoadInt("dissound") == 1);
	}

	/// <summary>
	/// Loads each image only when its field is still null, so calling it again keeps the textures
	/// already loaded.
	/// </summary>
	private void LoadCommonImages()
	{
		if (BattleScene.ShadeImage == null)
		{
			BattleScene.ShadeImage = GameMain.LoadImage("/gui/black.png");
		}
		if (GameMain.BusyIcons == null)
		{
			GameMain.BusyIcons = new Texture2[5];
			for (int i = 0; i < GameMain.BusyIcons.Length; i++)
			{
				// The loop loads the five frames busy0 to busy4 into BusyIcons in index order.
				GameMain.BusyIcons[i] = GameMain.LoadImage("/gui/busy" + i.ToString() + ".png");
			}
		}
	}

	public static GameMain GetInstance()
	{
		return GameMain.Instance;
	}

	/// <summary>
	/// First tries the scaled resource path. If that throws, it falls back to bytes saved in
	/// storage, keyed by the last path segment with ".png" already removed; for example,
	/// "/gui/busy0.png" looks up "busy0". It returns null when neither source yields an image.
	/// </summary>
	public static Texture2 LoadImageRms(string path)
	{
		path = Platform.res + "/x" + GuiPainter.uiScale.ToString() + path;
		path = GameMain.StripPngExtension(path);
		Texture2 texture = null;
		Texture2 result;
		try
		{
			texture = Texture2.CreateImage(path);
			result = texture;
		}
		catch (Exception ex)
		{
			try
			{
				string[] parts = GameUtil.SplitString(path, "/", 0);
				string fileName = parts[parts.Length - 1];
				GameUtil.Log("rms Path= " + fileName);
				// A null result means nothing is stored under that name, and the method then
				// returns the still-null texture.
				sbyte[] data = Storage.LoadData(fileName);
				if (data != null)
				{
					GameUtil.Log("--data lent= " + data.Length.ToString());
					texture = Texture2.CreateImage(data, 0, data.Length);
					GameUtil.Log(string.Concat(new string[]
					{
						"rms path= ",
						fileName,
						"img w= ",
						texture.GetWidth().ToString(),
						" imgH= ",
						texture.GetHeight().ToString()
					}));
					data = null;
					result = texture;
				}
				else
				{
					result = texture;
				}
			}
			catch (Exception)
			{
				Logger.LogError("-----loadImageRMS: " + ex.StackTrace);
				result = texture;
			}
		}
		return result;
	}

	/// <summary>
	/// Unlike LoadImage, this adds no "/x" scale folder; it uses Platform.res followed by the path.
	/// The fallback goes to UiTextures rather than storage.
	/// </summary>
	public static Texture2 LoadImageFile(string path)
	{
		path = Platform.res + path;
		path = GameMain.StripPngExtension(path);
		Texture2 texture = null;
		Texture2 result;
		try
		{
			texture = Texture2.CreateImage(path);
			result = texture;
		}
		catch (Exception ex)
		{
			try
			{
				GameUtil.Log("path load = " + path);
				result = UiTextures.LoadTextureHandle(path);
			}
			catch (Exception)
			{
				Logger.LogError("loadImage2: " + ex.StackTrace);
				result = texture;
			}
		}
		return result;
	}

	/// <summary>
	/// Builds Platform.res + "/x" + uiScale + path with ".png" removed. For uiScale 2 and
	/// "/gui/black.png" that gives res + "/x2/gui/black". It tries Texture2.CreateImage, then
	/// UiTextures, and returns null only if both throw.
	/// </summary>
	public static Texture2 LoadImage(string path)
	{
		path = Platform.res + "/x" + GuiPainter.uiScale.ToString() + path;
		path = GameMain.StripPngExtension(path);
		Texture2 result;
		try
		{
			Texture2 texture = Texture2.CreateImage(path);
			result = texture;
		}
		catch (Exception)
		{
			try
			{
				result = UiTextures.LoadTextureHandle(path);
			}
			catch (Exception)
			{
				result = null;
			}
		}
		return result;
	}

	public static string StripPngExtension(string path)
	{
		string result = path;
		// Replace removes every occurrence of ".png", not just a trailing one. The Contains check
		// only avoids building a new string when there is nothing to remove.
		if (path.Contains(".png"))
		{
			result = path.Replace(".png", string.Empty);
		}
		return result;
	}

	/// <summary>
	/// Re-reads the scaled size into both GameMain and Screen2 so the two sets of statics agree. It
	/// then builds a fresh loader and splash scene and makes the loader current.
	/// </summary>
	public void ResizeScreen(bool force)
	{
		ScreenHost.Instance.SetGame(this);
		GameMain.ScreenWidth = ScreenHost.Instance.GetScaledWidth();
		GameMain.ScreenHeight = ScreenHost.Instance.GetScaledHeight();
		Screen2.ScreenWidth = GameMain.ScreenWidth;
		Screen2.ScreenHeight = GameMain.ScreenHeight;
		GameMain.HalfHeight = GameMain.ScreenHeight / 2;
		GameMain.HalfWidth = GameMain.ScreenWidth / 2;
		GameMain.Loader = new LoaderScreen();
		GameMain.SplashScreen = new MainScene();
		GameMain.Loader.SwitchToMe();
	}

	/// <summary>
	/// Builds the managers that later screens depend on. It is kept apart from Initialize, so
	/// callers have to run it before using MainMenuView, Hud, SaveManager or BattleScene.Map.
	/// </summary>
	public static void CreateManagers()
	{
		GameMain.Banner = new FlagBanner();
		GameMain.BossRoom = new BossRoomScreen();
		GameMain.CardEntry = new CardEntryDialog();
		GameMain.MainMenuView = new MainMenu2();
		BattleScene.Map = new MapManager();
		GameMain.Hud = new HudLayout();
		GameMain.SaveManager = new SaveController();
	}

	public int GetValue(int value)
	{
		return value;
	}

	/// <summary>
	/// Input goes to at most one owner per frame, in priority order: open carousel, then active
	/// dialog. If neither is present and no toast is showing, it goes to the current screen, and
	/// only while the popup menu is inactive.
	/// </summary>
	public void HandleInput()
	{
		if (GameMain.Scene.IsOpen)
		{
			GameMain.Scene.HandleInput();
		}
		else if (GameMain.ActiveDialog != null)
		{
			GameMain.ActiveDialog.Update();
		}
		else if (!Toast.IsActive)
		{
			// Slots 12 and 13 are filled by codes -21/-6 and -22/-7 in ProcessKey. Both pressed in
			// the same frame sends a reset-state request.
			if (GameMain.KeyPressed[12] && GameMain.KeyPressed[13])
			{
				ServerMessenger.GetInstance().SendResetState();
			}
			if (!GameMain.Menu.isActive)
			{
				GameMain.CurrentScreen.HandleInput();
			}
		}
	}

	/// <summary>
	/// Undoes the keyboard shift that RunFrame applies and hides the platform keyboard. The dialog
	/// helpers call it first so a new dialog is not drawn offset.
	/// </summary>
	public static void ResetInputState()
	{
		GuiPainter.baseYOffset = 0;
		GameMain.KeyboardTicks = 0;
		Platform.HideKeyboard();
	}

	public void MarkDirty()
	{
		this.IsDirty = true;
	}

	/// <summary>
	/// One frame of game logic. All exceptions are caught and logged, so one failing frame does not
	/// stop the loop.
	/// </summary>
	public void RunFrame()
	{
		try
		{
			// A disconnect seen at the start of the frame clears all three connection flags,
			// saves, and skips the rest of this frame's updates.
			if (GameConnection.Disconnected)
			{
				GameConnection.Disconnected = false;
				GameConnection.ConnectFailed = false;
				GameConnection.Connected = false;
				GameBootstrap.GetInstance().Save();
			}
			else
			{
				GameUtil.Reset();
				GemAutoInserter.UpdateAutoInsert();
				BulkPurchase.SendNextBatch();
				if (GameMain.GameScreenView != null)
				{
					GameMain.GameScreenView.UpdateLoading();
				}
				if (UnityEngine.TouchScreenKeyboard.visible)
				{
					GameMain.KeyboardTicks++;
					// The shift waits for the keyboard to stay visible for more than 10 frames, or
					// more than 5 on Windows Phone. On other platforms the offset of 94 is first
					// applied on the 11th visible frame.
					if (GameMain.KeyboardTicks > ((!Platform.isWindowsPhone) ? 10 : 5))
					{
						GuiPainter.baseYOffset = 94;
					}
				}
				else
				{
					// As soon as the keyboard is hidden, the active keyboard reference, the offset
					// and the counter are all reset together.
					KeyboardHelper.ActiveKeyboard = null;
					GuiPainter.baseYOffset = 0;
					GameMain.KeyboardTicks = 0;
				}
				SpriteCache.UpdateCache();
				GameMain.FrameCount++;
				// Wrapping to 0 above 100,000,000 keeps the counter from overflowing. Code
				// comparing FrameCount with a stored frame, such as DialogStartFrame, can see a
				// jump back across the wrap.
				if (GameMain.FrameCount > 100000000)
				{
					GameMain.FrameCount = 0;
				}
				if (GameMain.Cooldown > 0)
				{
					GameMain.Cooldown--;
				}
				if (!GameMain.Pages.isDone)
				{
					GameMain.Pages.Tick();
				}
				// Every layer gets OnSpawn each frame, whichever screen or dialog is on top.
				for (int i = 0; i < GameMain.Layers.GetCount(); i++)
				{
					((Entity)GameMain.Layers.GetAt(i)).OnSpawn();
				}
				// Update priority is active dialog, then open carousel, then popup menu; only the
				// first of these that applies is updated here.
				if (GameMain.ActiveDialog != null)
				{
					// A blocking dialog drops its blocking flag once the login screen has asked to
					// exit.
					if (GameMain.IsBlockingDialog && LoginScreen2.exitRequested)
					{
						GameMain.IsBlockingDialog = false;
					}
					GameMain.ActiveDialog.Update();
				}
				else if (GameMain.Scene.IsOpen)
				{
					GameMain.Scene.Update();
				}
				else if (GameMain.Menu.isActive)
				{
					GameMain.Menu.UpdateMenu();
					// When a submenu exists, keyboard focus picks which list gets the plain Update
					// call. Touch inside the submenu's rectangle then also updates the submenu.
					if (GameMain.SubMenu != null)
					{
						if (GameMain.IsSubMenuFocused)
						{
							GameMain.SubMenu.Update();
						}
						else
						{
							GameMain.Menu.Update();
						}
						if (GameMain.SubMenu.isActive)
						{
							GameMain.SubMenu.UpdateMenu();
							if (GameMain.IsTouchInArea(GameMain.SubMenu.OffsetX, GameMain.SubMenu.OffsetY, GameMain.SubMenu.PanelWidth, GameMain.SubMenu.ListBottom))
							{
								GameMain.SubMenu.Update();
							}
							else if (GameMain.IsTouchInArea(GameMain.Menu.OffsetX + GameMain.Menu.PanelWidth, GameMain.Menu.OffsetY, GameMain.ScreenWidth - GameMain.Menu.PanelWidth * 2, GameMain.Menu.ListBottom) && GameMain.IsPointerReleased)
							{
								GameMain.Menu.Update();
								GameMain.SubMenu.Update();
								// The menu closes, or cancels editing, only when the original
								// touch-down x lay strictly between the main menu's right edge and
								// the submenu's left edge. That gap acts as an outside tap.
								if (GameMain.TouchDownX > GameMain.Menu.OffsetX + GameMain.Menu.PanelWidth && GameMain.TouchDownX < GameMain.SubMenu.OffsetX)
								{
									if (GameMain.Menu.IsEditing)
									{
										GameMain.Menu.Cancel();
									}
									else
									{
										GameMain.Menu.CloseMenu();
									}
								}
							}
						}
					}
					else
					{
						GameMain.Menu.Update();
						// With no submenu, a release anywhere right of the menu panel counts as
						// tapping outside. It cancels editing or closes the menu, but not while a
						// toast is showing.
						if (GameMain.IsTouchInArea(GameMain.Menu.OffsetX + GameMain.Menu.PanelWidth, GameMain.Menu.OffsetY, GameMain.ScreenWidth - GameMain.Menu.PanelWidth, GameMain.Menu.ListBottom) && GameMain.IsPointerReleased && !Toast.IsActive)
						{
							if (GameMain.Menu.IsEditing)
							{
								GameMain.Menu.Cancel();
							}
							else
							{
								GameMain.Menu.CloseMenu();
							}
						}
					}
				}
				if (GameMain.CurrentScreen != null && ChatPopup.Current != null)
				{
					ChatPopup.Current.Update();
					// The chat popup keeps updating under an open carousel, but it only takes
					// input when the carousel is closed.
					if (!GameMain.Scene.IsOpen)
					{
						ChatPopup.Current.HandleInput();
					}
				}
				Toast.Tick();
				this.HandleInput();
				// The current screen updates every frame after input has been dispatched. The
				// release flag is cleared right after, so screens see a key release for only one
				// frame.
				GameMain.CurrentScreen.Update();
				GameMain.IsKeyReleased = false;
				if (GameMain.IsCountingDown)
				{
					GameMain.CountdownTicks++;
					if (GameMain.CountdownTicks == GameMain.CountdownLimit)
					{
						GameMain.CountdownTicks = 0;
						GameMain.IsCountingDown = false;
						Clock.Stop();
					}
				}
				// Connection events raised during the frame are handled at its end. Connected
				// leads to Close, a failed connect to Reset and a disconnect to Save, and each
				// flag is cleared after its handler.
				if (GameConnection.Connected)
				{
					GameBootstrap.GetInstance().Close();
					GameConnection.Connected = false;
				}
				if (GameConnection.ConnectFailed)
				{
					GameBootstrap.GetInstance().Reset();
					GameConnection.ConnectFailed = false;
				}
				if (GameConnection.Disconnected)
				{
					GameBootstrap.GetInstance().Save();
					GameConnection.Disconnected = false;
				}
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError(ex);
		}
	}

	/// <summary>
	/// Renders only the first FlagBanner found in Layers and stops there. Render calls it while the
	/// popup menu is open so the banner is drawn over the menu.
	/// </summary>
	public static void NotifyHeaderLayers(GuiPainter painter)
	{
		for (int i = 0; i < GameMain.Layers.GetCount(); i++)
		{
			if (GameMain.Layers.GetAt(i) is FlagBanner)
			{
				((Entity)GameMain.Layers.GetAt(i)).Render(painter);
				break;
			}
		}
	}

	/// <summary>
	/// Draws back to front: screen, popup menu and submenu with the banner, chat popup, toast, then
	/// either the dialog or the carousel. After that come the age-rating overlay, the layers and
	/// the notification toasts.
	/// </summary>
	public void Render(GuiPainter painter)
	{
		this.Painter = painter;
		try
		{
			// An exception while drawing the screen is swallowed, so the overlays are still drawn
			// on that frame.
			GameMain.CurrentScreen.Draw(this.Painter);
		}
		catch (Exception)
		{
		}
		if (GameMain.Menu.isActive)
		{
			GameMain.Menu.Draw(this.Painter);
			if (GameMain.SubMenu != null && GameMain.SubMenu.isActive)
			{
				GameMain.SubMenu.Draw(this.Painter);
			}
			GameMain.NotifyHeaderLayers(this.Painter);
		}
		if (ChatPopup.Current != null)
		{
			ChatPopup.Current.Draw(this.Painter);
		}
		Toast.Draw(this.Painter);
		if (GameMain.ActiveDialog != null)
		{
			GameMain.ActiveDialog.Draw(this.Painter);
		}
		else if (GameMain.Scene.IsOpen)
		{
			GameMain.Scene.Draw(this.Painter);
		}
		// Widening the clip undoes any clip left by the layers above, so the age-rating icon and
		// the later layers are not cut off.
		this.Painter.SetClip(0, 0, 1000, 1000);
		if (GameMain.CurrentScreen == GameMain.MainMenuView)
		{
			if (GameMain.ShowAgeRating)
			{
				this.Painter.DrawIconAt(GameMain.AgeRatingIcon, 5, 7, 0, false);
			}
		}
		else if (GameMain.CurrentScreen == GameMain.SplashScreen && GameMain.ShowAgeRating && (GameMain.Menu == null || (GameMain.Menu != null && !GameMain.Menu.isActive)))
		{
			this.Painter.DrawIconAt(GameMain.AgeRatingIcon, 2, GameMain.ScreenHeight - 70, 0, false);
			TextStyle.Default.DrawString(this.Painter, "Dành cho người chơi trên 12 tuổi.", 23, GameMain.ScreenHeight - 70, 0);
			TextStyle.Default.DrawString(this.Painter, "Chơi quá 180 phút mỗi ngày ", 23, GameMain.ScreenHeight - 60, 0);
			TextStyle.Default.DrawString(this.Painter, "sẽ hại sức khỏe.", 23, GameMain.ScreenHeight - 50, 0);
		}
		// Layers other than FlagBanner are drawn here, except on the battle and splash scenes. The
		// banner is left out because NotifyHeaderLayers draws it while the menu is open.
		if (GameMain.CurrentScreen != GameMain.GameScreenView && GameMain.CurrentScreen != GameMain.SplashScreen)
		{
			for (int i = 0; i < GameMain.Layers.GetCount(); i++)
			{
				if (((Entity)GameMain.Layers.GetAt(i)).GetType() != typeof(FlagBanner))
				{
					((Entity)GameMain.Layers.GetAt(i)).Render(this.Painter);
				}
			}
		}
		GameUtil.DrawEmpty(this.Painter);
		NotificationBanner.DrawToasts();
	}

	/// <summary>
	/// Records the time for IsLongPress. LastKeyCode is kept only for the digit codes, the range
	/// 65–122 and the few extra codes listed; other keys leave it unchanged.
	/// </summary>
	public void OnKeyDown(int keyCode)
	{
		GameMain.IsKeyReleased = false;
		GameMain.lastKeyTime = Clock.CurrentTimeMillis();
		if ((keyCode >= 48 && keyCode <= 57) || (keyCode >= 65 && keyCode <= 122) || keyCode == 10 || keyCode == 8 || keyCode == 13 || keyCode == 31 || keyCode == 32)
		{
			GameMain.LastKeyCode = keyCode;
		}
		this.ProcessKey(keyCode);
	}

	/// <summary>
	/// An active dialog takes the key alone and clears LastKeyCode. Otherwise the current screen
	/// sees the raw code first, and the code is then mapped to one of the 14 slots in KeyHeld and
	/// KeyPressed.
	/// </summary>
	public void ProcessKey(int keyCode)
	{
		GameUtil.Log("key code = " + keyCode.ToString());
		if (GameMain.ActiveDialog != null)
		{
			GameMain.ActiveDialog.HandleKeyCode(keyCode);
			GameMain.LastKeyCode = 0;
			return;
		}
		GameMain.CurrentScreen.OnKeyDown(keyCode);
		switch (keyCode)
		{
		case -21:
		case -6:
			GameMain.KeyHeld[12] = true;
			GameMain.KeyPressed[12] = true;
			return;
		case -22:
		case -7:
			GameMain.KeyHeld[13] = true;
			GameMain.KeyPressed[13] = true;
			return;
		case -5:
		// Code 10 shares slot 5 with -5. Digit 53 also maps to slot 5, but only inside the battle
		// scene.
		case 10:
			GameMain.KeyHeld[5] = true;
			GameMain.KeyPressed[5] = true;
			return;
		case -38:
		case -1:
			GameMain.KeyHeld[2] = true;
			GameMain.KeyPressed[2] = true;
			return;
		case -39:
		case -2:
			GameMain.KeyHeld[8] = true;
			GameMain.KeyPressed[8] = true;
			return;
		case -3:
			GameMain.KeyHeld[4] = true;
			GameMain.KeyPressed[4] = true;
			return;
		case -4:
			GameMain.KeyHeld[6] = true;
			GameMain.KeyPressed[6] = true;
			return;
		case 35:
			GameMain.KeyHeld[11] = true;
			GameMain.KeyPressed[11] = true;
			return;
		case 42:
			GameMain.KeyHeld[10] = true;
			GameMain.KeyPressed[10] = true;
			return;
		case 48:
			GameMain.KeyHeld[0] = true;
			GameMain.KeyPressed[0] = true;
			return;
		// Digits 49–54 and 56 set their slots only on the battle scene with AllowNumberKeys on.
		// Digits 48, 55 and 57 always set theirs.
		case 49:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[1] = true;
			GameMain.KeyPressed[1] = true;
			return;
		case 50:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[2] = true;
			GameMain.KeyPressed[2] = true;
			return;
		case 51:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[3] = true;
			GameMain.KeyPressed[3] = true;
			return;
		case 52:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[4] = true;
			GameMain.KeyPressed[4] = true;
			return;
		case 53:
			if (GameMain.CurrentScreen == BattleScene.Instance && GameMain.AllowNumberKeys)
			{
				GameMain.KeyHeld[5] = true;
				GameMain.KeyPressed[5] = true;
			}
			return;
		case 54:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[6] = true;
			GameMain.KeyPressed[6] = true;
			return;
		case 55:
			GameMain.KeyHeld[7] = true;
			GameMain.KeyPressed[7] = true;
			return;
		case 56:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[8] = true;
			GameMain.KeyPressed[8] = true;
			return;
		case 57:
			GameMain.KeyHeld[9] = true;
			GameMain.KeyPressed[9] = true;
			return;
		default:
			return;
		}
	}

	public void OnKeyUp(int keyCode)
	{
		GameMain.IsKeyReleased = true;
		GameMain.LastKeyCode = 0;
		this.ProcessKeyRelease(keyCode);
	}

	/// <summary>
	/// Mirror of ProcessKey. It clears KeyHeld and sets KeyReleased for the same slots, with the
	/// same battle-scene rule for the gated digits.
	/// </summary>
	public void ProcessKeyRelease(int keyCode)
	{
		switch (keyCode)
		{
		case -21:
		case -6:
			GameMain.KeyHeld[12] = false;
			GameMain.KeyReleased[12] = true;
			return;
		case -22:
		case -7:
			GameMain.KeyHeld[13] = false;
			GameMain.KeyReleased[13] = true;
			return;
		case -5:
		case 10:
			GameMain.KeyHeld[5] = false;
			GameMain.KeyReleased[5] = true;
			return;
		// The direction codes here only clear KeyHeld; unlike the other keys they never set a
		// KeyReleased entry.
		case -38:
		case -1:
			GameMain.KeyHeld[2] = false;
			return;
		case -39:
		case -2:
			GameMain.KeyHeld[8] = false;
			return;
		case -3:
			GameMain.KeyHeld[4] = false;
			return;
		case -4:
			GameMain.KeyHeld[6] = false;
			return;
		case 35:
			GameMain.KeyHeld[11] = false;
			GameMain.KeyReleased[11] = true;
			return;
		case 42:
			GameMain.KeyHeld[10] = false;
			GameMain.KeyReleased[10] = true;
			return;
		case 48:
			GameMain.KeyHeld[0] = false;
			GameMain.KeyReleased[0] = true;
			return;
		case 49:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[1] = false;
			GameMain.KeyReleased[1] = true;
			return;
		case 50:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[2] = false;
			GameMain.KeyReleased[2] = true;
			return;
		case 51:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[3] = false;
			GameMain.KeyReleased[3] = true;
			return;
		case 52:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[4] = false;
			GameMain.KeyReleased[4] = true;
			return;
		case 53:
			if (GameMain.CurrentScreen == BattleScene.Instance && GameMain.AllowNumberKeys)
			{
				GameMain.KeyHeld[5] = false;
				GameMain.KeyReleased[5] = true;
			}
			return;
		case 54:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[6] = false;
			GameMain.KeyReleased[6] = true;
			return;
		case 55:
			GameMain.KeyHeld[7] = false;
			GameMain.KeyReleased[7] = true;
			return;
		case 56:
			if (GameMain.CurrentScreen != BattleScene.Instance || !GameMain.AllowNumberKeys)
			{
				return;
			}
			GameMain.KeyHeld[8] = false;
			GameMain.KeyReleased[8] = true;
			return;
		case 57:
			GameMain.KeyHeld[9] = false;
			GameMain.KeyReleased[9] = true;
			return;
		default:
			return;
		}
	}

	public static void SaveBytes(string key, sbyte[] data)
	{
		Storage.SaveData(key, data);
	}

	public static sbyte[] LoadBytes(string key)
	{
		return Storage.LoadData(key);
	}

	public static void SaveByte(string key, sbyte value)
	{
		GameUtil.SaveInt(key, value);
	}

	public static int ReadInt(string key)
	{
		return Storage.LoadInt(key);
	}

	/// <summary>
	/// Makes a square image whose side equals the source width, taken from the source at vertical
	/// position frame × width. For a 32-wide strip and frame 2 it fills a 1,024-pixel buffer
	/// starting at y 64.
	/// </summary>
	public static Texture2 RotateImage(Texture2 image, int frame)
	{
		int size = image.GetWidth();
		int[] pixels = new int[size * size];
		image.GetRGB(ref pixels, 0, size, 0, frame * size, size, size);
		return Texture2.CreateRGBImage(pixels, size, size, true);
	}

	/// <summary>
	/// Bounds are inclusive on every side, so x 10 with width 20 accepts TouchX from 10 to 30. It
	/// returns false unless the pointer is down or still counts as a stationary press.
	/// </summary>
	public static bool IsTouchInArea(int x, int y, int width, int height)
	{
		if (!GameMain.IsPointerDown && !GameMain.IsPointerStill)
		{
			return false;
		}
		return GameMain.TouchX >= x && GameMain.TouchX <= x + width && GameMain.TouchY >= y && GameMain.TouchY <= y + height;
	}

	/// <summary>
	/// Same test as IsTouchInArea but against the touch-down point, so it keeps answering for where
	/// the press started even after the finger moves.
	/// </summary>
	public static bool IsTouchDownInArea(int x, int y, int width, int height)
	{
		if (!GameMain.IsPointerDown && !GameMain.IsPointerStill)
		{
			return false;
		}
		return GameMain.TouchDownX >= x && GameMain.TouchDownX <= x + width && GameMain.TouchDownY >= y && GameMain.TouchDownY <= y + height;
	}

	public void SetPointer(int x, int y)
	{
		GameMain.PointerX = x;
		GameMain.PointerY = y;
	}

	/// <summary>
	/// Flags a drag once the finger has moved more than 6 pixels from the origin on either axis.
	/// The flag stays set until the next touch-down.
	/// </summary>
	private static void TrackDrag(int x, int y)
	{
		if (GameMain.IsTracking && (Math.Abs(x - GameMain.TouchOriginX) > 6 || Math.Abs(y - GameMain.TouchOriginY) > 6))
		{
			GameMain.HasDragged = true;
		}
	}

	public void OnTouchMove(int x, int y)
	{
		GameMain.TrackDrag(x, y);
		// Moving 10 pixels or more from the touch-down point on either axis ends the
		// stationary-press state, except while the popup menu is open.
		if (!GameMain.Menu.isActive && (GameUtil.Abs(x - GameMain.TouchDownX) >= 10 || GameUtil.Abs(y - GameMain.TouchDownY) >= 10))
		{
			GameMain.IsPointerStill = false;
		}
		GameMain.TouchX = x;
		GameMain.TouchY = y;
		// TouchHistory is a four-entry ring. The index advances before the write and wraps after
		// 3, so the first move after start fills entry 1.
		GameMain.TouchHistoryIndex++;
		if (GameMain.TouchHistoryIndex > 3)
		{
			GameMain.TouchHistoryIndex = 0;
		}
		GameMain.TouchHistory[GameMain.TouchHistoryIndex] = new Hitbox(x, y);
	}

	/// <summary>
	/// True once 800 ms or more have passed since the last OnKeyDown.
	/// </summary>
	public static bool IsLongPress()
	{
		return Clock.CurrentTimeMillis() - GameMain.lastKeyTime >= 800L;
	}

	/// <summary>
	/// Starts a new gesture. Origin, press point, down point and current point are all set to the
	/// same coordinates, and the drag and release flags are cleared.
	/// </summary>
	public void OnTouchDown(int x, int y)
	{
		GameMain.TouchOriginX = x;
		GameMain.TouchOriginY = y;
		GameMain.IsTracking = true;
		GameMain.HasDragged = false;
		GameMain.IsPointerReleased = false;
		GameMain.IsTouched = true;
		GameMain.IsPointerDown = true;
		GameMain.IsPointerStill = true;
		GameMain.PressX = x;
		GameMain.PressY = y;
		GameMain.TouchDownX = x;
		GameMain.TouchDownY = y;
		GameMain.TouchX = x;
		GameMain.TouchY = y;
	}

	/// <summary>
	/// Ends the press rather than continuing it: the pointer is marked released and not down, the
	/// hovered button is cleared, and the final position is stored.
	/// </summary>
	public void OnTouchDrag(int x, int y)
	{
		GameMain.TrackDrag(x, y);
		GameMain.IsPointerDown = false;
		GameMain.IsPointerReleased = true;
		Screen2.HoveredButton = -1;
		GameMain.TouchX = x;
		GameMain.TouchY = y;
	}

	/// <summary>
	/// Passes while the pointer is down or just released, so screens can hit-test the point where a
	/// tap ended. Bounds are inclusive.
	/// </summary>
	public static bool IsTouchReleasedInArea(int x, int y, int width, int height)
	{
		if (!GameMain.IsPointerDown && !GameMain.IsPointerReleased)
		{
			return false;
		}
		return GameMain.TouchX >= x && GameMain.TouchX <= x + width && GameMain.TouchY >= y && GameMain.TouchY <= y + height;
	}

	/// <summary>
	/// Uses the hover position from SetPointer, with no press-state check.
	/// </summary>
	public static bool IsPointerInArea(int x, int y, int width, int height)
	{
		return GameMain.PointerX >= x && GameMain.PointerX <= x + width && GameMain.PointerY >= y && GameMain.PointerY <= y + height;
	}

	/// <summary>
	/// Shows a single OK button wired to action 1000, which perform answers by closing the dialog.
	/// A "please wait" text with no menu open is shown again as the waiting dialog, replacing the
	/// OK box.
	/// </summary>
	public static void ShowMessage(string message)
	{
		GameMain.ResetInputState();
		ChatPopup.Current = null;
		MenuButton okButton = new MenuButton("OK", GameMain.Instance, 1000, null);
		GameMain.MessageBox.Setup(message, null, okButton, null);
		GameMain.ActiveDialog = GameMain.MessageBox;
		Haptics.Play(Haptics.MessagePattern, 10f);
		if (message.Equals(Strings.PleaseWait()) && !GameMain.Menu.isActive)
		{
			GameMain.ShowDialog(message);
			return;
		}
	}

	/// <summary>
	/// This overload relabels the caller's button as "OK" but keeps its action. A "please wait"
	/// message becomes the waiting dialog before any button is set up.
	/// </summary>
	public static void ShowMessage(string message, MenuButton button)
	{
		ChatPopup.Current = null;
		if (message.Equals(Strings.PleaseWait()) && !GameMain.Menu.isActive)
		{
			GameMain.ShowDialog(message);
			return;
		}
		button.Label = "OK";
		GameMain.MessageBox.Setup(message, null, button, null);
		GameMain.ActiveDialog = GameMain.MessageBox;
		Haptics.Play(Haptics.MessagePattern, 10f);
	}

	public static void ShowMessageWithButton(string message, MenuButton button)
	{
		ChatPopup.Current = null;
		if (message.Equals(Strings.PleaseWait()) && !GameMain.Menu.isActive)
		{
			GameMain.ShowDialog(message);
			return;
		}
		GameMain.MessageBox.Setup(message, null, button, null);
		GameMain.ActiveDialog = GameMain.MessageBox;
		Haptics.Play(Haptics.MessagePattern, 10f);
	}

	/// <summary>
	/// TopUpType 0 selects gold and any other value diamond. The carousel lists guide, enter card
	/// and close, wired to actions 9001, 9002 and 9004.
	/// </summary>
	public static void ShowTopUpMenu(sbyte type)
	{
		GameMain.GuidePage = 0;
		GameMain.TopUpType = type;
		ChatPopup.Open("Nạp " + ((GameMain.TopUpType != 0) ? "kim cương" : "vàng") + " từ thẻ cào", 100000, 35, 1);
		ObjectList list = new ObjectList("menu");
		list.Add(new MenuButton("Hướng dẫn", GameMain.Instance, 9001, null));
		list.Add(new MenuButton("Nạp thẻ", GameMain.Instance, 9002, null));
		list.Add(new MenuButton(Strings.Close(), GameMain.Instance, 9004, null));
		GameMain.Scene.Initialize(list, 0);
		if (Toast.IsActive)
		{
			Toast.Clear();
		}
		if (GameMain.Menu.IsEditing)
		{
			GameMain.Menu.Cancel();
		}
	}

	/// <summary>
	/// The middle button has an empty label but carries the same action and data as Yes. An open
	/// carousel is closed so the dialog takes input.
	/// </summary>
	public static void ShowConfirm(string message, int yesAction, object yesData, int noAction, object noData)
	{
		GameMain.ResetInputState();
		ChatPopup.Current = null;
		GameMain.MessageBox.Setup(message, new MenuButton(Strings.Yes(), GameMain.Instance, yesAction, yesData), new MenuButton(string.Empty, GameMain.Instance, yesAction, yesData), new MenuButton(Strings.No(), GameMain.Instance, noAction, noData));
		GameMain.ActiveDialog = GameMain.MessageBox;
		if (GameMain.Scene.IsOpen)
		{
			GameMain.Scene.IsOpen = false;
		}
		Haptics.Play(Haptics.MessagePattern, 10f);
	}

	public static void ShowConfirm(string message, MenuButton leftButton, MenuButton rightButton)
	{
		GameMain.ResetInputState();
		ChatPopup.Current = null;
		GameMain.MessageBox.Setup(message, leftButton, null, rightButton);
		GameMain.ActiveDialog = GameMain.MessageBox;
		if (GameMain.Scene.IsOpen)
		{
			GameMain.Scene.IsOpen = false;
		}
		Haptics.Play(Haptics.MessagePattern, 10f);
	}

	public static void ShowStatus(string message)
	{
		GameMain.ResetInputState();
		ChatPopup.Current = null;
		GameMain.ShowDialog(message);
	}

	/// <summary>
	/// Shifts the value that RandomGen returns for the span max − min up by min.
	/// </summary>
	public static int RandomBetween(int min, int max)
	{
		return min + GameMain.RandomGen.NextInt(max - min);
	}

	/// <summary>
	/// Records the frame it opened on and marks the box as waiting, with no buttons. It stays up
	/// until something clears ActiveDialog.
	/// </summary>
	public static void ShowDialog(string message)
	{
		ChatPopup.Current = null;
		GameMain.DialogStartFrame = GameMain.FrameCount;
		GameMain.MessageBox.Setup(message, null, null, null);
		GameMain.MessageBox.IsWaiting = true;
		GameMain.ActiveDialog = GameMain.MessageBox;
	}

	/// <summary>
	/// The blocking flag set here is cleared by RunFrame when the login screen requests an exit.
	/// </summary>
	public static void ShowBlockingDialog(string message)
	{
		ChatPopup.Current = null;
		GameMain.ShowDialog(message);
		GameMain.IsBlockingDialog = true;
	}

	public static void ClearDialog()
	{
		GameMain.ActiveDialog = null;
	}

	public void StopGame()
	{
		GameMain.IsRunning = false;
		if (GameMain.GameScreenView != null)
		{
			ServerMessenger.GetInstance().SendLeaveBoard();
		}
	}

	public static void ResetTouchState()
	{
		GameMain.IsPointerStill = false;
		GameMain.IsPointerDown = false;
		GameMain.IsTouched = false;
		GameMain.IsPointerReleased = false;
		if (GameMain.SplashScreen != null)
		{
			GameMain.SplashScreen.LongPressStartTime = 0L;
		}
	}

	/// <summary>
	/// Clears only the one-frame pressed flags and the release flag; KeyHeld and KeyReleased are
	/// left as they are.
	/// </summary>
	public static void ClearKeyState()
	{
		for (int i = 0; i < GameMain.KeyPressed.Length; i++)
		{
			GameMain.KeyPressed[i] = false;
		}
		GameMain.IsPointerReleased = false;
	}

	public static void ClearKeyHold()
	{
		for (int i = 0; i < GameMain.KeyHeld.Length; i++)
		{
			GameMain.KeyHeld[i] = false;
		}
	}

	/// <summary>
	/// Every id is checked in turn, with no else, so only distinct ids react. Ids 1000, 1001 and
	/// 8882 each just close the dialog.
	/// </summary>
	public void perform(int actionId, object data)
	{
		if (actionId == 1000)
		{
			GameMain.ActiveDialog = null;
		}
		if (actionId == 1001)
		{
			GameMain.ActiveDialog = null;
		}
		if (actionId == 8882)
		{
			GameMain.ClearDialog();
		}
		if (actionId == 8885)
		{
			GameBootstrap2.Instance.QuitGame();
		}
		// On the battle view this reloads the scene and closes the dialog; on other screens it
		// cancels vibration and resets Platform.numberQuit.
		if (actionId == 101023)
		{
			if (GameMain.CurrentScreen == GameMain.GameScreenView)
			{
				GameMain.GameScreenView.ReloadScene();
				GameMain.ClearDialog();
			}
			else
			{
				Haptics.Cancel(0);
				Platform.numberQuit = 0;
			}
		}
		// Each press shows the next guide page and advances GuidePage. With three pages, pages 0
		// and 1 get a Next button that repeats 9001, and page 2 gets Finish, wired to 1000. Once
		// every page has been shown, nothing more is displayed.
		if (actionId == 9001)
		{
			string[] guide = (GameMain.TopUpType != 0) ? GameMain.DiamondGuide : GameMain.GoldGuide;
			if (guide != null)
			{
				if (GameMain.GuidePage < guide.Length)
				{
					GameMain.ShowMessageWithButton(guide[GameMain.GuidePage], new MenuButton((GameMain.GuidePage != guide.Length - 1) ? Strings.Next() : Strings.Finish(), this, (GameMain.GuidePage != guide.Length - 1) ? 9001 : 1000, null));
					GameMain.GuidePage++;
				}
				ChatPopup.Current = null;
			}
		}
		if (actionId == 9002)
		{
			GameMain.CardEntry = new CardEntryDialog();
			GameMain.CardEntry.SetupCardEntry((GameMain.TopUpType != 0) ? GameMain.DiamondCardHint : GameMain.GoldCardHint, new MenuButton("Nạp " + ((GameMain.TopUpType != 0) ? "kim cương" : "vàng"), this, 9003, null), new MenuButton(Strings.Close(), this, 1000, null));
			GameMain.CardEntry.SwitchToMe();
			ChatPopup.Current = null;
		}
		// Focus goes to the first empty field, checking PrimaryField first. Only when both have
		// text does it close the dialog and send them, with SecondaryField's text passed before
		// PrimaryField's.
		if (actionId == 9003)
		{
			if (GameMain.CardEntry.PrimaryField.GetText().Equals(string.Empty))
			{
				GameMain.CardEntry.PrimaryField.IsFocused = true;
				GameMain.CardEntry.SecondaryField.IsFocused = false;
			}
			else if (GameMain.CardEntry.SecondaryField.GetText().Equals(string.Empty))
			{
				GameMain.CardEntry.SecondaryField.IsFocused = true;
				GameMain.CardEntry.PrimaryField.IsFocused = false;
			}
			else
			{
				GameMain.ActiveDialog = null;
				ServerMessenger.GetInstance().SendTopUp(GameMain.CardEntry.SecondaryField.GetText(), GameMain.CardEntry.PrimaryField.GetText(), GameMain.TopUpType);
			}
			ChatPopup.Current = null;
		}
		if (actionId == 9004)
		{
			ChatPopup.Current = null;
		}
		// With two or more options, options[1] onward become a submenu whose buttons all carry the
		// first pick's index. A single option sends the trade at once with 0 as the third value.
		// Nothing happens when the selected object has no target NPC.
		if (actionId == 88820)
		{
			string[] options = (string[])data;
			if (PlayerManager.GetSelectedObject().TargetNpc == null)
			{
				return;
			}
			int selected = GameMain.Scene.SelectedIndex;
			if (options.Length > 1)
			{
				ObjectList list = new ObjectList("vSub");
				for (int i = 0; i < options.Length - 1; i++)
				{
					list.Add(new MenuButton(options[i + 1], GameMain.Instance, 88821, selected));
				}
				GameMain.Scene.Initialize(list, 3);
				return;
			}
			ChatPopup.Open(string.Empty, 100000, 35, 1);
			ServerMessenger.GetInstance().SendTradeThreeValues(PlayerManager.GetSelectedObject().TargetNpc.Style, selected, 0);
		}
		if (actionId == 88821)
		{
			// Sends the index carried by the button together with the carousel's current
			// SelectedIndex.
			int index = (int)data;
			ChatPopup.Open(string.Empty, 100000, 35, 1);
			ServerMessenger.GetInstance().SendTradeThreeValues(PlayerManager.GetSelectedObject().TargetNpc.Style, index, GameMain.Scene.SelectedIndex);
		}
	}

	/// <summary>
	/// Turns GUI coordinates into scaled screen units by adding the painter's offset and
	/// multiplying by uiScale. The spinner's size is scaled the same way.
	/// </summary>
	public static void DrawCursor(int x, int y, GuiPainter painter)
	{
		LoadingScreen.DrawSpinner(new Vector2((float)(x + painter.GetOffsetX()) * GuiPainter.uiScale, (float)(y + painter.GetOffsetY()) * GuiPainter.uiScale), 34f * GuiPainter.uiScale);
	}

	/// <summary>
	/// Uses the zoomed view rectangle when map scaling is active, otherwise the camera view. In
	/// both cases the bottom edge is extended by 30 pixels.
	/// </summary>
	public static bool IsPointOnButton(int x, int y)
	{
		if (MapZoom.IsScalingActive)
		{
			Rect rect = MapZoom.ScaledViewRect;
			return (float)x >= rect.xMin && (float)x <= rect.xMax && (float)y >= rect.yMin && (float)y <= rect.yMax + 30f;
		}
		return x >= CursorController.ViewX && x <= CursorController.ViewX + BackgroundRenderer.ScreenWidth && y >= CursorController.ViewY && y <= CursorController.ViewY + BackgroundRenderer.ScreenHeight + 30;
	}

	/// <summary>
	/// Yes maps to 8885, which quits the game, and No to 8882, which only closes the prompt.
	/// </summary>
	public static void ShowExitPrompt()
	{
		GameMain.ShowConfirm(Strings.ExitConfirm(), new MenuButton(Strings.Yes(), GameMain.Instance, 8885, null), new MenuButton(Strings.No(), GameMain.Instance, 8882, null));
	}

	public static bool DebugMode = false;

	public static bool IsTouchDevice = false;

	public static int TouchHistoryIndex = 0;

	public static Hitbox[] TouchHistory = new Hitbox[4];

	public static bool IsRunning = true;

	public static bool StateFlag5 = false;

	/// <summary>
	/// One dialog instance shared by every Show helper; each call sets it up again and makes it the
	/// active dialog.
	/// </summary>
	public static MessageDialog MessageBox = new MessageDialog();

	/// <summary>
	/// Entities here get OnSpawn every frame and are drawn by Render, with FlagBanner handled
	/// separately from the rest.
	/// </summary>
	public static ObjectList Layers = new ObjectList();

	/// <summary>
	/// Indexed by the slot numbers used in ProcessKey. KeyPressed is cleared by ClearKeyState and
	/// KeyHeld by ClearKeyHold; KeyReleased is cleared by neither.
	/// </summary>
	public static bool[] KeyPressed = new bool[14];

	public static bool[] KeyReleased = new bool[14];

	public static bool[] KeyHeld = new bool[14];

	public static bool IsTouched = false;

	public static bool StateFlag8 = true;

	private static long lastKeyTime = 0L;

	public static bool AllowNumberKeys = true;

	public static RandomSource RandomGen = new RandomSource();

	public static bool LoggingOut;
}
