/// <summary>
/// Plays a sprite animation for one effect id at a position on a draw layer. Animation data lives
/// in a shared cache keyed by id. The constructor loads it from local files or asks the server for
/// it when the file is missing, and it keeps a recent-id list that evicts the oldest entry past 20.
/// Update steps FrameIndex through the cached Sequence according to PlayMode; at the end of the
/// sequence it hides the effect, loops it, or removes it from EffectManager's list. Drawing and
/// updating happen only once the data has a texture.
/// </summary>
public class Effect {
    public const int LayerFront = 1;
    public const int LayerBack = 0;
    public const int LayerOverlay = 2;
    public const int LayerTop = 3;
    public const int StateIdle = 0;
    public const int StateRun = 1;
    public const int StateLoop = 2;
    public const int StateStop = 3;
    public const int StateFade = 5;
    public const int StateHold = 4;
    public const int StateStart = 6;
    public const int StatePause = 7;
    public const int StateBlink = 8;
    public const int StateWait = 9;
    public const int StateSpawn = 10;
    public const int StateRetreat = 11;
    public const int StateCharge = 12;
    public const int StateBurst = 13;
    public const int StateSpin = 14;
    public const int StateFlash = 15;
    public const int StateShake = 16;
    public const int StateExpire = 17;

    /// <summary>
    /// This cache is shared by all effects, and CacheData drops its oldest five entries once it
    /// passes 10.
    /// </summary>
    public static ObjectList CachedData = new ObjectList("vEffData");
    public static ObjectList RecentIds = new ObjectList("lastEff");
    /// <summary>
    /// Ids are stored as decimal strings, and IsLoaded searches this list.
    /// </summary>
    public static ObjectList NewIds = new ObjectList("newEff");
    public int TypeId;
    public int EffectId = 0;
    public int PlayMode = 0;
    public int StartFrame = 0;
    public int EndFrame;
    public bool IsPlaying = false;
    public int FrameIndex = 0;
    public int SpriteId = 0;
    public int X = 0;
    public int Y = 0;
    /// <summary>
    /// Remaining plays, where -1 repeats forever. Update removes the effect when the count reaches
    /// 0.
    /// </summary>
    public int Loops = 0;
    /// <summary>
    /// Updates to wait at the end of a sequence before it restarts. In PlayMode 2 it also paces
    /// changes to Offset, and -1 makes Update remove the effect at the end of the sequence.
    /// </summary>
    public int FrameDelay = 0;
    public int Tick = 0;
    private bool visible = true;
    public int Layer = 0;
    public int Offset = 0;
    private bool started = false;

    public Effect(int effId, int y, int x, int layer, int indexIn, int num) {
        // The second argument is stored as X and the third as Y.
        this.X = y;
        this.Y = x;
        this.EffectId = effId;
        this.Layer = layer;
        this.Loops = indexIn;
        this.FrameDelay = num;
        // Data is loaded only on a cache miss. A hit reuses the shared entry and adds nothing to
        // RecentIds.
        if (FindCachedData(effId) == null) {
            EffectData effectData = new EffectData() {BoundsX = effId};
            string dataPath = "/effect/" + effId.ToString() + "/data";
            // With no local data file, the entry is cached without a texture and the server is
            // asked for it. Until a texture is set, Update and the draw methods skip this effect.
            if (ResourceLoader.LoadFile(dataPath) != null) {
                effectData.Load(dataPath);
                effectData.Texture = GameMain.LoadImageFile("/effect/" + effId.ToString() + "/x" + GuiPainter.uiScale.ToString() + ".png");
            } else {
                ServerMessenger.GetInstance().SendEffectRequest((short)effId);
            }

            CacheData(effectData);
            // Past 20 recent ids, the oldest id's data is dropped from the cache together with its
            // RecentIds entry, and then the new id is appended.
            if (RecentIds.GetCount() > 20) {
                RemoveCachedData(int.Parse((string)RecentIds.GetAt(0)));
                RecentIds.RemoveAt(0);
            }

            RecentIds.Add(this.EffectId.ToString() + "");
        }

        this.StartFrame = -1;
        this.EndFrame = -1;
        this.PlayMode = 0;
        // NewIds gets each id at most once, because IsLoaded checks for it first.
        if (!IsLoaded(effId.ToString())) {
            NewIds.Add(effId.ToString() + "");
        }
    }

    public static void RemoveCachedData(int n) {
        for (int i = 0; i < Effect.CachedData.GetCount(); i++) {
            EffectData data = (EffectData)Effect.CachedData.GetAt(i);
            if (data.BoundsX == n) {
                Effect.CachedData.RemoveItem(data);
                return;
            }
        }
    }

    public static void CacheData(EffectData data) {
        Effect.CachedData.Add(data);
        if (Effect.CachedData.GetCount() > 10) {
            // Index 0 is removed five times, which drops the five oldest entries, so an 11th add
            // leaves 6.
            for (int i = 0; i < 5; i++) {
                Effect.CachedData.RemoveAt(0);
            }
        }
    }

    public static EffectData FindCachedData(int n) {
        for (int i = 0; i < Effect.CachedData.GetCount(); i++) {
            EffectData data = (EffectData)Effect.CachedData.GetAt(i);
            if (data.BoundsX == n) {
                return data;
            }
        }

        return null;
    }

    public static bool IsLoaded(string effID) {
        for (int i = 0; i < Effect.NewIds.GetCount(); i++) {
            if (((string)Effect.NewIds.GetAt(i)).Equals(effID)) {
                return true;
            }
        }

        return false;
    }

    public bool CanDraw() {
        if (!this.visible) {
            return false;
        }

        return true;
    }

    public void DrawAt(GuiPainter g, int offsetX, int offsetY) {
        if (this.CanDraw() && Effect.FindCachedData(this.EffectId)?.Texture != null) {
            Effect.FindCachedData(this.EffectId).Render(g, this.SpriteId, this.X + offsetX, this.Y + offsetY, this.Offset, this.Layer);
        }
    }

    public void DrawAtBack(GuiPainter g) {
        if (this.CanDraw()) {
            int shift = 1;
            // The background id sets how far the vertical view scroll is shifted right, for
            // parallax. Background 2 divides it by 16, 6 by 4, and 14 and 15 by 8; any other
            // background divides by 2. The horizontal position follows the view fully.
            int bgId = BackgroundRenderer.CurrentBgId;
            switch (bgId) {
            case 2:
                shift = 4;
                break;
            case 6:
                shift = 2;
                break;
            case 14:
            case 15:
                shift = 3;
                break;
            }

            if (Effect.FindCachedData(this.EffectId)?.Texture != null) {
                Effect.FindCachedData(this.EffectId).Render(g, this.SpriteId, this.X - CursorController.ViewX, this.Y - (CursorController.ViewY >> shift), this.Offset, this.Layer);
            }
        }
    }

    public void Draw(GuiPainter g) {
        if (this.CanDraw() && Effect.FindCachedData(this.EffectId)?.Texture != null) {
            Effect.FindCachedData(this.EffectId).Render(g, this.SpriteId, this.X, this.Y, this.Offset, this.Layer);
        }
    }

    public void Update() {
        // When IsBlinkFrame is true (frame rate of 48 or more on an even frame), the effect does
        // not advance.
        if (Screen2.IsBlinkFrame()) {
            return;
        }

        if (Effect.FindCachedData(this.EffectId)?.Texture == null) {
            return;
        }

        if (Effect.FindCachedData(this.EffectId).Sequence != null) {
            // On the first update with data, any mode other than 0 starts at a random frame when
            // the sequence has more than one frame. Mode 1 instead picks between StartFrame and
            // EndFrame.
            if (!this.started) {
                this.started = true;
                int lastFrame = Effect.FindCachedData(this.EffectId).Sequence.Length - 1;
                if (lastFrame > 0 && this.PlayMode != 0) {
                    this.FrameIndex = GameUtil.RandomRange(0, lastFrame);
                }

                if (this.PlayMode == 1) {
                    this.FrameIndex = GameUtil.RandomRange(this.StartFrame, this.EndFrame);
                }
            }

            switch (this.PlayMode) {
            case 0:
            case 3:
                // FrameIndex may reach Sequence.Length, one past the last frame. The check below
                // then keeps SpriteId on the last valid frame.
                if (this.FrameIndex < Effect.FindCachedData(this.EffectId).Sequence.Length) {
                    this.FrameIndex++;
                }

                break;
            case 2:
                if (this.FrameIndex < Effect.FindCachedData(this.EffectId).Sequence.Length) {
                    this.FrameIndex++;
                }

                this.Tick++;
                // Every FrameDelay updates, mode 2 picks a new Offset from RandomRange(0, 2).
                if (this.Tick == this.FrameDelay) {
                    this.Tick = 0;
                    this.Offset = GameUtil.RandomRange(0, 2);
                }

                break;
            }

            if (this.FrameIndex <= Effect.FindCachedData(this.EffectId).Sequence.Length - 1) {
                this.SpriteId = Effect.FindCachedData(this.EffectId).Sequence[this.FrameIndex];
            }
        }

        // At the end of the sequence, modes 1 and 3 hide the effect and mode 2 restarts at once.
        // The other modes wait FrameDelay updates before restarting, counting Loops down unless it
        // is -1.
        if (this.FrameIndex >= Effect.FindCachedData(this.EffectId).Sequence.Length - 1) {
            if (this.PlayMode == 1 || this.PlayMode == 3) {
                this.visible = false;
            }

            if (FrameDelay == -1) {
                EffectManager.effects.RemoveItem(this);
            }

            if (this.PlayMode == 2) {
                this.FrameIndex = 0;
                return;
            }

            this.IsPlaying = false;
            if (this.Loops == -1) {
                this.Tick++;
                if (this.Tick == this.FrameDelay) {
                    this.Tick = 0;
                    this.FrameIndex = 0;
                    if (this.FrameDelay > 1) {
                        this.Offset = GameUtil.RandomRange(0, 2);
                    }
                }

                return;
            }

            this.Tick++;
            // Example: with Loops 3 and FrameDelay 5, the sequence plays, waits 5 updates and
            // repeats. After the third end Loops reaches 0 and the effect removes itself.
            if (this.Tick == this.FrameDelay) {
                this.Tick = 0;
                this.Loops--;
                this.FrameIndex = 0;
                if (this.Loops == 0) {
                    EffectManager.effects.RemoveItem(this);
                    return;
                }
            }
        } else {
            // During the sequence the effect is made visible again, which undoes an earlier hide.
            this.visible = true;
        }
    }

    public static void DrawPlaceholder(GuiPainter g, int x, int y, int width, int height) {
    }
}
