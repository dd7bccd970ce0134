/*
 * Holds game-wide state in statics (the current profile, sprite tables, item lists and input
 * flags) and one character's position, health, aim and animation in instance fields. LoadSprites
 * and LoadFireFrames fill the drawing tables once, and DrawPlayerSprite composes each frame from
 * five part slots. In the hub, ProcessInput or OnMoveInput moves the walker and UpdateMovement
 * animates it. In battle, ProcessBattleInput walks, aims and charges for the local fighter, and
 * OnUpdate, called through UpdateWithTrail, animates health, gravity, walking and swings for every
 * fighter. State codes run through all of it: 0 idle, 1 walking, 2 firing or throwing, 3 hurt or
 * charging, 5 dying; Direction 0 faces right and 2 faces left.
 */
using System;

/// <summary>
/// A character on the map: the local player, other players, hub walkers, battle fighters, and
/// the base of Npc, SkillMonster and ModalScreen. Body parts are drawn from the slot groups of
/// HeadSlot, ArmSlot, BodySlot, BackSlot and GunSlot using the FrameParts table.
/// </summary>
public class Player
{
	// Sides of a match; Side holds one of them.
	public static bool SideA = true, SideB;
	// The local profile, shared by the menus, the clan panel and the recruit preview.
	public static Player Current;
	// FrameParts[frame][part] = { slot frame index, dx, dy } for parts head, arm, body, back, gun.
	public static int[][][] FrameParts;
	/// <summary>
	/// Drawn under every character by DrawCharacter.
	/// </summary>
	public static Texture2 ShadowImage;
	public static Texture2[] FireFrames;
	/// <summary>
	/// Static flags shared by every instance. Once ReleaseShot sets IsShotPending,
	/// ProcessBattleInput, ChargeShot and ReleaseShot all return early.
	/// </summary>
	public static bool EnableDrag = true, HasStarted, ent, IsAiming, IsAimMode, IsBusy, IsCharging, IsShotPending, elr, els, SelectFirstNpcOption, IsActionBlocked;
	/// <summary>
	/// The aim point, read by AimAtCursor and UpdateShootReadiness.
	/// </summary>
	public static int AimX, AimY, BodyHeight = 40;
	public static int ScrollCount, ScrollMax;
	public static int HeadIndex, ArmIndex, BodyIndex, HatIndex, BackIndex, GunIndex;
	public static short[] HeadOptions, ArmOptions, BodyOptions, HatOptions, BackOptions, GunOptions;
	public static string[] LevelNames;
	public static int[] LevelExp;
	public static short[] LevelImageIds;
	public static int[] ItemIconIds;
	/// <summary>
	/// Items is indexed by slot in UseItem. The two gem arrays have fixed sizes of 4 and 7.
	/// </summary>
	public static Item[] Items = new Item[0], Equipped, Inventory = new Item[0], StorageItems, GemSocketItems = new Item[4], GemMergeItems = new Item[7];
	public static Item[][] ShopTabs;
	public static ProfileRecord[] PrimaryEntries, SecondaryEntries;
	public static Player[][] Rankings;
	public static ObjectList Countdowns = new ObjectList("vCountdown");
	public static Player eks;

	/// <summary>
	/// TargetIndex -1 means no target; SetPendingFlag sets it.
	/// </summary>
	public int Id, AccountId, CharacterId, ClassId, TypeId, OwnerSlot, SourceIndex, TargetIndex = -1, ControlType;
	public int PosX, PosY, DestX, DestY, MoveX, MoveY, TargetX, TargetY, ScreenX, ScreenY, TutorialHintX, TutorialHintY, LiftedFromY;
	public float PreciseX, VelocityX, VelocityY, Scale = 1f;
	public short SyncX, SyncY;
	/// <summary>
	/// Width and Height give the tap box in SelectUnderCursor and lift the name above the body in
	/// DrawOverlay. MoveSpeed is the largest step, in pixels, per call.
	/// </summary>
	public int State, Frame, Direction, DefaultDirection, Width = 24, Height = 40, MoveSpeed = 3;
	public int AnimCounter, EffectFrame, HurtFrames, EffectFrames, IdleTicks;
	/// <summary>
	/// Each array lists FrameParts frame numbers per animation step; a repeated number holds that
	/// frame for two steps.
	/// </summary>
	public int[] IdleFrames = { 0, 0, 1, 1 }, AimFrames = { 2 }, SwingFrames = { 3, 3, 4, 4 }, WalkFrames = { 5, 5, 6, 6 };
	/// <summary>
	/// HpBarPercent runs from 0 to 25, not 0 to 100. MaxHp starts at 1 so the divisions by it never
	/// see zero.
	/// </summary>
	public int Hp, MaxHp = 1, PreviousHp, TargetHp, HpBarPercent, DamageTimer, GlowTimer, SmokeCount, SmokeAge;
	/// <summary>
	/// ClimbLimit caps, in pixels, the slope StepTo climbs in one step.
	/// </summary>
	public int FallSpeed, ClimbHeight, ClimbLimit = 20, FlyTime, DisplayMode, MonsterType, eja, eno, eny, enz, eub, MemberRole;
	/// <summary>
	/// Angle is absolute in degrees, with 0 right and 90 up. GunAngleLimit is zero or negative and
	/// lets the gun dip below horizontal.
	/// </summary>
	public int Angle = 45, GunAngleLimit, GunOffsetX = 14, GunOffsetY = 8, Mode, GunId, PendingItem = -1, Team, eoe, ClanIconId;
	/// <summary>
	/// Team 0 is side A (true); any other team is side B.
	/// </summary>
	public bool Side => Team == 0;
	/// <summary>
	/// ShotPower and SecondShotPower are the two charge bars; the two marks keep their values from
	/// the last shot.
	/// </summary>
	public float ShotPower, SecondShotPower, PowerMark, SecondPowerMark, StaminaUsed;
	public int MaxStamina = 100, SkillEnergy, enm = -1;
	public long Power = -1;
	public long NextItemTime, emi, PlayTime;
	public short HeadSlot, ArmSlot, BodySlot, BackSlot, HatSlot = -1, GunSlot = -1;
	public string NameText = string.Empty, DamageText = string.Empty, LevelText = string.Empty, TitleText = string.Empty, BadgeText = string.Empty;
	public string MoneyText = string.Empty, ScoreText = string.Empty, RankingValueText = string.Empty, ChatName, etg, KillAssistCount;
	public int Level = 1, LevelProgress, Experience, ExperienceMax, Gold, Gems, Rank, ScoreTotal, ItemCount, Energy;
	public int PotentialPoints, RankIcon = -1, CupCount, ewj, ewk, eus, ClanRole = -1;
	public sbyte OnlineStatus, LeaveState, eut, TeamSourceIndex = -1, MoveMarkerTicks;
	public bool IsAiControlledFlag, IsClone, IsConcealed, IsHidden, IsNpc, IsOffline, IsReady, IsBlind, IsStunned, IsControlLocked, IsDefaultLook = true;
	public bool IsFalling, PendingFall, HasFallen, IsFrozen, IsLocked, IsRunning, IsWalking, IsWalkAnim, IsMoving, IsIdle = true, HasMoveTarget, MoveRequested, HoldPosition, LooseMatch;
	public bool IsGlowing, IsSmoking, ShowDamage, HideHpFromEnemies, IsLoaded = true, ItemUsed, CanAct, CanUseItem = true, WasAttacked, HasMoved, HasSecondPower;
	public bool IsAimLocked, IsDraggingAim, IsPowerHolding, IsSkillQueued, ShowMoveMarker, IsSpecialSkinA, eul, IsRoomReady;
	public sbyte RoomPoints;
	public bool HasFired, IsTapMoveBlocked, ejl = true, HasTargetPower, HasLightningPower, HasClonePower, HasDisguisePower, emd, emh, GuideIgnoresItem, emr, ems, NeedsGroundCheck, AimTargetSent, emv, enu, HasTurn, ShowsFiveGuides, IsHiddenFromEnemies, GuideIgnoresWind, GuideIgnoresTerrain, eop, eor, eos, IsRemote, eph, epk, IsDisguised, IsLifted, IsFireHeld, IsMoveHeld, IsWalkingToTarget, esq, IsSelf;
	public int epl, epm;
	public ProfileRecord Clan;
	public Inventory Quest;
	public MatchStatus Status;
	public Player PendingSource, TargetPlayer, Partner;
	public Npc TargetNpc;
	public object LinkedObject, ActiveGuide;
	public int LinkedIndex = -1;
	/// <summary>
	/// Frame counters, counted down by OnUpdate.
	/// </summary>
	private int moveTimer, flashTime, hurtTimer, itemFxFrame;
	private int[] statusIcons = new int[0];

	public static void LoadSprites()
	{
		ShadowImage = GameMain.LoadImage("/gui/shadow.png");
		// Seven frames: idle (0, 1), aim (2), swing (3, 4), walk (5, 6). Each part keeps its slot
		// frame and is offset from the feet: back, body, arm, head, gun.
		int[][] offsets = { new[] { 0, -28 }, new[] { -2, -16 }, new[] { 0, -22 }, new[] { -6, -12 }, new[] { 6, -20 } };
		FrameParts = new int[7][][];
		for (int f = 0; f < 7; f++)
		{
			FrameParts[f] = new int[5][];
			for (int p = 0; p < 5; p++)
			{
				// Every frame uses its own number as the slot frame. Frame 3 moves the gun 2
				// pixels forward, and odd frames lower the back part by 1; frame 1's back part is
				// {1, 0, -27}.
				FrameParts[f][p] = new[] { f, offsets[p][0] + (f == 3 && p == 4 ? 2 : 0), offsets[p][1] + (f % 2 == 1 && p == 0 ? 1 : 0) };
			}
		}
	}

	public static void LoadFireFrames()
	{
		// Three flame images, fire0.png to fire2.png.
		FireFrames = new Texture2[3];
		for (int i = 0; i < 3; i++)
		{
			FireFrames[i] = GameMain.LoadImage("/gui/fire" + i.ToString() + ".png");
		}
	}

	// True when the slot has no fighter to show (none, dead, hidden or below the map): the camera
	// then idles instead of following it, and effects aimed at it are not drawn.
	public static bool IsPlayerGone(int slot)
	{
		// An out-of-range slot or a missing player list also counts as gone.
		Player p = PlayerManager.Players != null && slot >= 0 && slot < PlayerManager.Players.Length ? PlayerManager.Players[slot] : null;
		return p == null || p.Hp <= 0 || p.State == 5 || p.IsHidden || p.PosY > MapManager.MapHeight;
	}

	// The hub's default menu (npc 2): the classic menu's functions, each on the handler that does it.
	public static void AddDefaultMenuItems(ObjectList menu)
	{
		// Each button carries an action code for the handler given with it. Nearly all go to the
		// splash screen; the password change goes to the login screen and code 12000 to the menu.
		menu.Add(new MenuButton("Cửa hàng", GameMain.SplashScreen, 11, null));
		menu.Add(new MenuButton("Cửa hàng trang bị", GameMain.SplashScreen, 12, null));
		menu.Add(new MenuButton("Nạp vàng", GameMain.SplashScreen, 13, null));
		menu.Add(new MenuButton("Nạp kim cương", GameMain.SplashScreen, 14, null));
		menu.Add(new MenuButton("Biệt đội", GameMain.SplashScreen, 15, null));
		menu.Add(new MenuButton(Strings.LabelFriends(), GameMain.SplashScreen, 16, null));
		menu.Add(new MenuButton(Strings.LabelRanking(), GameMain.SplashScreen, 17, null));
		menu.Add(new MenuButton("Thành tích", GameMain.SplashScreen, 18, null));
		menu.Add(new MenuButton(Strings.LabelTraining(), GameMain.SplashScreen, 20, null));
		menu.Add(new MenuButton(Strings.LabelResetAll(), GameMain.SplashScreen, 21, null));
		menu.Add(new MenuButton("Ghép ngọc", GameMain.SplashScreen, 22, null));
		menu.Add(new MenuButton("Làm mới", GameMain.SplashScreen, 30, null));
		menu.Add(new MenuButton("Đổi mật khẩu", LoginScreen2.GetInstance(), 1, null));
		menu.Add(new MenuButton("GiftCode", GameMain.Menu, 12000, null));
		menu.Add(new MenuButton("Diễn đàn", GameMain.SplashScreen, 26, null));
		menu.Add(new MenuButton("Đăng xuất", GameMain.SplashScreen, 31, null));
	}

	public static void DrawCrown(GuiPainter painter, int x, int y)
	{
		// The sprite is drawn 12 pixels above the given point.
		SpriteCache.DrawSprite(painter, 2102, x, y - 12, 0, 3, true);
	}

	public static void DrawItemFx(int spriteId, int x, int y, GuiPainter painter)
	{
		SpriteCache.DrawSprite(painter, spriteId, x, y, 0, 3, true);
	}

	public bool IsAiControlled()
	{
		// True for a unit this client moves itself: the local player's own unit, or one flagged so.
		return IsAiControlledFlag || GameBootstrap2.Navigator != null && Id == GameBootstrap2.Navigator.Id;
	}

	public void Initialize(int x, int y, bool isCom, int direction, int hp, int maxHp)
	{
		// Position is set first, so every position copy starts at the spawn. IsFalling makes the
		// first OnUpdate settle the body onto the ground.
		SetPosition(x, y);
		IsAiControlledFlag = isCom;
		ControlType = isCom ? 1 : 0;
		Direction = DefaultDirection = direction;
		SetHealthValues(hp, maxHp);
		State = 0;
		IsFalling = true;
	}

	public void SetPosition(int x, int y)
	{
		// All copies (current, destination, move and target) get the same point, so no walk or
		// move starts afterward.
		PosX = DestX = MoveX = TargetX = x;
		PosY = DestY = MoveY = TargetY = y;
		PreciseX = x;
		// The server sync copies are narrowed to short.
		SyncX = (short) x;
		SyncY = (short) y;
	}

	public void SetSpawnPoint(int x, int y)
	{
		ScreenX = x;
		ScreenY = y;
	}

	public void SetHealthValues(int hp, int maxHp)
	{
		// A zero or negative max becomes 1. Example: 600 of 1200 gives a bar of 12 out of 25.
		MaxHp = maxHp <= 0 ? 1 : maxHp;
		Hp = PreviousHp = TargetHp = hp;
		HpBarPercent = Hp * 25 / MaxHp;
	}

	public void TakeDamage(int nextHp, int pixel)
	{
		// Only the target changes here; AnimateHp moves Hp toward it over the next ticks.
		PreviousHp = Hp;
		TargetHp = nextHp;
		// The text is the signed change, so 1000 to 850 shows -150 and a heal shows a positive
		// number.
		DamageText = (nextHp - Hp).ToString();
		ShowDamage = true;
		DamageTimer = 0;
		// Only a loss plays the hurt state.
		WasAttacked = nextHp < Hp;
		if (WasAttacked)
		{
			EnterHurt(Direction);
		}
	}

	public void SetCharge(int energy)
	{
		// Clamped to the range 0 to 100.
		SkillEnergy = Math.Max(0, Math.Min(100, energy));
	}

	// Steps Hp one tenth of the way to TargetHp each tick, at least 1.
	public void AnimateHp()
	{
		if (Hp == TargetHp)
		{
			return;
		}
		// Example: from 1000 to a target of 850, the first step is 15 (985), and once the gap is
		// under 20 the step is 1. Math.Min prevents overshooting.
		int step = Math.Max(1, Math.Abs(TargetHp - Hp) / 10);
		Hp += TargetHp > Hp ? Math.Min(step, TargetHp - Hp) : -Math.Min(step, Hp - TargetHp);
		HpBarPercent = Hp * 25 / MaxHp;
		GameMain.IsCountingDown = true;
	}

	public void RecalcLevel()
	{
		// Nothing changes without a level table.
		if (LevelExp == null || LevelExp.Length == 0)
		{
			return;
		}
		// LevelExp[n] is the experience needed for level n + 1, so the loop stops at the highest
		// threshold reached.
		int lv = 0;
		while (lv < LevelExp.Length - 1 && Experience >= LevelExp[lv + 1])
		{
			lv++;
		}
		Level = lv + 1;
		int low = LevelExp[lv];
		ExperienceMax = lv + 1 < LevelExp.Length ? LevelExp[lv + 1] : low;
		// Progress is the percent of the way to the next threshold, computed in long to avoid
		// overflow. Example: table {0, 100, 300} with 150 experience gives level 2, bounds 100 and
		// 300, progress 25. At the top level both bounds match and progress is 100.
		LevelProgress = ExperienceMax > low ? (int) ((long) (Experience - low) * 100 / (ExperienceMax - low)) : 100;
		LevelText = GetLevelName();
		if (LevelImageIds != null && lv < LevelImageIds.Length)
		{
			RankIcon = LevelImageIds[lv];
		}
	}

	public string GetLevelName()
	{
		// Falls back to a generic label with the level number when the table has no name for that
		// level.
		return LevelNames != null && Level >= 1 && Level <= LevelNames.Length ? LevelNames[Level - 1] : "Cấp " + Level.ToString();
	}

	public void BuildStatusText(int[] statuses)
	{
		// Copies into a private array; null gives no icons.
		statusIcons = new int[statuses == null ? 0 : statuses.Length];
		for (int i = 0; i < statusIcons.Length; i++)
		{
			statusIcons[i] = statuses[i];
		}
	}

	public void TurnTo(int direction)
	{
		Direction = direction;
	}

	public void FaceSide(int x)
	{
		// A point at the same x faces right.
		Direction = x < PosX ? 2 : 0;
	}

	public void FaceOpponentLeft(int opponentX, int ownX)
	{
		Direction = opponentX < ownX ? 2 : 0;
	}

	public void SetPendingFlag(int opponentIndex)
	{
		TargetIndex = opponentIndex;
		PendingFall = true;
	}

	public void EnterHurt(int direction)
	{
		Direction = direction;
		// A dying body (State 5) only turns. Otherwise the hurt state lasts 10 OnUpdate ticks,
		// unless another state replaces it first.
		if (State != 5)
		{
			State = 3;
			hurtTimer = 10;
		}
	}

	public void MarkDying()
	{
		State = 5;
		// TargetHp is zeroed too, so AnimateHp cannot raise Hp again.
		Hp = TargetHp = 0;
	}

	public void EnterWaitingState()
	{
		State = 0;
		// The destination becomes the current spot, so OnUpdate's walk has nowhere to go.
		IsWalking = HasMoveTarget = MoveRequested = false;
		DestX = PosX;
		DestY = PosY;
	}

	public void BeginLeap(int x, int y)
	{
		DestX = x;
		DestY = y;
		// OnUpdate walks toward DestX while HasMoveTarget is set.
		MoveRequested = HasMoveTarget = true;
		State = 1;
		FaceSide(x);
	}

	public void SpawnSparks()
	{
		for (int i = 0; i < 3; i++)
		{
			// Three kind-10 effects scattered within 10 pixels to either side and up to 25 above
			// the feet.
			new VisualEffect(GameUtil.RandomRange(PosX - 10, PosX + 10), GameUtil.RandomRange(PosY - 25, PosY), (sbyte) 10);
		}
	}

	public void SpawnSmoke(int side, int x, int y)
	{
		new VisualEffect(x + (side == 0 ? -2 : 2), y, (sbyte) 1);
	}

	public void UpdateSmoke()
	{
		// Smoke starts below a quarter of MaxHp while alive and stops at a quarter or more. With
		// MaxHp 1000, it starts at 249 and stops at 250.
		if (!IsSmoking && Hp > 0 && Hp * 4 < MaxHp)
		{
			IsSmoking = true;
			SmokeCount = 30;
			SmokeAge = 0;
		}
		else if (IsSmoking && Hp * 4 >= MaxHp)
		{
			IsSmoking = false;
		}
	}

	public void StartFlashIfReady()
	{
		// A running flash is not restarted. A new one lasts 20 ticks.
		if (flashTime == 0)
		{
			flashTime = 20;
		}
	}

	public void UpdateFlashFlag()
	{
		IsGlowing = flashTime > 0;
	}

	public void ClearFlash()
	{
		flashTime = 0;
		IsGlowing = false;
	}

	public float GetFlashAlpha(float now)
	{
		// Fades linearly from 1 on the first tick to 0.05 on the last.
		return flashTime <= 0 ? 0f : flashTime / 20f;
	}

	public void StartDefenseMode(bool enabled)
	{
		IsControlLocked = enabled;
		// DisplayMode is 1 for defense and 2 for boss mode; turning either off returns it to 0.
		DisplayMode = enabled ? 1 : 0;
	}

	public void StartBossMode(bool enabled)
	{
		IsAiControlledFlag = enabled;
		DisplayMode = enabled ? 2 : 0;
	}

	public void LoadBossSprites()
	{
		// Counts as loaded only when the part groups exist; also enlarges the hit box to 48 by 60.
		IsLoaded = GameMain.PartGroups != null;
		Width = 48;
		Height = 60;
	}

	public void StartItemThrow(int item)
	{
		// State 2 plays the swing frames in OnUpdate, and PendingItem then counts as the bullet
		// type in GetBulletType.
		PendingItem = item;
		State = 2;
		AnimCounter = 0;
	}

	public void StartRocketLaunch(int rocketType)
	{
		PendingItem = rocketType;
		State = 2;
		AnimCounter = 0;
		IsControlLocked = true;
	}

	public void UseItem(int itemId, bool fromServer, int slot, int value)
	{
		ItemUsed = true;
		PendingItem = itemId;
		itemFxFrame = 12;
		// Only a use from this client empties the slot; one reported by the server leaves Items
		// untouched. itemFxFrame drives the rising icon in DrawHud.
		if (!fromServer && Items != null && slot >= 0 && slot < Items.Length)
		{
			Items[slot] = null;
		}
	}

	public bool CheckHitBy(object shot)
	{
		return Hp > 0 && State != 5 && !IsHidden;
	}

	public bool IsPointOverIcon(int x, int y)
	{
		// A 25 by 25 box beside the body: to its right when facing left, behind it when facing
		// right.
		return GameUtil.PointInRect(x, y, PosX + (Direction != 0 ? 18 : -42), PosY - 15, 25, 25);
	}

	public bool SelectUnderCursor(int x, int y)
	{
		// The box is centered on PosX and reaches Height up from the feet.
		return GameUtil.PointInRect(x, y, PosX - Width / 2, PosY - Height, Width, Height);
	}

	// Gun stats: the gun's level widens the lowest angle the gun can aim at.
	public void ApplyGunStats()
	{
		Gun gun = Gun.FindById(GunSlot);
		GunId = gun == null ? GunSlot : gun.Id;
		// Each gun level allows 5 more degrees below horizontal, so level 3 gives -15. Without a
		// gun the limit is 0 and GunId keeps the raw slot.
		GunAngleLimit = gun == null ? 0 : -gun.Level * 5;
		HasSecondPower = Bullet.UsesSecondForce((sbyte) GetBulletType());
	}

	public void RefreshGunType()
	{
		ApplyGunStats();
		ChooseAimFrame();
	}

	public void SyncGunSlot()
	{
		if (Current != null)
		{
			Current.GunSlot = GunSlot;
		}
	}

	public void ApplyPendingLook()
	{
		if (PendingSource == null)
		{
			return;
		}
		// Copies the pending look once and clears PendingSource, so later calls do nothing until a
		// new source is set.
		HeadSlot = PendingSource.HeadSlot;
		BodySlot = PendingSource.BodySlot;
		ArmSlot = PendingSource.ArmSlot;
		BackSlot = PendingSource.BackSlot;
		HatSlot = PendingSource.HatSlot;
		GunSlot = PendingSource.GunSlot;
		NameText = PendingSource.NameText;
		PendingSource = null;
		IsDefaultLook = true;
	}

	public void NormalizeAngle()
	{
		Angle = GameUtil.NormalizeAngle(Angle);
	}

	public void ClampAimToBounds()
	{
		NormalizeAngle();
		bool left = Direction == 2;
		// Left-facing angles are mirrored first so the same limits hold in both directions.
		int a = left ? 180 - Angle : Angle;
		// Aiming past straight up, behind the back, is clamped to 90, and below horizontal is
		// allowed down to GunAngleLimit. Facing right with a limit of -15, 330 becomes -15 (then
		// normalized) while 350 stays. A left-facing result is mirrored back.
		if (a > 90 && a < 270)
		{
			a = 90;
		}
		else if (a >= 270 && a < 360 + GunAngleLimit)
		{
			a = GunAngleLimit;
		}
		Angle = GameUtil.NormalizeAngle(left ? 180 - a : a);
	}

	public void ChooseAimFrame()
	{
		// Walking cycles the walk frames every 2 counter ticks and state 3 shows the first swing
		// frame. Every other state shows the aim frame.
		Frame = State == 1 ? WalkFrames[AnimCounter / 2 % WalkFrames.Length] : State == 3 ? SwingFrames[0] : AimFrames[0];
	}

	// Turns the gun toward the aim point.
	public void AimAtCursor()
	{
		Direction = AimX < PosX ? 2 : 0;
		// The vertical difference is taken from gun height with screen y flipped, so a point above
		// the gun gives a positive angle.
		Angle = GameUtil.Atan2Degrees(AimX - PosX, PosY - GunOffsetY - AimY);
		ClampAimToBounds();
		ChooseAimFrame();
	}

	public void UpdateShootReadiness()
	{
		AimAtCursor();
		int dx = AimX - PosX;
		int dy = AimY - PosY;
		// Power is the distance to the aim point divided by 5, capped by AimGuide. A point 30 to
		// the right and 40 up is 50 away, giving power 10.
		ShotPower = Math.Min(AimGuide.GetForceCap(false), (float) Math.Sqrt(dx * dx + dy * dy) / 5f);
		IsPowerHolding = ShotPower > 0f;
	}

	public void OnDirectionInput(int direction)
	{
		switch (direction)
		{
		case 0:
		case 2:
			// Each step costs 1 stamina. Once StaminaUsed reaches MaxStamina, or controls are
			// locked, walking input only updates the frame.
			if (StaminaUsed < MaxStamina && !IsControlLocked)
			{
				Face(direction);
				int nx = PosX + (direction == 0 ? MoveSpeed : -MoveSpeed);
				if (StepTo(nx))
				{
					StaminaUsed += 1f;
					HasMoved = true;
					IsMoveHeld = true;
					State = 1;
				}
			}
			break;
		case 1:
			// Inputs 1 and 3 raise and lower the gun relative to the facing: raising means a
			// larger angle facing right and a smaller one facing left.
			Angle += Direction == 2 ? -1 : 1;
			ClampAimToBounds();
			break;
		case 3:
			Angle += Direction == 2 ? 1 : -1;
			ClampAimToBounds();
			break;
		}
		ChooseAimFrame();
	}

	// Turning mirrors the gun: the angle is absolute (0 right, 90 up, 180 left).
	private void Face(int direction)
	{
		if (Direction != direction)
		{
			// Example: 60 facing right becomes 120 facing left, keeping the same elevation.
			Angle = GameUtil.NormalizeAngle(180 - Angle);
			Direction = direction;
		}
	}

	// Hub walking: 0 up, 1 down, 2 left, 3 right on the pad.
	public void OnMoveInput(int button)
	{
		// Button 0 moves right, 2 left, 1 toward smaller y and 3 toward larger y, each by
		// MoveSpeed; other values do nothing.
		int dx = button == 2 ? -MoveSpeed : button == 0 ? MoveSpeed : 0;
		int dy = button == 1 ? -MoveSpeed : button == 3 ? MoveSpeed : 0;
		if (dx == 0 && dy == 0)
		{
			return;
		}
		PosX += dx;
		PosY += dy;
		DestX = PosX;
		DestY = PosY;
		if (dx != 0)
		{
			Direction = dx < 0 ? 2 : 0;
		}
		State = 1;
		IsWalkingToTarget = true;
	}

	public void HandleArrowButtons()
	{
		// Two 20 by 20 touch zones in screen space, left and right of the body, starting 20 above
		// the feet; the left zone is checked first.
		if (GameMain.IsTouchInArea(PosX - CursorController.ViewX - 40, PosY - 20 - CursorController.ViewY, 20, 20))
		{
			OnDirectionInput(2);
		}
		else if (GameMain.IsTouchInArea(PosX - CursorController.ViewX + 20, PosY - 20 - CursorController.ViewY, 20, 20))
		{
			OnDirectionInput(0);
		}
	}

	// Hub, local walker: a tap sets TargetX/TargetY and IsWalkingToTarget (MainScene); walk there, telling
	// the server (S-98/2) every 10 frames and on arrival.
	public void ProcessInput()
	{
		if (!IsWalkingToTarget)
		{
			return;
		}
		StepToward(TargetX, TargetY);
		bool arrived = PosX == TargetX && PosY == TargetY;
		if (arrived)
		{
			IsWalkingToTarget = false;
			State = 0;
		}
		// A step that arrives also sends, so the server always gets the final position.
		if (arrived || GameMain.FrameCount % 10 == 0)
		{
			ServerMessenger.GetInstance().SendTradeOffer((short) PosX, (short) PosY);
		}
	}

	// Battle, local fighter each frame: keys 4/6 walk (released, the move ends and is sent), 2/8
	// turn the gun, 5 held charges and released fires; a tapped target (IsMoving) is walked to while stamina lasts.
	public void ProcessBattleInput()
	{
		// Runs only on the local player's turn, while alive and with no shot pending.
		if (!BattleScene.MatchModel.IsActivePlayerLocal() || State == 5 || Player.IsShotPending)
		{
			return;
		}
		// Walking keys win over ending a held move, which wins over turning the gun. Firing is
		// checked separately.
		if (GameMain.KeyHeld[4] || GameMain.KeyHeld[6])
		{
			OnDirectionInput(GameMain.KeyHeld[4] ? 2 : 0);
		}
		else if (IsMoveHeld && !GameMain.IsPointerDown)
		{
			BattleHud.EndMove(this);
		}
		else if (GameMain.KeyHeld[2] || GameMain.KeyHeld[8])
		{
			OnDirectionInput(GameMain.KeyHeld[2] ? 1 : 3);
		}
		if (GameMain.KeyHeld[5])
		{
			ChargeShot();
		}
		else if (IsFireHeld)
		{
			IsFireHeld = false;
			ReleaseShot();
		}
		if (IsMoving)
		{
			int before = PosX;
			// Takes one step of at most MoveSpeed toward TargetX. Reaching it, running out of
			// stamina or a refused climb ends the move, and the final position is sent once.
			if (TargetX == PosX || StaminaUsed >= MaxStamina || !StepTo(PosX + Math.Sign(TargetX - PosX) * Math.Min(Math.Abs(TargetX - PosX), MoveSpeed)))
			{
				IsMoving = ShowMoveMarker = false;
				State = 0;
				ServerMessenger.GetInstance().SendMove((short) PosX, (short) PosY);
				return;
			}
			// Faces the way the step went, mirroring the gun angle if the facing changes.
			Face(PosX < before ? 2 : 0);
			StaminaUsed += 1f;
			HasMoved = true;
		}
	}

	public void ShowExpGain(int exp)
	{
		DamageText = "+" + exp.ToString() + " EXP";
		ShowDamage = true;
		DamageTimer = 0;
	}

	// Holding fire raises the first power bar, then the second one for two-force bullets.
	public void ChargeShot()
	{
		// && binds before ||: charging is blocked when an item was used with nothing pending, or
		// while a shot is pending.
		if (ItemUsed && PendingItem < 0 || Player.IsShotPending)
		{
			return;
		}
		IsFireHeld = true;
		IsCharging = true;
		State = 3;
		// Each held frame adds 0.5, first to the main bar up to its cap, then to the second bar
		// for two-force bullets. Example: a cap of 20 takes 40 frames to fill.
		if (ShotPower < AimGuide.GetForceCap(false))
		{
			ShotPower = Math.Min(AimGuide.GetForceCap(false), ShotPower + 0.5f);
		}
		else if (HasSecondPower && SecondShotPower < AimGuide.GetForceCap(true))
		{
			SecondShotPower = Math.Min(AimGuide.GetForceCap(true), SecondShotPower + 0.5f);
		}
		ChooseAimFrame();
	}

	private int GetBulletType()
	{
		// A pending item overrides the mode's bullet.
		return PendingItem >= 0 ? PendingItem : Mode;
	}

	// Fires: kind 84 from where the turn began, kind 22 with the new position after a move.
	public void ReleaseShot()
	{
		if (Player.IsShotPending || ShotPower <= 0f && !IsAimMode)
		{
			return;
		}
		ClampAimToBounds();
		sbyte bullet = (sbyte) GetBulletType();
		// Force is the whole part of the charge, at least 1; the second force may be 0. Two shots
		// go out when a skill is queued.
		sbyte force = (sbyte) Math.Max(1, (int) ShotPower);
		sbyte force2 = (sbyte) (int) SecondShotPower;
		sbyte count = (sbyte) (IsSkillQueued ? 2 : 1);
		// A fighter that moved this turn sends the detailed request.
		if (HasMoved)
		{
			ServerMessenger.GetInstance().SendFireShotDetailed(bullet, (short) PosX, (short) PosY, (short) Angle, force, force2, count);
		}
		else
		{
			ServerMessenger.GetInstance().SendFireShot(bullet, (short) PosX, (short) PosY, (short) Angle, force, force2, count);
		}
		// The marks keep this shot's power. IsShotPending then blocks further charging and firing
		// while it stays set.
		PowerMark = ShotPower;
		SecondPowerMark = SecondShotPower;
		Player.IsShotPending = true;
		CanAct = false;
		IsCharging = false;
		IsFireHeld = false;
		HasFired = true;
		IsSkillQueued = false;
		State = 2;
		AnimCounter = 0;
	}

	// The server's shot paths (R22/R84): one bullet per path, flown by the projectile list.
	public void LaunchServerShot(sbyte critical, int shooterIndex, int startX, int startY, int bulletType, short[][] pathX, short[][] pathY, sbyte windFlag, sbyte extraFlag, int power, short[][] hitX, short[][] hitY, int superX, int superY)
	{
		for (int b = 0; b < pathX.Length; b++)
		{
			// Empty or null paths are skipped. The fighter ends up facing the side where the last
			// non-empty path lands, relative to the start.
			if (pathX[b] != null && pathX[b].Length > 0)
			{
				BattleScene.ProjectileList.Bullets.Add(new Bullet(bulletType, pathX[b], pathY[b], shooterIndex));
				Direction = pathX[b][pathX[b].Length - 1] < startX ? 2 : 0;
			}
		}
		// Stays inactive when no path produced a bullet.
		ShootingController.IsActive = BattleScene.ProjectileList.Bullets.GetCount() > 0;
		PowerMark = power;
		State = 2;
		AnimCounter = 0;
	}

	// Walks one step at most; climbs up to ClimbLimit pixels of slope.
	private bool StepTo(int nx)
	{
		if (BattleScene.Map == null)
		{
			PosX = nx;
			return true;
		}
		int ny = PosY;
		ClimbHeight = 0;
		// Climbs one pixel at a time while terrain fills the spot. With ClimbLimit 20, a 5-pixel
		// bump raises PosY by 5; 20 or more counts as a wall and the step is refused without
		// moving.
		while (BattleScene.Map.HitTest(nx, ny) && ClimbHeight < ClimbLimit)
		{
			ny--;
			ClimbHeight++;
		}
		if (ClimbHeight >= ClimbLimit)
		{
			return false;
		}
		PosX = nx;
		PreciseX = nx;
		PosY = ny;
		// Falling resumes when nothing is directly underfoot after the step.
		IsFalling = !BattleScene.Map.HitTest(PosX, PosY + 1);
		return true;
	}

	// Gravity: FallSpeed counts down after a leap; once it is spent the body drops until the
	// ground is under its feet, or it leaves the map.
	public void UpdateFalling()
	{
		if (BattleScene.Map == null)
		{
			IsFalling = false;
			return;
		}
		// While FallSpeed is positive the body is still rising in OnUpdate, so gravity waits.
		if (FallSpeed > 0)
		{
			return;
		}
		// Falls at most 8 pixels per call, stopping as soon as there is ground one pixel below.
		for (int i = 0; i < 8; i++)
		{
			if (BattleScene.Map.HitTest(PosX, PosY + 1))
			{
				IsFalling = false;
				DestY = MoveY = PosY;
				return;
			}
			PosY++;
		}
		// More than 50 below the map's height kills the body; with a map height of 0 this check
		// never fires.
		if (MapManager.MapHeight > 0 && PosY > MapManager.MapHeight + 50)
		{
			IsFalling = false;
			MarkDying();
		}
	}

	public void PlayIdleFrames()
	{
		// A longer delay on high-frame-rate screens keeps the idle cycle at the same speed; with
		// delay 3, the four idle steps take 12 ticks.
		int delay = !Screen2.HasHighFrameRate() ? 3 : 6;
		AnimCounter++;
		if (AnimCounter >= IdleFrames.Length * delay)
		{
			AnimCounter = 0;
		}
		Frame = IdleFrames[AnimCounter / delay];
	}

	// One walking step of at most MoveSpeed toward (x, y), facing the way it goes.
	private void StepToward(int x, int y)
	{
		int dx = x - PosX;
		int dy = y - PosY;
		// Each axis moves independently by up to MoveSpeed. With MoveSpeed 3, a gap of (7, -2)
		// moves by (+3, -2), so paths go diagonal first.
		PosX += Math.Sign(dx) * Math.Min(Math.Abs(dx), MoveSpeed);
		PosY += Math.Sign(dy) * Math.Min(Math.Abs(dy), MoveSpeed);
		if (dx != 0)
		{
			Direction = dx < 0 ? 2 : 0;
		}
		State = 1;
	}

	// Hub walker: step toward DestX/DestY at MoveSpeed, or toward the pending target.
	public void UpdateMovement()
	{
		if (IsWalking)
		{
			StepToward(DestX, DestY);
			moveTimer++;
			// Frames change every 3 ticks while walking or in state 1, using moveTimer rather than
			// AnimCounter.
			Frame = WalkFrames[moveTimer / 3 % WalkFrames.Length];
			if (PosX == DestX && PosY == DestY)
			{
				IsWalking = false;
				State = 0;
			}
		}
		else if (State == 1)
		{
			moveTimer++;
			Frame = WalkFrames[moveTimer / 3 % WalkFrames.Length];
		}
		else
		{
			PlayIdleFrames();
		}
		// The marker hides on its 9th tick.
		if (ShowMoveMarker && ++MoveMarkerTicks > 8)
		{
			ShowMoveMarker = false;
			MoveMarkerTicks = 0;
		}
	}

	// Battle fighter: Hp animation, falling, a walk to DestX, and the hurt and item timers.
	public void UpdateWithTrail()
	{
		OnUpdate();
		// Only a plain Player gets idle frames from this call; derived types do not.
		if (State == 0 && GetType() == typeof(Player))
		{
			PlayIdleFrames();
		}
	}

	public virtual void OnUpdate()
	{
		AnimateHp();
		UpdateSmoke();
		if (flashTime > 0)
		{
			flashTime--;
		}
		if (itemFxFrame > 0)
		{
			itemFxFrame--;
		}
		if (hurtTimer > 0 && --hurtTimer == 0 && State == 3)
		{
			State = 0;
		}
		// A leap rises by the shrinking FallSpeed each tick: starting from 5, it climbs 4, 3, 2, 1
		// and 0 pixels, 10 in all, before gravity resumes.
		if (FallSpeed > 0)
		{
			FallSpeed--;
			PosY -= FallSpeed;
		}
		// MapManager.MakeHole sets NeedsGroundCheck on bodies inside a new hole: check the ground again.
		if (NeedsGroundCheck)
		{
			NeedsGroundCheck = false;
			IsFalling = true;
		}
		if (IsFalling)
		{
			UpdateFalling();
		}
		if ((HasMoveTarget || IsWalking) && (PosX != DestX || PosY != DestY))
		{
			// Only x is walked, with StepTo following the slope. If no step is possible, the body
			// snaps to DestY.
			int dx = DestX - PosX;
			if (dx != 0 && StepTo(PosX + Math.Sign(dx) * Math.Min(Math.Abs(dx), MoveSpeed)))
			{
				Direction = dx < 0 ? 2 : 0;
				State = 1;
			}
			else
			{
				PosY = DestY;
			}
			// Once x matches, LooseMatch accepts a y within 2 pixels of DestY.
			if (PosX == DestX && (PosY == DestY || LooseMatch && Math.Abs(PosY - DestY) <= 2))
			{
				HasMoveTarget = MoveRequested = IsWalking = false;
				State = 0;
			}
		}
		if (State == 1)
		{
			AnimCounter++;
			// Walk frames change every 2 ticks.
			Frame = WalkFrames[AnimCounter / 2 % WalkFrames.Length];
		}
		else if (State == 2)
		{
			AnimCounter++;
			// A swing lasts SwingFrames.Length × 2 = 8 ticks, then returns to idle.
			if (AnimCounter >= SwingFrames.Length * 2)
			{
				AnimCounter = 0;
				State = 0;
			}
			else
			{
				Frame = SwingFrames[AnimCounter / 2];
			}
		}
	}

	public void UpdateAiState()
	{
		AnimCounter++;
		if (State == 2)
		{
			// Here the swing loops every 12 ticks instead of ending.
			Frame = SwingFrames[AnimCounter / 3 % SwingFrames.Length];
		}
		else
		{
			PlayIdleFrames();
		}
	}

	// Hub: a tapped player opens challenge, info, friend and trade; a tapped NPC is talked to.
	public virtual void OpenTargetMenu()
	{
		// Called on the local unit (interact button, key E) it opens its target's menu.
		Player target = (this == PlayerManager.GetSelectedObject()) ? (TargetNpc ?? TargetPlayer) : this;
		if (target != this)
		{
			target?.OpenTargetMenu();
			return;
		}
		// An NPC target only tells the server its style.
		if (this is Npc npc)
		{
			ServerMessenger.GetInstance().SendNpcInteract(npc.Style);
			return;
		}
		ObjectList menu = new ObjectList(string.Empty);
		// Each action code goes to the splash screen with this player as its argument.
		menu.Add(new MenuButton("Thách đấu", GameMain.SplashScreen, 7, this));
		menu.Add(new MenuButton("Xem thông tin", GameMain.SplashScreen, 9, this));
		menu.Add(new MenuButton("Kết bạn", GameMain.SplashScreen, 10, this));
		menu.Add(new MenuButton("Giao dịch", GameMain.SplashScreen, 11113, this));
		GameMain.Scene.Initialize(menu, 0);
	}

	public void ShowSpeechBubble(string text)
	{
		new SpeechBubble2().ShowAnchored(90, this, text);
	}

	public void DrawPlayerSprite(GuiPainter painter, int x, int y)
	{
		if (FrameParts == null || GameMain.PartGroups == null)
		{
			return;
		}
		// Out-of-range frames are clamped into FrameParts.
		int[] frame = { Math.Max(0, Math.Min(Frame, FrameParts.Length - 1)) };
		// This order matches FrameParts' part index and is the draw order, back first and gun
		// last.
		short[] slots = { BackSlot, BodySlot, ArmSlot, HeadSlot, GunSlot };
		bool left = Direction == 2;
		for (int p = 0; p < slots.Length; p++)
		{
			// Parts whose slot, group or frame entry is missing are skipped, and the rest of the
			// body is still drawn.
			if (slots[p] < 0 || slots[p] >= GameMain.PartGroups.Length || GameMain.PartGroups[slots[p]] == null)
			{
				continue;
			}
			SlotGroup group = GameMain.PartGroups[slots[p]];
			int[] part = FrameParts[frame[0]][p];
			if (group.Slots == null || part[0] >= group.Slots.Length || group.Slots[part[0]] == null)
			{
				continue;
			}
			// Facing left mirrors the x offset and passes transform 2. The sprite id is the slot's
			// Amount.
			SpriteCache.DrawSprite(painter, (int) group.Slots[part[0]].Amount, x + (left ? -part[1] : part[1]), y + part[2], left ? 2 : 0, 3, true);
		}
	}

	public void DrawCharacter(GuiPainter painter, int x, int y)
	{
		painter.DrawIconAt(ShadowImage, x, y, 3, false);
		DrawPlayerSprite(painter, x, y);
	}

	public void DrawInfo(GuiPainter painter, int x, int y)
	{
		DrawLevelBadge(painter, x, y);
		TextStyle.BrightText.DrawString(painter, NameText, x + 10, y - 6, 0, TextStyle.OutlineStyle);
	}

	public void DrawLevelBadge(GuiPainter painter, int x, int y)
	{
		if (RankIcon >= 0)
		{
			SpriteCache.DrawSprite(painter, RankIcon, x, y, 0, 3, true);
		}
	}

	public void DrawOnlineStatus(GuiPainter painter, int x, int y)
	{
		if (OnlineStatus > 0)
		{
			// A 6 by 6 square centered on the point: one color for status 1 and another for any
			// higher status. Zero or less draws nothing.
			painter.FillRect(x - 3, y - 3, 6, 6, OnlineStatus == 1 ? 0x33CC33 : 0xCCCC33, 0, true);
		}
	}

	public void DrawClanFlag(GuiPainter painter, int x, int y)
	{
		if (Clan != null && Clan.Index >= 0)
		{
			SpriteCache.DrawSprite(painter, ClanIconId, x, y, 0, 3, true);
		}
	}

	public void DrawStatusIcon(GuiPainter painter, int x, int y)
	{
		for (int i = 0; i < statusIcons.Length; i++)
		{
			SpriteCache.DrawSprite(painter, statusIcons[i], x + i * 12, y, 0, 0, true);
		}
	}

	public void DrawHealPulse(GuiPainter painter)
	{
		if (Hp > PreviousHp && Hp != TargetHp)
		{
			new VisualEffect(PosX, PosY - 20, (sbyte) 10);
		}
	}

	public void DrawDamageText(GuiPainter painter, int dy)
	{
		int w = 40;
		// Draws a 40-wide bar dy above the feet, filled by Hp over MaxHp, so 500 of 1000 fills 20.
		// Team 0 and other teams use different fill colors.
		int fill = Math.Max(0, Hp) * w / MaxHp;
		painter.FillRect(PosX - w / 2, PosY - dy, w, 4, 0x400000, 0, true);
		painter.FillRect(PosX - w / 2, PosY - dy, fill, 4, Team == 0 ? 0x3399FF : 0xFF3333, 0, true);
	}

	public void DrawSmoke(GuiPainter painter)
	{
		// Spawns smoke every 4th frame while SmokeAge is under 25.
		if (IsSmoking && SmokeAge < 25 && GameMain.FrameCount % 4 == 0)
		{
			SpawnSmoke(1, PosX, PosY - 20);
		}
	}

	public void DrawOverlay(GuiPainter painter)
	{
		DrawPlayerSprite(painter, PosX, PosY);
		TextStyle.BrightText.DrawString(painter, NameText, PosX, PosY - Height - 5 - TextStyle.OutlineStyle.GetHeight(), TextStyle.AlignCenter, TextStyle.OutlineStyle);
	}

	public void DrawHud(GuiPainter painter)
	{
		if (Hp <= 0 || State == 5 || IsHidden)
		{
			return;
		}
		DrawDamageText(painter, Height + 12);
		if (itemFxFrame > 0 && PendingItem >= 0 && ItemIconIds != null && PendingItem < ItemIconIds.Length)
		{
			// itemFxFrame counts down from 12 to 0, so the icon rises 12 pixels over the effect.
			SpriteCache.DrawSprite(painter, ItemIconIds[PendingItem], PosX, PosY - Height - 24 + itemFxFrame, 0, 3, true);
		}
	}

	public virtual void OnDraw(GuiPainter painter)
	{
		// Hidden bodies, and dying bodies with no Hp left, draw nothing.
		if (IsHidden || State == 5 && Hp <= 0)
		{
			return;
		}
		DrawPlayerSprite(painter, PosX, PosY);
		DrawHud(painter);
		DrawSmoke(painter);
	}
}
