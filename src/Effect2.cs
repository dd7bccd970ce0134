/*
 * Each battle effect is built by one of four constructors, which set its Kind, position and
 * velocity, load the kind's texture into a static field on first use and wrap it in a frame sheet
 * that all effects of that kind share. Update then moves the effect and steps its frame once per
 * call, and Render paints it; both switch on Kind. Removal goes through
 * BattleScene.BombList.Remove, mostly from Update and, for Flash, from Render. Instance fields are
 * reused differently per kind, most of all tick, which serves as the frame timer, the landing
 * timer and the bat wing cycle. Static textures and sheets live until ClearStatic nulls them.
 */
using UnityEngine;

/// <summary>
/// One battle visual effect whose Kind picks its update and render behaviour. Textures load lazily
/// and are shared statically. Effects leave the scene through BattleScene.BombList.Remove.
/// </summary>
public class Effect2
{
    /// <summary>
    /// Kind codes switched on by Update, Render and LoadEffectTexture; a kind missing from a switch
    /// reaches that switch's default branch, which does nothing.
    /// </summary>
    public const sbyte Smoke = 0;

    public const sbyte BlackSmoke = 1;

    public const sbyte Carry = 2;

    public const sbyte Shoot = 3;

    public const sbyte Leaves = 4;

    public const sbyte Petals = 5;

    public const sbyte Dust = 6;

    public const sbyte BlueSmoke = 7;

    public const sbyte Bamboo = 8;

    public const sbyte Mouse = 9;

    public const sbyte Cat = 10;

    public const sbyte Water = 11;

    public const sbyte Tree = 12;

    public const sbyte BlueSmoke2 = 13;

    public const sbyte Pole = 14;

    public const sbyte Khoi = 15;

    public const sbyte Flash = 16;

    public const sbyte Bat = 17;

    public const sbyte Petal2 = 18;

    public const sbyte SmokeAlt = 19;

    public const sbyte Star = 20;

    public const sbyte SmokeFire = 21;

    public const sbyte Spin = 22;

    /// <summary>
    /// Flash variants kept in flashKind: KindFirst gives a 25-line beam and KindSecond a 15-line
    /// one, and each picks its own outer line colour in Render.
    /// </summary>
    public const int KindFirst = 0;

    public const int KindSecond = 1;

    /// <summary>
    /// Frame sheet drawn by Render: a static sheet shared by every effect of the kind, a random one
    /// from AnimList for Shoot, or a new sheet per effect for Bat.
    /// </summary>
    private TileSheet sheet;

    /// <summary>
    /// Holds GridSlot entries; PickImage draws a random Texture from it for Carry effects, and
    /// ContainsImage searches it by Index.
    /// </summary>
    public static ObjectList ImageList = new ObjectList();

    /// <summary>
    /// Holds GridSlot entries; PickAnim draws a random Grid from it for Shoot effects, and
    /// ContainsAnim searches it by Index.
    /// </summary>
    public static ObjectList AnimList = new ObjectList();

    public static int SpawnCount;

    /// <summary>
    /// Effect position in scene coordinates; most kinds are drawn centred on it, and for Flash it
    /// is the far end of the beam.
    /// </summary>
    private float x;

    private float y;

    private float vx;

    private float vy;

    /// <summary>
    /// Rise limit for Leaves, Petals and Petal2: the spawn y minus a random 60 to 80, so the group
    /// is removed once any particle climbs above it.
    /// </summary>
    private int topLimit;

    /// <summary>
    /// Index of the tile drawn from sheet; each branch of Update loops it or removes the effect
    /// when it reaches that kind's last frame.
    /// </summary>
    private int frame;

    /// <summary>
    /// Shared counter: AdvanceFrame's two-step frame timer, the post-landing timer for Carry and
    /// Shoot, and the ten-step wing cycle for Bat.
    /// </summary>
    private int tick;

    private bool trailSmoke;

    /// <summary>
    /// Counts EmitSmoke calls so that a trail puff is added only on every third call.
    /// </summary>
    private int smokeCounter;

    /// <summary>
    /// Set once a Carry or Shoot effect hits terrain while falling; from then on it stops moving
    /// and only counts toward removal.
    /// </summary>
    private bool landed;

    public bool Visible;

    public Texture2 Image;

    public sbyte Kind;

    private int startX;

    private int startY;

    /// <summary>
    /// Particle count for Leaves, Petals and Petal2; the three arrays below hold one x, y and size
    /// per particle.
    /// </summary>
    private int particleCount;

    private int[] particleX;

    private int[] particleY;

    private int[] particleSize;

    /// <summary>
    /// Starts at 25 for leaf-type effects and rises by 5 per update, capped at 255.
    /// </summary>
    private int alpha;

    private int flashKind;

    /// <summary>
    /// Bat destination; SteerToward removes the bat once it is within 16 of it on both axes.
    /// </summary>
    public int TargetX;

    public int TargetY;

    /// <summary>
    /// Bat direction in degrees, starting at 90 and turned by at most 15 per step.
    /// </summary>
    public int Heading;

    /// <summary>
    /// Spin lifetime counter; the effect is removed when it reaches 50.
    /// </summary>
    public int Age;

    /// <summary>
    /// Bat speed, shifted right by 10 when turned into velocity; it starts at 256 and gains 1024
    /// per step while below 8192, so it settles at 8448 after eight steps.
    /// </summary>
    private int speed;

    /// <summary>
    /// Per-kind textures, loaded once by LoadEffectTexture, shared by all effects and nulled by
    /// ClearStatic so the next effect of the kind reloads them.
    /// </summary>
    public static Texture2 SmokeTex;

    public static Texture2 Smoke2Tex;

    public static Texture2 SmokeFireTex;

    public static Texture2 BlueSmokeTex;

    public static Texture2 BlueSmoke2Tex;

    public static Texture2 KhoiTex;

    public static Texture2 WaterTex;

    public static Texture2 BlackSmokeTex;

    public static Texture2 SpinTex;

    public static Texture2 BatTex;

    public static Texture2 BambooTex;

    public static Texture2 TreeTex;

    public static Texture2 MouseTex;

    public static Texture2 CatTex;

    public static Texture2 Tree2Tex;

    /// <summary>
    /// Rock and star textures are loaded by LoadStaticTextures and ClearStatic leaves them alone,
    /// so the rock fallbacks of PickImage and PickAnim survive a clear.
    /// </summary>
    public static Texture2 Rock1Tex;

    public static Texture2 Rock2Tex;

    public static Texture2 StarTex;

    public static TileSheet Rock1Anim;

    public static TileSheet Rock2Anim;

    /// <summary>
    /// Built lazily by the constructors from the matching texture, then reused until ClearStatic.
    /// </summary>
    public static TileSheet SmokeAnim;

    public static TileSheet Smoke2Anim;

    public static TileSheet SmokeFireAnim;

    public static TileSheet BlueSmokeAnim;

    public static TileSheet BlueSmoke2Anim;

    public static TileSheet KhoiAnim;

    public static TileSheet WaterAnim;

    public static TileSheet BlackSmokeAnim;

    public static TileSheet SpinAnim;

    public static TileSheet BambooAnim;

    public static TileSheet TreeAnim;

    public static TileSheet MouseAnim;

    public static TileSheet CatAnim;

    public static TileSheet Tree2Anim;

    /// <summary>
    /// In Update only the SmokeAlt branch reads these: BatCounter counts ten updates of the looping
    /// phase, then BatDone switches to the play-out phase.
    /// </summary>
    public bool BatDone;

    public int BatCounter;

    /// <summary>
    /// Cleared once the beam has narrowed to nothing; Render draws nothing for a Flash after that.
    /// </summary>
    private bool flashActive;

    /// <summary>
    /// Number of one-pixel lines in the Flash beam; Render draws that many and then subtracts one,
    /// so a KindFirst flash lasts 25 renders.
    /// </summary>
    private int flashWidth;

    /// <summary>
    /// Builds a Flash beam from (fromX, fromY) to (toX, toY); a kind other than KindFirst or
    /// KindSecond leaves flashWidth at 0, so the first Render removes it.
    /// </summary>
    public Effect2(float fromX, float fromY, float toX, float toY, int kind)
    {
        this.startX = (int)fromX;
        this.startY = (int)fromY;
        this.x = toX;
        this.y = toY;
        this.flashKind = kind;
        this.tick = 0;
        this.Kind = Flash;
        this.flashActive = true;
        if (kind == KindFirst)
        {
            this.flashWidth = 25;
        }
        if (kind == KindSecond)
        {
            this.flashWidth = 15;
        }
    }

    /// <summary>
    /// Builds a Bat that flies from (posX, posY) toward the target; LoadEffectTexture runs first
    /// because the bat's own 19×19 sheet is made over the shared BatTex.
    /// </summary>
    public Effect2(int posX, int posY, int targetX, int targetY)
    {
        this.x = (float)posX;
        this.y = (float)posY;
        this.TargetX = targetX;
        this.TargetY = targetY;
        this.Heading = 90;
        this.speed = 256;
        this.Kind = Bat;
        Effect2.LoadEffectTexture(this.Kind);
        this.sheet = new TileSheet(BatTex, 19, 19);
    }

    /// <summary>
    /// Constructor for kinds that animate in place or rise; the texture is loaded before the switch
    /// because each TileSheet is built from that static field.
    /// </summary>
    public Effect2(float posX, float posY, sbyte kind)
    {
        Effect2.LoadEffectTexture(kind);
        this.x = posX;
        this.y = posY;
        this.topLimit = (int)posY - GameUtil.RandomRange(60, 80);
        this.tick = 0;
        this.Kind = kind;
        switch (kind)
        {
            case Smoke:
                if (Effect2.SmokeAnim == null)
                {
                    Effect2.SmokeAnim = new TileSheet(SmokeTex, 14, 15);
                }
                this.sheet = Effect2.SmokeAnim;
                break;
            case SmokeAlt:
                // SmokeAlt starts on a random frame from 0 to 4, inside the range its Update loops
                // through.
                this.frame = GameUtil.RandomRange(0, 4);
                if (Effect2.Smoke2Anim == null)
                {
                    Effect2.Smoke2Anim = new TileSheet(Smoke2Tex, 14, 15);
                }
                this.sheet = Effect2.Smoke2Anim;
                break;
            case SmokeFire:
                // SmokeFire starts on frame 1 or 2 and Update plays it on to frame 7.
                this.frame = GameUtil.RandomRange(1, 2);
                if (Effect2.SmokeFireAnim == null)
                {
                    Effect2.SmokeFireAnim = new TileSheet(SmokeFireTex, 14, 15);
                }
                this.sheet = Effect2.SmokeFireAnim;
                break;
            case BlueSmoke:
                if (Effect2.BlueSmokeAnim == null)
                {
                    Effect2.BlueSmokeAnim = new TileSheet(BlueSmokeTex, 10, 10);
                }
                this.sheet = Effect2.BlueSmokeAnim;
                break;
            case BlueSmoke2:
                if (Effect2.BlueSmoke2Anim == null)
                {
                    Effect2.BlueSmoke2Anim = new TileSheet(BlueSmoke2Tex, 10, 10);
                }
                this.sheet = Effect2.BlueSmoke2Anim;
                break;
            case Khoi:
                if (Effect2.KhoiAnim == null)
                {
                    Effect2.KhoiAnim = new TileSheet(KhoiTex, 27, 27);
                }
                this.sheet = Effect2.KhoiAnim;
                break;
            case Water:
                if (Effect2.WaterAnim == null)
                {
                    Effect2.WaterAnim = new TileSheet(WaterTex, 3, 3);
                }
                this.sheet = Effect2.WaterAnim;
                break;
            case BlackSmoke:
                if (Effect2.BlackSmokeAnim == null)
                {
                    Effect2.BlackSmokeAnim = new TileSheet(BlackSmokeTex, 12, 13);
                }
                this.sheet = Effect2.BlackSmokeAnim;
                break;
            case Flash:
                // Through this constructor a Flash starts at a random x across the visible view,
                // on the view's top edge, and ends at the given position.
                this.startX = GameUtil.RandomRange(CursorController.ViewX, CursorController.ViewX + GameMain.ScreenWidth);
                this.startY = CursorController.ViewY;
                this.flashActive = true;
                break;
            case Leaves:
            case Petals:
            case Petal2:
                {
                    byte maxCount = 10;
                    if (kind == Petals)
                    {
                        maxCount = 6;
                    }
                    // Example: Leaves with the background on give 10 - 4 = 6; Petals with the
                    // background disabled give 6 - 6 = 0, raised to 3 just below.
                    maxCount = ((!BackgroundRenderer.IsDisabled) ? ((byte)(maxCount - 4)) : ((byte)(maxCount - 6)));
                    if (maxCount < 3)
                    {
                        maxCount = 3;
                    }
                    // Between half the maximum and the maximum, so Leaves with the background on
                    // get 3 to 6 particles.
                    this.particleCount = GameUtil.RandomRange(maxCount / 2, (int)maxCount);
                    // All particles share one velocity: a sideways drift from the wind and an
                    // upward speed of 1 to 3 per update.
                    this.vx = (float)(BattleScene.WindX / 12);
                    this.vy = (float)GameUtil.RandomRange(-3, -1);
                    this.alpha = 25;
                    this.particleX = new int[this.particleCount];
                    this.particleY = new int[this.particleCount];
                    this.particleSize = new int[this.particleCount];
                    // Leaves and Petal2 scatter particles ±20 across and ±10 down with sizes 6 to
                    // 16; Petals use ±4 and ±2 with sizes 6 to 8.
                    int spread = 20;
                    int maxSize = 16;
                    if (kind == Petals)
                    {
                        spread = 4;
                        maxSize = 8;
                    }
                    for (int i = 0; i < this.particleCount; i++)
                    {
                        this.particleX[i] = GameUtil.RandomRange((int)posX - spread, (int)posX + spread);
                        this.particleY[i] = GameUtil.RandomRange((int)posY - spread / 2, (int)posY + spread / 2);
                        this.particleSize[i] = GameUtil.RandomRange(6, maxSize);
                    }
                    break;
                }
            case Spin:
                if (Effect2.SpinAnim == null)
                {
                    Effect2.SpinAnim = new TileSheet(SpinTex, 32, 32);
                }
                this.sheet = Effect2.SpinAnim;
                break;
        }
    }

    /// <summary>
    /// Constructor for thrown debris and falling creatures; the velocity is added to the position
    /// on each update, and gravity and landing are applied there.
    /// </summary>
    public Effect2(int posX, int posY, int velX, int velY, sbyte kind)
    {
        this.x = (float)posX;
        this.y = (float)posY;
        this.vx = (float)velX;
        this.vy = (float)velY;
        this.Kind = kind;
        Effect2.LoadEffectTexture(this.Kind);
        switch (kind)
        {
            case Shoot:
                // Shoot takes a random sheet from AnimList, or Rock2Anim when the list is empty.
                this.sheet = this.PickAnim();
                break;
            case Carry:
                // Carry takes a random texture from ImageList, or Rock1Tex when the list is empty.
                this.Image = this.PickImage();
                break;
            case Bamboo:
                if (Effect2.BambooAnim == null)
                {
                    Effect2.BambooAnim = new TileSheet(BambooTex, 16, 10);
                }
                this.sheet = Effect2.BambooAnim;
                break;
            case Tree:
                if (Effect2.TreeAnim == null)
                {
                    Effect2.TreeAnim = new TileSheet(TreeTex, 8, 5);
                }
                this.sheet = Effect2.TreeAnim;
                break;
            case Mouse:
                if (Effect2.MouseAnim == null)
                {
                    Effect2.MouseAnim = new TileSheet(MouseTex, 22, 18);
                }
                this.sheet = Effect2.MouseAnim;
                break;
            case Cat:
                if (Effect2.CatAnim == null)
                {
                    Effect2.CatAnim = new TileSheet(CatTex, 19, 17);
                }
                this.sheet = Effect2.CatAnim;
                break;
            case Pole:
                if (Effect2.Tree2Anim == null)
                {
                    Effect2.Tree2Anim = new TileSheet(Tree2Tex, 16, 10);
                }
                this.sheet = Effect2.Tree2Anim;
                break;
        }

        this.trailSmoke = false;
    }

    /// <summary>
    /// Loads the rock and star images eagerly and cuts the rocks into 7×6 and 7×7 tiles; it has to
    /// run before a Carry, Shoot or Star effect is drawn.
    /// </summary>
    public static void LoadStaticTextures()
    {
        Effect2.Rock1Tex = GameMain.LoadImage("/eff/rock1.png");
        Effect2.Rock2Tex = GameMain.LoadImage("/eff/rock2.png");
        Effect2.StarTex = GameMain.LoadImage("/eff/star.png");
        Effect2.Rock1Anim = new TileSheet(Rock1Tex, 7, 6);
        Effect2.Rock2Anim = new TileSheet(Rock2Tex, 7, 7);
    }

    /// <summary>
    /// Linear scan over ImageList for an entry whose Index matches; it costs one cast and compare
    /// per entry.
    /// </summary>
    public static bool ContainsImage(int index)
    {
        for (int i = 0; i < Effect2.ImageList.GetCount(); i++)
        {
            if (((GridSlot)Effect2.ImageList.GetAt(i)).Index == index)
            {
                return true;
            }
        }

        return false;
    }

    public static bool ContainsAnim(int index)
    {
        for (int i = 0; i < Effect2.AnimList.GetCount(); i++)
        {
            if (((GridSlot)Effect2.AnimList.GetAt(i)).Index == index)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only for the two thrown kinds that fly, land and then wait to be removed.
    /// </summary>
    public bool IsFlying()
    {
        if (this.Kind == Carry || this.Kind == Shoot)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Nulls every lazily loaded texture and sheet so that the next effect of each kind reloads
    /// them; rock, star and their sheets stay loaded.
    /// </summary>
    public static void ClearStatic()
    {
        Effect2.SmokeTex = null;
        Effect2.Smoke2Tex = null;
        Effect2.SmokeFireTex = null;
        Effect2.BlueSmokeTex = null;
        Effect2.BlueSmoke2Tex = null;
        Effect2.KhoiTex = null;
        Effect2.WaterTex = null;
        Effect2.BlackSmokeTex = null;
        Effect2.SpinTex = null;
        Effect2.BatTex = null;
        Effect2.BambooTex = null;
        Effect2.TreeTex = null;
        Effect2.MouseTex = null;
        Effect2.CatTex = null;
        Effect2.Tree2Tex = null;
        Effect2.SmokeAnim = null;
        Effect2.Smoke2Anim = null;
        Effect2.SmokeFireAnim = null;
        Effect2.BlueSmokeAnim = null;
        Effect2.BlueSmoke2Anim = null;
        Effect2.KhoiAnim = null;
        Effect2.WaterAnim = null;
        Effect2.BlackSmokeAnim = null;
        Effect2.SpinAnim = null;
        Effect2.BambooAnim = null;
        Effect2.TreeAnim = null;
        Effect2.MouseAnim = null;
        Effect2.CatAnim = null;
        Effect2.Tree2Anim = null;
    }

    /// <summary>
    /// Loads a kind's texture only while its field is null, so repeated calls cost one check; kinds
    /// not listed, such as Flash, Shoot, Carry and the leaf kinds, hit the default and load
    /// nothing.
    /// </summary>
    public static void LoadEffectTexture(sbyte kind)
    {
        switch (kind)
        {
            case Smoke:
                if (Effect2.SmokeTex == null)
                {
                    Effect2.SmokeTex = GameMain.LoadImage("/eff/smoke.png");
                }
                return;
            case SmokeAlt:
                if (Effect2.Smoke2Tex == null)
                {
                    Effect2.Smoke2Tex = GameMain.LoadImage("/eff/smoke2.png");
                }
                return;
            case SmokeFire:
                if (Effect2.SmokeFireTex == null)
                {
                    Effect2.SmokeFireTex = GameMain.LoadImage("/eff/smokeFire.png");
                }
                return;
            case BlueSmoke:
                if (Effect2.BlueSmokeTex == null)
                {
                    Effect2.BlueSmokeTex = GameMain.LoadImage("/eff/blueSmoke.png");
                }
                return;
            case BlueSmoke2:
                if (Effect2.BlueSmoke2Tex == null)
                {
                    Effect2.BlueSmoke2Tex = GameMain.LoadImage("/eff/blueSmoke2.png");
                }
                return;
            case Khoi:
                if (Effect2.KhoiTex == null)
                {
                    Effect2.KhoiTex = GameMain.LoadImage("/eff/khoi.png");
                }
                return;
            case Water:
                if (Effect2.WaterTex == null)
                {
                    Effect2.WaterTex = GameMain.LoadImage("/eff/water.png");
                }
                return;
            case BlackSmoke:
                if (Effect2.BlackSmokeTex == null)
                {
                    Effect2.BlackSmokeTex = GameMain.LoadImage("/eff/blacksmoke.png");
                }
                return;
            case Spin:
                if (Effect2.SpinTex == null)
                {
                    Effect2.SpinTex = GameMain.LoadImage("/eff/locxoay2.png");
                }
                return;
            case Bat:
                if (Effect2.BatTex == null)
                {
                    Effect2.BatTex = GameMain.LoadImage("/eff/bat.png");
                }
                return;
            case Bamboo:
                if (Effect2.BambooTex == null)
                {
                    Effect2.BambooTex = GameMain.LoadImage("/eff/longga.png");
                }
                return;
            case Tree:
                if (Effect2.TreeTex == null)
                {
                    Effect2.TreeTex = GameMain.LoadImage("/eff/lacay.png");
                }
                return;
            case Mouse:
                if (Effect2.MouseTex == null)
                {
                    Effect2.MouseTex = GameMain.LoadImage("/eff/chuotbay.png");
                }
                return;
            case Cat:
                if (Effect2.CatTex == null)
                {
                    Effect2.CatTex = GameMain.LoadImage("/eff/gatruilong.png");
                }
                return;
            case Pole:
                if (Effect2.Tree2Tex == null)
                {
                    Effect2.Tree2Tex = GameMain.LoadImage("/eff/lacay2.png");
                }
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Returns Rock1Tex when ImageList is empty, otherwise the Texture of a randomly picked entry,
    /// or null if that entry is null.
    /// </summary>
    public Texture2 PickImage()
    {
        if (Effect2.ImageList.GetCount() == 0)
        {
            return Effect2.Rock1Tex;
        }
        int random = GameUtil.RandomRange(0, Effect2.ImageList.GetCount());
        GameUtil.Log("random= " + random.ToString() + " vSize= " + Effect2.ImageList.GetCount().ToString());
        if ((GridSlot)Effect2.ImageList.GetAt(random) != null)
        {
            return ((GridSlot)Effect2.ImageList.GetAt(random)).Texture;
        }
        return null;
    }

    /// <summary>
    /// Returns Rock2Anim when AnimList is empty, otherwise the Grid of a randomly picked entry, or
    /// null if that entry is null.
    /// </summary>
    public TileSheet PickAnim()
    {
        if (Effect2.AnimList.GetCount() == 0)
        {
            return Effect2.Rock2Anim;
        }
        int random = GameUtil.RandomRange(0, Effect2.AnimList.GetCount());
        if ((GridSlot)Effect2.AnimList.GetAt(random) != null)
        {
            return ((GridSlot)Effect2.AnimList.GetAt(random)).Grid;
        }
        return null;
    }

    /// <summary>
    /// Counter goes 1, 2, 3; on the third call a trail puff of the given kind is added at the
    /// current position and the count restarts.
    /// </summary>
    public void EmitSmoke(sbyte kind)
    {
        this.smokeCounter++;
        if (this.smokeCounter > 2)
        {
            BattleScene.BombList.AddTrail(this.x, this.y, kind);
            this.smokeCounter = 0;
        }
    }

    /// <summary>
    /// Empty; Update calls it after each move of Carry, Shoot, Mouse and Cat.
    /// </summary>
    public void OnStep()
    {
    }

    /// <summary>
    /// Sorts the direction to the target into one of four codes by quadrant and by which axis
    /// dominates. Example: from (0,0) to (10,-3) gives distX 10 &gt; distY 3, so 1. The four checks
    /// cover every point, so a code from 0 to 3 is always returned.
    /// </summary>
    public static int ClosestEdge(int fromX, int fromY, int toX, int toY)
    {
        int first = 0;
        int second = 1;
        int third = 2;
        int fourth = 3;
        int result = -1;
        // The checks overlap on the axes and later ones overwrite earlier ones: a target equal to
        // the start matches all four, and the last sets 0; (5,5) from (0,0) ties and gives 3.
        if (toX >= fromX && toY <= fromY)
        {
            int distX = toX - fromX;
            int distY = fromY - toY;
            result = ((distX > distY) ? second : third);
        }
        if (toX >= fromX && toY >= fromY)
        {
            int distX = toX - fromX;
            int distY = toY - fromY;
            result = ((distX > distY) ? second : fourth);
        }
        if (toX <= fromX && toY <= fromY)
        {
            int distX = fromX - toX;
            int distY = fromY - toY;
            result = ((distX > distY) ? third : first);
        }
        if (toX <= fromX && toY >= fromY)
        {
            int distX = fromX - toX;
            int distY = toY - fromY;
            result = ((distX > distY) ? fourth : first);
        }
        return result;
    }

    /// <summary>
    /// Steers a Bat toward its target and removes it on arrival; Update calls it once per update.
    /// </summary>
    public void SteerToward()
    {
        float dx = (float)this.TargetX - this.x;
        float dy = (float)this.TargetY - this.y;
        // Arrival test: within 16 on both axes removes the bat and returns before any further
        // move.
        if (MathHelper.Abs((int)dx) < 16 && MathHelper.Abs((int)dy) < 16)
        {
            BattleScene.BombList.Remove(this);
            return;
        }
        int angle = GameUtil.Atan2Degrees((int)dx, (int)dy);
        // Heading changes only while the target is within 90 degrees of it or farther than 64 away
        // (4096 is 64 squared); otherwise the bat keeps flying straight.
        if (MathHelper.Abs(angle - this.Heading) < 90 || dx * dx + dy * dy > 4096f)
        {
            if (MathHelper.Abs(angle - this.Heading) < 15)
            {
                this.Heading = angle;
            }
            else if (angle - this.Heading >= 0 && angle - this.Heading < 180 || angle - this.Heading < -180)
            {
                this.Heading = GameUtil.NormalizeAngle(this.Heading + 15);
            }
            else
            {
                this.Heading = GameUtil.NormalizeAngle(this.Heading - 15);
            }
        }
        // Speeds up by 1024 per step until it is no longer below 8192.
        if (this.speed < 8192)
        {
            this.speed += 1024;
        }
        // Velocity is speed times the trig table value for Heading, shifted right by 10.
        this.vx = (float)(this.speed * GameUtil.Cos(this.Heading) >> 10);
        this.vy = (float)(this.speed * GameUtil.Sin(this.Heading) >> 10);
        dx += this.vx;
        int stepX = (int)dx >> 10;
        this.x += (float)stepX;
        dy += this.vy;
        int stepY = (int)dy >> 10;
        this.y += (float)stepY;
    }

    /// <summary>
    /// Called once per frame. Every removal through Remove returns at once so the removed effect is
    /// not touched again.
    /// </summary>
    public void Update()
    {
        // Flash is the only kind with no branch here; Render narrows and removes it instead.
        switch (this.Kind)
        {
            default:
                return;
            case Smoke:
            case BlueSmoke:
            case Water:
            case BlueSmoke2:
                // With AdvanceFrame moving one frame per two non-blink calls, frames 0 to 2 are
                // shown and the effect is removed on the update after the sixth non-blink call.
                if (this.frame == 3)
                {
                    BattleScene.BombList.Remove(this);
                    return;
                }
                this.AdvanceFrame();
                return;
            case SmokeAlt:
                // SmokeAlt loops frames 0 to 5 for ten updates, then plays on to frame 7 and is
                // removed.
                if (!this.BatDone)
                {
                    this.BatCounter++;
                    if (this.BatCounter == 10)
                    {
                        this.BatCounter = 0;
                        this.BatDone = true;
                    }
                    if (this.frame > 4)
                    {
                        this.frame = 0;
                    }
                    // The frame steps only on every 4th game frame at high frame rate and every
                    // 2nd otherwise.
                    if (GameMain.FrameCount % (Screen2.HasHighFrameRate() ? 4 : 2) != 0)
                    {
                        return;
                    }
                    this.frame++;
                    return;
                }
                if (GameMain.FrameCount % (Screen2.HasHighFrameRate() ? 4 : 2) != 0)
                {
                    return;
                }
                if (this.frame == 7)
                {
                    BattleScene.BombList.Remove(this);
                    return;
                }
                this.frame++;
                return;
            case SmokeFire:
                // SmokeFire steps one frame on every update, with no blink or frame-rate gating,
                // and is removed on reaching frame 7.
                if (this.frame == 7)
                {
                    BattleScene.BombList.Remove(this);
                    return;
                }
                this.frame++;
                return;
            case Khoi:
                if (this.frame == 3)
                {
                    BattleScene.BombList.Remove(this);
                    return;
                }
                this.AdvanceFrame();
                return;
            case BlackSmoke:
                if (this.frame == 3)
                {
                    BattleScene.BombList.Remove(this);
                    return;
                }
                this.AdvanceFrame();
                return;
            case Carry:
            case Shoot:
                // In flight: a Shoot loops its frames 0 to 3, and an effect that falls below the
                // map height is removed.
                if (!this.landed)
                {
                    if (this.Kind == Shoot)
                    {
                        this.AdvanceFrame();
                        if (this.frame > 3)
                        {
                            this.frame = 0;
                        }
                    }
                    if (this.y > (float)MapManager.MapHeight)
                    {
                        BattleScene.BombList.Remove(this);
                        return;
                    }
                    // At high frame rate each step moves half as far, and the gravity added below
                    // is halved as well.
                    this.x += this.vx * (Screen2.HasHighFrameRate() ? 0.5f : 1f);
                    this.y += this.vy * (Screen2.HasHighFrameRate() ? 0.5f : 1f);
                    // Gravity is a random 1 to 3 per step.
                    this.vy += (Screen2.HasHighFrameRate() ? 0.5f : 1f) * GameUtil.RandomRange(1, 3);
                    this.OnStep();
                    if (this.trailSmoke)
                    {
                        this.EmitSmoke(BlackSmoke);
                    }
                    // Landing needs terrain at the point and a downward speed above 1, so an
                    // effect still rising or barely falling passes through.
                    if (BattleScene.Map.HitTest((int)this.x, (int)this.y) && this.vy > 1f)
                    {
                        this.landed = true;
                    }
                    return;
                }
                this.tick++;
                // Once landed, it is removed when tick reaches 100 or once more than 50 effects
                // are in the list.
                if (this.tick != 100 && BattleScene.BombList.Effects.GetCount() <= 50)
                {
                    return;
                }
                BattleScene.BombList.Remove(this);
                return;
            case Star:
                if (this.y > (float)MapManager.MapHeight)
                {
                    BattleScene.BombList.Remove(this);
                    return;
                }
                this.x += this.vx;
                this.y += this.vy;
                this.vy += 1f;
                return;
            case Leaves:
            case Petals:
            case Petal2:
                {
                    // Every particle moves by the shared velocity cut to whole pixels; the whole
                    // group is removed as soon as any particle rises above topLimit.
                    for (int i = 0; i < this.particleCount; i++)
                    {
                        this.particleX[i] += (int)this.vx;
                        this.particleY[i] += (int)this.vy;
                        if (this.particleY[i] < this.topLimit)
                        {
                            BattleScene.BombList.Remove(this);
                            return;
                        }
                    }

                    this.alpha += 5;
                    if (this.alpha > 255)
                    {
                        this.alpha = 255;
                    }

                    return;
                }
            case Dust:
            case Bamboo:
            case Tree:
            case Pole:
                // Blink frames are skipped entirely, so these kinds neither move nor animate on
                // them.
                if (Screen2.IsBlinkFrame())
                {
                    return;
                }
                this.AdvanceFrame();
                // While falling the sprite drifts with the wind and loops frames 0 to 3; while
                // rising it is held on frame 0.
                if (this.vy > 0f)
                {
                    this.vx = BattleScene.WindX / 20;
                    if (this.frame > 3)
                    {
                        this.frame = 0;
                    }
                }
                else
                {
                    this.frame = 0;
                }
                if (this.y > (float)MapManager.MapHeight)
                {
                    BattleScene.BombList.Remove(this);
                    return;
                }
                this.x += this.vx;
                this.y += this.vy;
                // Gravity of 1 per update applies only while vy is below 2, so the fall speed
                // stops growing once it reaches 2 or more.
                if (this.vy < 2f)
                {
                    this.vy += 1f;
                    return;
                }
                return;
            case Mouse:
            case Cat:
                if (Screen2.IsBlinkFrame())
                {
                    return;
                }
                // Mouse and Cat fall under a gravity of 1 per non-blink update until they drop
                // below the map.
                if (this.y > (float)MapManager.MapHeight)
                {
                    BattleScene.BombList.Remove(this);
                    return;
                }
                this.x += this.vx;
                this.y += this.vy;
                this.vy += 1f;
                this.OnStep();
                return;
            case Bat:
                // tick runs 1 to 9 and wraps to 0 at 10, so five updates show frame 0 and five
                // show frame 1.
                this.tick++;
                if (this.tick == 10)
                {
                    this.tick = 0;
                }
                if (this.tick < 5)
                {
                    this.frame = 0;
                }
                else
                {
                    this.frame = 1;
                }
                this.SteerToward();
                return;
            case Spin:
                // Spin loops frames 0 to 2.
                if (this.frame == 3)
                {
                    this.frame = 0;
                }
                this.Age++;
                if (this.Age == 50)
                {
                    this.Age = 0;
                    BattleScene.BombList.Remove(this);
                }
                this.AdvanceFrame();
                return;
        }
    }

    /// <summary>
    /// Advances frame once per two non-blink calls, with tick as the half-step counter; blink
    /// frames leave both unchanged.
    /// </summary>
    private void AdvanceFrame()
    {
        if (Screen2.IsBlinkFrame())
        {
            return;
        }
        this.tick++;
        if (this.tick > 1)
        {
            this.frame++;
            this.tick = 0;
        }
    }

    /// <summary>
    /// Paints the effect for its kind; default draws nothing, which covers the leaf kinds.
    /// </summary>
    public void Render(GuiPainter painter)
    {
        switch (this.Kind)
        {
            default:
                return;
            case Smoke:
            case BlackSmoke:
            case BlueSmoke:
            case BlueSmoke2:
            case Khoi:
            case SmokeAlt:
            case SmokeFire:
                this.sheet.DrawTile(this.frame, this.x, this.y, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
                return;
            case Carry:
                painter.DrawIconAt(this.Image, this.x, this.y, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, false);
                return;
            case Star:
                painter.DrawIconAt(Effect2.StarTex, this.x, this.y, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, false);
                return;
            case Shoot:
                this.sheet.DrawTile(this.frame, this.x, this.y, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
                return;
            case Dust:
            case Bamboo:
            case Mouse:
            case Cat:
            case Water:
            case Tree:
            case Pole:
                this.sheet.DrawTile(this.frame, this.x, this.y, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
                return;
            case Flash:
                {
                    if (!this.flashActive)
                    {
                        return;
                    }
                    for (int i = 0; i < this.flashWidth; i++)
                    {
                        if (i < this.flashWidth / 2 + this.flashWidth / 4 && i > this.flashWidth / 2 - this.flashWidth / 4)
                        {
                            painter.SetColor(16777215);
                        }
                        else
                        {
                            if (this.flashKind == KindSecond)
                            {
                                painter.SetColor(718162);
                            }
                            if (this.flashKind == KindFirst)
                            {
                                painter.SetColor(16729670);
                            }
                        }
                        // Line i is shifted by i minus half the width at both ends, so the lines
                        // form a band centred on the start and end points.
                        painter.DrawPlaceholder(this.startX - this.flashWidth / 2 + i, this.startY, (int)this.x - this.flashWidth / 2 + i, (int)this.y, false);
                    }

                    // The beam narrows by one line per render, and the effect is removed once the
                    // width reaches 0.
                    this.flashWidth--;
                    if (this.flashWidth <= 0)
                    {
                        this.flashActive = false;
                        BattleScene.BombList.Remove(this);
                    }
                    return;
                }
            case Bat:
                this.sheet.DrawTile(this.frame, this.x, this.y, 0, GuiPainter.AlignCenterX | GuiPainter.AlignCenterY, painter, false);
                return;
            case Spin:
                this.sheet.DrawTile(this.frame, this.x, this.y, 0, 33, painter, false);
                return;
        }
    }

    /// <summary>
    /// Same as Render.
    /// </summary>
    public void Draw(GuiPainter painter)
    {
        this.Render(painter);
    }
}
