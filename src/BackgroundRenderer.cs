/*
 * Draws a layered parallax background from horizontally tiled images, with drifting fog sprites,
 * scrolling fog strips, a sun and moon image and a screen flash. All state is static and shared.
 * LoadBackground must run first: it derives screen proportions and picks per-id layer counts,
 * scroll modes and drift speeds. It then loads each layer image, samples its top and bottom pixel
 * colors, and calls ComputeLayerPositions to stack the layers upward from two thirds of the screen
 * height. Each frame, DrawBackground draws the layers far to near through DrawLayer, which fills
 * the bands around layers with the sampled colors, or draws one tiled fallback image when the
 * layered path is off. MoveClouds and MoveSunRays advance the fog, and UpdateFogTextures loads or
 * drops the fog images as counts and flags change.
 */
using System;

public class BackgroundRenderer {
    public const int BgTypeZero = 0;
    public const int BgTypeOne = 1;
    public const int BgTypeTwo = 2;
    public const int BgTypeSix = 6;
    public const int BgTypeSeven = 7;
    public const int BgTypeEight = 8;
    public const int BgTypeEleven = 11;
    public const int BgTypeTwelve = 12;
    public const int BgTypeFourteen = 14;
    public const int BgTypeFifteen = 15;
    public const int BgTypeSixteen = 16;
    public const int BgTypeSeventeen = 17;
    /// <summary>
    /// Step between fog strips in DrawFogStrips and the distance after which SunRayOffset wraps
    /// back to 0.
    /// </summary>
    public const int TileSize = 287;
    public static int[] BgTypeTable = new int[]{6, 2, 14, 14, 7, 8, 0, 6, 11, 7, 7, 12, 12, 2, 15, 15, 15, 15, 2, 2, 1, 8, 0, 0, 12, 12, 12, -1, 8, 11, 14, 2, 1, 15, 7, 1, 6, 8, 11, 11};
    public static Texture2[] SpareTextures = new Texture2[3];
    public static Texture2 DefaultBackground;
    public static bool IsLoaded;
    public static int ScratchCounter1;
    public static int ScratchCounter2;
    public static int ScratchCounter3;
    public static int ScratchCounter4;
    public static int ScratchCounter5;
    public static int ScratchCounter6;
    public static int ScratchCounter7;
    public static Texture2 CloudImage;
    public static Texture2 SunImage;
    public static Texture2 MoonImage;
    public static int ScratchCounter8;
    public static int ScratchCounter9;
    public static int ScratchCounter10;
    public static int ScratchCounter11;
    public static int[] CloudOffsets;
    public static int[] CloudHeights;
    public static int SunX;
    public static int SunY;
    public static int MoonX;
    public static int MoonY;
    public static bool IsDisabled;
    /// <summary>
    /// Stays -1 until LoadBackground accepts an id other than -1.
    /// </summary>
    public static int CurrentBgId = -1;
    /// <summary>
    /// Reset to 12 on every accepted load, then lowered to 8 or 7 by some ids.
    /// </summary>
    public static int MotionSpeed;
    /// <summary>
    /// Index 0 is the nearest layer and sits lowest on screen; higher indices stack upward. The
    /// array is never reallocated, so slots a background does not use keep values from an earlier
    /// background.
    /// </summary>
    public static int[] LayerYPositions = new int[5];
    /// <summary>
    /// Color of the pixel at the horizontal center of each layer image's top row, used to fill the
    /// sky above the farthest layer.
    /// </summary>
    public static int[] LayerTopEdges;
    /// <summary>
    /// Color of the pixel at the center of each layer image's bottom row, used to fill the band
    /// below a layer.
    /// </summary>
    public static int[] LayerBottomEdges;
    public static int ScratchCounter12;
    public static int ScratchCounter13;
    public static int ScratchCounter14;
    public static Texture2[] LayerTextures;
    /// <summary>
    /// A mode m makes a layer scroll at 1/(2m) of the camera X; a mode of 0 tiles the layer fixed
    /// to the screen.
    /// </summary>
    public static int[] LayerScrollModes;
    /// <summary>
    /// Number of layer images for the current id. Ids with no case in LoadBackground keep the value
    /// from the previous load.
    /// </summary>
    public static int LayerCountInBg = 0;
    public static int ScratchLastId = -1;
    /// <summary>
    /// A nonzero entry grows by the matching LayerSpeeds entry on every DrawLayer call, so the
    /// layer drifts on its own; a zero entry keeps the layer still.
    /// </summary>
    public static float[] LayerOffsets;
    public static float[] LayerSpeeds;
    public static sbyte ScratchSByte1;
    /// <summary>
    /// Together with LastBgVariant, lets LoadBackground skip reloading when the same id and variant
    /// are requested again.
    /// </summary>
    public static sbyte LastBgId = -1;
    public static sbyte ScratchSByte2;
    public static sbyte ScratchSByte3;
    /// <summary>
    /// Selects the "-N" suffix on image file names; 0 means no suffix.
    /// </summary>
    public static sbyte VariantIndex;
    public static sbyte LastBgVariant = -1;
    public static sbyte ScratchSByte4;
    public static int[] SpecialBgIds = new int[]{1, 4, 11};
    public static int[] NoneBgIds = new int[]{-1};
    public static int MaxLayerCount;
    public static int[] LayerTileWidths;
    public static int[] LayerTileHeights;
    public static int ScreenWidth;
    public static int ScreenHeight;
    public static int HalfScreenWidth;
    public static int ScratchInt1;
    public static int ScratchInt2;
    public static int ThreeQuarterHeight;
    public static int ThirdScreenWidth;
    public static int ThirdScreenHeight;
    public static int TwoThirdsScreenHeight;
    public static int HorizonY;
    public static int HalfScreenHeight;
    public static int ScratchInt3;
    public static int ScratchInt4;
    public static int ThreeQuarterWidth;
    public static int SixthWidth;
    public static int SixthHeight;
    public static int LastCameraY;
    /// <summary>
    /// Turns on the FogBack strips drawn by DrawFogStrips and moved by MoveSunRays.
    /// </summary>
    public static bool HasSunRays;
    /// <summary>
    /// Number of FogFront sprites that MoveClouds and DrawClouds walk through. CloudOffsets and
    /// CloudHeights hold five entries, so it must stay at most five.
    /// </summary>
    public static int ActiveLayerCount;
    public static Texture2 FogFront;
    public static Texture2 FogBack;
    /// <summary>
    /// Frame width of FogFront. A sprite is respawned only after it has moved fully past the left
    /// edge.
    /// </summary>
    public static int FogWidth;
    /// <summary>
    /// Runs from 0 down to -TileSize; once it goes below -TileSize, MoveSunRays sets it back to 0.
    /// </summary>
    public static int SunRayOffset;
    public static int SunRayY;
    public static bool IsFlashing;
    public static bool FlashActive;
    public static int FlashTimer;
    /// <summary>
    /// Loads each fog image only when it is first needed and drops it when its effect is off. The
    /// two Clock level checks and IsDisabled release both images.
    /// </summary>
    public static void UpdateFogTextures() {
        if (Clock.CurrentLevel == Clock.LevelLow || Clock.CurrentLevel == Clock.LevelLowest) {
            FogFront = null;
            FogBack = null;
            return;
        }
        if (IsDisabled) {
            FogFront = null;
            FogBack = null;
            return;
        }
        // The front fog image is needed only while there are fog sprites. FogWidth is read once,
        // when the image loads, and kept until the next load.
        if (ActiveLayerCount > 0) {
            if (FogFront == null) {
                FogFront = GameMain.LoadImage("/gui/fog1.png");
                FogWidth = FogFront.GetFrameWidth();
            }
        } else {
            FogFront = null;
        }
        // The back fog image depends only on HasSunRays, whatever the sprite count.
        if (!HasSunRays) {
            FogBack = null;
            return;
        }
        if (FogBack == null) {
            FogBack = GameMain.LoadImage("/gui/fog0.png");
        }
    }

    /// <summary>
    /// Each call moves sprite i left by i + 1 pixels, so the sprites drift at different speeds. For
    /// example, with FogWidth 200, sprite 1 at -199 moves to -201, which is below -200, so it jumps
    /// to limit + 100.
    /// </summary>
    public static void MoveClouds() {
        if (Clock.CurrentLevel == Clock.LevelLow || Clock.CurrentLevel == Clock.LevelLowest || IsDisabled || ActiveLayerCount <= 0) {
            return;
        }
        // The respawn point is normally just past the right edge of the view. It becomes the map
        // width on the game screen and the tile map's pixel width on the splash screen, so sprites
        // come back from the far end of the whole world.
        int limit = CursorController.ViewX + GameMain.ScreenWidth;
        if ((Object)GameMain.CurrentScreen == (Object)GameMain.GameScreenView) {
            limit = MapManager.MapWidth;
        }
        if ((Object)GameMain.CurrentScreen == (Object)GameMain.SplashScreen) {
            limit = TileMap.PixelWidth;
        }
        for (int i = 0; i < ActiveLayerCount; i++) {
            int step = i + 1;
            CloudOffsets[i] = CloudOffsets[i] - step;
            if (CloudOffsets[i] < (-FogWidth)) {
                CloudOffsets[i] = limit + 100;
            }
        }
    }

    /// <summary>
    /// Moves the strips one pixel left per call. The offset cycles through 0 to -287 and then
    /// restarts at 0.
    /// </summary>
    public static void MoveSunRays() {
        if (Clock.CurrentLevel == Clock.LevelLow || Clock.CurrentLevel == Clock.LevelLowest || IsDisabled || !HasSunRays) {
            return;
        }
        SunRayOffset--;
        if (SunRayOffset < (-TileSize)) {
            SunRayOffset = 0;
        }
    }

    /// <summary>
    /// Positions are world coordinates. DrawBackground sets the painter offset to minus the camera
    /// before calling this, then resets it.
    /// </summary>
    public static void DrawClouds(GuiPainter painter) {
        if (Clock.CurrentLevel == Clock.LevelLow || Clock.CurrentLevel == Clock.LevelLowest || IsDisabled || ActiveLayerCount == 0 || FogFront == null) {
            return;
        }
        for (int i = 0; i < ActiveLayerCount; i++) {
            painter.DrawIconAt(FogFront, CloudOffsets[i], CloudHeights[i], 3, false);
        }
    }

    /// <summary>
    /// Tiles FogBack every TileSize pixels from SunRayOffset to the map width. Tiles whose right
    /// end lies left of the view (x below ViewX - TileSize) are skipped, but the loop still steps
    /// through them.
    /// </summary>
    public static void DrawFogStrips(GuiPainter painter) {
        if (Clock.CurrentLevel == Clock.LevelLow || Clock.CurrentLevel == Clock.LevelLowest || IsDisabled || !HasSunRays || FogBack == null) {
            return;
        }
        for (int x = SunRayOffset; x < MapManager.MapWidth; x += TileSize) {
            if (x >= CursorController.ViewX - TileSize) {
                painter.DrawIconAt(FogBack, x, SunRayY, 0, false);
            }
        }
    }

    /// <summary>
    /// Makes two independent random draws. One sets a random fog sprite count, the other turns on
    /// fog strips. Each branch calls UpdateFogTextures at once so the needed image is loaded right
    /// away. Nothing here turns either effect off; LoadBackground clears both before its switch.
    /// </summary>
    public static void ReadEventFlags() {
        if (GameUtil.Abs(GameUtil.RandomRange(0, 2)) == 0) {
            ActiveLayerCount = GameUtil.Abs(GameUtil.RandomRange(2, 5));
            UpdateFogTextures();
        }
        if (GameUtil.Abs(GameUtil.RandomRange(0, 2)) == 0) {
            HasSunRays = true;
            UpdateFogTextures();
        }
    }

    /// <summary>
    /// The screen proportions and BattleEffect.Reset run on every call, even when the load is then
    /// skipped.
    /// </summary>
    public static void LoadBackground(int bgId) {
        ScreenWidth = Screen2.ScreenWidth;
        ScreenHeight = Screen2.ScreenHeight;
        HalfScreenWidth = ScreenWidth >> 1;
        HalfScreenHeight = ScreenHeight >> 1;
        ThirdScreenWidth = ScreenWidth / 3;
        ThirdScreenHeight = ScreenHeight / 3;
        HorizonY = ScreenHeight - 120;
        TwoThirdsScreenHeight = (ScreenHeight * 2) / 3;
        ThreeQuarterWidth = (3 * ScreenWidth) / 4;
        ThreeQuarterHeight = (3 * ScreenHeight) / 4;
        SixthWidth = ScreenWidth / 6;
        SixthHeight = ScreenHeight / 6;
        GameUtil.Log("load bg id= " + bgId + " lastBgID= " + LastBgId + " last type= " + LastBgVariant);
        BattleEffect.Reset();
        // The && binds before the ||, so the method returns when both id and variant match the
        // last load, or whenever the id is -1. For example, loading id 8 with variant 0 twice does
        // the full work only the first time.
        if (LastBgId == bgId && LastBgVariant == VariantIndex || bgId == -1) {
            return;
        }
        MotionSpeed = 12;
        // Stored as sbyte, so the repeat check only matches ids up to 127.
        LastBgId = (sbyte) bgId;
        LastBgVariant = VariantIndex;
        // Defaults for five layers: fixed scroll modes, and zero offsets and speeds so no layer
        // drifts. Cases below may replace them.
        LayerScrollModes = new int[]{1, 2, 3, 7, 8};
        LayerOffsets = new float[5];
        LayerSpeeds = new float[5];
        CurrentBgId = bgId;
        IsFlashing = false;
        LastCameraY = CursorController.ViewY;
        LayerTextures = null;
        CloudImage = null;
        SunImage = null;
        // This -1 is the value LastCameraY keeps after the load.
        LastCameraY = -1;
        EffectManager.effects.ClearAll();
        BattleScene.BackParticles = null;
        BattleScene.FrontParticles = null;
        HasSunRays = false;
        ActiveLayerCount = 0;
        // Each case sets the layer count and may turn on random fog, particles, effects, drift or
        // a lower MotionSpeed. An id with no case keeps LayerCountInBg from the previous load.
        switch (CurrentBgId) {
            case 0:
                ReadEventFlags();
                if (!IsDisabled) {
                    BattleScene.BackParticles = new ParticleField(1, true, 5, 0);
                    BattleScene.FrontParticles = new ParticleField(1, true, 5, 0);
                }
                BattleEffect.ClearLog("eff", "12.0.300.137.-1.1");
                BattleEffect.ClearLog("eff", "12.0.800.200.-1.1");
                LayerScrollModes = new int[]{1, 3, 5, 7};
                LayerCountInBg = 4;
                // Overrides any count chosen by ReadEventFlags above, so id 0 always ends with
                // three fog sprites.
                ActiveLayerCount = 3;
                if (VariantIndex == 2) {
                    MotionSpeed = 8;
                    break;
                }
                break;
            case 1:
                if (!IsDisabled) {
                    BattleScene.BackParticles = new ParticleField(1, true, 5, 0);
                    BattleScene.FrontParticles = new ParticleField(1, true, 5, 0);
                }
                BattleEffect.ClearLog("eff", "11.0.300.137.-1.1");
                BattleEffect.ClearLog("eff", "11.0.800.200.-1.1");
                MotionSpeed = 7;
                LayerCountInBg = 4;
                break;
            case 2:
                ReadEventFlags();
                BattleEffect.ClearLog("eff", "4.0.240.237.-1.50.3");
                BattleEffect.ClearLog("eff", "4.0.1000.237.-1.70.3");
                // An offset start value of 1 turns on drift for that layer. Here layer index 2
                // gains 2 / uiScale pixels per draw.
                LayerOffsets = new float[]{0.0f, 0.0f, 1.0f, 0.0f, 0.0f};
                LayerSpeeds = new float[]{0.0f, 0.0f, 2.0f, 0.0f, 0.0f};
                LayerCountInBg = 5;
                break;
            case 6:
                ReadEventFlags();
                if (!IsDisabled) {
                    BattleScene.BackParticles = new ParticleField(3, true, 40, 0);
                    BattleScene.FrontParticles = new ParticleField(3, true, 20, 0);
                }
                BattleEffect.ClearLog("eff", "4.0.180.260.-1.50.3");
                BattleEffect.ClearLog("eff", "4.0.830.250.-1.70.3");
                LayerOffsets = new float[]{1.0f, 0.0f, 0.0f, 0.0f, 0.0f};
                LayerSpeeds = new float[]{1.0f, 0.0f, 0.0f, 0.0f, 0.0f};
                LayerCountInBg = 5;
                break;
            case 7:
                ReadEventFlags();
                if (!IsDisabled) {
                    BattleScene.BackParticles = new ParticleField(1, true, 5, 0);
                    BattleScene.FrontParticles = new ParticleField(1, true, 5, 0);
                }
                BattleEffect.ClearLog("eff", "15.0.340.300.-1.100.3");
                BattleEffect.ClearLog("eff", "15.0.900.280.-1.120.3");
                LayerCountInBg = 4;
                break;
            case 8:
                BattleEffect.ClearLog("eff", "14.0.240.360.-1.70.3");
                BattleEffect.ClearLog("eff", "14.0.1000.360.-1.50.3");
                MotionSpeed = 8;
                LayerOffsets = new float[]{0.0f, 1.0f, 0.0f, 0.0f, 0.0f};
                LayerSpeeds = new float[]{0.0f, 1.0f, 0.0f, 0.0f, 0.0f};
                LayerCountInBg = 5;
                break;
            case 11:
                MotionSpeed = 7;
                LayerCountInBg = 4;
                break;
            case 12:
                ReadEventFlags();
                LayerOffsets = new float[]{1.0f, 1.0f, 0.0f, 0.0f, 0.0f};
                LayerSpeeds = new float[]{2.0f, 1.0f, 0.0f, 0.0f, 0.0f};
                LayerCountInBg = 3;
                ActiveLayerCount = 5;
                break;
            case 14:
                BattleEffect.ClearLog("eff", "13.0.300.250.-1.60.3");
                BattleEffect.ClearLog("eff", "13.0.800.250.-1.50.3");
                LayerCountInBg = 4;
                break;
            case 15:
                ReadEventFlags();
                BattleEffect.ClearLog("eff", "13.0.270.232.-1.50.3");
                BattleEffect.ClearLog("eff", "13.0.780.232.-1.60.3");
                LayerCountInBg = 4;
                break;
            case 16:
                LayerCountInBg = 3;
                break;
            case 17:
                ReadEventFlags();
                LayerCountInBg = 3;
                break;
        }
        // CurrentBgId must be a valid index into GameUtil.Palette.
        MaxLayerCount = GameUtil.Palette[CurrentBgId];
        // Disabled mode loads only the fallback image and returns before IsLoaded is set. The
        // layer arrays keep their old contents.
        if (IsDisabled) {
            DefaultBackground = GameMain.LoadImageRms("/bg/b151.png");
            return;
        }
        try {
            if (!IsDisabled) {
                LayerTextures = new Texture2[LayerCountInBg];
                LayerTileWidths = new int[LayerCountInBg];
                LayerTileHeights = new int[LayerCountInBg];
                LayerBottomEdges = new int[LayerCountInBg];
                LayerTopEdges = new int[LayerCountInBg];
                for (int layer = 0; layer < LayerCountInBg; layer++) {
                    if (VariantIndex == 0) {
                        // The id and the layer digit are joined with no separator. For example, id
                        // 8 layer 2 loads "/bg/b82.png", or "/bg/b82-1.png" with variant 1.
                        LayerTextures[layer] = GameMain.LoadImageRms("/bg/b" + CurrentBgId + layer + ".png");
                    } else {
                        GameUtil.Log("link type= /bg/b" + CurrentBgId + layer + "-" + VariantIndex + ".png");
                        LayerTextures[layer] = GameMain.LoadImageRms("/bg/b" + CurrentBgId + layer + "-" + VariantIndex + ".png");
                    }
                    if (LayerTextures[layer] != null) {
                        int[] topPixel = new int[1];
                        // Samples one pixel at the horizontal middle of the top row. The call
                        // below samples the bottom row.
                        LayerTextures[layer].GetRGB(ref topPixel, 0, 1, GuiPainter.GetTextureWidth(LayerTextures[layer]) / 2, 0, 1, 1);
                        LayerTopEdges[layer] = topPixel[0];
                        int[] bottomPixel = new int[1];
                        LayerTextures[layer].GetRGB(ref bottomPixel, 0, 1, GuiPainter.GetTextureWidth(LayerTextures[layer]) / 2, GuiPainter.GetTextureHeight(LayerTextures[layer]) - 1, 1, 1);
                        LayerBottomEdges[layer] = bottomPixel[0];
                        LayerTileWidths[layer] = GuiPainter.GetIconWidth(LayerTextures[layer]);
                        LayerTileHeights[layer] = GuiPainter.GetIconHeight(LayerTextures[layer]);
                    } else if (LayerCountInBg > 1) {
                        LayerTextures[layer] = GameMain.LoadImageRms("/bg/b" + CurrentBgId + "0.png");
                        LayerTileWidths[layer] = GuiPainter.GetIconWidth(LayerTextures[layer]);
                        LayerTileHeights[layer] = GuiPainter.GetIconHeight(LayerTextures[layer]);
                    }
                }
            }
            // Must come after the loading loop, because the positions are built from the tile
            // heights just read.
            ComputeLayerPositions(CurrentBgId);
            // Five sprite starting points around the screen center. For a width of 800 they are
            // 360, 440, 300, 320 and 280.
            CloudOffsets = new int[]{(ScreenWidth / 2) - 40, (ScreenWidth / 2) + 40, (ScreenWidth / 2) - 100, (ScreenWidth / 2) - 80, (ScreenWidth / 2) - 120};
            CloudHeights = new int[]{130, 100, 150, 140, 80};
            // Ids 0, 2 and 6 skip this block. Id 8 loads a sun and a moon placed relative to layer
            // index 3, and id 12 loads a cloud image. Ids 7, 11, 15 and 17 change nothing here,
            // and every other id clears all three images.
            if (CurrentBgId != 6 && CurrentBgId != 0 && CurrentBgId != 2) {
                if (CurrentBgId == 8) {
                    SunImage = GameMain.LoadImageRms("/bg/sun9" + (VariantIndex != 0 ? "-" + VariantIndex : "") + ".png");
                    MoonImage = GameMain.LoadImageRms("/bg/sun10" + (VariantIndex != 0 ? "-" + VariantIndex : "") + ".png");
                    SunX = (ScreenWidth / 2) - 30;
                    SunY = LayerYPositions[3] + 60;
                    MoonX = (ScreenWidth / 2) + 20;
                    MoonY = LayerYPositions[3] + 10;
                } else if (bgId == 12) {
                    CloudImage = GameMain.LoadImageRms("/bg/cl2.png");
                } else if (CurrentBgId != 11 && CurrentBgId != 7 && CurrentBgId != 17 && CurrentBgId != 15) {
                    CloudImage = null;
                    SunImage = null;
                    MoonImage = null;
                }
            }
        } catch (Exception) {
            Logger.LogError("BG ERR");
        }
        // Whenever execution reaches this point, IsLoaded ends true, including after a caught
        // error.
        IsLoaded = false;
        if (!IsLoaded) {
            IsLoaded = true;
        }
    }

    /// <summary>
    /// The layer number is 1-based. The camera Y shifted right by shift gives the vertical
    /// parallax; for example, viewY 160 with shift 4 raises the layer 10 pixels, and shift 0 means
    /// no vertical movement. A color of -1 skips that fill.
    /// </summary>
    public static void DrawLayer(GuiPainter painter, int layer, int shift, int topColor, int bottomColor) {
        try {
            int index = layer - 1;
            // Drift accumulates once per draw call, so its speed follows the draw rate, divided by
            // uiScale.
            if (((double) LayerOffsets[index]) != 0.0d) {
                LayerOffsets[index] = LayerOffsets[index] + (LayerSpeeds[index] / GuiPainter.uiScale);
            }
            int viewY = CursorController.ViewY;
            float viewX = CursorController.ViewX;
            if (LayerScrollModes[index] != 0) {
                // With viewX 600, offset 0, mode 3 and tile width 256: 600 / 6 = 100, and 100 %
                // 256 = 100, so tiling starts at -100. Each tile steps by width minus one, so
                // neighbours overlap by one pixel.
                float drawX = 0.0f - ((viewX + LayerOffsets[index]) / ((float) (LayerScrollModes[index] * 2)) % ((float) LayerTileWidths[index]));
                while (drawX < ((float) ScreenWidth)) {
                    painter.DrawIconAt(LayerTextures[index], drawX, (float) (LayerYPositions[index] - (shift > 0 ? viewY >> shift : 0)), 0, false);
                    drawX += (float) (LayerTileWidths[index] - 1);
                }
            } else {
                // Mode 0 tiles from x 0 with no horizontal camera scroll.
                for (int tileX = 0; tileX < ScreenWidth; tileX += LayerTileWidths[index]) {
                    painter.DrawIconAt(LayerTextures[index], tileX, LayerYPositions[index] - (shift > 0 ? viewY >> shift : 0), 0, false);
                }
            }
            // DrawBackground passes a top color only for the last, farthest layer, which takes the
            // first branch and fills from above the screen down to the layer's top. The other
            // branch fills the band between the bottom of the layer at index - 1 and this layer's
            // top.
            if (topColor != -1) {
                if (index == LayerCountInBg - 1) {
                    DrawShadowSection(painter, topColor, 0, -(viewY >> shift), ScreenWidth, LayerYPositions[index], shift);
                } else {
                    DrawPlainSection(painter, topColor, 0, LayerYPositions[index - 1] + LayerTileHeights[index - 1], ScreenWidth, LayerYPositions[index] - (LayerYPositions[index - 1] + LayerTileHeights[index - 1]), shift);
                }
            }
            // The nearest layer is filled down to the screen bottom. Any other layer is filled
            // from its bottom to the top of the layer at index - 1 plus 200 extra pixels; that
            // nearer layer is drawn later and covers the overlap.
            if (bottomColor != -1) {
                if (index == 0) {
                    DrawPlainSection(painter, bottomColor, 0, LayerYPositions[index] + LayerTileHeights[index], ScreenWidth, ScreenHeight - (LayerYPositions[index] + LayerTileHeights[index]), shift);
                } else {
                    DrawPlainSection(painter, bottomColor, 0, LayerYPositions[index] + LayerTileHeights[index], ScreenWidth, (LayerYPositions[index - 1] - (LayerYPositions[index] + LayerTileHeights[index])) + 200, shift);
                }
            }
        } catch (Exception) {
            Logger.LogError("paintBackgroundtLayer");
        }
    }

    public static void ClearScreen(GuiPainter painter) {
        painter.SetColor(7196404);
        painter.FillRect(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight, false);
    }

    public static void DrawBackground(GuiPainter painter) {
        try {
            // Except on the login screen, the painter translation is reset to zero and the clip is
            // set to the full screen, so the layers draw in screen space.
            if ((object)GameMain.CurrentScreen != (object)LoginScreen2.GetInstance()) {
                painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                painter.SetClip(0, 0, Screen2.ScreenWidth, Screen2.ScreenHeight);
            }
            if (CursorController.ShakeMode == 4) {
                // Shake mode 4 alternates white and black every two counts of GameMain.FrameCount and
                // shows only the clouds on top.
                painter.SetColor(GameMain.FrameCount % 4 <= 1 ? 16777215 : 0);
                painter.FillRect(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight, false);
                if (!IsDisabled) {
                    painter.AddOffset(-CursorController.ViewX, -CursorController.ViewY);
                    DrawClouds(painter);
                    painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                    return;
                }
                return;
            }
            // The layered path needs a completed load, disabled mode off and both MainMenu2 flags
            // set; otherwise the fallback below runs. Each id block draws its farthest layer
            // first, with the largest shift, down to layer 1. For id 0 the shifts are 12, 8, 6 and
            // 4: at viewY 4096, layer 4 moves 1 pixel and layer 1 moves 256.
            if (IsLoaded && !IsDisabled && MainMenu2.IsConnecting && MainMenu2.IsInGame) {
                if (CurrentBgId == 0) {
                    DrawLayer(painter, 4, 12, LayerTopEdges[3], LayerBottomEdges[3]);
                    DrawLayer(painter, 3, 8, -1, LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 6, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 4, -1, -1);
                    DrawPlainSection(painter, 734785, 0, LayerYPositions[0] + LayerTileHeights[0], ScreenWidth, 200, 4);
                }
                if (CurrentBgId == 1) {
                    // Id 1's sky fill uses the camera Y divided by 8, or by 4 once the camera is
                    // above -50. For example, viewY -80 gives -20.
                    int groundShift = CursorController.ViewY >> 3;
                    if (CursorController.ViewY < -50) {
                        groundShift = CursorController.ViewY >> 2;
                    }
                    DrawLayer(painter, 4, 6, -1, -1);
                    DrawPlainSection(painter, LayerBottomEdges[3], 0, LayerYPositions[3] + LayerTileHeights[3], ScreenWidth, 200, 6);
                    DrawLayer(painter, 3, 3, -1, -1);
                    DrawShadowSection(painter, LayerTopEdges[2], 0, -groundShift, ScreenWidth, LayerYPositions[2], 3);
                    DrawPlainSection(painter, LayerBottomEdges[2], 0, LayerYPositions[2] + LayerTileHeights[2], ScreenWidth, 200, 3);
                    DrawLayer(painter, 2, 2, -1, -1);
                    DrawLayer(painter, 1, 1, -1, LayerBottomEdges[0]);
                }
                if (CurrentBgId == 2) {
                    DrawLayer(painter, 5, 20, LayerTopEdges[4], LayerBottomEdges[4]);
                    DrawLayer(painter, 4, 16, -1, LayerTopEdges[2]);
                    DrawLayer(painter, 3, 10, -1, LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 4, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 2, -1, LayerBottomEdges[0]);
                    DrawSun(painter);
                    DrawPlaceholder(painter);
                }
                if (CurrentBgId == 6) {
                    DrawLayer(painter, 5, 10, LayerTopEdges[4], LayerBottomEdges[4]);
                    // Ids 6 and 8 draw battle effects between the farthest layer and the nearer
                    // ones.
                    BattleEffect.DrawAll(painter);
                    DrawLayer(painter, 4, 7, -1, LayerBottomEdges[3]);
                    DrawLayer(painter, 3, 4, -1, LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 3, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 2, -1, LayerBottomEdges[0]);
                }
                if (CurrentBgId == 7) {
                    DrawLayer(painter, 4, 12, LayerTopEdges[3], LayerBottomEdges[3]);
                    DrawLayer(painter, 3, 10, -1, LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 8, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 6, -1, LayerBottomEdges[0]);
                }
                if (CurrentBgId == 8) {
                    DrawLayer(painter, 5, 10, LayerTopEdges[4], LayerBottomEdges[4]);
                    BattleEffect.DrawAll(painter);
                    DrawLayer(painter, 4, 7, -1, LayerBottomEdges[3]);
                    DrawLayer(painter, 3, 4, -1, LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 3, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 2, -1, LayerBottomEdges[0]);
                }
                if (CurrentBgId == 11) {
                    DrawLayer(painter, 4, 6, LayerTopEdges[3], LayerBottomEdges[3]);
                    DrawLayer(painter, 3, 5, -1, LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 4, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 3, -1, LayerBottomEdges[0]);
                }
                if (CurrentBgId == 12) {
                    // Id 12 has no sampled top color, so the whole screen is filled first and the
                    // layers draw over it.
                    painter.SetColor(9161471);
                    painter.FillRect(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight, false);
                    DrawLayer(painter, 3, 4, -1, 14417919);
                    DrawLayer(painter, 2, 3, -1, 14417919);
                    DrawLayer(painter, 1, 2, -1, 14417919);
                    DrawPlaceholder(painter);
                }
                if (CurrentBgId == 14) {
                    DrawLayer(painter, 4, 6, LayerTopEdges[3], LayerBottomEdges[3]);
                    DrawLayer(painter, 3, 5, -1, LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 4, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 3, -1, LayerBottomEdges[0]);
                }
                if (CurrentBgId == 15) {
                    DrawLayer(painter, 4, 6, LayerTopEdges[3], LayerBottomEdges[3]);
                    DrawLayer(painter, 3, 5, -1, LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 4, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 3, -1, LayerBottomEdges[0]);
                }
                if (CurrentBgId == 16) {
                    DrawLayer(painter, 3, 5, LayerTopEdges[2], LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 4, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 3, -1, LayerBottomEdges[0]);
                }
                if (CurrentBgId == 17) {
                    DrawLayer(painter, 3, 5, LayerTopEdges[2], LayerBottomEdges[2]);
                    DrawLayer(painter, 2, 4, -1, LayerBottomEdges[1]);
                    DrawLayer(painter, 1, 3, -1, LayerBottomEdges[0]);
                }
                // Fog sprites are drawn last, in world coordinates, and the offset is then reset
                // for later drawing.
                painter.AddOffset(-CursorController.ViewX, -CursorController.ViewY);
                DrawClouds(painter);
                painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                return;
            }
            // The fallback fills the screen, tiles DefaultBackground at a quarter of camera X and
            // an eighth of camera Y starting half a screen down, then fills everything below that
            // image.
            painter.SetColor(8567981);
            painter.FillRect(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight, false);
            if (DefaultBackground != null) {
                int tileX = -((CursorController.ViewX >> 2) % GuiPainter.GetIconWidth(DefaultBackground));
                while (tileX < GameMain.ScreenWidth) {
                    painter.DrawIconAt(DefaultBackground, tileX, (CursorController.ViewY >> 3) + (GameMain.ScreenHeight / 2), 0, false);
                    tileX += GuiPainter.GetIconWidth(DefaultBackground);
                }
            }
            painter.SetColor(5014416);
            painter.FillRect(0, (CursorController.ViewY >> 3) + (GameMain.ScreenHeight / 2) + GuiPainter.GetIconHeight(DefaultBackground), ScreenWidth, GameMain.ScreenHeight, false);
        } catch (Exception) {
            painter.SetColor(8567981);
            painter.FillRect(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight, false);
        }
    }

    /// <summary>
    /// Once triggered at GameMain.FrameCount % 200 == 0, a flash runs for ten calls. The timer reaches
    /// 1..9 and then wraps to 0, so the screen goes white at 2, 4, 6, 8 and 0: five flashes.
    /// </summary>
    public static void DrawSun(GuiPainter painter) {
        if (SunImage != null) {
            painter.DrawIconAt(SunImage, SunX, SunY, 0, false);
        }
        if (!IsFlashing) {
            return;
        }
        if (GameMain.FrameCount % 200 == 0) {
            FlashActive = true;
        }
        if (FlashActive) {
            FlashTimer++;
            if (FlashTimer == 10) {
                FlashTimer = 0;
                FlashActive = false;
            }
            if (FlashTimer % 2 == 0) {
                painter.SetColor(16777215);
                painter.FillRect(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight, false);
            }
        }
    }

    public static void DrawMoon(GuiPainter painter) {
        if (MoonImage != null) {
            painter.DrawIconAt(MoonImage, MoonX, MoonY, 0, false);
        }
    }

    /// <summary>
    /// Layer 0 is anchored to two thirds of the screen height, and each later layer sits its own
    /// height above the one before, then is adjusted: a positive term overlaps the layers, a
    /// negative one leaves a gap. For id 0 with height 480 (two thirds is 320), h0 = 100 and h1 =
    /// 80, Y0 = 320 - 100 + 50 = 270 and Y1 = 270 - 80 + 30 = 220.
    /// </summary>
    public static void ComputeLayerPositions(int bgId) {
        switch (bgId) {
            case 0:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 50;
                LayerYPositions[1] = (LayerYPositions[0] - LayerTileHeights[1]) + 30;
                LayerYPositions[2] = (LayerYPositions[1] - LayerTileHeights[2]) + 40;
                LayerYPositions[3] = (LayerYPositions[2] - LayerTileHeights[3]) + 40;
                return;
            case 1:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 200;
                LayerYPositions[1] = LayerYPositions[0] - LayerTileHeights[1];
                LayerYPositions[2] = LayerYPositions[1] - 90;
                LayerYPositions[3] = LayerYPositions[2] - 25;
                return;
            case 2:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 150;
                LayerYPositions[1] = (LayerYPositions[0] - LayerTileHeights[1]) - 60;
                LayerYPositions[2] = (LayerYPositions[1] - LayerTileHeights[2]) - 40;
                LayerYPositions[3] = (LayerYPositions[2] - LayerTileHeights[3]) - 10;
                LayerYPositions[4] = LayerYPositions[3] - LayerTileHeights[4];
                return;
            case 6:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 100;
                LayerYPositions[1] = (LayerYPositions[0] - LayerTileHeights[1]) - 30;
                LayerYPositions[2] = (LayerYPositions[1] - LayerTileHeights[2]) + 10;
                LayerYPositions[3] = (LayerYPositions[2] - LayerTileHeights[3]) + 15;
                LayerYPositions[4] = (LayerYPositions[3] - LayerTileHeights[4]) + 15;
                return;
            case 7:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 20;
                LayerYPositions[1] = (LayerYPositions[0] - LayerTileHeights[1]) + 10;
                LayerYPositions[2] = (LayerYPositions[1] - LayerTileHeights[2]) + 20;
                // Layer 3 is built from layer 1's position minus layer 2's height, then raised a
                // further 60 pixels, which puts it 80 pixels above layer 2.
                LayerYPositions[3] = LayerYPositions[1] - LayerTileHeights[2];
                LayerYPositions[3] = LayerYPositions[3] - 60;
                return;
            case 8:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 150;
                LayerYPositions[1] = LayerYPositions[0] - LayerTileHeights[1];
                LayerYPositions[2] = LayerYPositions[1] - LayerTileHeights[2];
                LayerYPositions[3] = (LayerYPositions[2] - LayerTileHeights[3]) + 40;
                LayerYPositions[4] = LayerYPositions[3] - LayerTileHeights[4];
                return;
            case 11:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 80;
                LayerYPositions[1] = LayerYPositions[0] - LayerTileHeights[1];
                LayerYPositions[2] = (LayerYPositions[1] - LayerTileHeights[2]) + 10;
                LayerYPositions[3] = (LayerYPositions[2] - LayerTileHeights[3]) + 70;
                return;
            case 12:
                // Fixed 40-pixel spacing that ignores the tile heights; id 17 below works the same
                // way.
                LayerYPositions[0] = TwoThirdsScreenHeight + 40;
                LayerYPositions[1] = LayerYPositions[0] - 40;
                LayerYPositions[2] = LayerYPositions[1] - 40;
                return;
            case 14:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 80;
                LayerYPositions[1] = (LayerYPositions[0] - LayerTileHeights[1]) - 5;
                LayerYPositions[2] = (LayerYPositions[1] - LayerTileHeights[2]) + 10;
                LayerYPositions[3] = (LayerYPositions[2] - LayerTileHeights[3]) + 20;
                return;
            case 15:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 60;
                LayerYPositions[1] = (LayerYPositions[0] - LayerTileHeights[1]) - 15;
                LayerYPositions[2] = (LayerYPositions[1] - LayerTileHeights[2]) + 10;
                LayerYPositions[3] = (LayerYPositions[2] - LayerTileHeights[3]) - 30;
                return;
            case 16:
                LayerYPositions[0] = (TwoThirdsScreenHeight - LayerTileHeights[0]) + 90;
                LayerYPositions[1] = LayerYPositions[0] - LayerTileHeights[1];
                LayerYPositions[2] = (LayerYPositions[1] - LayerTileHeights[2]) - 50;
                return;
            case 17:
                LayerYPositions[0] = TwoThirdsScreenHeight - 60;
                LayerYPositions[1] = LayerYPositions[0] - 40;
                LayerYPositions[2] = LayerYPositions[1] - 40;
                return;
            // Ids with no case leave all positions as they were.
            default:
                return;
        }
    }

    /// <summary>
    /// Raises the top by |viewY| &gt;&gt; shift and, for a nonzero shift, grows the height by the
    /// same amount, so the bottom edge stays at y + height. Because of the absolute value, camera
    /// movement in either direction extends the fill upward.
    /// </summary>
    public static void DrawShadowSection(GuiPainter painter, int color, int x, int y, int width, int height, int shift) {
        painter.SetColor(color);
        int viewY = CursorController.ViewY;
        painter.FillRect(x, y - (MathHelper.Abs(viewY) >> shift), width, height + (shift != 0 ? MathHelper.Abs(viewY) >> shift : 0), false);
    }

    /// <summary>
    /// Uses the signed camera Y. For example, viewY 64 with shift 3 raises the top by 8 and adds 8
    /// to the height, so the bottom edge stays put. A shift of 0 leaves the rectangle unchanged.
    /// </summary>
    public static void DrawPlainSection(GuiPainter painter, int color, int x, int y, int width, int height, int shift) {
        painter.SetColor(color);
        int viewY = CursorController.ViewY;
        painter.FillRect(x, y - (shift != 0 ? viewY >> shift : 0), width, height + (shift != 0 ? viewY >> shift : 0), false);
    }

    public static void DrawPlaceholder(GuiPainter painter) {
    }

    /// <summary>
    /// True only when uiScale is above 1.
    /// </summary>
    public static bool IsHighDensity() {
        if (GuiPainter.uiScale > 1f) {
            return true;
        }
        return false;
    }
}
