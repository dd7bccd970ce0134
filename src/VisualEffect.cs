/*
 * Short-lived battle visual effects, each chosen by an sbyte kind and drawn from sprite sheets,
 * item icons or queued lines. Three constructors set up point animations, effects bound to a
 * player slot, and line effects between two points, and each adds the new instance to
 * BattleScene.EffectList. Update advances frameIndex and removes the effect from that list when
 * its kind's end condition is met; Draw renders by kind. Textures and TileSheets are static and
 * loaded on first use, so all instances share them until ReleaseTextures clears most of them.
 */
using UnityEngine;

public class VisualEffect {
    /// <summary>
    /// Kind codes; the constructors, Update and Draw switch on these same numbers written as
    /// literals.
    /// </summary>
    public const sbyte KindImpact = 0;

    public const sbyte KindFire = 11;

    public const sbyte KindTeleport = 1;

    public const sbyte KindWaterBurst = 2;

    public const sbyte KindRain = 6;

    public const sbyte KindSpell = 3;

    public const sbyte KindShadow = 4;

    public const sbyte KindProjectile = 5;

    public const sbyte KindBomb = 7;

    public const sbyte KindElectricA = 8;

    public const sbyte KindElectricB = 9;

    public const sbyte KindPoison = 10;

    public const sbyte KindEyeSmoke = 12;

    public const sbyte KindExplosion = 13;

    public const sbyte KindFreeze = 14;

    public const sbyte KindToxic = 15;

    public const sbyte KindFlash = 16;

    public const sbyte KindChain = 17;

    public static Texture2 ExplosionTexture;

    public static Texture2 TeleportTexture;

    public static Texture2 WaterTexture;

    public static Texture2 RainTexture;

    public static Texture2 BombTexture;

    public static Texture2 ElectricTexture;

    public static Texture2 PoisonTexture;

    public static Texture2 FreezeTexture;

    public static Texture2 ToxicTexture;

    public static Texture2 ImpactTexture;

    public static Texture2 SpellTexture;

    public static Texture2 ShadowTexture;

    public static Texture2 MarkTexture;

    public static Texture2 ReserveTexture;

    public static TileSheet SpellAnimation;

    public static TileSheet ShadowAnimation;

    public static TileSheet ExplosionAnimation;

    public static TileSheet TeleportAnimation;

    public static TileSheet WaterAnimation;

    public static TileSheet RainAnimation;

    public static TileSheet BombAnimation;

    public static TileSheet ElectricAnimation;

    public static TileSheet PoisonAnimation;

    public static TileSheet FreezeAnimation;

    public static TileSheet ToxicAnimation;

    public static TileSheet ImpactAnimation;

    /// <summary>
    /// Sprite sheet for this instance; the point constructor leaves it null for kinds it does not
    /// list.
    /// </summary>
    TileSheet sheet = null;

    int posX = 0;

    int posY;

    /// <summary>
    /// Y below which the rising kind-5 icon is removed, 50 pixels above its start.
    /// </summary>
    int riseLimitY = 0;

    /// <summary>
    /// Diameter of the kind-12 circle, grown by Draw rather than Update.
    /// </summary>
    int smokeSize = 0;

    /// <summary>
    /// frameIndex advances when frameTick exceeds frameDelay, so a delay of d gives d + 1 updates
    /// per frame.
    /// </summary>
    int frameTick = 0;

    int spareCounter;

    int frameIndex;

    int frameDelay = 1;

    /// <summary>
    /// Slot in PlayerManager.Players followed by kinds 3, 4 and 5 and checked by Draw.
    /// </summary>
    public sbyte TargetId;

    public sbyte Mode = 0;

    int[][] pathTable = null;

    public sbyte Kind;

    short iconId;

    int flashTimer;

    int lineEndX;

    int lineEndY;

    int chainEndX;

    int chainEndY;

    int chainDuration;

    int chainSegments;

    int chainTimer;

    /// <summary>
    /// Kind-17 bolt points in pixels times 1000. In branchPath, an entry whose X is -1 separates
    /// one side branch from the next.
    /// </summary>
    ObjectList mainPath;

    ObjectList branchPath;

    /// <summary>
    /// When the background renderer is disabled, kinds 7, 8 and 9 fall back to kind 0. LoadTextures
    /// runs first because each TileSheet is built from the texture it sets; the sheet is then
    /// cached statically for later instances.
    /// </summary>
    public VisualEffect(int x, int y, sbyte kind) {
        posX = x;
        posY = y;
        if (BackgroundRenderer.IsDisabled) {
            if (kind == 8 || kind == 9 || kind == 7) {
                kind = 0;
            }
        }
        Kind = kind;
        LoadTextures(Kind);
        switch (kind) {
        case 0:
            if (ImpactAnimation == null) {
                ImpactAnimation = new TileSheet(ImpactTexture, 27, 27);
            }
            sheet = ImpactAnimation;
            break;
        case 13:
            if (ExplosionAnimation == null) {
                ExplosionAnimation = new TileSheet(ExplosionTexture, 59, 64);
            }
            sheet = ExplosionAnimation;
            break;
        case 1:
            if (TeleportAnimation == null) {
                TeleportAnimation = new TileSheet(TeleportTexture, 32, 32);
            }
            sheet = TeleportAnimation;
            break;
        case 2:
            if (WaterAnimation == null) {
                WaterAnimation = new TileSheet(WaterTexture, 32, 48);
            }
            sheet = WaterAnimation;
            break;
        case 6:
            if (RainAnimation == null) {
                RainAnimation = new TileSheet(RainTexture, 13, 7);
            }
            sheet = RainAnimation;
            break;
        case 7:
            if (BombAnimation == null) {
                BombAnimation = new TileSheet(BombTexture, 48, 62);
            }
            sheet = BombAnimation;
            break;
        case 8:
        case 9:
            if (ElectricAnimation == null) {
                ElectricAnimation = new TileSheet(ElectricTexture, 59, 64);
            }
            sheet = ElectricAnimation;
            break;
        case 10:
            if (PoisonAnimation == null) {
                PoisonAnimation = new TileSheet(PoisonTexture, 12, 12);
            }
            sheet = PoisonAnimation;
            break;
        case 14:
            if (FreezeAnimation == null) {
                FreezeAnimation = new TileSheet(FreezeTexture, 40, 40);
            }
            sheet = FreezeAnimation;
            break;
        case 15:
            if (ToxicAnimation == null) {
                ToxicAnimation = new TileSheet(ToxicTexture, 32, 32);
            }
            sheet = ToxicAnimation;
            break;
        }
        BattleScene.EffectList.Add(this);
    }

    /// <summary>
    /// Does not call LoadTextures. Kind 3 loads its own spell sheet; kind 5 starts 24 pixels higher
    /// and is removed after rising 50 more. Modes 4 and 34 swap in the shadow sheet whatever the
    /// kind.
    /// </summary>
    public VisualEffect(int x, int y, sbyte kind, sbyte targetId, sbyte mode, short iconId) {
        posX = x;
        posY = y;
        this.iconId = iconId;
        Kind = kind;
        Mode = mode;
        TargetId = targetId;
        switch (kind) {
        case 3:
            if (SpellTexture == null) {
                SpellTexture = GameMain.LoadImage("/eff/Eff.png");
            }
            if (SpellAnimation == null) {
                SpellAnimation = new TileSheet(SpellTexture, 40, 40);
            }
            sheet = SpellAnimation;
            break;
        case 5:
            posY -= 24;
            riseLimitY = posY - 50;
            break;
        }
        if (mode == 4 || mode == 34) {
            if (ShadowTexture == null) {
                ShadowTexture = GameMain.LoadImage("/eff/tangHinhEffect.png");
            }
            if (ShadowAnimation == null) {
                ShadowAnimation = new TileSheet(ShadowTexture, 24, 32);
            }
            sheet = ShadowAnimation;
        }
        BattleScene.EffectList.Add(this);
    }

    /// <summary>
    /// Two-point constructor for line kinds; only kind 17 precomputes anything.
    /// </summary>
    public VisualEffect(int fromX, int fromY, int toX, int toY, sbyte kind) {
        posX = fromX;
        posY = fromY;
        lineEndX = toX;
        lineEndY = toY;
        Kind = kind;
        if (kind == 17) {
            mainPath = new ObjectList("");
            branchPath = new ObjectList("");
            chainDuration = 10;
            chainSegments = 7;
            int angle = GameUtil.Atan2Degrees(toX - fromX, toY - fromY);
            // length is the gap plus 30, so the bolt end lies past the target along the same
            // direction; the division by 1000 rescales the GameUtil.Cos and Sin result.
            int length = GameUtil.Abs(Distance(fromX, fromY, toX, toY)) + 30;
            chainEndX = fromX + GameUtil.Cos(angle) * length / 1000;
            chainEndY = fromY + GameUtil.Sin(angle) * length / 1000;
            BuildChain(fromX, fromY, chainEndX, chainEndY, true);
        }
        BattleScene.EffectList.Add(this);
    }

    /// <summary>
    /// Loads on every call, replacing any earlier MarkTexture.
    /// </summary>
    public static void LoadMarkTexture() {
        MarkTexture = GameMain.LoadImage("/eff/dongbang.png");
    }

    /// <summary>
    /// Loads the one texture a kind needs, once; kinds 8 and 9 share it, and unlisted kinds load
    /// nothing.
    /// </summary>
    public static void LoadTextures(sbyte kind) {
        switch (kind) {
        case 0:
            if (ImpactTexture == null) {
                ImpactTexture = GameMain.LoadImage("/eff/impact-legacy.png");
            }
            break;
        case 13:
            if (ExplosionTexture == null) {
                ExplosionTexture = GameMain.LoadImage("/eff/ex3.png");
            }
            break;
        case 1:
            if (TeleportTexture == null) {
                TeleportTexture = GameMain.LoadImage("/eff/teleport_eff.png");
            }
            break;
        case 2:
            if (WaterTexture == null) {
                WaterTexture = GameMain.LoadImage("/eff/waterBum.png");
            }
            break;
        case 6:
            if (RainTexture == null) {
                RainTexture = GameMain.LoadImage("/eff/mua.png");
            }
            break;
        case 7:
            if (BombTexture == null) {
                BombTexture = GameMain.LoadImage("/eff/bomnguyentu.png");
            }
            break;
        case 8:
        case 9:
            if (ElectricTexture == null) {
                ElectricTexture = GameMain.LoadImage("/eff/electric.png");
            }
            break;
        case 10:
            if (PoisonTexture == null) {
                PoisonTexture = GameMain.LoadImage("/eff/poison-attack.png");
            }
            break;
        case 14:
            if (FreezeTexture == null) {
                FreezeTexture = GameMain.LoadImage("/eff/freeze.png");
            }
            break;
        case 15:
            if (ToxicTexture == null) {
                ToxicTexture = GameMain.LoadImage("/eff/khoidoc.png");
            }
            break;
        }
    }

    /// <summary>
    /// Nulls the shared textures and sheets so later constructors reload them. ImpactTexture,
    /// ImpactAnimation, MarkTexture and ReserveTexture are left as they are.
    /// </summary>
    public static void ReleaseTextures() {
        ExplosionTexture = null;
        TeleportTexture = null;
        WaterTexture = null;
        RainTexture = null;
        BombTexture = null;
        ElectricTexture = null;
        PoisonTexture = null;
        FreezeTexture = null;
        ToxicTexture = null;
        SpellTexture = null;
        ShadowTexture = null;
        SpellAnimation = null;
        ShadowAnimation = null;
        ExplosionAnimation = null;
        TeleportAnimation = null;
        WaterAnimation = null;
        RainAnimation = null;
        BombAnimation = null;
        ElectricAnimation = null;
        PoisonAnimation = null;
        FreezeAnimation = null;
        ToxicAnimation = null;
    }

    /// <summary>
    /// Euclidean distance truncated to an int.
    /// </summary>
    int Distance(int x1, int y1, int x2, int y2) {
        return (int)System.Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
    }

    /// <summary>
    /// Builds a jagged path in thousandths of a pixel. The first point is the start, and each later
    /// one steps along a jittered angle. With reachTarget, the path snaps to the end and stops once
    /// the previous point is within 25 pixels of it or the last segment is reached, so any path of
    /// two or more points ends at (endX, endY). A segment count of 0 adds no points, and Draw then
    /// draws nothing.
    /// </summary>
    void BuildChain(int startX, int startY, int endX, int endY, bool reachTarget) {
        int drift = 0;
        int baseAngle = 0;
        int angle = 0;
        // Roughly one segment per 15 pixels plus GameUtil.RandomRange(3); a 100-pixel gap gives 6
        // plus that extra.
        int segmentCount = Distance(startX, startY, endX, endY) / 15 + GameUtil.RandomRange(3);
        int parity = GameUtil.RandomRange(2);
        baseAngle = GameUtil.Atan2Degrees(endX - startX, endY - startY);
        int step = 20;
        for (int i = 0; i < segmentCount; i++) {
            Position point = new Position();
            if (i == 0) {
                point.X = startX * 1000;
                point.Y = startY * 1000;
            } else {
                Position previous = (Position)mainPath.GetAt(i - 1);
                step = 20 + GameUtil.RandomNonZero(10);
                if ((Distance(previous.X / 1000, previous.Y / 1000, endX, endY) < 25 || i == segmentCount - 1) & reachTarget) {
                    point.X = endX * 1000;
                    point.Y = endY * 1000;
                    mainPath.Add(point);
                    return;
                }
                angle = baseAngle;
                // Nested conditionals choose the deviation from baseAngle. While the accumulated
                // drift stays within ±50, the sign alternates with i % 2 against parity. Once
                // drift passes 50 either way, the step turns back toward baseAngle (drift ≤ 0
                // adds, drift > 0 subtracts). Without reachTarget the alternating offsets are 10
                // to 40 instead of 5 to 50.
                angle = !reachTarget ? GameUtil.Abs(drift) <= 50 ? i % 2 != parity ? angle + GameUtil.RandomRange(10, 40) : angle - GameUtil.RandomRange(10, 40) : drift <= 0 ? angle + GameUtil.RandomRange(5, 50) : angle - GameUtil.RandomRange(5, 50) : GameUtil.Abs(drift) <= 50 ? i % 2 != parity ? angle + GameUtil.RandomRange(5, 50) : angle - GameUtil.RandomRange(5, 50) : drift <= 0 ? angle + GameUtil.RandomRange(5, 50) : angle - GameUtil.RandomRange(5, 50);
                drift += angle - baseAngle;
                angle = GameUtil.NormalizeAngle(angle);
                point.X = previous.X + GameUtil.Cos(angle) * step;
                point.Y = previous.Y + GameUtil.Sin(angle) * step;
                // When GameUtil.RandomRange(6) is below 5, the point also seeds a side branch.
                // That branch holds the point itself, then GameUtil.RandomRange(3, 7) zigzag steps
                // of 5 + RandomNonZero(3), then an entry with X set to -1.
                if (GameUtil.RandomRange(6) < 5) {
                    branchPath.Add(point);
                    Position branchPoint = new Position();
                    branchPoint = point;
                    int branchStep = 10;
                    int branchAngle = angle;
                    for (int branchCount = GameUtil.RandomRange(3, 7), j = 0; j < branchCount; j++) {
                        branchStep = 5 + GameUtil.RandomNonZero(3);
                        branchAngle = angle;
                        branchAngle = j % 2 != parity ? branchAngle + GameUtil.RandomRange(10, 40) : branchAngle - GameUtil.RandomRange(10, 40);
                        branchAngle = GameUtil.NormalizeAngle(branchAngle);
                        Position next = new Position();
                        next.X = branchPoint.X + GameUtil.Cos(branchAngle) * branchStep;
                        next.Y = branchPoint.Y + GameUtil.Sin(branchAngle) * branchStep;
                        branchPath.Add(next);
                        branchPoint = next;
                    }
                    branchPoint.X = -1;
                    branchPath.Add(branchPoint);
                }
            }
            mainPath.Add(point);
        }
    }

    /// <summary>
    /// Blink frames skip the whole step, including the frame advance. Most kinds return right after
    /// removing themselves; kinds 6, 14, 15, 16 and 17 fall through and advance their counters once
    /// more.
    /// </summary>
    public void Update() {
        if (Screen2.IsBlinkFrame()) {
            return;
        }
        switch (Kind) {
        // With frameDelay 1, frameIndex reaches k on update 2k, so a kind-0 effect sees frameIndex
        // 6 and is removed at the start of its 13th update.
        case 0:
            if (frameIndex == 6) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            break;
        case 11:
        case 13:
            if (frameIndex == 5) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            break;
        case 8:
        case 9:
            // Set before the frame advance, so kinds 8 and 9 spend 3 updates per frame from the
            // start. Kind 7 sets 3 after its check and spends 4.
            frameDelay = 2;
            if (frameIndex == 7) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            break;
        case 1:
            if (frameIndex == 4) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            break;
        case 2:
            if (frameIndex == 4) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            break;
        case 7:
            if (frameIndex == 3) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            frameDelay = 3;
            break;
        case 10:
            if (frameIndex == 3) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            break;
        // Kinds 3 and 5 follow the target while its slot is filled. Kind 5 follows only in x and
        // rises one pixel per update, so it is removed on its 51st update, when posY drops below
        // riseLimitY.
        case 3:
            if (PlayerManager.Players[TargetId] != null) {
                posX = PlayerManager.Players[TargetId].PosX;
                posY = PlayerManager.Players[TargetId].PosY;
            }
            if (frameIndex == 4) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            break;
        case 5:
            if (PlayerManager.Players[TargetId] != null) {
                posX = PlayerManager.Players[TargetId].PosX;
            }
            posY--;
            if (posY < riseLimitY) {
                BattleScene.EffectList.RemoveItem(this);
                return;
            }
            break;
        // Sits 13 px above the target. In modes 4 and 34 it loops frames 0..3 while the target's
        // IsHiddenFromEnemies flag holds and ends when the flag clears. In mode 3 it ends when eop clears.
        case 4:
            if (PlayerManager.Players[TargetId] != null) {
                posX = PlayerManager.Players[TargetId].PosX;
                posY = PlayerManager.Players[TargetId].PosY - 13;
                if (Mode == 4 || Mode == 34) {
                    if (!PlayerManager.Players[TargetId].IsHiddenFromEnemies) {
                        BattleScene.EffectList.RemoveItem(this);
                        return;
                    }
                    if (frameIndex == 4) {
                        frameIndex = 0;
                    }
                } else if (Mode == 3 && !PlayerManager.Players[TargetId].eop) {
                    BattleScene.EffectList.RemoveItem(this);
                    return;
                }
            }
            break;
        case 6:
            if (frameIndex == 2) {
                BattleScene.EffectList.RemoveItem(this);
            }
            break;
        case 14:
            frameDelay = 2;
            if (frameIndex == 4) {
                BattleScene.EffectList.RemoveItem(this);
            }
            break;
        case 15:
            frameDelay = 2;
            if (frameIndex == 4) {
                BattleScene.EffectList.RemoveItem(this);
            }
            break;
        case 16:
            // flashTimer passes 40 on the 41st update and the effect is removed; Draw thins the
            // lines as it counts up.
            flashTimer++;
            if (flashTimer > 40) {
                flashTimer = 0;
                BattleScene.EffectList.RemoveItem(this);
            }
            break;
        case 17:
            chainTimer++;
            if (chainTimer >= chainDuration) {
                BattleScene.EffectList.RemoveItem(this);
            }
            break;
        }
        frameTick++;
        if (frameTick > frameDelay) {
            frameIndex++;
            frameTick = 0;
        }
    }

    public void Draw(GuiPainter painter) {
        // && binds tighter than ||. Nothing is drawn while the shooting controller is both active
        // and charged, or whenever the target is gone (Player.IsPlayerGone(TargetId)).
        if (ShootingController.IsActive && ShootingController.IsCharged || Player.IsPlayerGone(TargetId)) {
            return;
        }
        // Line kinds queue segments into this list, which is flushed once at the end.
        ObjectList lines = new ObjectList();
        switch (Kind) {
        case 0:
        case 1:
        case 3:
        case 7:
        case 8:
        case 9:
        case 11:
        case 14:
        case 15:
            sheet.DrawTile(frameIndex, posX, posY - 12, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            break;
        // Nine copies: the center, four diagonal neighbours 10 pixels away and four on the axes 20
        // pixels away.
        case 13:
            sheet.DrawTile(frameIndex, posX, posY - 12, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            sheet.DrawTile(frameIndex, posX + 10, posY - 12 + 10, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            sheet.DrawTile(frameIndex, posX - 10, posY - 12 + 10, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            sheet.DrawTile(frameIndex, posX + 10, posY - 12 - 10, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            sheet.DrawTile(frameIndex, posX - 10, posY - 12 - 10, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            sheet.DrawTile(frameIndex, posX, posY - 12 + 20, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            sheet.DrawTile(frameIndex, posX, posY - 12 - 20, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            sheet.DrawTile(frameIndex, posX + 20, posY - 12, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            sheet.DrawTile(frameIndex, posX - 20, posY - 12, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            break;
        case 2:
            sheet.DrawTile(frameIndex, posX, posY + 6, 0, GuiPainter.AlignCenterX | GuiPainter.AlignBottom, painter, false);
            break;
        case 10:
            sheet.DrawTile(frameIndex, posX, posY - 6, 0, 3, painter, false);
            break;
        case 5:
            Item.DrawIcon(painter, iconId, posX - 8, posY);
            break;
        case 4:
            if (Mode == 4 || Mode == 34) {
                // Shown only when the target is on the local player's side or is the local slot
                // itself.
                if (PlayerManager.Players[TargetId].Side == PlayerManager.Players[BattleScene.LocalSlot].Side || TargetId == BattleScene.LocalSlot) {
                    sheet.DrawTile(frameIndex, posX, posY - 2, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
                    // The icon blinks. It shows on 7 of every 10 values of GameMain.FrameCount
                    // (remainders 3 to 9).
                    if (GameMain.FrameCount % 10 > 2) {
                        Item.DrawIcon(painter, iconId, posX - 8, posY - 37);
                    }
                }
            } else if (!PlayerManager.Players[TargetId].IsHiddenFromEnemies && GameMain.FrameCount % 10 > 2) {
                Item.DrawIcon(painter, iconId, posX - 29, posY - 47);
            }
            break;
        case 6:
            sheet.DrawTile(frameIndex, posX, posY - 5, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
            break;
        case 12:
            GameUtil.Log("eye smoke");
            painter.SetColor(16777215);
            // The circle grows by 60 per draw, so it is drawn at sizes 0 to 960 (17 draws) before
            // reaching 1020 and removing itself; its pace follows Draw calls, not Update.
            painter.DrawCoinIconDefault(posX - smokeSize / 2, posY - smokeSize / 2, smokeSize, smokeSize, 0, 360);
            smokeSize += 60;
            if (smokeSize > 1000) {
                posX = 0;
                smokeSize = 0;
                BattleScene.EffectList.RemoveItem(this);
            }
            break;
        case 16:
            // Four lines at y offsets -1, +2, 0 and +1 drop out as flashTimer passes 35, 40, 25
            // and 30, so the flash thins before Update removes it.
            if (flashTimer < 40) {
                if (flashTimer < 35) {
                    painter.QueueLine(posX, posY - 1, lineEndX, lineEndY - 1, 16777215, ref lines);
                }
                painter.QueueLine(posX, posY + 2, lineEndX, lineEndY + 2, 16777215, ref lines);
            }
            if (flashTimer < 30) {
                if (flashTimer < 25) {
                    painter.QueueLine(posX, posY, lineEndX, lineEndY, 16737792, ref lines);
                }
                painter.QueueLine(posX, posY + 1, lineEndX, lineEndY + 1, 16737792, ref lines);
            }
            break;
        case 17:
            // Visible when chainTimer % 5 is 0, 1 or 3, so the bolt flickers over its 10-update
            // life.
            if (chainTimer % 5 < 2 || chainTimer % 5 == 3) {
                // Each main segment is three lines at offsets -1, +1 and +2 around a center line
                // in a second color; coordinates are divided by 1000 back to pixels.
                for (int i = 1; i < mainPath.GetCount(); i++) {
                    Position from = (Position)mainPath.GetAt(i - 1);
                    Position to = (Position)mainPath.GetAt(i);
                    painter.QueueLine(from.X / 1000, from.Y / 1000 - 1, to.X / 1000, to.Y / 1000 - 1, 15791864, ref lines);
                    painter.QueueLine(from.X / 1000, from.Y / 1000 + 1, to.X / 1000, to.Y / 1000 + 1, 15791864, ref lines);
                    painter.QueueLine(from.X / 1000, from.Y / 1000 + 2, to.X / 1000, to.Y / 1000 + 2, 15791864, ref lines);
                    painter.QueueLine(from.X / 1000, from.Y / 1000, to.X / 1000, to.Y / 1000, 11068406, ref lines);
                }
                for (int i = 1; i < branchPath.GetCount(); i++) {
                    Position from = (Position)branchPath.GetAt(i - 1);
                    Position to = (Position)branchPath.GetAt(i);
                    // Segments touching a -1 entry are skipped, so separate branches are never
                    // joined.
                    if (to.X != -1 && from.X != -1) {
                        painter.QueueLine(from.X / 1000, from.Y / 1000, to.X / 1000, to.Y / 1000, 15791864, ref lines);
                        painter.QueueLine(from.X / 1000, from.Y / 1000 + 1, to.X / 1000, to.Y / 1000 + 1, 15791864, ref lines);
                    }
                }
            }
            break;
        }
        painter.FlushLines(lines);
    }
}
