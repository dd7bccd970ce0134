/// <summary>
/// Plays one animation clip at a fixed point or on a Player, either for a number of passes or until
/// a deadline. The Spawn and SpawnTimed factories take clip animationId - 1 from
/// BattleScene.Animations, so ids start at 1, and add the effect to PendingEffects. Update advances
/// one frame per call and removes the effect from PendingEffects when it is done; Draw renders the
/// current frame.
/// </summary>
public class SpriteEffect : EffectBase
{
    public AnimationData clip;

    private int frameIndex;

    private int offsetX;

    private int offsetY;

    private int x;

    private int y;

    private Player target;

    private short repeats;

    /// <summary>
    /// Deadline in Clock milliseconds; 0 means passes are counted with repeats instead.
    /// </summary>
    private long endTime;

    /// <summary>
    /// Passed through to SpriteCache.DrawSprite; 0 unless a Spawn overload sets it.
    /// </summary>
    private int drawMode;

    public static void Spawn(int animationId, int x, int y, int repeats)
    {
        SpriteEffect effect = new SpriteEffect();
        effect.clip = BattleScene.Animations[animationId - 1];
        effect.x = x;
        effect.y = y;
        effect.repeats = (short)repeats;
        PendingEffects.Add(effect);
    }

    public static void Spawn(int animationId, int x, int y, int repeats, int drawMode)
    {
        SpriteEffect effect = new SpriteEffect();
        effect.clip = BattleScene.Animations[animationId - 1];
        effect.x = x;
        effect.y = y;
        effect.repeats = (short)repeats;
        effect.drawMode = drawMode;
        PendingEffects.Add(effect);
    }

    public static void Spawn(int animationId, Player target, int repeats)
    {
        SpriteEffect effect = new SpriteEffect();
        effect.clip = BattleScene.Animations[animationId - 1];
        effect.target = target;
        effect.repeats = (short)repeats;
        PendingEffects.Add(effect);
    }

    public static void Spawn(int animationId, Player target, int repeats, int drawMode)
    {
        SpriteEffect effect = new SpriteEffect();
        effect.clip = BattleScene.Animations[animationId - 1];
        effect.target = target;
        effect.repeats = (short)repeats;
        effect.drawMode = drawMode;
        PendingEffects.Add(effect);
    }

    public static void SpawnTimed(int animationId, int x, int y, int seconds)
    {
        SpriteEffect effect = new SpriteEffect();
        effect.clip = BattleScene.Animations[animationId - 1];
        effect.x = x;
        effect.y = y;
        // Three seconds sets the deadline 3000 ms after now; the clip loops until then.
        effect.endTime = Clock.CurrentTimeMillis() + seconds * 1000;
        PendingEffects.Add(effect);
    }

    public static void SpawnTimed(int animationId, Player target, int seconds)
    {
        SpriteEffect effect = new SpriteEffect();
        effect.clip = BattleScene.Animations[animationId - 1];
        effect.target = target;
        effect.endTime = Clock.CurrentTimeMillis() + seconds * 1000;
        PendingEffects.Add(effect);
    }

    public override void Draw(GuiPainter painter)
    {
        if (target != null)
        {
            // A followed Player's current position replaces x and y on every draw.
            x = target.PosX;
            y = target.PosY;
        }
        int drawX = x + offsetX + clip.Frames[frameIndex].SourceX;
        int drawY = y + offsetY + clip.Frames[frameIndex].SourceY;
        // Drawn centered only when GameMain.IsPointOnButton accepts the point; the frame's Delay
        // value is DrawSprite's second argument.
        if (GameMain.IsPointOnButton(drawX, drawY))
            SpriteCache.DrawSprite(painter, clip.Frames[frameIndex].Delay, drawX, drawY, drawMode, GuiPainter.AlignCenterY | GuiPainter.AlignCenterX, false);
    }

    public override void Update()
    {
        if (endTime != 0L)
        {
            // Timed mode wraps the frame and removes the effect once the clock passes endTime.
            frameIndex++;
            if (frameIndex >= clip.Frames.Length)
                frameIndex = 0;
            if (Clock.CurrentTimeMillis() - endTime > 0L)
                PendingEffects.RemoveItem(this);
        }
        else
        {
            frameIndex++;
            // Each finished pass uses one repeat: 2 plays the clip twice, and 0 or less still
            // plays it once.
            if (frameIndex >= clip.Frames.Length)
            {
                repeats--;
                if (repeats <= 0)
                    PendingEffects.RemoveItem(this);
                else
                    frameIndex = 0;
            }
        }
        if (GameMain.FrameCount % 11 == 0 && target != null)
            PlayerManager.GetActivePlayer();
    }
}
