/// <summary>
/// Runs one battle screen from map loading to the result panel. StartBattle builds the per-match
/// objects and opens a timed map window. UpdateLoading then polls map and gun-image readiness until
/// the window reports the map loaded, and OnMapLoaded resets every player and starts the intro
/// marker animation. After that, Update advances the intro, the reveal queue, water, banner, bombs,
/// effects and the result panel each frame. HandleInput routes keys and touches to aiming, menus,
/// chat, item choice and the weapon list, while Draw paints the background, a zoom-scaled world and
/// a screen-space HUD. FinishMatch sets ResultText, which switches all three into result mode. Menu
/// buttons call back into perform with numeric status codes, and much state is static, shared by
/// every instance; the constructor stores the latest instance in Instance.
/// </summary>
public class BattleScene : Screen2, IActionHandler {
	public const string GuiPath = "/gui/";
	public const string MapPath = "/map/";
	public const string ItemPath = "/item/";
	public const string PlayerPath = "/player/";
	public const string EffectPath = "/effect/";
	public const string FontPath = "/font/";
	private const int MaxPlayerSlots = 8;

	/// <summary>
	/// Both buttons route back to perform on this scene. Status 1016 toggles camera mode, and
	/// HandleScaledInput installs this button as RightButton while camera mode is on. Status 1999
	/// restarts the match from the result panel. Only the continue button's X is fixed here;
	/// DrawResultPanel sets its Y every time it draws the panel.
	/// </summary>
	public BattleScene() {
		Instance = this;
		cameraButton = new MenuButton(Strings.Close(), this, 1016, null);
		continueButton = new MenuButton(Strings.Ok(), this, 1999, null);
		continueButton.PosX = GameMain.HalfWidth - 38;
	}

	/// <summary>
	/// Each image is loaded only while its field is still null, so StartBattle can call this every
	/// battle and reload only what ReleaseTextures has set to null. Fields that ReleaseTextures
	/// never clears, such as the three touch icons, IconImage, ListImage, MenuIconImage and
	/// SmallFrames, load once and are then kept. Touch devices load the move, shot and function
	/// icons; other devices load only the menu button image.
	/// </summary>
	public static void LoadTextures() {
		if (GameMain.IsTouchDevice) {
			if (MoveIcon == null) {
				MoveIcon = GameMain.LoadImage("/gui/move.png");
			}
			if (ShotIcon == null) {
				ShotIcon = GameMain.LoadImage("/gui/shot.png");
			}
			if (FunctionIcon == null) {
				FunctionIcon = GameMain.LoadImage("/gui/function.png");
			}
		} else if (MenuButtonImage == null) {
			MenuButtonImage = GameMain.LoadImage("/gui/btnMenu.png");
		}
		if (Zoom1Image == null) {
			Zoom1Image = GameMain.LoadImage("/gui/zoom1.png");
		}
		if (Zoom2Image == null) {
			Zoom2Image = GameMain.LoadImage("/gui/zoom2.png");
		}
		if (Zoom3Image == null) {
			Zoom3Image = GameMain.LoadImage("/gui/zoom3.png");
		}
		if (IconImage == null) {
			IconImage = GameMain.LoadImage("/gui/icon.png");
		}
		if (AngleImage == null) {
			AngleImage = GameMain.LoadImage("/gui/angle.png");
		}
		if (LineHp0 == null) {
			LineHp0 = GameMain.LoadImage("/gui/lineHP0.png");
		}
		if (LineHp1 == null) {
			LineHp1 = GameMain.LoadImage("/gui/lineHP1.png");
		}
		if (LineHp2 == null) {
			LineHp2 = GameMain.LoadImage("/gui/lineHP2.png");
		}
		if (ListImage == null) {
			ListImage = GameMain.LoadImage("/gui/list1.png");
		}
		if (BarImage == null) {
			BarImage = GameMain.LoadImage("/gui/bar.png");
		}
		if (PowerImage0 == null) {
			PowerImage0 = GameMain.LoadImage("/gui/angle0.png");
		}
		if (PowerImage1 == null) {
			PowerImage1 = GameMain.LoadImage("/gui/angle1.png");
		}
		if (SkillImage == null) {
			SkillImage = GameMain.LoadImage("/gui/skill.png");
		}
		if (SkillFillImage == null) {
			SkillFillImage = GameMain.LoadImage("/gui/skill2.png");
		}
		if (SkipImage == null) {
			SkipImage = GameMain.LoadImage("/gui/skip.png");
		}
		if (DayThungImage == null) {
			DayThungImage = GameMain.LoadImage("/gui/daythung.png");
		}
		if (MenuIconImage == null) {
			MenuIconImage = GameMain.LoadImage("/iconmenu.png");
		}
		if (ExpImage == null) {
			ExpImage = GameMain.LoadImage("/exp.png");
		}
		if (WindBaseImage == null) {
			WindBaseImage = GameMain.LoadImage("/gui/wind0.png");
		}
		if (WindArrowImage == null) {
			WindArrowImage = GameMain.LoadImage("/gui/wind2.png");
		}
		if (WindPointerImage == null) {
			WindPointerImage = GameMain.LoadImage("/gui/wind3.png");
		}
		if (WinImage == null) {
			WinImage = GameMain.LoadImage("/gui/w.png");
		}
		if (LoseImage == null) {
			LoseImage = GameMain.LoadImage("/gui/l.png");
		}
		if (DrawResultImage == null) {
			DrawResultImage = GameMain.LoadImage("/gui/d.png");
		}
		if (TurnImage == null) {
			TurnImage = GameMain.LoadImage("/gui/turn.png");
		}
		if (WaterTile == null) {
			WaterTile = GameMain.LoadImage("/gui/nuoc.png");
		}
		if (WaterMaterial == null) {
			WaterMaterial = GameMain.LoadImage("/gui/matnuoc.png");
		}
		// WaterTiles slices WaterMaterial into 24x24 cells, so WaterMaterial must already be
		// loaded. DrawWater draws its animated surface from cells 0 and 1 and steps its columns by
		// the same 24 pixels.
		if (WaterTiles == null) {
			WaterTiles = new TileSheet(WaterMaterial, 24, 24);
		}
		// The flash and damage images load only while background rendering is on. DrawDamageFlash
		// checks for a null DamageImage before using it. DrawBackground uses FlashImage only when
		// IsDisabled is false.
		if (!BackgroundRenderer.IsDisabled) {
			if (FlashImage == null) {
				FlashImage = GameMain.LoadImage("/gui/fl.png");
			}
			if (DamageImage == null) {
				DamageImage = GameMain.LoadImage("/gui/damage.png");
			}
		}
		// Four frames are loaded, numbered from 1135 upward. The move marker in DrawWorld picks a
		// frame with aimBlinkFrame % 2, so it alternates between the first two.
		if (SmallFrames == null) {
			SmallFrames = new Texture2[4];
			for (int i = 0; i < 4; i++) {
				SmallFrames[i] = GameMain.LoadImage("/gui/Small" + (1135 + i).ToString() + ".png");
			}
		}
	}

	/// <summary>
	/// Teardown for the textures and shared pools used by a battle. It clears the pending intro
	/// action and the reveal queue first, so no flash or focus stays tied to players about to be
	/// dropped. Closing mapWindow makes IsMapReady and IsBattleStarted false, which turns Update,
	/// Draw and HandleInput into their loading-only paths. RestartMatch, ReloadScene and
	/// RefreshScene call this and then ResetBattle.
	/// </summary>
	public void ReleaseTextures() {
		ClearPendingAction();
		ClearRevealQueue();
		mapWindow.Close();
		if (Map != null) {
			Map.ResetMapState();
		}
		EnemyHealthBars.Clear();
		FloatingTexts.ClearAll();
		WaterTile = null;
		WaterMaterial = null;
		WaterTiles = null;
		Zoom1Image = null;
		Zoom2Image = null;
		Zoom3Image = null;
		IconImage = null;
		AngleImage = null;
		LineHp0 = null;
		LineHp1 = null;
		LineHp2 = null;
		BarImage = null;
		PowerImage0 = null;
		PowerImage1 = null;
		SkillImage = null;
		SkillFillImage = null;
		SkipImage = null;
		MenuButtonImage = null;
		DayThungImage = null;
		WinImage = null;
		LoseImage = null;
		DrawResultImage = null;
		ExpImage = null;
		WindBaseImage = null;
		WindArrowImage = null;
		WindPointerImage = null;
		FlashImage = null;
		DamageImage = null;
		TurnImage = null;
		// Particle fields are set to null instead of cleared. Update and DrawWorld check both for
		// null before using them, so a battle can run without particles.
		BackParticles = null;
		FrontParticles = null;
		if (ProjectileList != null) {
			ProjectileList.Bullets.ClearAll();
		}
		if (Gun.pool != null) {
			Gun.pool.ClearAll();
		}
		Bullet.ClearCache();
		Effect2.ClearStatic();
		VisualEffect.ReleaseTextures();
		Clock.Reset();
	}

	/// <summary>
	/// Unlike LoadTextures, this loads every image on each call, with no null check. These are the
	/// pieces for DrawBorderBar and DrawClippedBar. LineBack is the empty bar background,
	/// LineColor0x is stamina, LineColor1x is shot power and LineColor2x is second-shot power. In
	/// each group, suffix 0 is the left cap, 1 the tiled middle and 2 the right cap.
	/// </summary>
	public static void LoadLineTextures() {
		TargetMarker.BuildTextures();
		ChatBackground = GameMain.LoadImage("/gui/chat.png");
		LogoImage = GameMain.LoadImage("/gui/logoGame.png");
		FrameBoxSelected = GameMain.LoadImage("/gui/box0.png");
		FrameBox = GameMain.LoadImage("/gui/box1.png");
		FocusImage = GameMain.LoadImage("/gui/focus.png");
		LineColor20 = GameMain.LoadImage("/gui/lineColor20.png");
		LineColor21 = GameMain.LoadImage("/gui/lineColor21.png");
		LineColor22 = GameMain.LoadImage("/gui/lineColor22.png");
		LineColor00 = GameMain.LoadImage("/gui/lineColor00.png");
		LineColor01 = GameMain.LoadImage("/gui/lineColor01.png");
		LineColor02 = GameMain.LoadImage("/gui/lineColor02.png");
		LineColor10 = GameMain.LoadImage("/gui/lineColor10.png");
		LineColor11 = GameMain.LoadImage("/gui/lineColor11.png");
		LineColor12 = GameMain.LoadImage("/gui/lineColor12.png");
		LineBack0 = GameMain.LoadImage("/gui/lineBack0.png");
		LineBack1 = GameMain.LoadImage("/gui/lineBack1.png");
		LineBack2 = GameMain.LoadImage("/gui/lineBack2.png");
	}

	/// <summary>
	/// Drops the references to the per-match model, cursor controller, projectile controller,
	/// effect list and countdown; each field ends up null whether or not it was set. Update and
	/// Draw dereference these once IsMapReady is true, so StartBattle must rebuild them before the
	/// map window next reports ready.
	/// </summary>
	public void ClearTextureRefs() {
		if (MatchModel != null) {
			MatchModel = null;
		}
		if (ActorCommands != null) {
			ActorCommands = null;
		}
		if (ProjectileList != null) {
			ProjectileList = null;
		}
		if (EffectList != null) {
			EffectList = null;
		}
		if (CameraTarget != null) {
			CameraTarget = null;
		}
	}

	/// <summary>
	/// Resets the state of one match without touching textures: schedulers, HUD, level labels,
	/// shooting flags and the guide cache. Setting ScoreIds and ScoreValues to null hides the score
	/// list that Draw shows.
	/// </summary>
	public void ResetBattle() {
		ClearPendingAction();
		ClearRevealQueue();
		DamagePopups.ClearAll();
		ActionScheduler.ClearAll();
		BattleHud.ResetHudState();
		CharacterDisplay.ClearLevels();
		mapWindow.Close();
		EnemyHealthBars.Clear();
		ShootingController.IsActive = false;
		ShootingController.isCooldown = false;
		Player.IsCharging = false;
		GuideRenderer.ClearCache();
		ScoreIds = null;
		ScoreValues = null;
		// With no player array there is nothing to prune, so the slot cleanup below is skipped.
		if (PlayerManager.Players == null) {
			return;
		}
		// Slots 0 to 7, or fewer if the array is shorter, hold real participants and are kept
		// unless their Id is -1. For example, with a 10-slot array, slots 0 to 7 are pruned by Id
		// and slots 8 and 9 are always emptied by the next loop.
		for (int i = 0; i < System.Math.Min(8, PlayerManager.Players.Length); i++) {
			if (PlayerManager.Players[i] != null && PlayerManager.Players[i].Id == -1) {
				PlayerManager.Players[i] = null;
			}
		}
		for (int j = 8; j < PlayerManager.Players.Length; j++) {
			// The exact type check means only a SkillMonster itself, not a subclass, has
			// ReleaseEffect called before its slot is set to null.
			if (PlayerManager.Players[j] != null && PlayerManager.Players[j].GetType() == typeof(SkillMonster)) {
				((SkillMonster)PlayerManager.Players[j]).ReleaseEffect();
			}
			PlayerManager.Players[j] = null;
		}
	}

	/// <summary>
	/// The local player counts as a spectator when their slot is empty. PlayerManager.Players must
	/// be non-null here.
	/// </summary>
	public static bool IsSpectating { get { return PlayerManager.Players[LocalSlot] == null; } }
	/// <summary>
	/// The map window must agree with the current map id, the map's ready flag and the active gun
	/// count. Update, Draw and HandleInput all use this as their gate, so while it is false they
	/// run only loading behaviour.
	/// </summary>
	public bool IsMapReady { get { return (Map != null) && mapWindow.Matches(Map.CurrentMapId, Map.IsReady, Gun.ActiveCount); } }
	/// <summary>True from the battle's start (R20) until the battle is reset: a map loading then is the battle's.</summary>
	public bool IsBattleStarted { get { return mapWindow.IsActive; } }

	/// <summary>
	/// Polls map loading while a battle window is open. It shows download progress, stops on a gun
	/// whose bullet image could not be fetched, and advances the window's state machine. SwitchToMe
	/// calls it once; each later call moves loading forward by one poll.
	/// </summary>
	public void UpdateLoading() {
		if (!mapWindow.IsActive || (Map == null)) {
			return;
		}
		int percent = Map.DownloadPercent;
		// A toast appears only for a non-negative percent that differs from the last one shown.
		// The last value is updated every time, so a negative reading resets the comparison.
		if ((percent >= 0) && (percent != lastLoadPercent)) {
			Toast.ShowMessage("Đang tải bản đồ " + percent.ToString() + "%");
		}
		lastLoadPercent = percent;
		// FindReady is given a callback that sends a bullet-info request. A non-negative result
		// names a gun whose image could not be fetched. When that happens, the window is closed,
		// guns are reset, bootstrap state is saved and an error dialog is shown, so this battle's
		// loading ends here.
		short gunId = Gun.FindReady(new System.Action<short>(ServerMessenger.GetInstance().SendGetBullInfo));
		if (gunId >= 0) {
			mapWindow.Close();
			Gun.ResetAll();
			GameBootstrap.GetInstance().Save();
			GameMain.ShowMessage("Không tải được ảnh đạn của súng " + gunId.ToString() + " sau 3 lần thử. Vui lòng đăng nhập lại; nếu vẫn lỗi, báo quản trị viên kiểm tra tài nguyên máy chủ.");
			return;
		}
		// Advance returns the window's new state. State 1 requests config from the server and
		// shows a status toast, and state 2 means the map is ready, so OnMapLoaded finishes setup.
		// Any other state means keep waiting.
		int state = mapWindow.Advance(Map.CurrentMapId, Map.IsReady, Gun.ActiveCount);
		if (state == 1) {
			ServerMessenger.GetInstance().SendRequestConfig();
			Toast.ShowStatus();
		} else if (state == 2) {
			OnMapLoaded();
		}
	}

	/// <summary>
	/// Sets up a new match, in an order that matters. The map window is opened for mapId before the
	/// map is requested, so IsMapReady compares against this battle's map. If map data for the id
	/// is valid it is requested. Otherwise the map is reselected and territories cleared when the
	/// id changed or no territories exist; if neither holds, the loaded map is kept.
	/// </summary>
	public void StartBattle(sbyte mapId, sbyte timerBase, short[] idList, short[] teamList, int[] hpList, int[] infoList, short[] gunList, int reserved, int delay) {
		BossAutoRental.BeginBattle();
		DamagePopups.ClearAll();
		ActionScheduler.ClearAll();
		CharacterDisplay.ClearLevels();
		UnitActionStatus.ClearAll();
		mapWindow.Open(mapId);
		BattleBackgroundRenderer.EnsureBackgroundLoaded();
		if (MapManager.IsValidMapData(Map.GetMapData(mapId))) {
			Map.RequestMap(mapId);
		} else if ((Map.CurrentMapId != mapId) || (MapManager.Territories.GetCount() == 0)) {
			MapManager.Territories.ClearAll();
			Map.SelectMap(mapId);
		}
		ClearChat();
		IsItemChoiceVisible = false;
		BurstFrame = 0;
		IsFlashActive = false;
		IsSmallBurst = false;
		IsLargeBurst = false;
		IsSparkBurst = false;
		IsSmokeBurst = false;
		IsGlowBurst = false;
		// -1000 is the sentinel that turns water off: UpdateWaterLevel skips it and DrawWater
		// draws nothing. WaterLevel starts at the map's bottom edge, so any later target makes
		// water rise from below.
		TargetWaterLevel = -1000;
		WaterLevel = (short)MapManager.MapHeight;
		ResultPanelTimer = 0;
		FloatingTexts.ClearAll();
		LoadTextures();
		// Three X positions 30 pixels apart, centred on the screen's horizontal midpoint. They
		// match where DrawHud places the two power sprites.
		powerButtonX = new int[] { GameMain.HalfWidth - 30, GameMain.HalfWidth, GameMain.HalfWidth + 30 };
		ClearPendingAction();
		// The intro lasts until ClearPendingAction sets IsIntroPlaying false, reached through
		// ApplyPendingAction. Until then HandleInput discards all input and Draw skips the HUD.
		IsIntroPlaying = true;
		busyDelay = delay;
		ResetWeaponList();
		// HudPositions is indexed by AimState. When no dedicated branch exists, Draw reads entry
		// [AimState] to place the focus highlight, so entries 12 to 15 stay empty because Draw
		// handles states 12 to 16 separately. For example, AimState 3, set when the menu opens,
		// highlights (13, 9) near the top-left menu hotspot.
		HudPositions = new int[][] { new int[] { Screen2.ScreenWidth - 58, 12 }, new int[] { Screen2.ScreenWidth - 14, 10 }, new int[] { Screen2.ScreenWidth - 16, 12 }, new int[] { 13, 9 }, new int[] { Screen2.ScreenWidth - 19, Screen2.ScreenHeight - 17 }, new int[] { 17, Screen2.ScreenHeight - 17 }, new int[] { 49, Screen2.ScreenHeight - 17 }, new int[] { Screen2.ScreenWidth - 58, 12 }, new int[] { Screen2.ScreenWidth - 20, Screen2.ScreenHeight - 53 }, new int[] { Screen2.ScreenWidth - 50, Screen2.ScreenHeight - 40 }, new int[] { Screen2.ScreenWidth - 17, 12 }, new int[] { 29, 130 }, new int[0], new int[0], new int[0], new int[0] };
		GameUtil.Log("init game 1");
		StateFlag = false;
		StateValueA = -1;
		StateValueB = -1;
		StateValueC = -1;
		isResultSliding = false;
		ResultText = string.Empty;
		// The per-match objects are rebuilt from scratch here. ClearTextureRefs sets them to null,
		// and Update and Draw use them as soon as the map window reports ready.
		MatchModel = new PlayerManager();
		MatchModel.AllocateBuffers();
		Player.HasStarted = false;
		ProjectileList = new ShootingController();
		EffectList = new ObjectList("exs");
		BombList = new BombManager();
		TimeBombs = new ObjectList("timeBombs");
		CameraTarget = new Countdown();
		ActorCommands = new CursorController();
		// The countdown gets its base before InitializeRound reads the player lists, so the turn
		// timer is configured by the time the first turn is set up.
		CameraTarget.SetBase(timerBase);
		MatchModel.InitializeRound(idList, teamList, hpList, infoList, gunList);
		GameUtil.Log("set cam xong");
		IsBlinded = false;
		GameUtil.Log("init game 2");
		Bullet.FlightLimit = 200;
	}

	/// <summary>
	/// Converts a held pointer into camera scrolling. The pointer movement since the last frame is
	/// subtracted from the cursor velocity, so the view moves opposite the drag and the map appears
	/// to follow the finger; dragging 5 pixels right subtracts 5 from VelX. Mode 9 marks free
	/// scrolling. After the pointer is released, 26 idle frames send the camera back to the active
	/// player's slot.
	/// </summary>
	private void UpdateDragScroll() {
		// While a shot is in flight or power is charging, scrolling is frozen. Anchors are reset
		// to the current pointer and velocity is zeroed, so the first drag afterwards starts from
		// rest.
		if (ShootingController.IsActive || Player.IsCharging) {
			IdleFrames = 0;
			dragCount = 0;
			touchX = (touchStartX = GameMain.PointerX);
			touchY = (touchStartY = GameMain.PointerY);
			CursorController.VelX = (CursorController.VelY = 0);
			return;
		}
		// A fresh touch moves the anchors to the touch point, so the first delta is measured from
		// there and not from an old position.
		if (GameMain.IsTouched) {
			GameMain.IsTouched = false;
			dragCount = 0;
			touchX = (touchStartX = GameMain.PointerX);
			touchY = (touchStartY = GameMain.PointerY);
		}
		// Scrolling is suppressed while the current player is holding the power control, so
		// charging a shot does not move the camera.
		if (GameMain.IsPointerDown && PlayerManager.GetCurrentPlayer() != null && !PlayerManager.GetCurrentPlayer().IsPowerHolding) {
			int deltaX = GameMain.PointerX - touchX;
			int deltaY = GameMain.PointerY - touchY;
			IdleFrames = 0;
			CursorController.CurrentMode = 9;
			touchX = GameMain.PointerX;
			touchY = GameMain.PointerY;
			dragCount++;
			CursorController.VelX -= deltaX;
			CursorController.VelY -= deltaY;
		}
		if (CursorController.CurrentMode == 9 && !GameMain.IsPointerDown) {
			IdleFrames++;
			if (IdleFrames > 25) {
				IdleFrames = 0;
				ActorCommands.SelectUnit(PlayerManager.ActiveSlot);
			}
		}
	}

	public static bool IsActiveFinger(int fingerId) {
		return activeFinger == fingerId;
	}

	/// <summary>
	/// Tracks a single finger for scrolling on touch screens. The first touch claims activeFinger.
	/// Each frame, that finger is found among touches whose phase comes before Ended, meaning
	/// Began, Moved or Stationary. When it is gone, the claim is released and HUD touch state is
	/// reset. With no finger claimed, the mouse-style pointer path is used instead. The one-frame
	/// pointer flags are cleared at the end so they are not handled twice.
	/// </summary>
	private void HandleTouchScroll() {
		if (activeFinger < 0 && UnityEngine.Input.touchCount > 0) {
			activeFinger = UnityEngine.Input.GetTouch(0).fingerId;
			UnityEngine.Vector2 start = ToScreenPoint(UnityEngine.Input.GetTouch(0));
			touchX = (int)start.x;
			touchY = (int)start.y;
		}
		if (activeFinger >= 0) {
			bool found = false;
			for (int i = 0; i < UnityEngine.Input.touchCount; i++) {
				UnityEngine.Touch touch = UnityEngine.Input.GetTouch(i);
				if (touch.fingerId == activeFinger && touch.phase < UnityEngine.TouchPhase.Ended) {
					found = true;
					UnityEngine.Vector2 point = ToScreenPoint(touch);
					// The global pointer is temporarily replaced with this finger's position and
					// marked as held, so UpdateDragScroll sees only the tracked finger. It is then
					// restored so other readers of GameMain pointer state are not affected.
					int savedX = GameMain.PointerX;
					int savedY = GameMain.PointerY;
					bool savedHeld = GameMain.IsPointerDown;
					GameMain.PointerX = (int)point.x;
					GameMain.PointerY = (int)point.y;
					GameMain.IsPointerDown = true;
					UpdateDragScroll();
					GameMain.PointerX = savedX;
					GameMain.PointerY = savedY;
					GameMain.IsPointerDown = savedHeld;
					break;
				}
			}
			if (!found) {
				activeFinger = -1;
				BattleHud.ResetTouchState();
			}
		} else {
			UpdateDragScroll();
			if (GameMain.IsPointerReleased || !GameMain.IsPointerDown) {
				BattleHud.ResetTouchState();
			}
		}
		BattleHud.HandleHoldInput();
		BattleHud.HandleTouches();
		GameMain.IsPointerStill = false;
		GameMain.IsTouched = false;
		GameMain.IsPointerReleased = false;
	}

	/// <summary>
	/// Unity touch coordinates start at the bottom left, so y is flipped against the device screen
	/// height and both axes are divided by the UI scale before MapZoom removes zoom. Example:
	/// height 1080, touch y 1000 and scale 2 give y = 40 before unscaling.
	/// </summary>
	private static UnityEngine.Vector2 ToScreenPoint(UnityEngine.Touch touch) {
		float scale = GuiPainter.uiScale;
		return MapZoom.UnscalePoint(new UnityEngine.Vector2(touch.position.x / scale, (UnityEngine.Device.Screen.height - touch.position.y) / scale));
	}

	/// <summary>
	/// Gates input in a fixed order. During the intro or while concealed actors are being revealed,
	/// all key, hold and touch state is cleared, so taps made then do not fire once play resumes.
	/// Before the map is ready, key and touch state is cleared as well. A toggled HUD layout
	/// swallows the frame. Otherwise the rest runs inside MapZoom.RunUnscaled.
	/// </summary>
	public override void HandleInput() {
		if (IsIntroPlaying || HasPendingActors) {
			GameMain.ClearKeyState();
			GameMain.ClearKeyHold();
			GameMain.ResetTouchState();
			return;
		}
		if (!IsMapReady) {
			GameMain.ClearKeyState();
			GameMain.ResetTouchState();
			return;
		}
		if (BattleHud.IsLayoutToggled()) {
			return;
		}
		// With the HUD disabled, the finger claim is dropped and BattleHud gets the touches first.
		// If BattleHud reports it handled them, nothing else runs this frame.
		if (!BattleHud.IsHudEnabled) {
			activeFinger = -1;
			BattleHud.HandleTouches();
			if (BattleHud.HandleTouchInput()) {
				return;
			}
		}
		MapZoom.RunUnscaled(new System.Action(HandleScaledInput));
	}

	/// <summary>
	/// Main input dispatcher for a battle frame. Handlers are tried in priority order and most
	/// return once they consume input: HUD and drag, item choice, chat key, result screen, touch
	/// aiming, skip and skill taps, menu and chat hotspots, camera-mode keys, result restart,
	/// weapon list, menu keys, player actions and finally tap-to-move.
	/// </summary>
	private void HandleScaledInput() {
		// When not aiming, the HUD layer gets first claim on input. With the HUD enabled, all
		// input goes to touch scrolling and the rest of this method is skipped.
		if (!Player.IsAiming) {
			if (BattleHud.IsHudEnabled) {
				HandleTouchScroll();
				return;
			}
			if (BattleHud.IsMenuOpen()) {
				return;
			}
			// Drag handling is tried unless this frame's new touch landed on a HUD control. Frame
			// input is tried only while no result is showing.
			if (!GameMain.IsTouched || !BattleHud.IsAnyControlHit()) {
				if (BattleHud.HandleDragInput()) {
					return;
				}
			}
			if (string.IsNullOrEmpty(ResultText) && BattleHud.HandleFrameInput()) {
				return;
			}
			if (BattleHud.IsHudEnabled) {
				HandleTouchScroll();
				return;
			}
		} else {
			// While aiming, HUD touch state is cleared so the aim drag does not also trigger HUD
			// gestures.
			BattleHud.ResetTouchState();
		}
		HandleItemChoice();
		// Key 10 opens the chat entry dialog if no other dialog is up, and AimState 1 highlights
		// the chat hotspot. The key is consumed even when a dialog blocked the open.
		if (GameMain.KeyPressed[10]) {
			if (GameMain.ActiveDialog == null) {
				GameMain.CardEntry = new CardEntryDialog();
				GameMain.CardEntry.SetupSerialEntry("Chat", new MenuButton(Strings.Ok(), this, 1, null), new MenuButton(Strings.Close(), this, 2, null), ArtSprite.MaxLength, false);
				GameMain.CardEntry.SwitchToMe();
				if (GameMain.IsTouchDevice && GuiPainter.uiScale > 1) {
					GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
				}
				AimState = 1;
			}
			GameMain.KeyPressed[10] = false;
			return;
		}
		// On touch devices, once a result is showing, only the continue button responds; it acts
		// only after the bootstrap flag is set.
		if (GameMain.IsTouchDevice) {
			if (!ResultText.Equals(string.Empty) && ResultText != null) {
				if (GameBootstrap2.IsReady && continueButton != null && continueButton.TryHandleClick()) {
					continueButton.Execute();
				}
				return;
			}
			if (GameMain.CardEntry.PrimaryField.IsSubmitted) {
				GameMain.CardEntry.PrimaryField.IsSubmitted = false;
				HandleChatResult();
			}
			// In aim mode with nothing pressed, the aim point rests 30 pixels ahead of the current
			// player at body height. Direction 0 puts it 30 to the left, and any other direction
			// 30 to the right.
			if (!GameMain.IsPointerDown && Player.IsAimMode) {
				Player.AimX = PlayerManager.GetCurrentPlayer().PosX + ((PlayerManager.GetCurrentPlayer().Direction != 0) ? 30 : -30);
				Player.AimY = PlayerManager.GetCurrentPlayer().PosY;
			}
			// Lifting the pointer ends any aim drag. In aim mode it also fires: power holding
			// stops, ReleaseShot runs, the aim point snaps back in front of the player and the
			// highlight is cleared.
			if (GameMain.IsPointerReleased) {
				PlayerManager.GetActivePlayer().IsDraggingAim = false;
				if (Player.IsAimMode) {
					PlayerManager.GetActivePlayer().IsPowerHolding = false;
					PlayerManager.GetActivePlayer().ReleaseShot();
					Player.AimX = PlayerManager.GetCurrentPlayer().PosX + ((PlayerManager.GetCurrentPlayer().Direction != 0) ? 30 : -30);
					Player.AimY = PlayerManager.GetCurrentPlayer().PosY;
					Player.IsAiming = false;
					AimState = -1;
				}
			}
			// Held-pointer aiming applies only outside camera mode and only when the active player
			// is local and present. While aiming, the aim point follows the pointer converted to
			// world coordinates by adding the view offset. If not yet aiming, the aim point is
			// reset and the player is put into State 2.
			if (GameMain.IsPointerDown && CursorController.CurrentMode != 0 && MatchModel.IsActivePlayerLocal() && PlayerManager.GetActivePlayer() != null) {
				if (Player.IsAimMode) {
					if (Player.IsAiming) {
						Player.AimX = GameMain.PointerX + CursorController.ViewX;
						Player.AimY = GameMain.PointerY + CursorController.ViewY;
						PlayerManager.GetActivePlayer().UpdateShootReadiness();
					} else {
						Player.AimX = PlayerManager.GetCurrentPlayer().PosX + ((PlayerManager.GetCurrentPlayer().Direction != 0) ? 30 : -30);
						Player.AimY = PlayerManager.GetCurrentPlayer().PosY;
						Player.IsAiming = false;
						PlayerManager.GetCurrentPlayer().IsDraggingAim = false;
						PlayerManager.GetCurrentPlayer().State = 2;
					}
					// A new touch in the 25x25 box beside the player starts an aim drag. The box
					// begins 18 pixels ahead when Direction is non-zero, or 42 pixels to the left
					// otherwise, and sits 15 pixels above the player's Y.
					if (GameMain.IsTouched) {
						if (GameMain.IsTouchInArea(PlayerManager.GetCurrentPlayer().PosX - CursorController.ViewX + ((PlayerManager.GetCurrentPlayer().Direction != 0) ? 18 : -42), PlayerManager.GetCurrentPlayer().PosY - 15 - CursorController.ViewY, 25, 25)) {
							Player.IsAiming = true;
							PlayerManager.GetCurrentPlayer().IsDraggingAim = true;
							isAimDrag = true;
							AimState = 16;
						}
					}
				} else {
					PlayerManager.GetActivePlayer().IsDraggingAim = false;
				}
				// During an aim drag, AimState 14 marks a drag started from the box and 15 any
				// other drag. The method returns after AimAtCursor, so no later handler sees this
				// frame.
				if (PlayerManager.GetActivePlayer().IsDraggingAim) {
					if (isAimDrag) {
						AimState = 14;
					} else {
						AimState = 15;
					}
					PlayerManager.GetActivePlayer().AimAtCursor();
					return;
				}
			}
		}
		// Taps on the skip and skill buttons. Their hit boxes depend on aim mode and match where
		// DrawHud draws those sprites.
		if (GameMain.IsPointerStill && MatchModel.IsActivePlayerLocal()) {
			PlayerManager.GetCurrentPlayer().HandleArrowButtons();
			int skipX;
			int skipY;
			if (Player.IsAimMode) {
				skipX = Screen2.ScreenWidth - 25;
				skipY = Screen2.ScreenHeight - 42;
			} else {
				skipX = Screen2.ScreenWidth - 30;
				skipY = Screen2.ScreenHeight - 63;
			}
			if (SafeAreaGui.HitTestSafeArea(skipX, skipY, 21, 21)) {
				GameMain.IsPointerStill = false;
				// A skip is allowed only on the local turn with no shot in flight, a player who
				// can act and neither shot power charged. It runs status 1004, which expires the
				// turn countdown, and AimState 8 highlights the skip button.
				if (MatchModel.IsActivePlayerLocal() && !ShootingController.IsActive && PlayerManager.GetCurrentPlayer().CanAct && PlayerManager.GetActivePlayer().ShotPower == 0f && PlayerManager.GetActivePlayer().SecondShotPower == 0f) {
					new MenuButton(Strings.SkipTurn(), this, 1004, null).Execute();
					AimState = 8;
					GameMain.IsPointerStill = false;
					GameMain.IsPointerDown = false;
					return;
				}
			}
			if (MatchModel.IsActivePlayerLocal()) {
				int skillX;
				int skillY;
				if (Player.IsAimMode) {
					skillX = Screen2.ScreenWidth - 50;
					skillY = Screen2.ScreenHeight - 40;
				} else {
					skillX = Screen2.ScreenWidth - 60;
					skillY = Screen2.ScreenHeight - 50;
				}
				// A skill tap runs status 1002 only if the active player can use an item, has not
				// used one and has no power charged. perform then also checks for full skill
				// energy.
				if (SafeAreaGui.HitTestSafeArea(skillX, skillY, 21, 21)) {
					GameMain.IsPointerStill = false;
					GameUtil.Log("trong khu vuc nay isUseItme=" + PlayerManager.GetActivePlayer().ItemUsed.ToString());
					if (PlayerManager.GetActivePlayer().CanUseItem && !PlayerManager.GetActivePlayer().ItemUsed && PlayerManager.GetActivePlayer().ShotPower == 0f && PlayerManager.GetActivePlayer().SecondShotPower == 0f) {
						new MenuButton(Strings.UseSkill(), this, 1002, null).Execute();
						AimState = 9;
						GameMain.IsPointerStill = false;
						GameMain.IsPointerDown = false;
						return;
					}
				}
			}
		}
		// On release, the top-left 26x66 strip opens the game menu unless it is already active.
		// The top-right 35x20 corner opens chat. On Windows Phone the chat field switches to
		// native input with its own done button.
		if (GameMain.IsPointerReleased) {
			if (SafeAreaGui.HitTestSafeArea(0, 0, 26, 66) && !GameMain.Menu.isActive) {
				OpenMenu();
				AimState = 3;
				GameMain.IsPointerStill = false;
				GameMain.IsPointerDown = false;
				return;
			}
			if (SafeAreaGui.HitTestSafeArea(Screen2.ScreenWidth - 35, 0, 35, 20)) {
				if (GameMain.ActiveDialog == null) {
					GameMain.CardEntry = new CardEntryDialog();
					GameMain.CardEntry.SetupSerialEntry("Chat", new MenuButton(Strings.Ok(), this, 1, null), new MenuButton(Strings.Close(), this, 2, null), ArtSprite.MaxLength, false);
					GameMain.CardEntry.SwitchToMe();
					GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
					if (Platform.isWindowsPhone) {
						GameMain.CardEntry.PrimaryField.SetNativeInput(true);
						GameMain.CardEntry.PrimaryField.DoneButton = new MenuButton(Strings.Ok(), this, 1, null);
					}
					AimState = 1;
				}
				GameMain.IsPointerReleased = false;
				return;
			}
		}
		// Mode 0 is the free camera that status 1016 toggles on. Held keys 2, 8, 4 and 6 set a
		// cursor velocity of 20. When TouchLocked, the one-shot direction flags set 40 instead and
		// are cleared as they are read.
		if (CursorController.CurrentMode == 0) {
			if (!Screen2.TouchLocked) {
				if (GameMain.KeyHeld[2]) {
					CursorController.VelY = -20;
				}
				if (GameMain.KeyHeld[8]) {
					CursorController.VelY = 20;
				}
				if (GameMain.KeyHeld[4]) {
					CursorController.VelX = -20;
				}
				if (GameMain.KeyHeld[6]) {
					CursorController.VelX = 20;
				}
			} else {
				if (Screen2.LeftKeyDown) {
					CursorController.VelY = -40;
					Screen2.LeftKeyDown = false;
				}
				if (Screen2.RightKeyDown) {
					CursorController.VelY = 40;
					Screen2.RightKeyDown = false;
				}
				if (Screen2.UpKeyDown) {
					CursorController.VelX = -40;
					Screen2.UpKeyDown = false;
				}
				if (Screen2.DownKeyDown) {
					CursorController.VelX = 40;
					Screen2.DownKeyDown = false;
				}
			}
			// Keys 5, 12 or 13 re-centre the camera: on the first bullet in flight while a shot is
			// active, otherwise on the active slot.
			if (GameMain.KeyPressed[5] || GameMain.KeyPressed[12] || GameMain.KeyPressed[13]) {
				if (ShootingController.IsActive && ProjectileList.Bullets.GetCount() > 0) {
					ActorCommands.FocusTarget((Bullet)ProjectileList.Bullets.GetAt(0), false);
				} else {
					ActorCommands.SelectUnit(PlayerManager.ActiveSlot);
				}
				Screen2.ClearInputState();
			}
			// Key 13, or a hover on the screen's right button, runs RightButton. In camera mode
			// that is cameraButton, which sends status 1016 and returns to normal mode.
			if (GameMain.KeyPressed[13] || Screen2.IsHovered(GameMain.CurrentScreen.RightButton)) {
				GameMain.KeyPressed[13] = false;
				Screen2.HoveredButton = -1;
				GameMain.IsPointerReleased = false;
				if (RightButton != null) {
					RightButton.Execute();
				}
			}
			return;
		}
		// After the result appears and the bootstrap flag is set, keys 5, 12 or 13 restart the
		// match.
		if (GameBootstrap2.IsReady && !ResultText.Equals(string.Empty)) {
			if (GameMain.KeyPressed[5] || GameMain.KeyPressed[12] || GameMain.KeyPressed[13]) {
				RestartMatch();
				Screen2.ClearInputState();
				return;
			}
		}
		// The weapon list is a two-column grid: DrawWeaponList puts odd indices in the right
		// column, so keys 2 and 8 move by 2 and keys 4 and 6 by 1 with wraparound. On non-touch
		// devices, -1 is an extra focus position above the list. With 6 items, pressing 8 at
		// selection 5 clamps the result 7 back to 5, pressing 8 at -1 gives 0, and pressing 4 at 0
		// wraps to 5.
		if (IsWeaponListOpen) {
			int itemCount = Player.Items.Length;
			if (GameMain.KeyPressed[2] || Screen2.LeftKeyDown) {
				WeaponSelection -= 2;
				if (GameMain.IsTouchDevice) {
					if (WeaponSelection < 0) {
						WeaponSelection = 0;
					}
				} else if (WeaponSelection < -1) {
					WeaponSelection = -1;
				}
				Screen2.ClearInputState();
			}
			if (GameMain.KeyPressed[8] || Screen2.RightKeyDown) {
				if (WeaponSelection == -1) {
					WeaponSelection = 0;
				} else {
					WeaponSelection += 2;
					if (WeaponSelection > itemCount - 1) {
						WeaponSelection = itemCount - 1;
					}
				}
				Screen2.ClearInputState();
			}
			if (GameMain.KeyPressed[4] || Screen2.UpKeyDown) {
				WeaponSelection--;
				if (WeaponSelection < 0) {
					WeaponSelection = itemCount - 1;
				}
				Screen2.ClearInputState();
			}
			if (GameMain.KeyPressed[6] || Screen2.DownKeyDown) {
				WeaponSelection++;
				if (WeaponSelection > itemCount - 1) {
					WeaponSelection = 0;
				}
				Screen2.ClearInputState();
			}
			// Key 13 closes the list and resets the selection. The list swallows all other input
			// while it is open.
			if (GameMain.KeyPressed[13]) {
				IsWeaponListOpen = false;
				WeaponSelection = 0;
				Screen2.ClearInputState();
			}
			return;
		}
		if (GameMain.KeyPressed[12]) {
			OpenMenu();
			Screen2.ClearInputState();
			return;
		}
		if (GameMain.KeyPressed[13]) {
			ShowActionMenu();
			Screen2.ClearInputState();
		}
		// The current player's per-frame action runs before tap-to-move, so movement targets set
		// below take effect next frame.
		MatchModel.ActCurrentPlayer();
		// Tap-to-move is skipped on non-touch devices, for AimState 4, 5 or 6, and while the
		// player is dragging aim or holding power.
		if (AimState == 5 || AimState == 6 || AimState == 4 || !GameMain.IsTouchDevice || PlayerManager.GetCurrentPlayer().IsDraggingAim || PlayerManager.GetCurrentPlayer().IsPowerHolding) {
			return;
		}
		UpdateDragScroll();
		// Movement goes ahead only when the current player's IsAiControlled() returns true and the
		// pointer was both released and still this frame.
		if (!PlayerManager.GetCurrentPlayer().IsAiControlled() || !GameMain.IsPointerReleased || !GameMain.IsPointerStill) {
			return;
		}
		// The target is the tap point in world coordinates, clamped to x in [10, MapWidth-10] and
		// y in [0, MapHeight-50]. On a 1000-wide map, a tap at world x 995 becomes 990. It
		// requires a local turn, unused stamina below the maximum and unlocked control.
		if (MatchModel.IsActivePlayerLocal() && (PlayerManager.GetCurrentPlayer().StaminaUsed < PlayerManager.GetCurrentPlayer().MaxStamina) && !PlayerManager.GetCurrentPlayer().IsControlLocked) {
			PlayerManager.GetCurrentPlayer().TargetX = GameMain.PointerX + CursorController.ViewX;
			PlayerManager.GetCurrentPlayer().TargetY = GameMain.PointerY + CursorController.ViewY;
			PlayerManager.GetCurrentPlayer().ShowMoveMarker = true;
			PlayerManager.GetCurrentPlayer().State = 1;
			PlayerManager.GetCurrentPlayer().IsMoving = true;
			if (PlayerManager.GetCurrentPlayer().TargetX < 10) {
				PlayerManager.GetCurrentPlayer().TargetX = 10;
			}
			if (PlayerManager.GetCurrentPlayer().TargetX > (MapManager.MapWidth - 10)) {
				PlayerManager.GetCurrentPlayer().TargetX = (MapManager.MapWidth - 10);
			}
			if (PlayerManager.GetCurrentPlayer().TargetY < 0) {
				PlayerManager.GetCurrentPlayer().TargetY = 0;
			}
			if (PlayerManager.GetCurrentPlayer().TargetY > (MapManager.MapHeight - 50)) {
				PlayerManager.GetCurrentPlayer().TargetY = (MapManager.MapHeight - 50);
			}
		}
		GameMain.IsPointerReleased = false;
	}

	/// <summary>
	/// Reached from status 1 and from a keyboard submit. Non-empty text is sent, the literal text
	/// "dis" also disconnects, and the dialog closes in every case. chatCooldown is reset to the
	/// current chatTimer value.
	/// </summary>
	public void HandleChatResult() {
		string text = GameMain.CardEntry.PrimaryField.GetText();
		if (!text.Equals(string.Empty)) {
			ServerMessenger.GetInstance().SendChatText(text);
		}
		chatCooldown = chatTimer;
		if (text.Equals("dis")) {
			AppState.GetInstance().Disconnect();
		}
		GameMain.ClearDialog();
	}

	/// <summary>
	/// The slot is narrowed to sbyte before sending, so values above 127 wrap negative.
	/// </summary>
	private void UseItem(int slot) {
		ServerMessenger.GetInstance().TryUseItem((sbyte)slot);
	}

	/// <summary>
	/// Tiles the 33-pixel ground strip across the screen width plus one extra tile, at the view
	/// offset, so it stays fixed on screen while drawn in world coordinates.
	/// </summary>
	public void DrawGround(GuiPainter g) {
		for (int i = 0; i < (Screen2.ScreenWidth / 33) + 1; i++) {
			g.DrawIconAt(BarImage, CursorController.ViewX + (i * 33), Screen2.ScreenHeight - 17 + CursorController.ViewY, 0, false);
		}
	}

	public void ShowMessage(string text, int x, int y) {
		HasMessage = true;
		BannerText = text;
		MessageX = x;
		MessageY = y;
	}

	/// <summary>
	/// Builds the action menu for key 13. Camera is always listed, and Use skill and Skip appear
	/// under the same conditions as their touch buttons. On a remote player's turn no menu opens
	/// and camera mode is toggled directly.
	/// </summary>
	private void ShowActionMenu() {
		if (MatchModel.IsActivePlayerLocal()) {
			ObjectList menu = new ObjectList("vMenu");
			menu.Add(new MenuButton("Camera", this, 1016, null));
			if (PlayerManager.GetActivePlayer().CanUseItem && !PlayerManager.GetActivePlayer().ItemUsed && (PlayerManager.GetActivePlayer().ShotPower == 0f) && (PlayerManager.GetActivePlayer().SecondShotPower == 0f)) {
				menu.Add(new MenuButton(Strings.UseSkill(), this, 1002, null));
			}
			if (MatchModel.IsActivePlayerLocal() && !ShootingController.IsActive && PlayerManager.GetCurrentPlayer().CanAct && PlayerManager.GetActivePlayer().ShotPower == 0f && (PlayerManager.GetActivePlayer().SecondShotPower == 0f)) {
				menu.Add(new MenuButton(Strings.SkipTurn(), this, 1004, null));
			}
			GameMain.Scene.Initialize(menu, 3);
		} else {
			perform(1016, null);
		}
	}

	public void AddTimeBomb(DropItem bomb) {
		TimeBombs.Add(bomb);
		RequestRedraw();
	}

	/// <summary>
	/// Only the first bomb whose Value matches is affected. It is flagged for collection and a hole
	/// of size 57 is cut at its position, and the method returns there. RequestRedraw runs only
	/// when no bomb matched.
	/// </summary>
	public void ActivateTimeBomb(int value) {
		for (int i = 0; i < TimeBombs.GetCount(); i++) {
			DropItem bomb = (DropItem)TimeBombs.GetAt(i);
			if (bomb.Value == value) {
				bomb.PendingCollect = true;
				Map.MakeHole(bomb.PosX, bomb.PosY, 57);
				return;
			}
		}
		RequestRedraw();
	}

	/// <summary>
	/// Starts a 20-tick redraw countdown; RequestLongRedraw below uses 1000 ticks. The clock is
	/// woken only when the game screen is the current screen.
	/// </summary>
	public static void RequestRedraw() {
		GameMain.CountdownLimit = 20;
		GameMain.CountdownTicks = 0;
		GameMain.IsCountingDown = true;
		if (GameMain.CurrentScreen == GameMain.GameScreenView) {
			Clock.Wake();
		}
	}

	public static void RequestLongRedraw() {
		GameMain.CountdownLimit = 1000;
		GameMain.CountdownTicks = 0;
		GameMain.IsCountingDown = true;
		if (GameMain.CurrentScreen == GameMain.GameScreenView) {
			Clock.Wake();
		}
	}

	/// <summary>
	/// Leaves the board and returns to the main menu, only once the bootstrap flag is set. The tip
	/// screen shows during teardown, and textures are released before the battle is reset.
	/// </summary>
	public void ReloadScene() {
		if (GameBootstrap2.IsReady) {
			TipScreen.GetInstance().SwitchToMe();
			ServerMessenger.GetInstance().SendLeaveBoard();
			ReleaseTextures();
			ResetBattle();
			MainMenu.GetInstance().SwitchToMe();
		}
	}

	/// <summary>
	/// Boss auto state is cleared even when the bootstrap flag is false, but the screen changes
	/// only when it is true. A training match goes to the main menu and clears training mode; any
	/// other match returns to the boss room with its map selection reset.
	/// </summary>
	public void RestartMatch() {
		BossAutoController.ClearState(false);
		if (GameBootstrap2.IsReady) {
			ReleaseTextures();
			ResetBattle();
			if (IsTrainingMode) {
				TipScreen.GetInstance().SwitchToMe();
				ServerMessenger.GetInstance().SendLeaveBoard();
				IsTrainingMode = false;
				MainMenu.GetInstance().SetMenu(0, 0);
				MainMenu.GetInstance().SwitchToMe();
			} else {
				GameMain.BossRoom.ResetMapSelection();
				GameMain.BossRoom.SwitchToMe();
			}
			Clock.Resume();
		}
		// This loop runs whether or not the screen changed. Every player gets LeaveState 0 and any
		// pending look applied, so PlayerManager.Players must be non-null.
		for (int i = 0; i < PlayerManager.Players.Length; i++) {
			if (PlayerManager.Players[i] != null) {
				PlayerManager.Players[i].LeaveState = 0;
				PlayerManager.Players[i].ApplyPendingLook();
			}
		}
	}

	/// <summary>
	/// Returns to the main menu after applying each player's pending look. Unlike RestartMatch, it
	/// does nothing past the boss reset when the bootstrap flag is false and never leaves the
	/// board.
	/// </summary>
	public void RefreshScene() {
		BossAutoController.ResetAll();
		if (!GameBootstrap2.IsReady) {
			return;
		}
		for (int i = 0; i < PlayerManager.Players.Length; i++) {
			if (PlayerManager.Players[i] != null) {
				PlayerManager.Players[i].ApplyPendingLook();
			}
		}
		ReleaseTextures();
		ResetBattle();
		MainMenu.GetInstance().SetMenu(0, 0);
		MainMenu.GetInstance().SwitchToMe();
		Clock.Resume();
	}

	private void OpenMenu() {
		GameMain.Menu.ShowMenuTab();
		GameMain.Menu.Enter();
	}

	/// <summary>
	/// Slides the weapon list 10 pixels per frame toward weaponListHeight when open, or toward 0
	/// when closed, clamping at the end. With height 105 the offset goes 0, 10, ..., 100, then 105.
	/// </summary>
	private void UpdateWeaponListSlide() {
		if (IsWeaponListOpen) {
			if (weaponListOffset + 10 < weaponListHeight) {
				weaponListOffset += 10;
				return;
			}
			weaponListOffset = weaponListHeight;
			return;
		}
		if (weaponListOffset - 10 > 0) {
			weaponListOffset -= 10;
			return;
		}
		weaponListOffset = 0;
	}

	/// <summary>
	/// The banner slides in by bannerSpeed until x reaches 0, holds for 51 frames, then slides out
	/// while x is at least -82. With speed 10 it leaves through 0, -10, ..., -80 and stops at -90.
	/// </summary>
	public void UpdateBanner() {
		if (IsBannerShowing) {
			bannerX += bannerSpeed;
			if (bannerX >= 0) {
				bannerX = 0;
				bannerHoldFrames++;
				if (bannerHoldFrames > 50) {
					IsBannerShowing = false;
					bannerHoldFrames = 0;
					return;
				}
			}
		} else if (bannerX >= -82) {
			bannerX -= bannerSpeed;
		}
	}

	/// <summary>
	/// Two flag tiles form the body. The third piece alternates between two frames every 4 frames
	/// with a 1-pixel bob, and the subtext is drawn centred on top.
	/// </summary>
	public void DrawBanner(GuiPainter g) {
		int y = bannerY + 8;
		g.DrawIconAt(FlagBanner.flagFrames[1], bannerX, y, 0, true);
		g.DrawIconAt(FlagBanner.flagFrames[1], bannerX + 10, y, 0, true);
		if (GameMain.FrameCount % 8 < 4) {
			g.DrawIconAt(FlagBanner.flagFrames[2], bannerX + 50, y + 1, 0, true);
		} else {
			g.DrawIconAt(FlagBanner.flagFrames[3], bannerX + 50, y, 0, true);
		}
		TextStyle.Title.DrawString(g, BannerSubtext, bannerX + 32, bannerY + 17, 2);
	}

	/// <summary>
	/// Reveals count only once the map is ready. Either an actor in focus or a non-empty queue
	/// blocks input and camera updates.
	/// </summary>
	internal bool HasPendingActors { get { return IsMapReady && ((revealActor != null) || (pendingActors.Count > 0)); } }

	internal bool CanSwitchTurn { get { return !ShootingController.IsActive && (IsIntroPlaying || HasPendingActors); } }

	/// <summary>
	/// True between reveal phases: actors are queued, but no reveal end time has been set yet.
	/// </summary>
	internal bool IsWaitingForFinish { get { return HasPendingActors && (revealEnd == 0f); } }

	internal bool ContainsActor(Player actor) {
		return actor.IsConcealed && pendingActors.Contains(actor);
	}

	/// <summary>
	/// During an active reconnected match, actors skip the reveal queue and their flash is cleared
	/// immediately.
	/// </summary>
	internal void RegisterActor(Player actor) {
		if (MatchReconnectHandler.IsInActiveMatch) {
			actor.ClearFlash();
			return;
		}
		pendingActors.Add(actor);
	}

	/// <summary>
	/// An actor stays valid only while it is the exact object in its own owner slot and has not
	/// left. A slot reassigned to another player invalidates it.
	/// </summary>
	private static bool IsActorValid(Player actor) {
		return (actor != null) && (PlayerManager.Players != null) && (actor.OwnerSlot >= 0) && (actor.OwnerSlot < PlayerManager.Players.Length) && (PlayerManager.Players[actor.OwnerSlot] == actor) && (actor.LeaveState == 0);
	}

	/// <summary>
	/// Clears every queued and revealed actor's flash, then empties the queue and resets the focus
	/// and timer. Without this, flashes would outlive a reset battle.
	/// </summary>
	private void ClearRevealQueue() {
		foreach (Player pending in pendingActors) {
			pending.ClearFlash();
		}
		foreach (Player revealed in revealedActors) {
			revealed.ClearFlash();
		}
		pendingActors.Clear();
		revealedActors.Clear();
		revealActor = null;
		revealEnd = 0f;
	}

	/// <summary>
	/// Reveals concealed actors in phases. When a phase starts, the camera eases over 0.24 s from
	/// the saved view to the first valid queued actor. Every queued actor then inside the scaled
	/// view, plus the focus actor, moves to the revealed list. The phase lasts at least 0.35 s, or
	/// longer if an actor's GetFlashAlpha returns more, and when it ends the revealed flashes are
	/// cleared and the next phase begins.
	/// </summary>
	private void UpdateReveal() {
		bool hadActor = revealActor != null;
		if (MatchReconnectHandler.IsInActiveMatch) {
			ClearRevealQueue();
		} else {
			float now = UnityEngine.Time.unscaledTime;
			if (revealEnd > now) {
				return;
			}
			if (revealEnd > 0f) {
				foreach (Player revealed in revealedActors) {
					revealed.ClearFlash();
				}
				revealedActors.Clear();
				revealActor = null;
				revealEnd = 0f;
			}
			// Actors that left, or whose slot now holds someone else, are dropped before the next
			// focus is chosen.
			pendingActors.RemoveAll(actor => !IsActorValid(actor));
			if (pendingActors.Count > 0) {
				// A new focus is picked only when the current one is invalid, which after a phase
				// ends means the actor was set to null. Its start time and starting view are
				// recorded for the ease, and HUD and touch state are reset so a gesture in
				// progress does not carry over.
				if (!IsActorValid(revealActor)) {
					revealActor = pendingActors[0];
					revealStart = now;
					revealFromX = CursorController.ViewX;
					revealFromY = CursorController.ViewY;
					BattleHud.ResetHudState();
					GameMain.ResetTouchState();
				}
				if (now - revealStart < 0.24f) {
					return;
				}
				UpdateRevealCamera(now);
				UnityEngine.Rect view = MapZoom.ScaledViewRect;
				float duration = 0.35f;
				// Reverse iteration lets RemoveAt drop entries without skipping the next one.
				// Visibility is tested 12 pixels above the actor's position.
				for (int i = pendingActors.Count - 1; i >= 0; i--) {
					Player actor = pendingActors[i];
					if (actor == revealActor || view.Contains(new UnityEngine.Vector2((float)actor.PosX, (float)(actor.PosY - 12)))) {
						pendingActors.RemoveAt(i);
						revealedActors.Add(actor);
						duration = UnityEngine.Mathf.Max(duration, actor.GetFlashAlpha(now));
					}
				}
				revealEnd = now + duration;
				return;
			}
			revealActor = null;
		}
		// When a reveal sequence has just drained and the camera is in mode 4, it returns to the
		// active slot if that slot holds a player.
		if (hadActor && CursorController.CurrentMode == 4 && PlayerManager.Players != null && (PlayerManager.ActiveSlot >= 0) && (PlayerManager.ActiveSlot < PlayerManager.Players.Length) && (PlayerManager.Players[PlayerManager.ActiveSlot] != null)) {
			ActorCommands.SelectUnit(PlayerManager.ActiveSlot);
		}
	}

	/// <summary>
	/// Smoothstep easing: t runs from 0 to 1 over 0.24 s and is shaped as t*t*(3-2t), so t = 0.25
	/// gives 0.15625 and t = 0.5 gives 0.5. The camera moves toward a point 20 pixels above the
	/// actor. Draw also calls this each frame during the ease so the motion is drawn at frame rate.
	/// </summary>
	private void UpdateRevealCamera(float now) {
		float t = UnityEngine.Mathf.Clamp01((now - revealStart) / 0.24f);
		ActorCommands.LerpToView(revealActor.PosX, revealActor.PosY - 20, revealFromX, revealFromY, t * t * (3f - (2f * t)));
	}

	/// <summary>
	/// Per-frame simulation. Before the map is ready, only the clock ticks. After the result has
	/// settled, a boss auto-rental run restarts itself once autoRepeatTime passes.
	/// </summary>
	public override void Update() {
		BossAutoRental.Tick();
		if (!IsMapReady) {
			Clock.Tick();
			return;
		}
		if (BossAutoRental.CanRepeat && !BossAutoRental.Visible && BossAutoController.IsBossMode && !string.IsNullOrEmpty(ResultText) && GameBootstrap2.IsReady && (resultY <= resultTargetY) && UnityEngine.Time.unscaledTime >= autoRepeatTime) {
			RestartMatch();
			return;
		}
		// The intro ends when TryDrawNext returns false, or at once during a reconnected match.
		// ApplyPendingAction then clears IsIntroPlaying, so the reveal step below already runs in
		// the same frame.
		if (IsIntroPlaying) {
			if (MatchReconnectHandler.IsInActiveMatch || !targetMarker.TryDrawNext(ActorCommands, PlayerManager.Players)) {
				ApplyPendingAction();
			}
		}
		if (!IsIntroPlaying) {
			UpdateReveal();
			if (!HasPendingActors) {
				// Boss auto-play acts only when no reveal is pending, so it never moves during a
				// reveal.
				BossAutoController.PlayTurn(PlayerManager.GetCurrentPlayer());
			}
		}
		UpdateWaterLevel();
		if (!IsIntroPlaying) {
			UpdateBanner();
		}
		BackgroundRenderer.MoveClouds();
		BackgroundRenderer.MoveSunRays();
		// Advances the turn arrow through frames 0 to 5, one step every 4 frames. Draw uses it as
		// a pixel nudge on the turn icon.
		if (GameMain.FrameCount % 4 == 0) {
			turnArrowFrame++;
			if (turnArrowFrame > 5) {
				turnArrowFrame = 0;
			}
		}
		// The move marker stays visible for 8 frames after a tap-to-move, and the current player
		// is kept out of idle meanwhile.
		if (PlayerManager.GetCurrentPlayer() != null && PlayerManager.GetCurrentPlayer().ShowMoveMarker) {
			PlayerManager.GetCurrentPlayer().IsIdle = false;
			aimBlinkFrame++;
			if (aimBlinkFrame > 7) {
				aimBlinkFrame = 0;
				PlayerManager.GetCurrentPlayer().ShowMoveMarker = false;
			}
		}
		if (ResultPanelTimer < 200) {
			ResultPanelTimer++;
		}
		UpdateResultPanel();
		if (BackParticles != null) {
			BackParticles.Update();
		}
		if (FrontParticles != null) {
			FrontParticles.Update();
		}
		// Floating texts are removed once they are more than 100 pixels left of the view.
		if (FloatingTexts != null && FloatingTexts.GetCount() > 0) {
			for (int i = 0; i < FloatingTexts.GetCount(); i++) {
				MovingBlock block = (MovingBlock)FloatingTexts.GetAt(i);
				block.Advance();
				if (block.PosX < CursorController.ViewX - 100) {
					FloatingTexts.RemoveItem(block);
					block = null;
				}
			}
		}
		EffectManager.UpdateAll();
		// Most AimState highlights clear themselves after 11 frames. State 4 and the idle state -1
		// are exempt.
		if (AimState != -1 && AimState != 4) {
			AimStateTimer++;
			if (AimStateTimer > 10) {
				AimStateTimer = 0;
				AimState = -1;
			}
		}
		// The product is shifted right by 10, which divides it by 1024, to give the wind pointer's
		// pixel offset from its dial centre for DrawWind.
		windArrowX = 12 * GameUtil.Cos(WindAngle) >> 10;
		windArrowY = 12 * GameUtil.Sin(WindAngle) >> 10;
		UpdateWeaponListSlide();
		if (IsTrainingMode) {
			tutorial.UpdateTutorial();
		}
		if (chatCooldown > 0) {
			chatCooldown--;
		}
		TickChatTimer();
		// The cursor controller updates the view only outside the intro and reveals, because those
		// move the camera themselves.
		if (!IsIntroPlaying && !HasPendingActors) {
			ActorCommands.UpdateView();
		}
		ProjectileList.Tick();
		Clock.Tick();
		MatchModel.UpdateTurn();
		// speedTicker sets how many simulation steps this frame gets. Bombs and effects advance
		// that many times, and zero steps freezes them. Each effect step first checks the effect
		// is still listed, so one that removes itself stops updating at once.
		int steps = speedTicker.Advance();
		for (int j = 0; j < steps; j++) {
			BombList.Update();
		}
		// Time bombs fall once per frame whatever the battle speed.
		for (int k = 0; k < TimeBombs.GetCount(); k++) {
			DropItem bomb = (DropItem)TimeBombs.GetAt(k);
			if (bomb != null) {
				bomb.Fall();
			}
		}
		for (int l = 0; l < EffectList.GetCount(); l++) {
			VisualEffect effect = (VisualEffect)EffectList.GetAt(l);
			for (int m = 0; m < steps && EffectList.Contains(effect); m++) {
				effect.Update();
			}
		}
		CameraTarget.Advance();
		// FrameCounter wraps after 10000 so it never overflows. DrawArrow uses it for the bounce.
		FrameCounter++;
		if (FrameCounter > 10000) {
			FrameCounter = 0;
		}
		// The result slide moves up 1 pixel per frame until it passes 50, then stops and resets to
		// 15 pixels above mid-screen.
		if (isResultSliding) {
			resultSlideY--;
			if (resultSlideY < 50) {
				isResultSliding = false;
				resultSlideY = Screen2.ScreenHeight / 2 - 15;
			}
		}
		if (isDropping) {
			dropY--;
			if (dropY < PlayerManager.Players[dropSlot].PosY + 100) {
				isDropping = false;
			}
		}
	}

	/// <summary>
	/// Moves the water a quarter of the remaining gap each frame: level 600 with target 500 goes to
	/// 575, then 557. The arithmetic shift rounds toward negative infinity. A level 1 to 3 above
	/// the target therefore stays where it is, while a level below the target always reaches it.
	/// </summary>
	private void UpdateWaterLevel() {
		if (TargetWaterLevel != -1000 && WaterLevel != TargetWaterLevel) {
			WaterStep = (short)(WaterLevel - TargetWaterLevel);
			WaterLevel -= (short)(WaterStep >> 2);
		}
	}

	/// <summary>
	/// Draws water in 24-pixel columns: an animated surface tile centred on WaterLevel, switching
	/// frames every two frames, and solid tiles from 12 pixels below the surface down to the map
	/// bottom. Columns left of the view are skipped.
	/// </summary>
	private void DrawWater(GuiPainter g) {
		if (TargetWaterLevel == -1000) {
			return;
		}
		for (int i = 0; i < MapManager.MapWidth; i += 24) {
			if (i > CursorController.ViewX - 24 && i < CursorController.ViewX + MapManager.MapWidth) {
				TileSheet tiles = WaterTiles;
				int frame;
				if (GameMain.FrameCount % 4 > 1) {
					frame = 0;
				} else {
					frame = 1;
				}
				tiles.DrawTile(frame, i, WaterLevel - 12, 0, 0, g, false);
				for (int j = WaterLevel + 12; j < MapManager.MapHeight; j += 24) {
					if (j > CursorController.ViewY - 24 && j < CursorController.ViewY + MapManager.MapHeight) {
						g.DrawIconAt(WaterTile, i, j, 0, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Watches training progress. Once a step's condition holds, TutorialStep becomes -1 so the
	/// hint does not repeat, and the hint's button sends a status that perform chains. Step 0 leads
	/// through 1009 and 1010 to step 1, step 1 through 1011 to 1013 to step 2, step 2 through 1014
	/// to step 3, and step 3 through 1015 back to 0 and out of training.
	/// </summary>
	private void UpdateTutorialStep() {
		switch (TutorialStep) {
		case 0:
			if (!PlayerManager.Players[0].HasMoved) {
				TutorialStep = -1;
				GameMain.ShowMessage(Strings.TutorialHint1(), new MenuButton(string.Empty, this, 1009, null));
				return;
			}
			break;
		case 1:
			if (PlayerManager.Players[0].StaminaUsed > 20f) {
				TutorialStep = -1;
				GameMain.ShowMessage(Strings.TutorialHint3(), new MenuButton(string.Empty, this, 1011, null));
				return;
			}
			break;
		case 2:
			if (PlayerManager.Players[1].PosY > 514) {
				TutorialStep = -1;
				GameMain.ShowMessage(Strings.TutorialHint6(), new MenuButton(string.Empty, this, 1014, null));
				return;
			}
			break;
		case 3:
			if ((PlayerManager.GetCurrentPlayer().Hp == 100) || (PlayerManager.Players[1].PosY > MapManager.MapHeight) || (PlayerManager.GetCurrentPlayer().PosY > MapManager.MapHeight)) {
				TutorialStep = -1;
				GameMain.ShowMessage(Strings.TutorialHint7(), new MenuButton(string.Empty, this, 1015, null));
				return;
			}
			break;
		}
	}

	/// <summary>
	/// Positive amounts get a leading "+"; zero and negative amounts show their own sign, so 25
	/// becomes " +25" and -25 becomes " -25", followed by the HP unit.
	/// </summary>
	public void ShowDamageText(int damage, int playerId) {
		int slot = PlayerManager.FindPlayerSlot(playerId);
		if (PlayerManager.Players != null && slot >= 0 && slot < PlayerManager.Players.Length && PlayerManager.Players[slot] != null) {
			if (damage > 0) {
				ShowFloatText(playerId, " +" + damage.ToString() + Strings.HpUnit());
				return;
			}
			ShowFloatText(playerId, " " + damage.ToString() + Strings.HpUnit());
		}
	}

	/// <summary>
	/// Switches the scene into result mode. All overlays and pending actions are closed, the
	/// auto-repeat deadline is set, and a null item list becomes empty. The banner starts at half
	/// height and rises to 50 pixels above it, or 60 on screens shorter than 200, plus 10 more when
	/// items were won. With HalfHeight 160 and items, the target is 100, reached at 4 pixels per
	/// frame.
	/// </summary>
	public void FinishMatch(sbyte result, int exp, int money, short badge, short[] items) {
		ClearPendingAction();
		ClearRevealQueue();
		if (GameMain.Menu != null) {
			GameMain.Menu.CloseMenu();
		}
		if (GameMain.Scene != null) {
			GameMain.Scene.Close();
		}
		GameMain.ClearDialog();
		BattleHud.ResetHudState();
		BossAutoRental.Finished();
		autoRepeatTime = UnityEngine.Time.unscaledTime + BossAutoRental.ResultDelay;
		items = items ?? new short[0];
		IsItemChoiceVisible = false;
		resultY = GameMain.HalfHeight;
		resultTargetY = GameMain.HalfHeight - 50;
		if (GameMain.ScreenHeight < 200) {
			resultTargetY = GameMain.HalfHeight - 60;
		}
		if (items.Length > 0) {
			resultTargetY -= 10;
		}
		resultFrames = 0;
		resultExp = exp;
		resultMoney = money;
		resultBadge = badge;
		resultItems = items;
		resultSlideY = Screen2.ScreenHeight / 2;
		isResultSliding = true;
		CameraTarget.Stop();
		// Result 2 is a draw, 1 sets the win text, and any other value sets the lose text.
		// ResolveWinners runs only when the computed winner equals the local player's Side. Win
		// and lose also choose their haptic pattern.
		if (result == 2) {
			ResultText = Strings.DrawText();
			MatchModel.ClearTurnFlags();
			Haptics.Play(Haptics.LosePattern, 10f);
		} else if (PlayerManager.Players[(int)LocalSlot] != null) {
			bool winner = false;
			if (result == 1) {
				ResultText = Strings.Win();
				winner = ((PlayerManager.Players[(int)LocalSlot].Side != Player.SideA) ? Player.SideB : Player.SideA);
				Haptics.Play(Haptics.WinPattern, 10f);
			} else {
				ResultText = Strings.Lose();
				winner = ((PlayerManager.Players[(int)LocalSlot].Side != Player.SideA) ? Player.SideA : Player.SideB);
				Haptics.Play(Haptics.LosePattern, 10f);
			}
			if (winner == PlayerManager.Players[(int)LocalSlot].Side) {
				MatchModel.ResolveWinners(winner);
			}
		}
		if (!GameMain.IsTouchDevice) {
			continueButton.IsHovered = true;
		}
		tutorial.Disabled = true;
		// Before the bootstrap flag is set, in the training flow, the board is left at once. A win
		// shows a message whose button, status 1000, completes training. Any other result offers a
		// retry through status 999.
		if (!GameBootstrap2.IsReady) {
			if (ResultText.Equals(Strings.Win())) {
				ServerMessenger.GetInstance().SendLeaveBoard();
				GameMain.ShowMessage("Xin chúc mừng, bạn đã hoàn thành phần chơi luyện tập", new MenuButton(Strings.Ok(), this, 1000, null));
			} else {
				ServerMessenger.GetInstance().SendLeaveBoard();
				GameMain.ShowMessage("Bạn phải chiến thắng đối thủ mới có thể đi tiếp, vui lòng chơi lại", new MenuButton(Strings.Ok(), this, 999, null));
			}
			Screen2.ClearInputState();
		}
	}

	/// <summary>
	/// Returns a pair {xs, ys} of seven points: two at base height 10 pixels either side, one 35
	/// pixels up, three 70 pixels up at -30, 0 and +30, and one 85 pixels up. count must be at
	/// least 7 because indices 0 to 6 are always written. The flash effect spawns one effect at
	/// each point.
	/// </summary>
	public static int[][] BuildArcPoints(int x, int y, int count) {
		int[] xs = new int[count];
		int[] ys = new int[count];
		xs[6] = x - 10;
		ys[6] = y;
		xs[5] = x + 10;
		ys[5] = y;
		xs[4] = x;
		ys[4] = y - 35;
		xs[3] = x;
		ys[3] = y - 70;
		xs[2] = x - 30;
		ys[2] = y - 70;
		xs[1] = x + 30;
		ys[1] = y - 70;
		xs[0] = x;
		ys[0] = y - 85;
		return new int[][] { xs, ys };
	}

	/// <summary>
	/// Value 1 restores sight and any other value blinds the slot. For the local slot, IsBlinded
	/// also makes DrawWorld cover the map in white.
	/// </summary>
	public void SetActorVisibility(sbyte slot, sbyte visible) {
		if (visible == 1) {
			PlayerManager.Players[(int)slot].IsBlind = false;
			if (slot == LocalSlot) {
				IsBlinded = false;
			}
		} else {
			PlayerManager.Players[(int)slot].IsBlind = true;
			GameUtil.Log(PlayerManager.Players[(int)slot].NameText + " CAN NOT SEE");
			if (slot == LocalSlot) {
				IsBlinded = true;
			}
		}
		RequestRedraw();
	}

	public void ClearActorAttacked(sbyte slot) {
		PlayerManager.Players[(int)slot].WasAttacked = false;
		ActorCommands.SelectUnit(slot);
		RequestRedraw();
	}

	public void ClearActorOffline(sbyte slot) {
		PlayerManager.Players[(int)slot].IsOffline = false;
		ActorCommands.SelectUnit(slot);
		RequestRedraw();
	}

	/// <summary>
	/// Control 1 unlocks the slot. Control 2 locks and stuns it and halts any walk by setting its
	/// target to its current position; a player in State 1 drops to State 0 and picks a new aim
	/// frame. Other values lock without stunning. Out-of-range or empty slots are ignored.
	/// </summary>
	public void SetActorControl(sbyte slot, sbyte control) {
		if ((PlayerManager.Players != null) && slot >= 0 && slot < PlayerManager.Players.Length && (PlayerManager.Players[(int)slot] != null)) {
			PlayerManager.Players[(int)slot].IsStunned = (control == 2);
			if (control == 1) {
				PlayerManager.Players[(int)slot].IsControlLocked = false;
			} else {
				PlayerManager.Players[(int)slot].IsControlLocked = true;
				if (control == 2) {
					Player actor = PlayerManager.Players[(int)slot];
					actor.IsWalking = false;
					actor.IsMoving = false;
					actor.TargetX = actor.PosX;
					actor.TargetY = actor.PosY;
					if (actor.State == 1) {
						actor.State = 0;
						actor.ChooseAimFrame();
					}
				}
			}
			RequestRedraw();
		}
	}

	public void MarkActorReady(sbyte slot) {
		PlayerManager.Players[(int)slot].IsReady = true;
		RequestRedraw();
	}

	/// <summary>
	/// Draws the touch HUD for the local turn. The skill fill shows SkillEnergy*13/100 rows of the
	/// 21-wide fill image, so energy 50 gives 6 rows. At 100 the full icon blinks, hidden 3 frames
	/// out of every 10. The function and list icons always appear outside training; during training
	/// they appear only after tutorial steps 6 and 5.
	/// </summary>
	public void DrawHud(GuiPainter g, int x, int y) {
		if (MatchModel.IsActivePlayerLocal()) {
			SafeAreaGui.DrawSprite(g, MoveIcon, 0, Screen2.ScreenHeight, GameUtil.FlagSetE, false);
			if (!Player.IsAimMode) {
				SafeAreaGui.DrawSprite(g, ShotIcon, Screen2.ScreenWidth, Screen2.ScreenHeight, GameUtil.FlagSetF, false);
			}
			if (AimState == 12) {
				SafeAreaGui.DrawSprite(g, PowerImage1, GameMain.HalfWidth - 30, Screen2.ScreenHeight - 46, 0, false);
			} else {
				SafeAreaGui.DrawSprite(g, PowerImage0, GameMain.HalfWidth - 30, Screen2.ScreenHeight - 44, 0, false);
			}
			if (AimState == 13) {
				SafeAreaGui.DrawSpriteRegion(g, PowerImage1, 0, 0, 33, 33, 3, GameMain.HalfWidth + 30, Screen2.ScreenHeight - 46, 0, false);
			} else {
				SafeAreaGui.DrawSpriteRegion(g, PowerImage0, 0, 0, 33, 33, 3, GameMain.HalfWidth + 30, Screen2.ScreenHeight - 44, 0, false);
			}
			if (Player.IsAimMode) {
				SafeAreaGui.DrawSprite(g, SkipImage, Screen2.ScreenWidth - 25, Screen2.ScreenHeight - 42, 0, true);
				SafeAreaGui.DrawSprite(g, SkillImage, Screen2.ScreenWidth - 50, Screen2.ScreenHeight - 40, 0, true);
				if ((PlayerManager.GetCurrentPlayer().SkillEnergy == 100)) {
					if (GameMain.FrameCount % 10 > 2) {
						SafeAreaGui.DrawSprite(g, SkillFillImage, Screen2.ScreenWidth - 50, Screen2.ScreenHeight - 40, 0, true);
					}
				} else {
					int fill = PlayerManager.GetCurrentPlayer().SkillEnergy * 13 / 100;
					SafeAreaGui.DrawSpriteRegion(g, SkillFillImage, 0, 0, 21, fill, 0, Screen2.ScreenWidth - 50, Screen2.ScreenHeight - 40, 0, false);
				}
			} else {
				SafeAreaGui.DrawSprite(g, SkipImage, Screen2.ScreenWidth - 30, Screen2.ScreenHeight - 63, 0, true);
				SafeAreaGui.DrawSprite(g, SkillImage, Screen2.ScreenWidth - 60, Screen2.ScreenHeight - 50, 0, true);
				if ((PlayerManager.GetCurrentPlayer().SkillEnergy == 100)) {
					if (GameMain.FrameCount % 10 > 2) {
						SafeAreaGui.DrawSprite(g, SkillFillImage, Screen2.ScreenWidth - 60, Screen2.ScreenHeight - 50, 0, true);
					}
				} else {
					int fill2 = PlayerManager.GetCurrentPlayer().SkillEnergy * 13 / 100;
					SafeAreaGui.DrawSpriteRegion(g, SkillFillImage, 0, 0, 21, fill2, 0, Screen2.ScreenWidth - 60, Screen2.ScreenHeight - 50, 0, false);
				}
			}
		}
		if (!IsTrainingMode || GameBootstrap2.IsReady) {
			SafeAreaGui.DrawSprite(g, FunctionIcon, Screen2.ScreenWidth, 0, GameUtil.FlagSetC, false);
		}
		if (IsTrainingMode && !GameBootstrap2.IsReady && tutorial.StepIndex > 6) {
			SafeAreaGui.DrawSprite(g, FunctionIcon, Screen2.ScreenWidth, 0, GameUtil.FlagSetC, false);
		}
		if (!IsTrainingMode || GameBootstrap2.IsReady) {
			SafeAreaGui.DrawSprite(g, ListImage, 0, 0, 0, false);
		}
		if (IsTrainingMode && !GameBootstrap2.IsReady && tutorial.StepIndex > 5) {
			SafeAreaGui.DrawSprite(g, ListImage, 0, 0, 0, false);
		}
	}

	/// <summary>
	/// Compacts Player.Items into itemChoices, listing the indices of non-null slots in order.
	/// Items [null, A, null, B] give itemChoices [1, 3] with itemChoiceCount 2.
	/// </summary>
	public static void BuildItemSlots() {
		itemChoiceCount = 0;
		int count;
		for (int i = 0; i < Player.Items.Length; i++) {
			if (Player.Items[i] != null) {
				itemChoiceCount++;
			}
		}
		itemChoices = new int[itemChoiceCount];
		count = 0;
		for (int j = 0; j < Player.Items.Length; j++) {
			if (Player.Items[j] != null) {
				itemChoices[count] = j;
				count++;
				if (count == itemChoiceCount) {
					return;
				}
			}
		}
		for (int k = count; k < itemChoiceCount; k++) {
			itemChoices[count] = -1;
		}
	}

	/// <summary>
	/// The quick item picker, used only when BattleHud is unsupported. Without touch, keys 1, 3, 7,
	/// 9 and 11 pick choices 0 to 4, matching the itemKeys labels, and each key is consumed.
	/// </summary>
	private void HandleItemChoice() {
		if (BattleHud.IsSupported) {
			IsItemChoiceVisible = false;
			return;
		}
		if (!IsItemChoiceVisible || itemChoiceCount == 0) {
			return;
		}
		if (!GameMain.IsTouchDevice) {
			if (GameMain.KeyPressed[1]) {
				if (itemChoices[0] != -1) {
					ServerMessenger.GetInstance().TryUseItem((sbyte)itemChoices[0]);
				}
				GameMain.KeyPressed[1] = false;
			}
			if (itemChoiceCount > 1 && GameMain.KeyPressed[3]) {
				if (itemChoices[1] != -1) {
					ServerMessenger.GetInstance().TryUseItem((sbyte)itemChoices[1]);
				}
				GameMain.KeyPressed[3] = false;
			}
			if (itemChoiceCount > 2 && GameMain.KeyPressed[7]) {
				if (itemChoices[2] != -1) {
					ServerMessenger.GetInstance().TryUseItem((sbyte)itemChoices[2]);
				}
				GameMain.KeyPressed[7] = false;
			}
			if (itemChoiceCount > 3 && GameMain.KeyPressed[9]) {
				if (itemChoices[3] != -1) {
					ServerMessenger.GetInstance().TryUseItem((sbyte)itemChoices[3]);
				}
				GameMain.KeyPressed[9] = false;
			}
			if (itemChoiceCount > 4 && GameMain.KeyPressed[11]) {
				if (itemChoices[4] != -1) {
					ServerMessenger.GetInstance().TryUseItem((sbyte)itemChoices[4]);
				}
				GameMain.KeyPressed[11] = false;
			}
		}
		if (!GameMain.IsPointerReleased) {
			return;
		}
		// The picker buttons are 20 pixels wide with 10-pixel gaps, centred: x = (ScreenWidth -
		// (n*20 + (n-1)*10)) / 2 + i*30. With width 480 and 3 choices the row starts at 200, then
		// 230 and 260. A tapped choice is set to -1 so it disappears, and the picker closes.
		for (int i = 0; i < itemChoiceCount; i++) {
			if (itemChoices[i] != -1) {
				int x = (GameMain.ScreenWidth - (itemChoiceCount * 20 + (itemChoiceCount - 1) * 10) >> 1) + i * 30;
				int y = GameMain.ScreenHeight - 70;
				if (GameMain.IsTouchInArea(x, y, 20, 20)) {
					if (itemChoices[i] != -1) {
						ServerMessenger.GetInstance().TryUseItem((sbyte)itemChoices[i]);
					}
					itemChoices[i] = -1;
					GameMain.IsPointerReleased = false;
					IsItemChoiceVisible = false;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Draws the picker with the same layout as HandleItemChoice. Category 5 items sit in a clipped
	/// selected frame, aligned right and vertically centred. Without touch, each slot also gets its
	/// key label on an orange tab.
	/// </summary>
	private void DrawItemChoices(GuiPainter g) {
		if (!IsItemChoiceVisible || itemChoiceCount == 0) {
			return;
		}
		for (int i = 0; i < itemChoiceCount; i++) {
			if (itemChoices[i] != -1) {
				int x = GameMain.ScreenWidth - (itemChoiceCount * 20 + (itemChoiceCount - 1) * 10) >> 1;
				if (Player.Items[itemChoices[i]].Template.Category == 5) {
					g.SetClip(x + i * 30, GameMain.ScreenHeight - 70, 20, 20);
					g.DrawIconAt(FrameBoxSelected, x + i * 30, GameMain.ScreenHeight - 70, 0, false);
					SpriteCache.DrawUnit(g, Player.Items[itemChoices[i]], (float)(x + i * 30 + 20), (float)(GameMain.ScreenHeight - 70 + 10), 0, GuiPainter.AlignCenterY | GuiPainter.AlignRight, true);
					g.SetClip(0, 0, Screen2.ScreenWidth, Screen2.ScreenHeight);
				} else {
					SpriteCache.DrawUnit(g, Player.Items[itemChoices[i]], (float)(x + i * 30), (float)(GameMain.ScreenHeight - 70), 0, 0, true);
				}
				if (!GameMain.IsTouchDevice) {
					g.SetColor(16744448);
					g.FillRect(x + i * 30 + 1, GameMain.ScreenHeight - 70 + 23, 18, 12, false);
					TextStyle.TeamRed.DrawString(g, itemKeys[i], x + i * 30 + 10, GameMain.ScreenHeight - 70 + 24, 2);
				}
			}
		}
	}

	/// <summary>
	/// Draws the world in layers, inside MapZoom's scaled pass and offset by the view. Back
	/// particles and behind-effects come first, then the map, blind cover, floating texts, players
	/// between intro markers, popups, entity layers, bombs, projectiles, the super-power blast,
	/// front particles, front map, effects, overlays, fog, flash, bursts and water, with hints on
	/// top.
	/// </summary>
	private void DrawWorld(GuiPainter g) {
		if (BackParticles != null) {
			BackParticles.Draw(g);
		}
		EffectManager.DrawBehind(g);
		CursorController.ApplyViewOffset(g);
		// During a super power the world shakes horizontally by 3 pixels, one way on frames
		// divisible by 3 and the other way on the rest.
		if (isSuperPower) {
			int shake = GameMain.FrameCount % 3 != 0 ? -3 : 3;
			g.AddOffset(shake, 0);
		}
		Map.DrawMap(g);
		BossAutoController.DrawPathOverlay(g);
		// The blind cover converts the screen corners into world space, subtracts the painter
		// offset to cancel the view offset, and floors and ceils the edges so no border row shows
		// through.
		if (IsBlinded) {
			g.SetColor(16777215);
			UnityEngine.Vector2 topLeft = MapZoom.UnscalePoint(UnityEngine.Vector2.zero);
			UnityEngine.Vector2 bottomRight = MapZoom.UnscalePoint(new UnityEngine.Vector2((float)GameMain.ScreenWidth, (float)GameMain.ScreenHeight));
			int left = UnityEngine.Mathf.FloorToInt(topLeft.x);
			int top = UnityEngine.Mathf.FloorToInt(topLeft.y);
			g.FillRect(left - g.GetOffsetX(), top - g.GetOffsetY(), UnityEngine.Mathf.CeilToInt(bottomRight.x) - left, UnityEngine.Mathf.CeilToInt(bottomRight.y) - top, false);
		}
		if (FloatingTexts != null && FloatingTexts.GetCount() > 0) {
			for (int i = 0; i < FloatingTexts.GetCount(); i++) {
				MovingBlock block = (MovingBlock)FloatingTexts.GetAt(i);
				block.Draw(g);
			}
		}
		if (IsIntroPlaying) {
			targetMarker.DrawAnimated(g, false);
		}
		MatchModel.RenderPlayers(g, IsIntroPlaying ? targetMarker : null);
		if (IsIntroPlaying) {
			targetMarker.DrawAnimated(g, true);
		}
		DamagePopups.DrawAll(g);
		// Entity layers render here except FlagBanner, which DrawBanner draws separately in screen
		// space.
		for (int j = 0; j < GameMain.Layers.GetCount(); j++) {
			if (!(GameMain.Layers.GetAt(j) is FlagBanner)) {
				((Entity)GameMain.Layers.GetAt(j)).Render(g);
			}
		}
		if (MatchModel.IsActivePlayerLocal() && PlayerManager.GetCurrentPlayer().ShowMoveMarker) {
			g.DrawIconAt(SmallFrames[aimBlinkFrame % 2], PlayerManager.GetCurrentPlayer().TargetX, PlayerManager.GetCurrentPlayer().TargetY, 3, false);
		}
		for (int l = 0; l < TimeBombs.GetCount(); l++) {
			DropItem bomb = (DropItem)TimeBombs.GetAt(l);
			if (bomb != null) {
				bomb.Draw(g);
			}
		}
		EffectManager.DrawTop(g);
		for (int m = 0; m < PlayerManager.Players.Length; m++) {
			if ((PlayerManager.Players[m] != null) && PlayerManager.Players[m].IsControlLocked && !PlayerManager.Players[m].IsHidden) {
				g.DrawIconAt(VisualEffect.MarkTexture, PlayerManager.Players[m].PosX, PlayerManager.Players[m].PosY - 12, 3, false);
			}
		}
		BombList.Draw(g);
		ProjectileList.Draw(g);
		// The blast's timing runs in the draw pass. BlastSpeed grows by one each frame, so
		// BlastSize grows 1, 3, 6, 10, and so on. Once it stops qualifying for drawing it becomes
		// -1 and counts down to -20, when the effect ends and the clock resumes. Higher clock
		// levels draw a growing circle; low levels or disabled backgrounds fill the screen white.
		if (isSuperPower) {
			BlastSpeed++;
			if (BlastSize >= 0) {
				BlastSize += BlastSpeed;
			}
			if (BlastSize < 0) {
				BlastSize--;
				if (BlastSize == -20) {
					isSuperPower = false;
					BlastSize = 0;
					BlastSpeed = 0;
					Clock.Resume();
				}
			} else if ((BlastX - BlastSize > 0 || BlastSize < MapManager.MapWidth) && BlastSize > 0) {
				g.SetColor(16777215);
				if (!BackgroundRenderer.IsDisabled && (Clock.CurrentLevel != Clock.LevelLow) && (Clock.CurrentLevel != Clock.LevelLowest)) {
					g.DrawCoinIconDefault(BlastX - BlastSize, BlastY - BlastSize, 2 * BlastSize, 2 * BlastSize, 0, 360);
				} else {
					g.FillRect(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight, false);
				}
			} else {
				BlastSize = -1;
			}
		}
		// Front particles leave their own clip and offset, so the clip is reset and the view
		// offset reapplied before the remaining world layers.
		if (FrontParticles != null) {
			FrontParticles.Draw(g);
			g.SetClip(0, 0, Screen2.ScreenWidth, Screen2.ScreenHeight);
			CursorController.ApplyViewOffset(g);
		}
		if (MapManager.IsReloading) {
			Map.DrawFrontLayer(g);
		}
		for (int n = 0; n < EffectList.GetCount(); n++) {
			((VisualEffect)EffectList.GetAt(n)).Draw(g);
		}
		Map.DrawTopOverlays(g);
		if (!BattleBackgroundRenderer.IsDuskLoaded) {
			BackgroundRenderer.DrawFogStrips(g);
		}
		// The flash grows 30 pixels in radius and 60 in size each drawn frame. Once the radius
		// exceeds the screen width plus 100, seven type-7 effects spawn at the BuildArcPoints
		// positions around FlashX and FlashY, and the flash ends.
		if (IsFlashActive) {
			g.SetColor(16777215);
			g.DrawCoinIconDefault(CursorController.ViewX + GameMain.ScreenWidth / 2 - FlashRadius, CursorController.ViewY + GameMain.ScreenWidth / 2 - FlashRadius, FlashSize, FlashSize, 0, 360);
			FlashRadius += 30;
			FlashSize += 60;
			if (FlashRadius > GameMain.ScreenWidth + 100) {
				FlashRadius = 0;
				FlashSize = 0;
				int[][] points = BuildArcPoints(FlashX, FlashY, 7);
				for (int p = 0; p < 7; p++) {
					new VisualEffect(points[0][p], points[1][p], 7);
				}
				IsFlashActive = false;
			}
		}
		// Each burst spawns an effect every second frame at a random offset: the small one within
		// ±20 for 10 frames, the large one within ±50 for 30 frames followed by a clock pulse,
		// spark 30 frames, smoke and glow 60 frames. All five share BurstFrame, so bursts active
		// together advance the same counter.
		if (IsSmallBurst) {
			BurstFrame++;
			if (BurstFrame % 2 == 0) {
				new VisualEffect(BurstX + GameUtil.RandomRange(-20, 20), BurstY + GameUtil.RandomRange(-20, 20), 8);
			}
			if (BurstFrame == 10) {
				BurstFrame = 0;
				IsSmallBurst = false;
			}
		}
		if (IsLargeBurst) {
			BurstFrame++;
			if (BurstFrame % 2 == 0) {
				new VisualEffect(BurstX + GameUtil.RandomRange(-50, 50), BurstY + GameUtil.RandomRange(-50, 50), 8);
			}
			if (BurstFrame == 30) {
				BurstFrame = 0;
				IsLargeBurst = false;
				Clock.Pulse();
			}
		}
		if (IsSparkBurst) {
			BurstFrame++;
			if (BurstFrame % 2 == 0) {
				new VisualEffect(SparkX + GameUtil.RandomRange(-50, 50), SparkY + GameUtil.RandomRange(-50, 50), 14);
			}
			if (BurstFrame == 30) {
				BurstFrame = 0;
				IsSparkBurst = false;
			}
		}
		if (IsSmokeBurst) {
			BurstFrame++;
			if (BurstFrame % 2 == 0) {
				new VisualEffect(SmokeX + GameUtil.RandomRange(-50, 50), SmokeY + GameUtil.RandomRange(-50, 50), 0);
			}
			if (BurstFrame == 60) {
				BurstFrame = 0;
				IsSmokeBurst = false;
			}
		}
		if (IsGlowBurst) {
			BurstFrame++;
			if (BurstFrame % 2 == 0) {
				new VisualEffect(GlowX + GameUtil.RandomRange(-50, 50), GlowY + GameUtil.RandomRange(-50, 50), 15);
			}
			if (BurstFrame == 60) {
				BurstFrame = 0;
				IsGlowBurst = false;
			}
		}
		DrawWater(g);
		// Without touch, on the local AI-controlled turn with no scene menu open, a blinking hint
		// line is shown: one text while moving, another otherwise.
		if (!GameMain.Scene.IsOpen && PlayerManager.GetCurrentPlayer() != null && PlayerManager.GetCurrentPlayer().IsAiControlled() && MatchModel.IsActivePlayerLocal() && !GameMain.IsTouchDevice) {
			if (PlayerManager.GetCurrentPlayer().IsMoving) {
				if (GameMain.FrameCount % 5 > 2) {
					TextStyle.Yellow.DrawString(g, "Bấm phím bắn để canh góc", CursorController.ViewX + GameMain.HalfWidth, CursorController.ViewY + GameMain.ScreenHeight - 32, 2);
				}
			} else if (GameMain.FrameCount % 5 > 2) {
				TextStyle.Notice.DrawString(g, "Chế độ nhắm bắn được kích hoạt", CursorController.ViewX + GameMain.HalfWidth, CursorController.ViewY + GameMain.ScreenHeight - 32, 2);
			}
		}
		// When BattleHud is supported, target markers and the training hint are drawn here in
		// world space. Otherwise Draw draws them after the world pass.
		if (BattleHud.IsSupported && CursorController.CurrentMode != 0) {
			if (!IsIntroPlaying) {
				MatchModel.DrawTargetMarkers(g);
			}
			if (!IsIntroPlaying && IsTrainingMode && !GameBootstrap2.IsReady) {
				tutorial.DrawHint(g);
			}
		}
	}

	/// <summary>
	/// Edges the screen with the damage image in 3 of every 5 frames. It requires shake mode 2, the
	/// current player in State 8, backgrounds on and a loaded texture. Strips are the smaller of
	/// the texture width and half the shorter screen side. Left and right strips are drawn first,
	/// then the GUI matrix is rotated 90 degrees about the origin to draw top and bottom. The
	/// finally block restores matrix and colour even if drawing throws.
	/// </summary>
	private static void DrawDamageFlash(Player current) {
		if (CursorController.ShakeMode != 2 || GameMain.FrameCount % 5 <= 1 || current.State != 8 || BackgroundRenderer.IsDisabled || DamageImage == null || DamageImage.NativeTexture == null) {
			return;
		}
		UnityEngine.Texture2D texture = DamageImage.NativeTexture;
		float width = UnityEngine.Screen.width;
		float height = UnityEngine.Screen.height;
		float stripSize = UnityEngine.Mathf.Min((float)texture.width, UnityEngine.Mathf.Min(width, height) * 0.5f);
		UnityEngine.Matrix4x4 matrix = UnityEngine.GUI.matrix;
		UnityEngine.Color color = UnityEngine.GUI.color;
		try {
			UnityEngine.GUI.color = UnityEngine.Color.white;
			DrawEdgeStrips(texture, width, height, stripSize, 0f);
			UnityEngine.GUI.matrix = MapZoom.RotateMatrix(matrix, 90f, UnityEngine.Vector2.zero);
			DrawEdgeStrips(texture, height, width, stripSize, -width);
		} finally {
			UnityEngine.GUI.matrix = matrix;
			UnityEngine.GUI.color = color;
		}
	}

	/// <summary>
	/// The far strip uses texture coordinates (1, 0, -1, 1), which mirror the image horizontally,
	/// so the two strips are reflections of each other.
	/// </summary>
	private static void DrawEdgeStrips(UnityEngine.Texture2D texture, float width, float height, float stripSize, float offsetY = 0f) {
		UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(0f, offsetY, stripSize, height), texture, UnityEngine.ScaleMode.StretchToFill);
		UnityEngine.GUI.DrawTextureWithTexCoords(new UnityEngine.Rect(width - stripSize, offsetY, stripSize, height), texture, new UnityEngine.Rect(1f, 0f, -1f, 1f));
	}

	/// <summary>
	/// Renders a frame. Before the map is ready it shows only the background and a loading line,
	/// and with no current player it draws nothing. The intro marker drives the camera, or the
	/// reveal ease runs while a reveal phase is starting. The world is drawn scaled, then the
	/// damage flash. The HUD is skipped during the intro, and the BattleHud path returns early
	/// after its own HUD, chat and result overlay.
	/// </summary>
	public override void Draw(GuiPainter g) {
		if (!IsMapReady) {
			if (!BattleBackgroundRenderer.DrawBackground()) {
				BackgroundRenderer.DrawBackground(g);
			}
			TextStyle.Default.DrawString(g, "Đang tải địa hình...", GameMain.HalfWidth, GameMain.HalfHeight, 2);
			return;
		}
		Player current = PlayerManager.GetCurrentPlayer();
		if (current == null) {
			return;
		}
		if (IsIntroPlaying) {
			targetMarker.DrawCurrent(ActorCommands, UnityEngine.Time.unscaledTime);
		} else if (revealEnd == 0f && IsActorValid(revealActor)) {
			UpdateRevealCamera(UnityEngine.Time.unscaledTime);
		}
		if (!BattleBackgroundRenderer.DrawBackground()) {
			BackgroundRenderer.DrawBackground(g);
		}
		if (!GameMain.Menu.isActive) {
			GameMain.NotifyHeaderLayers(g);
		}
		MapZoom.RunScaled(g, new System.Action<GuiPainter>(DrawWorld));
		DrawDamageFlash(current);
		if (IsIntroPlaying) {
			return;
		}
		if (BattleHud.IsSupported && CursorController.CurrentMode != 0) {
			BattleHud.DrawHud(g);
			BattleHud.DrawAutoStatus();
			BattleChatPanel.DrawWindow();
			g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
			DrawBackground(g);
			BossAutoRental.Draw(true);
			BossAutoRental.Draw();
			return;
		}
		CursorController.ApplyViewOffset(g);
		CameraTarget.Draw(g);
		DrawWind(g);
		MatchModel.DrawTargetMarkers(g);
		if (!GameMain.Scene.IsOpen && GameMain.ActiveDialog == null && !IsWeaponListOpen) {
			DrawZoomHint(g);
		}
		if (ResultText.Equals(string.Empty) || ResultText == null) {
			if (CursorController.CurrentMode != 0 && !GameMain.Scene.IsOpen) {
				if (MatchModel.IsActivePlayerLocal() && PlayerManager.GetActivePlayer() != null) {
					DrawGround(g);
					float barX;
					float barWidth;
					if (GameMain.IsTouchDevice) {
						// On touch, the bars sit right of centre: barX = ViewX + 70 + (W-110)/2
						// and width = (W-170)/2, so W = 480 gives ViewX + 255 and 155. Without
						// touch they are centred with width (W-150)/2. Width never drops below 30.
						// Stamina extends left of barX and power right.
						barX = CursorController.ViewX + 70 + (Screen2.ScreenWidth - 110 >> 1);
						barWidth = Screen2.ScreenWidth - 170 >> 1;
					} else {
						barX = CursorController.ViewX + (Screen2.ScreenWidth >> 1);
						barWidth = Screen2.ScreenWidth - 150 >> 1;
					}
					if (barWidth < 30f) {
						barWidth = 30f;
					}
					DrawHpBar(g, barX, CursorController.ViewY + Screen2.ScreenHeight - 25 + 5, PlayerManager.GetCurrentPlayer().ShotPower, (int)PlayerManager.GetCurrentPlayer().PowerMark, PlayerManager.GetCurrentPlayer().StaminaUsed, (int)barWidth);
					if (PlayerManager.GetCurrentPlayer().HasSecondPower) {
						DrawEnergyBar(g, barX, CursorController.ViewY + Screen2.ScreenHeight - 25 + 5, PlayerManager.GetCurrentPlayer().SecondShotPower, (int)PlayerManager.GetCurrentPlayer().SecondPowerMark, PlayerManager.GetCurrentPlayer().StaminaUsed, (int)barWidth);
					}
					DrawAngle(g, (int)barX, CursorController.ViewY + Screen2.ScreenHeight - 25 + 8, PlayerManager.GetCurrentPlayer().Angle);
				}
				// This resets the painter to screen space, since the HUD below is positioned in
				// screen pixels, not world pixels.
				g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
				if (!IsIntroPlaying) {
					if (GameMain.IsTouchDevice) {
						DrawHud(g, (Screen2.ScreenWidth >> 1) + 70, Screen2.ScreenHeight - 25);
					} else {
						g.DrawIconAt(MenuButtonImage, Screen2.ScreenWidth - 35, Screen2.ScreenHeight - 20, 0, false);
						if (MatchModel.IsActivePlayerLocal()) {
							g.DrawIcon(ListImage, 0, 0, 35, 20, 1, 0, Screen2.ScreenHeight - 20, 0, false);
							g.DrawIconAt(SkillImage, Screen2.ScreenWidth - 25, Screen2.ScreenHeight - 50, 0, false);
							if (PlayerManager.GetCurrentPlayer().SkillEnergy == 100) {
								if (GameMain.FrameCount % 10 > 2) {
									g.DrawIconAt(SkillFillImage, Screen2.ScreenWidth - 25, Screen2.ScreenHeight - 50, 0, false);
								}
							} else {
								int fill = PlayerManager.GetCurrentPlayer().SkillEnergy * 13 / 100;
								g.DrawIcon(SkillFillImage, 0, 0, 21, fill, 0, Screen2.ScreenWidth - 60, Screen2.ScreenHeight - 50, 0, false);
							}
						}
					}
				}
			}
		}
		g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
		DrawBackground(g);
		DrawBanner(g);
		int scoreY = 35;
		g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
		if (CursorController.CurrentMode != 0) {
			if (ResultText.Equals(string.Empty) || ResultText == null) {
				// The score list has 12-pixel rows from y 35, with names right-aligned at W-26 and
				// scores at W-5. The first row gets the turn icon left of its name, nudged 0 to 5
				// pixels by turnArrowFrame. Team 2 is green, team 0 blue and other teams red.
				if ((ScoreIds != null) && (ScoreValues != null)) {
					for (int i = 0; i < ScoreIds.Length; i++) {
						Player player = PlayerManager.GetPlayerAt(ScoreIds[i]);
						if (player != null) {
							TextStyle nameStyle;
							TextStyle outlineStyle;
							if (player.Team == 2) {
								nameStyle = TextStyle.TeamGreen;
								outlineStyle = TextStyle.Outline;
							} else {
								nameStyle = ((player.Team != 0) ? TextStyle.TeamRed : TextStyle.TeamBlue);
								outlineStyle = ((player.Team != 0) ? TextStyle.Outline : TextStyle.Outline);
							}
							TextStyle.Default.MeasureWidth(ScoreValues[i].ToString() + string.Empty);
							if (i == 0) {
								int nameWidth = TextStyle.Default.MeasureWidth(PlayerManager.GetPlayerAt(ScoreIds[i]).NameText + ": ");
								g.DrawIconAt(TurnImage, GameMain.ScreenWidth - 34 - nameWidth + turnArrowFrame, i * 12 + scoreY - 2, 0, false);
							}
							nameStyle.DrawString(g, PlayerManager.GetPlayerAt(ScoreIds[i]).NameText + ": ", GameMain.ScreenWidth - 26, i * 12 + scoreY, 1, outlineStyle);
							TextStyle.SmallWhite.DrawString(g, ScoreValues[i].ToString() + string.Empty, GameMain.ScreenWidth - 5, i * 12 + scoreY, 1, TextStyle.Outline);
						}
					}
				}
			}
			if (IsTrainingMode) {
				tutorial.DrawHint(g);
			}
		}
		g.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
		if (CursorController.CurrentMode == 0) {
			DrawKeyHints(g);
		}
		TextStyle.TeamBlue.DrawString(g, "ID Súng:  " + PlayerManager.GetCurrentPlayer().GunId.ToString(), 5, Screen2.ScreenHeight - 250, TextStyle.AlignLeft, TextStyle.Outline);
		if (GameMain.ShowAgeRating && (GameMain.Menu == null || (GameMain.Menu != null && !GameMain.Menu.isActive))) {
			g.DrawIconAt(GameMain.AgeRatingIcon, 2, Screen2.ScreenHeight - 70, 0, false);
			TextStyle.SmallWhite.DrawString(g, "Dành cho người chơi trên 12 tuổi.", 23, Screen2.ScreenHeight - 70, 0);
			TextStyle.SmallWhite.DrawString(g, "Chơi quá 180 phút mỗi ngày ", 23, Screen2.ScreenHeight - 60, 0);
			TextStyle.SmallWhite.DrawString(g, "sẽ hại sức khỏe.", 23, Screen2.ScreenHeight - 50, 0);
		}
		DrawItemChoices(g);
		DrawChatLog(g);
		if (WeaponSelection == -1) {
			g.DrawIconAt(FocusImage, 29, Screen2.ScreenHeight - weaponListHeight - 9, 3, false);
		}
		// Positions the touch focus ring for the current AimState. 12 and 13 use the power buttons
		// offset 16 pixels to their centre, 14 the active player's screen position, 15 the gun tip
		// and 16 the aim point. 11 uses the weapon list, and 8 and 9 the skip and skill buttons 10
		// pixels inside their hit boxes. Any other state uses HudPositions.
		if (GameMain.IsTouchDevice && AimState != -1 && CursorController.CurrentMode != 0) {
			if (AimState == 12) {
				if (MatchModel.IsActivePlayerLocal() && PlayerManager.GetActivePlayer() != null) {
					g.DrawIconAt(FocusImage, GameMain.HalfWidth - 30 + 16, GameMain.ScreenHeight - 46 + 16, 3, false);
				}
			} else if (AimState == 13) {
				if (MatchModel.IsActivePlayerLocal() && PlayerManager.GetActivePlayer() != null) {
					g.DrawIconAt(FocusImage, GameMain.HalfWidth + 30 + 16, GameMain.ScreenHeight - 46 + 16, 3, false);
				}
			} else if (AimState == 14) {
				if (!Player.IsAimMode && MatchModel.IsActivePlayerLocal() && PlayerManager.GetActivePlayer() != null) {
					Player active = PlayerManager.GetActivePlayer();
					g.DrawIconAt(FocusImage, active.ScreenX - CursorController.ViewX, active.ScreenY - CursorController.ViewY, 3, false);
				}
			} else if (AimState == 15) {
				if (!Player.IsAimMode && MatchModel.IsActivePlayerLocal() && PlayerManager.GetActivePlayer() != null) {
					g.DrawIconAt(FocusImage, PlayerManager.GetActivePlayer().PosX + PlayerManager.GetActivePlayer().GunOffsetX - CursorController.ViewX, PlayerManager.GetActivePlayer().PosY - PlayerManager.GetActivePlayer().GunOffsetY - 11 - CursorController.ViewY, 3, false);
				}
			} else if (AimState == 16) {
				if (MatchModel.IsActivePlayerLocal() && PlayerManager.GetActivePlayer() != null) {
					g.DrawIconAt(FocusImage, Player.AimX, Player.AimY, 3, false);
				}
			} else if (AimState == 11) {
				g.DrawIconAt(FocusImage, 29, weaponListY + weaponListOffset + ItemBarOffset - 14, 3, false);
			} else if (AimState == 8) {
				int skipX;
				int skipY;
				if (Player.IsAimMode) {
					skipX = Screen2.ScreenWidth - 15;
					skipY = Screen2.ScreenHeight - 32;
				} else {
					skipX = Screen2.ScreenWidth - 20;
					skipY = Screen2.ScreenHeight - 53;
				}
				g.DrawIconAt(FocusImage, skipX, skipY, 3, false);
			} else if (AimState == 9) {
				int skillX;
				int skillY;
				if (Player.IsAimMode) {
					skillX = Screen2.ScreenWidth - 40;
					skillY = Screen2.ScreenHeight - 30;
				} else {
					skillX = Screen2.ScreenWidth - 50;
					skillY = Screen2.ScreenHeight - 40;
				}
				g.DrawIconAt(FocusImage, skillX, skillY, 3, false);
			} else {
				g.DrawIconAt(FocusImage, HudPositions[AimState][0], HudPositions[AimState][1], 3, false);
			}
		}
		g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
		g.SetClip(0, 0, Screen2.ScreenWidth, Screen2.ScreenHeight);
		// The bottom soft-key buttons appear only in camera mode with no dialog or scene menu
		// open.
		if (CursorController.CurrentMode == 0 && GameMain.ActiveDialog == null && !GameMain.Scene.IsOpen) {
			GameMain.Hud.DrawButtons(g, LeftButton, CenterButton, RightButton);
		}
		BossAutoRental.Draw(true);
		BossAutoRental.Draw();
	}

	private void DrawKeyHints(GuiPainter g) {
	}

	/// <summary>
	/// Without touch, in camera mode, the zoom hint blinks, visible 6 frames out of every 10.
	/// </summary>
	private void DrawZoomHint(GuiPainter g) {
		if (CursorController.CurrentMode == 0 && !GameMain.IsTouchDevice && GameMain.FrameCount % 10 > 3) {
			TextStyle.Default.DrawString(g, Strings.ZoomHint(), CursorController.ViewX + Screen2.ScreenWidth - 5, CursorController.ViewY + 6, 1);
		}
	}

	public override void OnKeyDown(int keyCode) {
		base.OnKeyDown(keyCode);
	}

	/// <summary>
	/// Y is negated before the angle is taken, and the speed is the integer square root of x^2 +
	/// y^2, so wind (3, -4) gives speed 5. Update turns WindAngle into the pointer offset.
	/// </summary>
	public static void SetWind(int x, int y) {
		WindX = x;
		WindY = y;
		WindAngle = GameUtil.NormalizeAngle(GameUtil.Atan2Degrees(WindX, -WindY));
		WindSpeed = GameUtil.IntSqrt((WindX * WindX) + (WindY * WindY));
	}

	/// <summary>
	/// Draws the wind dial at the top centre in world coordinates offset by the view, so it stays
	/// fixed on screen. The pointer appears only for non-zero speed. WindPulse ping-pongs between
	/// -1 and 6. Speed is drawn in red left of the dial and angle in green right of it.
	/// </summary>
	public void DrawWind(GuiPainter g) {
		if (ResultText.Equals(string.Empty) || ResultText == null) {
			if (WindBaseImage != null) {
				g.DrawIconAt(WindBaseImage, GameMain.ScreenWidth / 2 + CursorController.ViewX, CursorController.ViewY + 19, 3, false);
				if (WindSpeed != 0) {
					g.DrawIconAt(WindPointerImage, GameMain.ScreenWidth / 2 + CursorController.ViewX + windArrowX, CursorController.ViewY + 21 + windArrowY, 3, false);
				}
				if (!windPulseDown) {
					WindPulse++;
				} else {
					WindPulse--;
				}
				if (WindPulse > 5) {
					windPulseDown = true;
				}
				if (WindPulse < 0) {
					windPulseDown = false;
				}
				g.DrawIconAt(WindArrowImage, GameMain.ScreenWidth / 2 + CursorController.ViewX, CursorController.ViewY + 21, 3, false);
				TextStyle.TeamRed.DrawString(g, WindSpeed.ToString() + string.Empty, GameMain.ScreenWidth / 2 - 28 + CursorController.ViewX, TextStyle.SmallFont.GetHeight() / 2 + CursorController.ViewY - 3, 2);
				TextStyle.TeamGreen.DrawString(g, WindAngle.ToString() + string.Empty, GameMain.ScreenWidth / 2 + 30 + CursorController.ViewX, TextStyle.SmallFont.GetHeight() / 2 + CursorController.ViewY - 3, 2);
			}
		}
	}

	public void OnMoneyChanged(int xu, int luong) {
	}

	/// <summary>
	/// The spin advances 2 degrees per frame and wraps. After 10 frames, resultY moves up 4 pixels
	/// per frame until it is at or above resultTargetY, which for 160 to 100 takes 15 frames.
	/// Update's auto-repeat and the panel both wait for that condition.
	/// </summary>
	private void UpdateResultPanel() {
		if (ResultText.Equals(string.Empty) || ResultText == null) {
			return;
		}
		resultSpin += 2;
		if (resultSpin > 360) {
			resultSpin = 0;
		}
		resultFrames++;
		if (resultFrames > 10) {
			resultFrames = 11;
			if (resultY > resultTargetY) {
				resultY -= 4;
			}
		}
	}

	/// <summary>
	/// The status text counts down once per draw. With a result showing, the screen is dimmed with
	/// black lines on every other row when backgrounds are off, or with 24-pixel shade tiles and a
	/// rotating flash otherwise. The win, lose or draw image is chosen by comparing ResultText, and
	/// the panel appears once the banner has settled.
	/// </summary>
	public void DrawBackground(GuiPainter g) {
		if (statusTimer > 0 && StatusText != null && StatusText != string.Empty) {
			statusTimer--;
			TextStyle.Default.DrawString(g, StatusText, 5, 30, 0);
		}
		if (ResultText.Equals(string.Empty) || ResultText == null) {
			return;
		}
		if (BackgroundRenderer.IsDisabled) {
			for (int i = 0; i < GameMain.ScreenHeight; i += 2) {
				g.SetColor(0);
				g.FillRect(0, i, GameMain.ScreenWidth, 1, false);
			}
		} else {
			for (int j = 0; j < GameMain.ScreenWidth; j += 24) {
				for (int k = 0; k < GameMain.ScreenHeight; k += 24) {
					g.DrawIconAt(ShadeImage, j, k, 0, false);
				}
			}
			if (Clock.CanRotate) {
				GuiPainter.DrawRotatedIcon(FlashImage, resultSpin, g, GameMain.HalfWidth, resultY, true);
			} else {
				g.DrawIconAt(FlashImage, GameMain.HalfWidth, resultY, 3, false);
			}
		}
		if (ResultText.Equals(Strings.Win())) {
			g.DrawIconAt(WinImage, GameMain.HalfWidth, resultY, 3, false);
		} else if (ResultText.Equals(Strings.Lose())) {
			g.DrawIconAt(LoseImage, GameMain.HalfWidth, resultY, 3, false);
		} else {
			g.DrawIconAt(DrawResultImage, GameMain.HalfWidth, resultY, 3, false);
		}
		if (resultY <= resultTargetY) {
			DrawResultPanel(g);
		}
	}

	/// <summary>
	/// Shown only after the bootstrap flag is set. The panel is 100 pixels wide and 80 tall, or 104
	/// with items, with 22-pixel rows for experience, money, badge and items. Non-negative values
	/// get a "+", and negative ones keep their "-". Items are centred at 30-pixel spacing. The
	/// continue button is placed 31 pixels below the last row, and its click test in
	/// HandleScaledInput uses that position.
	/// </summary>
	public void DrawResultPanel(GuiPainter g) {
		if (!GameBootstrap2.IsReady) {
			return;
		}
		ActionMenu.LoadCurrencyIcons();
		int x = GameMain.HalfWidth - 50;
		int y = resultY + 50;
		if (GameMain.ScreenHeight < 200) {
			y = resultY + 30;
		}
		int height = 80;
		if (resultItems.Length > 0) {
			height = 104;
		}
		Screen2.DrawFramedPanel(g, x, y, 100, height);
		int rowY = y + 10;
		TextStyle valueStyle = TextStyle.TeamRed;
		TextStyle outlineStyle = TextStyle.Outline;
		g.DrawIconAt(ExpImage, x + 20, rowY, 0, false);
		valueStyle.DrawString(g, ((resultExp < 0) ? string.Empty : "+") + resultExp.ToString(), x + 50, rowY + 2, 0, outlineStyle);
		rowY += 22;
		g.DrawIconAt(ActionMenu.IconMoney, x + 20, rowY, 0, false);
		valueStyle.DrawString(g, ((resultMoney < 0) ? string.Empty : "+") + resultMoney.ToString(), x + 50, rowY + 2, 0, outlineStyle);
		rowY += 22;
		g.DrawIconAt(ActionMenu.BadgeTexture, x + 20, rowY, 0, false);
		valueStyle.DrawString(g, ((resultBadge < 0) ? string.Empty : "+") + resultBadge.ToString(), x + 50, rowY + 2, 0, outlineStyle);
		if (resultItems.Length > 0) {
			rowY += 22;
			int itemsWidth = (resultItems.Length - 1) * 30;
			int itemX = GameMain.ScreenWidth - itemsWidth >> 1;
			for (int i = 0; i < resultItems.Length; i++) {
				SpriteCache.DrawSprite(g, (int)resultItems[i], (float)itemX, (float)rowY, 0, GuiPainter.AlignMiddle | GuiPainter.AlignCenterX, false);
				itemX += 30;
			}
		}
		continueButton.PosY = rowY + 31;
		continueButton.Draw(g);
	}

	/// <summary>
	/// The list height is 25 pixels per two-item row plus 30, so 5 items need 3 rows and 105
	/// pixels. On touch devices the list is anchored above ItemBarOffset; otherwise it sits at the
	/// screen bottom and the selection resets to 0.
	/// </summary>
	private void ResetWeaponList() {
		IsWeaponListOpen = false;
		weaponListHeight = 25 * (Player.Items.Length / 2 + Player.Items.Length % 2) + 30;
		if (GameMain.IsTouchDevice) {
			weaponListOffset = 0;
			weaponListY = -ItemBarOffset + 22;
			return;
		}
		WeaponSelection = 0;
		weaponListOffset = 0;
		weaponListY = Screen2.ScreenHeight - 26 + ItemBarOffset + 4;
	}

	/// <summary>
	/// Marks the map window pending and polls once. Screen2.SwitchToMe runs from OnMapLoaded, not
	/// here, so the screen becomes current only once loading completes.
	/// </summary>
	public override void SwitchToMe() {
		mapWindow.MarkPending();
		UpdateLoading();
	}

	/// <summary>
	/// Finishes setup once the map and guns are ready. Every real player is unlocked and faces a
	/// start direction, with even slots in direction 0, odd slots in 2 and SkillMonsters in 0. Aim,
	/// gun stats and frames are reset, and only the local slot syncs its gun slot. Training mode is
	/// forced while the bootstrap flag is unset. Chat lines last 160 frames at high frame rate and
	/// 80 otherwise.
	/// </summary>
	private void OnMapLoaded() {
		GameMain.CardEntry.PrimaryField.IsSubmitted = false;
		if (Player.IsAimMode) {
			Player.AimX = PlayerManager.GetCurrentPlayer().PosX + ((PlayerManager.GetCurrentPlayer().Direction != 0) ? 30 : -30);
			Player.AimY = PlayerManager.GetCurrentPlayer().PosY + 10;
			Player.IsAiming = false;
			AimState = -1;
		}
		GameMain.ResetTouchState();
		Screen2.ClearInputState();
		Haptics.Stop();
		tutorial = new TrainingTutorial();
		Toast.Clear();
		ResetWeaponList();
		PlayerManager.Players[(int)LocalSlot].RefreshGunType();
		for (int i = 0; i < PlayerManager.Players.Length; i++) {
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id != -1) {
				player.IsControlLocked = false;
				player.IsStunned = false;
				if (player.GetType() == typeof(SkillMonster)) {
					player.Direction = 0;
				} else {
					player.Direction = ((player.OwnerSlot % 2 != 0) ? 2 : 0);
				}
				player.ClampAimToBounds();
				player.ApplyGunStats();
				player.ChooseAimFrame();
				player.NormalizeAngle();
				if (i == LocalSlot) {
					player.SyncGunSlot();
				}
				player.HurtFrames = (player.EffectFrames = (player.IdleTicks = 0));
			}
		}
		GameUtil.Log("! training success= " + GameBootstrap2.IsReady.ToString() + " ---------------------------------------------");
		if (!GameBootstrap2.IsReady && !IsTrainingMode) {
			IsTrainingMode = true;
		}
		chatDuration = ((!Screen2.HasHighFrameRate()) ? 80 : 160);
		SpriteCache.ClearSlots();
		base.SwitchToMe();
		GameMain.ClearDialog();
		// During a reconnected match the intro is skipped and the pending focus and key apply at
		// once. Otherwise the target marker starts the intro that Update steps through.
		if (MatchReconnectHandler.IsInActiveMatch) {
			ApplyPendingAction();
			return;
		}
		BattleHud.ResetHudState();
		targetMarker.SetTargets(PlayerManager.Players);
	}

	/// <summary>
	/// Stores the focus slot, countdown and key to apply when the intro ends. A key of -1 means no
	/// countdown or key is sent.
	/// </summary>
	internal void SetPendingAction(int focusSlot, int countdown, int key) {
		pendingFocusSlot = focusSlot;
		pendingCountdown = countdown;
		pendingKey = key;
	}

	/// <summary>
	/// Copies the pending values before ClearPendingAction resets them and ends the intro. An empty
	/// or out-of-range focus falls back to the local slot. A non-negative key sets the countdown in
	/// seconds and is sent or queued through the reconnect handler.
	/// </summary>
	private void ApplyPendingAction() {
		int focusSlot = pendingFocusSlot;
		int key = pendingKey;
		int countdown = pendingCountdown;
		ClearPendingAction();
		if (PlayerManager.Players == null) {
			return;
		}
		if ((focusSlot < 0) || (focusSlot >= PlayerManager.Players.Length) || (PlayerManager.Players[focusSlot] == null)) {
			focusSlot = LocalSlot;
		}
		if ((focusSlot >= 0) && (focusSlot < PlayerManager.Players.Length) && (PlayerManager.Players[focusSlot] != null)) {
			ActorCommands.SelectUnit(focusSlot);
		}
		if (key >= 0) {
			CameraTarget.SetSeconds(countdown);
			MatchReconnectHandler.SendOrQueueKey(key);
		}
	}

	/// <summary>
	/// Ending the intro here lets HandleInput, Update and Draw resume their normal paths on the
	/// next frame.
	/// </summary>
	private void ClearPendingAction() {
		targetMarker.ClearSlots();
		IsIntroPlaying = false;
		pendingFocusSlot = -1;
		pendingKey = -1;
	}

	public static void DrawBorderBar(Texture2 left, Texture2 middle, Texture2 right, int x, int y, GuiPainter g) {
		DrawBorderBar(left, middle, right, (float)x, (float)y, 50, g);
	}

	/// <summary>
	/// Builds a bar from 15-pixel caps and tiled 15-pixel middles, with the leftover width % 15
	/// drawn as a partial tile just before the right cap. LineBack1 is 8 pixels tall and the other
	/// middles 7. Width 155 gives middles at 15 to 120, a 5-pixel piece at 135 and the right cap at
	/// 140.
	/// </summary>
	public static void DrawBorderBar(Texture2 left, Texture2 middle, Texture2 right, float x, float y, int width, GuiPainter g) {
		int rest;
		for (int i = 15; i <= width - 30; i += 15) {
			g.DrawIconAt(middle, x + (float)i, y, 0, true);
		}
		rest = width % 15;
		if (rest > 0) {
			if (middle == LineBack1) {
				g.DrawIcon(middle, 0, 0, rest, 8, 0, x + (float)width - 15f - (float)rest, y, 0, true);
			} else {
				g.DrawIcon(middle, 0, 0, rest, 7, 0, x + (float)width - 15f - (float)rest, y, 0, true);
			}
		}
		g.DrawIconAt(left, x, y, 0, true);
		g.DrawIconAt(right, x + (float)width - 15f, y, 0, true);
	}

	/// <summary>
	/// Uses the same layout as DrawBorderBar, but each piece is cut to the first fill pixels. With
	/// fill 40 the left cap draws 15 pixels, the middle at 15 draws 15 and the middle at 30 draws
	/// 10. The right cap appears only once fill exceeds width - 15.
	/// </summary>
	public static void DrawClippedBar(Texture2 left, Texture2 middle, Texture2 right, float x, float y, int width, int fill, GuiPainter g) {
		int i = 0;
		int rest;
		for (int j = 15; j <= width - 30; j += 15) {
			i += 15;
			if (i < fill) {
				rest = ((fill - i > 15) ? 15 : (fill - i));
				g.DrawIcon(middle, 0, 0, rest, 7, 0, x + (float)i, y, 0, true);
			}
		}
		rest = width % 15;
		if (rest > 0) {
			if (middle == LineBack1) {
				i = width - 15 - rest;
				if (i < fill) {
					int part = ((fill - i > rest) ? rest : (fill - i));
					g.DrawIcon(middle, 0, 0, part, 8, 0, x + (float)i, y, 0, true);
				}
			} else {
				i = width - 15 - rest;
				if (i < fill) {
					int part2 = ((fill - i > rest) ? rest : (fill - i));
					g.DrawIcon(middle, 0, 0, part2, 7, 0, x + (float)i, y, 0, true);
				}
			}
		}
		i = 0;
		if (i < fill) {
			int leftPart = ((fill - i > 15) ? 15 : (fill - i));
			g.DrawIcon(left, 0, 0, leftPart, 7, 0, x + (float)i, y, 0, true);
		}
		i = width - 15;
		if (i < fill) {
			int rightPart = ((fill - i > 15) ? 15 : (fill - i));
			g.DrawIcon(right, 0, 0, rightPart, 7, 0, x + (float)i, y, 0, true);
		}
	}

	public static void DrawPair(Texture2 first, Texture2 second, int x, int y, GuiPainter g) {
		g.DrawIconAt(first, x, y, 0, false);
		g.DrawIconAt(second, x + 25 - 15, y, 0, false);
	}

	/// <summary>
	/// The left bar shows remaining stamina as (MaxStamina - used) * width / MaxStamina. The right
	/// bar shows power out of 30, so power 15 at width 155 fills 77 pixels. A non-zero power mark
	/// adds a 7-pixel vertical tick at powerMark * width / 30 right of the gap. Windows Phone draws
	/// the tick directly and returns.
	/// </summary>
	public static void DrawHpBar(GuiPainter g, float x, float y, float power, int powerMark, float staminaUsed, int width) {
		DrawBorderBar(LineBack0, LineBack1, LineBack2, x - 15f - width, y + 8f, width, g);
		DrawBorderBar(LineBack0, LineBack1, LineBack2, x + 15f, y + 8f, width, g);
		int staminaFill = (int)((PlayerManager.GetCurrentPlayer().MaxStamina - staminaUsed) * width / PlayerManager.GetCurrentPlayer().MaxStamina);
		DrawClippedBar(LineColor00, LineColor01, LineColor02, x - 15f - width, y + 8f, width, staminaFill, g);
		int powerFill = (int)(power * width / 30f);
		DrawClippedBar(LineColor10, LineColor11, LineColor12, x + 15f, y + 8f, width, powerFill, g);
		ObjectList lines = new ObjectList();
		int color = 0;
		if (powerMark > 0) {
			if (Platform.isWindowsPhone) {
				g.SetColor(16482175);
				g.DrawPlaceholder(x + (float)(powerMark * width / 30) + 15f, y + 8f, x + (float)(powerMark * width / 30) + 15f, y + 7f + 8f, false);
				return;
			}
			color = 16482175;
			ColorRect line = new ColorRect((int)(x + (float)(powerMark * width / 30) + 15f), (int)(y + 8f), (int)(x + (float)(powerMark * width / 30) + 15f), (int)(y + 7f + 8f), color);
			lines.Add(line);
			g.FlushLines(lines);
		}
	}

	/// <summary>
	/// Overlays the second shot's power on the same right-hand bar in the third colour set, with
	/// its own mark tick.
	/// </summary>
	public static void DrawEnergyBar(GuiPainter g, float x, float y, float power, int powerMark, float staminaUsed, int width) {
		int powerFill = (int)(power * width / 30f);
		DrawClippedBar(LineColor20, LineColor21, LineColor22, x + 15f, y + 8f, width, powerFill, g);
		ObjectList lines = new ObjectList();
		int color = 0;
		if (powerMark > 0) {
			if (Platform.isWindowsPhone) {
				g.SetColor(5567682);
				g.DrawPlaceholder(x + (float)(powerMark * width / 30) + 15f, y + 8f, x + (float)(powerMark * width / 30) + 15f, y + 8f + 7f, false);
				return;
			}
			color = 5567682;
			ColorRect line = new ColorRect((int)(x + (float)(powerMark * width / 30) + 15f), (int)(y + 8f), (int)(x + (float)(powerMark * width / 30) + 15f), (int)(y + 8f + 7f), color);
			lines.Add(line);
			g.FlushLines(lines);
		}
	}

	public static void DrawPowerMarker(GuiPainter g, int x, int y, int value) {
	}

	/// <summary>
	/// Angles of 90 or more are shown mirrored as 180 - angle, so 120 reads as 60 whichever way the
	/// player faces.
	/// </summary>
	public static void DrawAngle(GuiPainter g, int x, int y, int angle) {
		g.DrawIconAt(AngleImage, x, y + 3, GuiPainter.AlignMiddle | GuiPainter.AlignCenterX, false);
		TextStyle.SmallFont.DrawString(g, string.Empty + ((angle < 90) ? angle : (180 - angle)).ToString(), x + 1, y + 3, 2);
	}

	/// <summary>
	/// Lays items out in two columns 25 pixels apart, moving down a row after each odd index. Each
	/// cell is clipped to 24x24 around its centre, and the clip is reset after every cell.
	/// </summary>
	public static void DrawWeaponList(GuiPainter g, int x, int y) {
		int itemX = x;
		int itemY = y;
		for (int i = 0; i < Player.Items.Length; i++) {
			itemX = ((i % 2 != 1) ? x : (x + 25));
			g.SetClip(itemX - 12, itemY - 12, 24, 24);
			if (WeaponSelection >= 0 && i == WeaponSelection) {
				g.DrawIconAt(FrameBoxSelected, itemX, itemY, 3, false);
			} else {
				g.DrawIconAt(FrameBox, itemX, itemY, 3, false);
			}
			if (Player.Items[i] != null) {
				SpriteCache.DrawSprite(g, Player.ItemIconIds[i], (float)itemX, (float)itemY, 0, 3, false);
			}
			if (i % 2 == 1) {
				itemY += 25;
			}
			g.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
		}
	}

	/// <summary>
	/// With bounce on, the arrow shifts 2 pixels on alternating pairs of FrameCounter ticks. It
	/// draws an 11-pixel bar with a downward triangle below.
	/// </summary>
	public static void DrawArrow(GuiPainter g, int x, int y, int color, bool bounce) {
		if (bounce) {
			y += 2 * (FrameCounter / 2 % 2);
		}
		g.SetColor(color);
		g.FillRect(x, y, 11, 2, false);
		g.FillRectPlain(x, y + 3, x + 11, y + 3, x + 5, y + 9, false);
	}

	/// <summary>
	/// Player id -1 logs a plain system message. For boss type 7 the line is logged under the
	/// model's name without a bubble; otherwise a speech bubble is anchored to the player. The chat
	/// timer starts only when it is at 0, so new lines do not extend the display time.
	/// </summary>
	public void ShowFloatText(int playerId, string text) {
		if (playerId != -1) {
			if (BossRoomScreen.BossType != 7) {
				Player player = PlayerManager.FindPlayerById(playerId);
				if (player != null) {
					MessageLog.Add(player.NameText, text);
					SpeechBubble2 bubble = new SpeechBubble2();
					bubble.ShowAnchored(90, player, text);
				}
			} else {
				MessageLog.Add(MatchModel.GetPlayerName(playerId), text);
			}
		} else {
			MessageLog.AddMessage(text);
		}
		if (chatTimer == 0) {
			chatTimer = chatDuration;
		}
	}

	public static void ClearChat() {
		ChatLog.ClearAll();
		MessageLog.Clear();
		BattleHud.CloseMenus();
		chatTimer = 0;
	}

	public static void TickChatTimer() {
		if (chatTimer > 0) {
			chatTimer--;
		}
	}

	/// <summary>
	/// BattleHud draws its own chat when supported. Otherwise the newest three lines are drawn
	/// bottom-up, 15 pixels apart, from 60 pixels above the bottom on touch or 40 otherwise, with a
	/// shade strip behind each when the age notice is shown.
	/// </summary>
	public static void DrawChatLog(GuiPainter g) {
		if (BattleHud.IsSupported) {
			BattleHud.DrawOverlay();
			BattleChatPanel.DrawWindow();
			return;
		}
		if (!ShowChat || ChatLog.GetCount() == 0) {
			return;
		}
		for (int i = 0; i < System.Math.Min(3, ChatLog.GetCount()); i++) {
			string text = (string)ChatLog.GetAt(ChatLog.GetCount() - 1 - i);
			int margin = 3;
			if (GameMain.ShowAgeRating) {
				for (int j = margin; j < TextStyle.Default.MeasureWidth(text); j += 24) {
					g.DrawIcon(ShadeImage, 0, 0, 24, 15, 0, j, GameMain.ScreenHeight - (((!GameMain.IsTouchDevice) ? 40 : 60)) - i * 15, 0, false);
				}
			}
			TextStyle.Default.DrawString(g, text, 3 + margin, GameMain.ScreenHeight - (((!GameMain.IsTouchDevice) ? 40 : 60)) - i * 15, 0);
		}
	}

	/// <summary>
	/// Callback for every menu button on this scene. Checks are independent ifs, so only status
	/// 1999 and the guarded early returns stop later checks. Statuses 12002/12003 answer
	/// ConfirmExit; 1001 to 1008 handle weapon list, skill, debug, skip and leave; 1009 to 1015
	/// chain the tutorial; 1016 to 1019 handle camera and background entry; 2000 to 2005 cycle
	/// appearance; 999 and 1000 handle training; 15000 to 15005 pick targets.
	/// </summary>
	public void perform(int status, object data) {
		if (status == 12002) {
			GameMain.ClearDialog();
			GridPoint2 point = (GridPoint2)data;
			ServerMessenger.GetInstance().SendClanInvite(1, -1, point.GridX, point.GridY);
		}
		if (status == 12003) {
			GridPoint2 point2 = (GridPoint2)data;
			GameMain.ClearDialog();
			ServerMessenger.GetInstance().SendClanInvite(2, -1, point2.GridX, point2.GridY);
		}
		if (status == 1) {
			HandleChatResult();
		}
		if (status == 1999) {
			RestartMatch();
			Screen2.ClearInputState();
			return;
		}
		if (status == 2) {
			GameMain.ClearDialog();
		}
		if (status == 1001 && MatchModel.IsActivePlayerLocal()) {
			IsWeaponListOpen = true;
		}
		if (status == 1002) {
			Player current = PlayerManager.GetCurrentPlayer();
			// The skill needs a local turn, a player who can act, full energy, no item used this
			// turn, no shot in flight and no power charged.
			if (current == null || !MatchModel.IsActivePlayerLocal() || !current.CanAct || current.SkillEnergy < 100 || current.ItemUsed || (ShootingController.IsActive) || current.ShotPower != 0f || (current.SecondShotPower != 0f)) {
				return;
			}
			// If the server call refuses, nothing changes locally. On success the turn's item is
			// marked used with pending id 100, energy drops to 0 and the skill is queued.
			if (!ServerMessenger.GetInstance().TryUseItem(100)) {
				return;
			}
			PlayerManager.GetActivePlayer().ItemUsed = true;
			PlayerManager.GetActivePlayer().PendingItem = 100;
			PlayerManager.GetActivePlayer().SkillEnergy = 0;
			PlayerManager.GetActivePlayer().SkillEnergy = 0;
			PlayerManager.GetActivePlayer().IsSkillQueued = true;
		}
		if (status == 1003) {
			IsDebugVisible = !IsDebugVisible;
		}
		if (status == 1004) {
			CameraTarget.Expire();
		}
		if (status == 1006) {
			ReloadScene();
			GameMain.ClearDialog();
		}
		if (status == 1007) {
			GameMain.ClearDialog();
		}
		if (status == 1008) {
			ReloadScene();
			GameMain.ClearDialog();
		}
		if (status == 1005) {
			if (!GameBootstrap2.IsReady) {
				GameMain.ShowMessage("Bạn phải chiến thắng đối thủ mới có thể ra khỏi khu vực tập luyện");
				return;
			}
			GameMain.ShowConfirm(Strings.ConfirmLeave(), new MenuButton(Strings.Yes(), this, 1008, null), new MenuButton(Strings.No(), this, 1007, null));
		}
		if (status == 1010) {
			TutorialStep = 1;
			GameMain.ClearDialog();
		}
		if (status == 1009) {
			GameMain.ShowMessage(Strings.TutorialHint2(), new MenuButton(string.Empty, this, 1010, null));
		}
		if (status == 1011) {
			GameMain.ShowMessage(Strings.TutorialHint4(), new MenuButton(string.Empty, this, 1012, null));
		}
		if (status == 1013) {
			TutorialStep = 2;
			GameMain.ClearDialog();
		}
		if (status == 1012) {
			GameMain.ShowMessage(Strings.TutorialHint5(), new MenuButton(string.Empty, this, 1013, null));
		}
		if (status == 1014) {
			TutorialStep = 3;
			GameMain.ClearDialog();
		}
		if (status == 1015) {
			TutorialStep = 0;
			IsTrainingMode = false;
			GameMain.ClearDialog();
			MainMenu.GetInstance().SwitchToMe();
		}
		if (status == 1016) {
			// Toggles between normal mode 1 and camera mode 0. In camera mode, RightButton becomes
			// the close button that sends 1016 again.
			if (CursorController.CurrentMode == 1) {
				CursorController.CurrentMode = 0;
				RightButton = cameraButton;
			} else {
				CursorController.CurrentMode = 1;
				RightButton = null;
			}
		}
		if (status == 1017) {
			GameMain.CardEntry.SetupSerialEntry("Background id", new MenuButton(string.Empty, this, 1018, null), new MenuButton(string.Empty, this, 1019, null), ArtSprite.MaxLength, false);
			GameMain.CardEntry.SwitchToMe();
			GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
		}
		if (status == 1018) {
			// The typed text is parsed as a background id. int.Parse throws on text that is not an
			// integer.
			BackgroundRenderer.LoadBackground(int.Parse(GameMain.CardEntry.PrimaryField.GetText()));
			GameMain.ClearDialog();
		}
		if (status == 1019) {
			GameMain.ClearDialog();
		}
		// Each appearance status assigns the current option, then advances its index with
		// wraparound. Head and hat exclude each other, so setting one sets the other to -1.
		if (status == 2000) {
			PlayerManager.Players[(int)LocalSlot].HeadSlot = Player.HeadOptions[Player.HeadIndex];
			PlayerManager.Players[(int)LocalSlot].HatSlot = -1;
			Player.HeadIndex++;
			if (Player.HeadIndex > Player.HeadOptions.Length - 1) {
				Player.HeadIndex = 0;
			}
		}
		if (status == 2001) {
			PlayerManager.Players[(int)LocalSlot].BodySlot = Player.BodyOptions[Player.BodyIndex];
			Player.BodyIndex++;
			if (Player.BodyIndex > Player.BodyOptions.Length - 1) {
				Player.BodyIndex = 0;
			}
		}
		if (status == 2002) {
			PlayerManager.Players[(int)LocalSlot].ArmSlot = Player.ArmOptions[Player.ArmIndex];
			Player.ArmIndex++;
			if (Player.ArmIndex > Player.ArmOptions.Length - 1) {
				Player.ArmIndex = 0;
			}
		}
		if (status == 2003) {
			PlayerManager.Players[(int)LocalSlot].HatSlot = Player.HatOptions[Player.HatIndex];
			PlayerManager.Players[(int)LocalSlot].HeadSlot = -1;
			Player.HatIndex++;
			if (Player.HatIndex > Player.HatOptions.Length - 1) {
				Player.HatIndex = 0;
			}
		}
		if (status == 2004) {
			PlayerManager.Players[(int)LocalSlot].BackSlot = Player.BackOptions[Player.BackIndex];
			Player.BackIndex++;
			if (Player.BackIndex > Player.BackOptions.Length - 1) {
				Player.BackIndex = 0;
			}
		}
		if (status == 2005) {
			PlayerManager.Players[(int)LocalSlot].GunSlot = Player.GunOptions[Player.GunIndex];
			Player.GunIndex++;
			if (Player.GunIndex > Player.GunOptions.Length - 1) {
				Player.GunIndex = 0;
			}
		}
		// Retrying training resets the battle, reselects the boss room's map, shows a notice and
		// asks the server for a new training match.
		if (status == 999) {
			ResetBattle();
			Map.SelectMap(BossRoomScreen.MapIndex);
			GameMain.ShowDialog(Strings.TrainingRetry());
			ServerMessenger.GetInstance().SendTraining();
		}
		// Completing training sets the bootstrap flag before the main menu is shown, so later
		// results use the normal result panel and leave paths.
		if (status == 1000) {
			TipScreen.GetInstance().SwitchToMe();
			GameBootstrap2.IsReady = true;
			GameMain.ClearDialog();
			MainMenu.GetInstance().SwitchToMe();
			ReleaseTextures();
			ResetBattle();
		}
		// Lists target candidates for the player passed as data: another player in the slot, an id
		// not below -1000000, not left, not concealed, alive and on another team. Each choice
		// sends 15001 to the game screen's handler.
		if (status == 15000) {
			ObjectList menu = new ObjectList(string.Empty);
			for (int i = 0; i < PlayerManager.Players.Length; i++) {
				if (PlayerManager.Players[i] != null) {
					Player source = (Player)data;
					if (PlayerManager.Players[i].Id != source.Id && PlayerManager.Players[i].Id >= -1000000 && PlayerManager.Players[i].LeaveState == 0 && !PlayerManager.Players[i].IsConcealed && PlayerManager.Players[i].Hp > 0 && PlayerManager.Players[i].Team != source.Team) {
						menu.Add(new MenuButton(PlayerManager.Players[i].NameText, (IActionHandler)GameMain.GameScreenView, 15001, PlayerManager.Players[i]));
					}
				}
			}
			GameMain.Scene.Initialize(menu, 0);
		}
		if (status == 15001) {
			int slot = PlayerManager.FindPlayerSlot(((Player)data).Id);
			ServerMessenger.GetInstance().SendClanPair(0, (sbyte)slot);
			Toast.ShowStatus();
		}
		// This variant accepts players whose LeaveState is anything but 2, and ignores concealment
		// and the id floor.
		if (status == 15002) {
			ObjectList menu2 = new ObjectList(string.Empty);
			for (int j = 0; j < PlayerManager.Players.Length; j++) {
				if (PlayerManager.Players[j] != null) {
					Player source2 = (Player)data;
					if (PlayerManager.Players[j].Id != source2.Id && PlayerManager.Players[j].Hp > 0 && PlayerManager.Players[j].Team != source2.Team && PlayerManager.Players[j].LeaveState != 2) {
						menu2.Add(new MenuButton(PlayerManager.Players[j].NameText, (IActionHandler)GameMain.GameScreenView, 15003, PlayerManager.Players[j]));
					}
				}
			}
			GameMain.Scene.Initialize(menu2, 0);
		}
		if (status == 15003) {
			int slot2 = PlayerManager.FindPlayerSlot(((Player)data).Id);
			if (slot2 != -1) {
				ServerMessenger.GetInstance().SendClanPair(1, (sbyte)slot2);
			}
			Toast.ShowStatus();
		}
		if (status == 15004) {
			int slot3 = PlayerManager.FindPlayerSlot(((Player)data).Id);
			ServerMessenger.GetInstance().SendClanPair(2, (sbyte)slot3);
			Toast.ShowStatus();
		}
		if (status == 15005) {
			int slot4 = PlayerManager.FindPlayerSlot(((Player)data).Id);
			ServerMessenger.GetInstance().SendClanPair(3, (sbyte)slot4);
			Toast.ShowStatus();
		}
	}

	public void HandleSecondaryAction(int status, object data) {
	}

	public static bool AllPlayersReady() {
		return ReadyFlag1 && ReadyFlag2 && ReadyFlag3;
	}

	/// <summary>
	/// Both answers carry the same grid point. Yes sends invite mode 1 through status 12002, and No
	/// sends mode 2 through 12003.
	/// </summary>
	public void ConfirmExit(string text, int gridX, int gridY) {
		GridPoint2 point = new GridPoint2();
		point.GridY = gridY;
		point.GridX = gridX;
		GameMain.ShowConfirm(text, new MenuButton(Strings.Yes(), 12002, point), new MenuButton(Strings.No(), 12003, point));
	}

	/// <summary>
	/// Ignored while a blast is running. The centre comes from the first time bomb whose Value
	/// matches, or (0, 0) if none does. DrawWorld then grows and ends the blast.
	/// </summary>
	public void ActivateSuperPower(int value) {
		if (isSuperPower) {
			return;
		}
		isSuperPower = true;
		BlastSize = 0;
		BlastSpeed = 0;
		int posX = 0;
		int posY = 0;
		for (int i = 0; i < TimeBombs.GetCount(); i++) {
			DropItem bomb = (DropItem)TimeBombs.GetAt(i);
			if (bomb.Value == value) {
				posX = bomb.PosX;
				posY = bomb.PosY;
				break;
			}
		}
		GameUtil.Log("ACTIVE SUPER POWER x= " + posX.ToString() + " y= " + posY.ToString());
		BlastX = posX;
		BlastY = posY;
	}

	private static int DefaultRange = 1000;
	public static int BlastRadius = 1000;
	public static int ItemBarOffset = 184;
	public static ObjectList TimeBombs = new ObjectList("time bomb");
	/// <summary>
	/// -1 means no highlight. Other values select the focus ring Draw positions, and Update clears
	/// every value except 4 after 11 frames.
	/// </summary>
	public static int AimState = -1;
	public static int FrameCounter = 0;
	public static sbyte ReservedSlot = 0;
	public static bool StateFlag = false;
	public static int StateValueA = -1;
	public static int StateValueB = -1;
	public static int StateValueC = -1;
	/// <summary>
	/// Empty while the battle runs. Any text switches input, update and drawing into result mode,
	/// and DrawBackground compares it with the win and lose strings to pick the result image.
	/// </summary>
	public static string ResultText = string.Empty;
	public static ObjectList ChatLog = new ObjectList("charList");
	private static int chatDuration = 140;
	/// <summary>
	/// Labels drawn under picker choices 0 to 4, matching the keys 1, 3, 7, 9 and 11 that
	/// HandleItemChoice reads.
	/// </summary>
	private static string[] itemKeys = new string[] { "1", "3", "7", "9", "#", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
	public static sbyte[] SlotCooldowns = new sbyte[8];
	public static Texture2 LeftButtonImage = GameMain.LoadImage("/gui/btnl2.png");
	public static Texture2 RightButtonImage = GameMain.LoadImage("/gui/btnlf2.png");
	/// <summary>
	/// Finger id claimed for scrolling, or -1 when none is claimed. Disabling the HUD also sets it
	/// back to -1.
	/// </summary>
	private static int activeFinger = -1;

	public static BattleScene Instance;
	public static bool IsFlashActive;
	public static bool IsSmallBurst;
	public static bool IsLargeBurst;
	public static bool IsSparkBurst;
	public static bool IsSmokeBurst;
	public static bool IsGlowBurst;
	public bool ExtraFlag;
	public static ItemKind[] ItemKinds;
	public int Reserved1;
	public int Reserved2;
	public int FlashSize;
	public int FlashRadius;
	public int BurstFrame;
	public static int FlashX;
	public static int FlashY;
	public static int BurstY;
	public static int BurstX;
	public static int SparkX;
	public static int SparkY;
	public static int SmokeX;
	public static int SmokeY;
	public static int GlowX;
	public static int GlowY;
	public static Texture2 LogoImage;
	public static Texture2 FrameBoxSelected;
	public static Texture2 FrameBox;
	public static Texture2 ChatBackground;
	public static Texture2 FocusImage;
	public static Texture2 Zoom1Image;
	public static Texture2 IconImage;
	public static Texture2 WindBaseImage;
	public static Texture2 WindArrowImage;
	public static Texture2 MoveIcon;
	public static Texture2 ShotIcon;
	public static Texture2 FunctionIcon;
	public static Texture2 ListImage;
	public static Texture2 ExtraImage1;
	public static Texture2 BarImage;
	public static Texture2 ExtraImage2;
	public static Texture2 Zoom2Image;
	public static Texture2 Zoom3Image;
	public static Texture2 PowerImage0;
	public static Texture2 PowerImage1;
	public static Texture2 SkillImage;
	public static Texture2 SkillFillImage;
	public static Texture2 SkipImage;
	public static Texture2 WindPointerImage;
	public static Texture2 MenuButtonImage;
	public static Texture2 DayThungImage;
	public static Texture2 MenuIconImage;
	public static Texture2 DamageImage;
	public static Texture2 WinImage;
	public static Texture2 LoseImage;
	public static Texture2 DrawResultImage;
	public static Texture2 FlashImage;
	public static Texture2 ShadeImage;
	public static Texture2 ExpImage;
	public static Texture2 TurnImage;
	public static Texture2 WaterTile;
	public static Texture2 WaterMaterial;
	public static TileSheet WaterTiles;
	public static Texture2[] SmallFrames;
	public static int[][] HudPositions;
	public static bool ReadyFlag1;
	public static bool ReadyFlag2;
	public static bool ReadyFlag3;
	public int AimStateTimer;
	public static AnimationData[] Animations;
	public static MapManager Map;
	public static PlayerManager MatchModel;
	public static CursorController ActorCommands;
	public static ShootingController ProjectileList;
	public static ObjectList EffectList;
	public static BombManager BombList;
	public static Countdown CameraTarget;
	public static int WindX;
	public static int WindY;
	private int spareX;
	private int spareY;
	public static bool IsTrainingMode;
	private Texture2 spareImage;
	public static Texture2 AngleImage;
	public static Texture2 LineHp0;
	public static Texture2 LineHp1;
	public static Texture2 LineColor20;
	public static Texture2 LineColor21;
	public static Texture2 LineColor22;
	public static Texture2 LineColor00;
	public static Texture2 LineColor01;
	public static Texture2 LineColor02;
	public static Texture2 LineColor10;
	public static Texture2 LineColor11;
	public static Texture2 LineColor12;
	public static Texture2 LineBack0;
	public static Texture2 LineBack1;
	public static Texture2 LineBack2;
	public static Texture2 LineHp2;
	public static TileSheet ExtraTiles;
	public static sbyte ExtraByte1;
	public static sbyte ExtraByte2;
	public ObjectList Gifts = new ObjectList("vGift");
	private int resultExp;
	/// <summary>
	/// Starts off-screen above. FinishMatch sets it to half height and starts the slide.
	/// </summary>
	private int resultSlideY = -100;
	private short resultBadge;
	private int resultMoney;
	private int spareValue;
	private int dropY;
	private bool isDropping;
	private int dropSlot;
	private bool isResultSliding;
	public bool IsWeaponListOpen;
	public static int WeaponSelection;
	public static sbyte LocalSlot;
	private static int chatTimer;
	private MenuButton cameraButton;
	private MenuButton continueButton;
	public ObjectList FloatingTexts = new ObjectList(string.Empty);
	private int pendingFocusSlot = -1;
	private int pendingKey = -1;
	private readonly TargetMarker targetMarker = new TargetMarker();
	private int busyDelay;
	public bool IsIntroPlaying;
	private int pendingCountdown;
	public int ResultPanelTimer;
	private int chatCooldown;
	private bool spareFlag;
	private bool isAimDrag;
	private int touchX;
	private int touchY;
	private int touchStartX;
	private int touchStartY;
	private int dragCount;
	public int IdleFrames;
	public bool HasMessage;
	public string BannerText = string.Empty;
	public int MessageX;
	public int MessageY;
	public int ReservedInt;
	public static bool IsDebugVisible;
	public static int TutorialStep;
	public static bool ReservedFlag;
	private int weaponListOffset;
	private int weaponListY;
	private int weaponListHeight;
	private int windArrowX;
	private int windArrowY;
	private int aimBlinkFrame;
	private int turnArrowFrame;
	public bool IsBannerShowing;
	public string BannerSubtext = string.Empty;
	private int bannerSpeed = 10;
	/// <summary>
	/// Starts at -82, where UpdateBanner treats the banner as hidden, and slides in by bannerSpeed.
	/// </summary>
	private int bannerX = -82;
	private int bannerY = 50;
	private int bannerHoldFrames;
	/// <summary>
	/// Water state in map Y pixels. TargetWaterLevel -1000 disables water, and WaterStep holds the
	/// last gap the easing used.
	/// </summary>
	public static short WaterLevel;
	public static short TargetWaterLevel;
	public static short WaterStep;
	private int spareA = 1;
	private int spareB = 2;
	private int spareC = 3;
	private int spareInt;
	public static bool IsBlinded;
	public sbyte ReservedSbyte;
	public static int[] ScoreIds;
	public static int[] ScoreValues;
	public static ParticleField BackParticles;
	public static ParticleField FrontParticles;
	private static int[] itemChoices;
	private static int itemChoiceCount;
	public static bool IsItemChoiceVisible;
	public string StatusText = string.Empty;
	public int BlastSize;
	public int BlastX;
	public int BlastY;
	public int BlastSpeed;
	public static int WindAngle;
	public static int WindSpeed;
	public int ReservedA;
	public int ReservedB;
	public int WindPulse;
	private bool windPulseDown;
	private int statusTimer;
	private int resultSpin;
	private int resultY;
	private int resultTargetY;
	private int resultFrames;
	private int[] powerButtonX;
	private short[] resultItems;
	private TrainingTutorial tutorial;
	public static int ServerDataVersion;
	public static int DataVersion;
	public static int ItemVersion;
	public static int ServerItemVersion;
	public static int ServerMapVersion;
	public static int MapVersion;
	public static sbyte ReservedByte1;
	public static int ReservedValue7;
	public static int BigImageVersion;
	public static sbyte ServerBigImageVersion;
	public static bool HasClanNotice;
	public static bool ShowChat;
	public sbyte ReservedSbyte2;
	public int ReservedC;
	public int ReservedD;
	private bool isSuperPower;
	/// <summary>
	/// The reveal code uses the literals 0.24 and 0.35, which equal these constants: the camera
	/// ease duration and the minimum reveal phase length.
	/// </summary>
	private const float RevealDelay = 0.24f;
	private const float MinRevealTime = 0.35f;
	private Player revealActor;
	private float revealStart;
	private float revealEnd;
	private int revealFromX;
	private int revealFromY;
	private float autoRepeatTime;
	/// <summary>
	/// Tracks the map load for the current battle. IsMapReady and IsBattleStarted read it, and
	/// ReleaseTextures and ResetBattle close it.
	/// </summary>
	private readonly TimedWindow mapWindow = new TimedWindow();
	private int lastLoadPercent = -1;
	/// <summary>
	/// Concealed actors waiting to be revealed, and those shown in the current phase whose flash is
	/// cleared when it ends.
	/// </summary>
	private readonly System.Collections.Generic.List<Player> pendingActors = new System.Collections.Generic.List<Player>();
	private readonly System.Collections.Generic.List<Player> revealedActors = new System.Collections.Generic.List<Player>();
	/// <summary>
	/// Sets how many simulation steps bombs and effects get each frame.
	/// </summary>
	private readonly BattleSpeed.SpeedTicker speedTicker = new BattleSpeed.SpeedTicker();
}
