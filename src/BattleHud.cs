using System;
using System.Collections.Generic;
using UnityEngine;

public static class BattleHud
{
  /// <summary>
  /// Set on the frame a press starts, to whether that press hit the skip button (8);
  /// HandleFrameInput acts on skip at release only while this is still true, so a press that began
  /// elsewhere and slid onto skip does nothing.
  /// </summary>
  private static bool skipPressed;
  private static Texture2D buttonAtlas;
  private static Texture2D secondaryAtlas;
  /// <summary>
  /// Built lazily on the first DrawLabel call, which runs during GUI drawing where GUI.skin can be
  /// read, and then reconfigured on every call.
  /// </summary>
  private static GUIStyle labelStyle;
  private static GUIStyle secondaryStyle;
  /// <summary>
  /// Written by UpdateScale: scale converts virtual 1024x576 units to GUI units before uiScale, and
  /// offsetX/offsetY place the centred virtual area inside the safe area in those same units.
  /// </summary>
  private static float scale;
  private static float offsetX;
  private static float offsetY;
  /// <summary>
  /// Power slot, 0 or 1, that the +/− buttons and rail presses adjust; slot 1 is the upper force
  /// bound. It is forced back to 0 whenever HasSecondaryWeapon is false.
  /// </summary>
  private static int selectedPowerSlot;
  /// <summary>
  /// Unscaled time at which a held angle or power button in HandleFrameInput repeats: the first
  /// repeat comes 0.32 s after the press, then one every 0.1 s.
  /// </summary>
  private static float nextRepeatTime;
  /// <summary>
  /// Repeat time for angle steps from HandleHoldInput; it is compared only while the same direction
  /// as heldAngleDirection is held.
  /// </summary>
  private static float nextHoldRepeatTime;
  /// <summary>
  /// Player whose move was started by hold input, kept so EndMove can be called when no direction
  /// is held any more.
  /// </summary>
  private static Player movingPlayer;
  /// <summary>
  /// Set when a press starts in HandleFrameInput and cleared on release; holdActive is set once
  /// that press stays down and is not still.
  /// </summary>
  private static bool pressStarted;
  private static bool holdActive;
  /// <summary>
  /// True while HandleDragInput is steering the aim by a drag that began on the player's icon.
  /// </summary>
  private static bool draggingAim;
  /// <summary>
  /// Whether the item slot row is shown; toggled by the items button and closed whenever the active
  /// slot changes.
  /// </summary>
  private static bool itemsOpen;
  /// <summary>
  /// zoomOpen means the zoom panel is shown; zoomActive means the current press belongs to the zoom
  /// controls; zoomDragging means that press began inside the panel, so pointer x sets the zoom.
  /// </summary>
  private static bool zoomOpen;
  private static bool zoomActive;
  private static bool zoomDragging;
  /// <summary>
  /// Highest ShotPower and SecondShotPower seen while the player was in State 3, kept so
  /// DrawPowerPanel can go on showing the fill while the shot is pending or active; peakTurn
  /// records which active slot they belong to.
  /// </summary>
  private static float peakPower1;
  private static float peakPower2;
  public const int ItemSlotCount = 5;
  private const string ThemePrefsKey = "battleHudTheme";
  /// <summary>
  /// Index of the button held in HandleFrameInput (3 to 7 or 10 to 13), or -1 when none.
  /// </summary>
  private static int activeButton = -1;
  /// <summary>
  /// Active slot seen on the previous frame, used to notice a turn change.
  /// </summary>
  private static int lastTurn = -1;
  private static int heldAngleDirection = -1;
  /// <summary>
  /// Tracks a drag of a power handle. dragFingerId holds the touch finger driving it, or -1 when
  /// the main pointer drives it through HandleFrameInput.
  /// </summary>
  private static readonly DragValueTracker dragTracker = new();
  private static int dragFingerId = -1;
  private static int peakTurn = -1;
  /// <summary>
  /// Per touch finger id, the unscaled time when a held +/− power touch in HandleTouches may step
  /// again; an entry is removed when its finger lifts.
  /// </summary>
  private static readonly Dictionary<int, float> repeatTimes = new();
  /// <summary>
  /// Display names shown in the theme menu, parallel to ThemeFolders and indexed by themeIndex.
  /// </summary>
  private static readonly string[] ThemeNames = new string[2]
  {
    "M\u1EB7c \u0111\u1ECBnh",
    "2D M\u1EDBi"
  };
  /// <summary>
  /// Sprite folder for each theme under res/gui/battle/, used by GetTexture to build texture keys.
  /// </summary>
  private static readonly string[] ThemeFolders = new string[2]
  {
    "hud",
    "hud-pixel"
  };
  /// <summary>
  /// Loaded once from storage and clamped to a valid index, so a missing or out-of-range stored
  /// value still picks an existing theme.
  /// </summary>
  private static int themeIndex = Mathf.Clamp(Storage.LoadInt(ThemePrefsKey), 0, ThemeNames.Length - 1);
  /// <summary>
  /// Default virtual rects for controls 0 to 15. GetButtonRect uses only a few of them as they are;
  /// most are resized by size group or rebuilt from other anchors.
  /// </summary>
  private static readonly Rect[] DefaultButtonRects = new Rect[16]
  {
    new Rect(13f, 8f, 32f, 32f),
    new Rect(49f, 8f, 32f, 32f),
    new Rect(85f, 8f, 32f, 32f),
    new Rect(65f, 406f, 47f, 40f),
    new Rect(16f, 465f, 42f, 43f),
    new Rect(119f, 465f, 42f, 43f),
    new Rect(65f, 535f, 47f, 36f),
    new Rect(899f, 460f, 108f, 108f),
    new Rect(940f, 407f, 44f, 44f),
    new Rect(828f, 451f, 54f, 54f),
    new Rect(218f, 432f, 47f, 43f),
    new Rect(218f, 521f, 47f, 43f),
    new Rect(575f, 525f, 36f, 36f),
    new Rect(616f, 525f, 36f, 36f),
    new Rect(637f, 440f, 40f, 40f),
    new Rect(683f, 440f, 40f, 40f)
  };
  /// <summary>
  /// Control indexes past the 16 default buttons; items slot s uses ItemSlot1 + s (19 to 23), and
  /// 24 to 33 are panel-like rects whose base comes from GetBaseRect.
  /// </summary>
  internal const int WeaponPreviewButton = 16;
  internal const int ItemsButton = 17;
  internal const int VolumeButton = 18;
  internal const int ItemSlot1 = 19;
  internal const int TopBarRect = 24;
  internal const int ClockRect = 25;
  internal const int WindRect = 26;
  internal const int PowerRailRect = 27;
  internal const int FireButtonRect = 28;
  internal const int SkipButtonRect = 29;
  internal const int AimRailRect = 30;
  internal const int ChatRect = 31;
  internal const int VolumeRect = 32;
  internal const int AngleRect = 33;
  /// <summary>
  /// Number of control indexes, matching the lengths of ButtonTitles and ButtonLayout.buttons.
  /// </summary>
  private const int ButtonCount = 34;
  private static readonly Rect[] AtlasRects = new Rect[32]
  {
    new Rect(52f, 29f, 165f, 154f),
    new Rect(303f, 29f, 167f, 154f),
    new Rect(557f, 29f, 167f, 154f),
    new Rect(816f, 30f, 161f, 153f),
    new Rect(1073f, 30f, 160f, 153f),
    new Rect(1327f, 30f, 161f, 153f),
    new Rect(1583f, 30f, 162f, 153f),
    new Rect(1816f, 7f, 204f, 194f),
    new Rect(48f, 226f, 172f, 161f),
    new Rect(300f, 225f, 173f, 161f),
    new Rect(554f, 225f, 174f, 161f),
    new Rect(815f, 225f, 163f, 161f),
    new Rect(1071f, 225f, 163f, 161f),
    new Rect(1326f, 225f, 163f, 161f),
    new Rect(1581f, 225f, 164f, 161f),
    new Rect(1811f, 205f, 209f, 201f),
    new Rect(52f, 426f, 156f, 154f),
    new Rect(305f, 425f, 157f, 154f),
    new Rect(557f, 421f, 168f, 160f),
    new Rect(807f, 436f, 175f, 127f),
    new Rect(1067f, 436f, 177f, 127f),
    new Rect(1349f, 424f, 122f, 153f),
    new Rect(1604f, 423f, 122f, 154f),
    new Rect(1826f, 415f, 176f, 170f),
    new Rect(50f, 591f, 160f, 158f),
    new Rect(302f, 589f, 165f, 161f),
    new Rect(556f, 574f, 169f, 176f),
    new Rect(802f, 603f, 184f, 131f),
    new Rect(1065f, 603f, 186f, 131f),
    new Rect(1349f, 592f, 124f, 152f),
    new Rect(1600f, 592f, 127f, 157f),
    new Rect(1825f, 590f, 178f, 168f)
  };
  /// <summary>
  /// Width of each of the 19 glyphs of the boss-auto banner in texture pixels; DrawBossAutoBanner
  /// scales each one by glyphScale to advance x, and uses the entry's index to pick its cell in the
  /// texture.
  /// </summary>
  private static readonly float[] BossAutoGlyphWidths = new float[19]
  {
    47f,
    37f,
    38f,
    39f,
    17f,
    37f,
    38f,
    27f,
    38f,
    17f,
    40f,
    37f,
    38f,
    38f,
    17f,
    38f,
    38f,
    34f,
    34f
  };
  /// <summary>
  /// One-unit offsets in four directions; each banner glyph is drawn dark at these offsets first to
  /// give it an outline.
  /// </summary>
  private static readonly Vector2[] OutlineOffsets = new Vector2[4]
  {
    Vector2.left,
    Vector2.right,
    Vector2.up,
    Vector2.down
  };
  /// <summary>
  /// One entry per size group; its length sets the length of sizePercents. GetSizeGroup maps the
  /// movement pad 3 to 6 to group 0, fire 7 to group 1, angle 10 and 11 to group 2, and power 12
  /// and 13 to group 3.
  /// </summary>
  private static readonly string[] SizeGroupNames = new string[4]
  {
    "Di chuyển",
    "Nút bắn",
    "Chỉnh góc",
    "Nút lực + / −"
  };
  /// <summary>
  /// Read once when the class is initialised; each entry is a size percent from 50 to 200.
  /// </summary>
  private static readonly int[] sizePercents = LoadSizePercents();
  /// <summary>
  /// Virtual rect of the layout-editor button, which is drawn and hit-tested only while the
  /// settings button (0) is hidden, so the editor can still be reached.
  /// </summary>
  private static readonly Rect LayoutButtonRect = new(8f, 66f, 100f, 32f);
  /// <summary>
  /// Title of each of the 34 control indexes, shown in the layout editor; GetButtonTitle overrides
  /// 12 and 13 in theme 1.
  /// </summary>
  private static readonly string[] ButtonTitles = new string[34]
  {
    "Cài đặt",
    "Chat",
    "Thu phóng",
    "Mũi tên lên",
    "Di chuyển trái",
    "Di chuyển phải",
    "Mũi tên xuống",
    "Bắn",
    "Bỏ lượt",
    "POW",
    "Chỉnh góc (1)",
    "Chỉnh góc (2)",
    "Lực 1 (+)",
    "Lực 1 (−)",
    "Lực 2 (+)",
    "Lực 2 (−)",
    "Kỹ năng",
    "Túi vật phẩm",
    "Âm lượng",
    "Vật phẩm 1",
    "Vật phẩm 2",
    "Vật phẩm 3",
    "Vật phẩm 4",
    "Vật phẩm 5",
    "Khung đội và đồng hồ",
    "Đồng hồ gió",
    "Khung xem chat",
    "Khung góc, lực và di chuyển",
    "Khung lực 1",
    "Khung lực 2",
    "Khung thu phóng",
    "Khung âm lượng",
    "Cửa sổ chat",
    "Số đo góc"
  };
  /// <summary>
  /// One cached layout per theme index, filled on first use by the Layout property.
  /// </summary>
  private static readonly BattleHud.ButtonLayout[] layouts = new BattleHud.ButtonLayout[2];
  private static readonly Color GoldColor = new(1f, 0.77f, 0.12f);
  private static readonly Color VioletColor = new(0.82f, 0.3f, 1f);
  private static readonly Color CyanColor = new(0.12f, 0.94f, 1f);
  /// <summary>
  /// Textures keyed by "folder/name"; a failed load is cached as null too, so a missing sprite is
  /// requested only once per key.
  /// </summary>
  private static readonly Dictionary<string, Texture2D> textureCache = new();
  private static readonly Vector2[] ShadowOffsets = new Vector2[4]
  {
    Vector2.left,
    Vector2.right,
    Vector2.up,
    Vector2.down
  };
  /// <summary>
  /// True from a press that began on LayoutButtonRect until that press ends.
  /// </summary>
  private static bool layoutButtonPressed;

  /// <summary>
  /// On Android, GetButtonRect is called with large set, which enlarges several buttons.
  /// </summary>
  private static bool IsAndroid
  {
    get => Application.platform == RuntimePlatform.Android;
  }

  public static bool IsSupported => true;

  /// <summary>
  /// Rail rects are written in the power panel's base coordinates and passed through
  /// MapRectToPlacement(27), so they follow the panel when it is moved or resized in the layout
  /// editor.
  /// </summary>
  public static Rect PowerRail => MapRectToPlacement(27, new Rect(345f, 543f, 224f, 8f));

  public static Rect WindRail => MapRectToPlacement(27, new Rect(345f, 557f, 224f, 5f));

  /// <summary>
  /// Slot 0 covers x 345 to 457 and slot 1 covers 457 to 569 in base coordinates, the two halves of
  /// the rail width, sitting just above the rail; both are mapped through panel 27.
  /// </summary>
  public static Rect GetPowerSlotRect(int slot)
  {
    return MapRectToPlacement(27, new Rect((float) (345 + slot * 112), 516f, 112f, 21f));
  }

  private static Rect PowerPanelRect => GetPlacedRect(27);

  /// <summary>
  /// Base rect of panel 27 in theme 1; the top rises as the power buttons grow, so they stay
  /// inside. At 100% the top is min(513, 568−36−8) = 513 with height 55; at 200% the top is
  /// 568−72−8 = 488 with height 80.
  /// </summary>
  private static Rect PixelPowerPanelRect
  {
    get => new(333f, Mathf.Min(513f, 568f - 36f * ForceButtonScale - 8f), PowerPanelRight - 325f, 568f - Mathf.Min(513f, 568f - 36f * ForceButtonScale - 8f));
  }

  /// <summary>
  /// Size group 3 as a fraction, for example 1.5 at 150%.
  /// </summary>
  private static float ForceButtonScale => sizePercents[3] / 100f;

  /// <summary>
  /// Right edge needed to hold both power buttons starting at x 591: 591 + 40s + 10 + 40s. At s = 1
  /// this gives 681, and it is never less than 677.
  /// </summary>
  private static float PowerPanelRight => Mathf.Max(677f, 591f + 80f * ForceButtonScale + 10f);

  /// <summary>
  /// Default position sits just above the top-right corner of the placed power panel; its own
  /// placement (17) is then applied on top.
  /// </summary>
  private static Rect ItemsToggleRect
  {
    get => ApplyPlacement(17, new Rect(PowerPanelRect.xMax - 40f, PowerPanelRect.y - 43f, 38f, 38f));
  }

  public static string ThemeName => ThemeNames[themeIndex];

  /// <summary>
  /// Theme index 1 (folder "hud-pixel") draws and hit-tests through this class; any other index
  /// hands most of the work to BattleOverlay.
  /// </summary>
  public static bool IsDefaultTheme => themeIndex == 1;

  /// <summary>
  /// Each entry's action is its index plus one, which ThemeOption subtracts again; the current
  /// theme gets a check mark and is the initial selection.
  /// </summary>
  public static void ShowThemeMenu()
  {
    ObjectList menu = new("Giao diện trận");
    BattleHud.ThemeOption handler = new();
    for (int index = 0; index < ThemeNames.Length; ++index)
      menu.Add(new MenuButton((index == themeIndex ? "✓ " : "") + ThemeNames[index], handler, index + 1, null));
    GameMain.Scene.Initialize(menu, themeIndex);
  }

  private static Rect ZoomButtonRect => GetPlacedButtonRect(2);

  private static Rect ZoomPanelRect => GetPlacedRect(30);

  /// <summary>
  /// Slot s starts at x = panel.x + 9 + 49s and sits 48 units above the panel top, 44 units square;
  /// for example slot 2 is at panel.x + 107. Placement 19 + s is then applied.
  /// </summary>
  public static Rect GetItemSlotRect(int slot)
  {
    return ApplyPlacement(19 + slot, new Rect(PowerPanelRect.x + 9f + (float) (slot * 49), PowerPanelRect.y - 48f, 44f, 44f));
  }

  /// <summary>
  /// Returns the unplaced virtual rect for buttons 0 to 15. Indexes 1 and 2 are fixed rects; index
  /// 0 uses its default or, when large, a 38.4-unit square; from index 3 on, the rect is resized by
  /// the button's size group, and large adds a little on Android.
  /// </summary>
  public static Rect GetButtonRect(int index, bool large)
  {
    if (index == 1)
      return new Rect(976f, 86f, 42f, 42f);
    if (index == 2)
      return new Rect(49f, 8f, 32f, 32f);
    Rect rect = DefaultButtonRects[index];
    if (large && index < 3)
      return new Rect((float) (13 + index * 42), 8f, 38.4f, 38.4f);
    if (index < 3)
      return rect;
    int group = GetSizeGroup(index);
    float sizeScale = group < 0 ? 1f : (float) sizePercents[group] / 100f;
    switch (index)
    {
      case 3:
      case 4:
      case 5:
      case 6:
        // The four pad buttons are arranged around a centre that moves inward as they grow. At
        // 100% width is 50, height 44 and step 48, so the centre is (88.5, 486.5) and the left
        // button's centre is x 40.5; at 150% step is 70, so the centre moves to (119.5, 461) to
        // keep the pad on screen.
        float padScale = sizeScale * (large ? 1.08f : 1f);
        float width = 50f * padScale;
        float height = 44f * padScale;
        float step = height + 4f;
        float centerY = Mathf.Min(486.5f, 564f - step - height * 0.5f);
        float centerX = Mathf.Max(88.5f, 12f + step + width * 0.5f);
        float dx = index switch
        {
          4 => -step,
          5 => step,
          _ => 0.0f
        };
        float dy = index switch
        {
          3 => -step,
          6 => step,
          _ => 0.0f
        };
        float x = centerX + dx;
        float y = centerY + dy;
        return ScaleAndClamp(new Rect(x - width * 0.5f, y - height * 0.5f, width, height), 1f);
      // Skip (8) and pow (9) are placed in an arc around the fire button, which is computed with
      // the same large flag.
      case 8:
      case 9:
        return PlaceNearAngle(index, rect, GetButtonRect(7, large));
      case 10:
      case 11:
        // The angle buttons' centre x follows the movement pad's size: at 100% and not large, 84 +
        // 104 = 188, so the 241.5 floor applies; at 200% it is 292.
        rect.center = new Vector2(Mathf.Max(241.5f, 84f + (float) ((large ? 113 : 104) * sizePercents[0]) / 100f), rect.center.y);
        if (index == 10)
          rect.y -= Mathf.Max(0.0f, sizeScale - 1f) * 5f;
        return ScaleAndClamp(rect, sizeScale);
      case 12:
      case 13:
        float buttonWidth = 40f * sizeScale;
        float buttonHeight = 36f * sizeScale;
        // These are base coordinates of panel 27, not screen coordinates, and are not clamped
        // here. At 100%, width is 40, height 36 and y = min(525, 528) = 525; button 13 sits at x
        // 591 + 50 = 641.
        return new Rect(591f + (index == 13 ? buttonWidth + 10f : 0.0f), Mathf.Min(543f - buttonHeight * 0.5f, 564f - buttonHeight), buttonWidth, buttonHeight);
      default:
        // Covers fire (7) and any other index; fire gets an extra 6% when large.
        return ScaleAndClamp(rect, sizeScale * (large && index == 7 ? 1.06f : 1f));
    }
  }

  /// <summary>
  /// Puts rect's centre at a fixed angle from anchor's centre: 100° for skip, 140° for pow and 178°
  /// for any other index (the skill preview uses 14). The sine is negated because GUI y grows
  /// downward. For a 108-wide anchor and a 44-unit rect, distance = max((54+22+8)·1.42, 54/0.68) ≈
  /// 119.3.
  /// </summary>
  internal static Rect PlaceNearAngle(int index, Rect rect, Rect anchor)
  {
    float angle = (index == 9 ? 140f : (index == 8 ? 100f : 178f)) * ((float) Math.PI / 180f);
    float distance = Mathf.Max((anchor.width * 0.5f + Mathf.Max(rect.width, rect.height) * 0.5f + 8f) * 1.42f, (Mathf.Max(rect.width, rect.height) + 10f) / 0.68f);
    rect.center = anchor.center + new Vector2(Mathf.Cos(angle), -Mathf.Sin(angle)) * distance;
    return ScaleAndClamp(rect, 1f);
  }

  /// <summary>
  /// Returns the size group used to index sizePercents, or -1 for buttons that keep a scale of 1.
  /// </summary>
  private static int GetSizeGroup(int index)
  {
    if (index >= 3 && index <= 6)
      return 0;
    if (index == 7)
      return 1;
    if (index == 10 || index == 11)
      return 2;
    return index == 12 || index == 13 ? 3 : -1;
  }

  /// <summary>
  /// Scales about the centre and then keeps the rect between 8 and 1016 horizontally and between 8
  /// and 568 vertically, an 8-unit margin inside the virtual screen.
  /// </summary>
  private static Rect ScaleAndClamp(Rect rect, float factor)
  {
    Vector2 center = rect.center;
    rect.size *= factor;
    rect.center = center;
    rect.x = Mathf.Clamp(rect.x, 8f, 1016f - rect.width);
    rect.y = Mathf.Clamp(rect.y, 8f, 568f - rect.height);
    return rect;
  }

  internal static Rect ScaleForButton(int index, Rect rect)
  {
    // Every index from 12 up is treated as group 3, which is wider than GetSizeGroup's mapping.
    int group = index >= 12 ? 3 : GetSizeGroup(index);
    return group < 0 ? rect : ScaleAndClamp(rect, (float) sizePercents[group] / 100f);
  }

  private static Rect GetPlacedButtonRect(int index)
  {
    Rect rect = GetButtonRect(index, IsAndroid);
    // Power buttons 12 and 13 are defined relative to panel 27, so they follow the panel's
    // placement first and then their own.
    return ApplyPlacement(index, index == 12 || index == 13 ? MapRectToPlacement(27, rect) : rect);
  }

  private static void UpdateScale()
  {
    // Screen.safeArea uses a bottom-left origin, so the vertical offset is built from
    // Screen.height − yMax. For a 2048x1152 screen with a full safe area and uiScale 1, scale =
    // min(2, 2) = 2 and both offsets come out to 0.
    Rect safeArea = Screen.safeArea;
    float uiScale = GuiPainter.uiScale;
    scale = Mathf.Min(safeArea.width / 1024f, safeArea.height / 576f) / uiScale;
    offsetX = (safeArea.x + safeArea.width / 2f) / uiScale - 512f * scale;
    offsetY = (Screen.height - safeArea.yMax + safeArea.height / 2f) / uiScale - 288f * scale;
  }

  private static Rect ToScreen(Rect rect)
  {
    float uiScale = GuiPainter.uiScale;
    return new Rect((offsetX + rect.x * scale) * uiScale, (offsetY + rect.y * scale) * uiScale, rect.width * scale * uiScale, rect.height * scale * uiScale);
  }

  /// <summary>
  /// Takes MapZoom.RenderSize as the pointer position in the same pre-uiScale units as offsetX and
  /// undoes the offset and scale to get virtual coordinates.
  /// </summary>
  private static Vector2 PointerPosition
  {
    get => new((MapZoom.RenderSize.x - offsetX) / scale, (MapZoom.RenderSize.y - offsetY) / scale);
  }

  /// <summary>
  /// Touch positions are in pixels from the bottom-left, so y is flipped with Screen.height, then
  /// the screen position of the virtual origin is subtracted and the result divided by
  /// scale·uiScale.
  /// </summary>
  private static Vector2 TouchToHud(Touch touch)
  {
    Rect screen = ToScreen(new Rect(0.0f, 0.0f, 1024f, 576f));
    return new Vector2((touch.position.x - screen.x) / (scale * GuiPainter.uiScale), (Screen.height - touch.position.y - screen.y) / (scale * GuiPainter.uiScale));
  }

  private static bool IsPointerIn(Rect rect) => rect.Contains(PointerPosition);

  /// <summary>
  /// Clears the shared pointer flags so handlers that run later in the same frame do not act on a
  /// press that has already been claimed.
  /// </summary>
  private static void ConsumeInput()
  {
    GameMain.IsPointerStill = false;
    GameMain.IsTouched = false;
    GameMain.IsPointerReleased = false;
  }

  /// <summary>
  /// True while a dialog, an open scene or the active menu covers the battle; most handlers release
  /// held buttons or ignore input while it is true.
  /// </summary>
  private static bool IsModalOpen
  {
    get
    {
      return GameMain.ActiveDialog != null || (GameMain.Scene != null && GameMain.Scene.IsOpen) || GameMain.Menu != null && GameMain.Menu.isActive;
    }
  }

  private static void DrawAtlasPart(Texture2D texture, Rect source, Rect target)
  {
    if ((UnityEngine.Object) texture == (UnityEngine.Object) null)
      return;
    GUI.DrawTextureWithTexCoords(ToScreen(target), (Texture) texture, new Rect(source.x / (float) texture.width, 1f - source.yMax / (float) texture.height, source.width / (float) texture.width, source.height / (float) texture.height));
  }

  private static void DrawAtlasButton(int index, Rect rect, bool enabled = true)
  {
    bool hovered = enabled && IsHovered(rect);
    int column = index < 8 ? index : index - 8;
    int row = index < 8 ? 0 : 2;
    if (hovered)
      ++row;
    Color color = GUI.color;
    if (!enabled)
      GUI.color = new Color(1f, 1f, 1f, 0.35f);
    Rect source = AtlasRects[row * 8 + column];
    DrawAtlasPart(buttonAtlas, source, PortraitRenderer.FitRect(rect, source.width, source.height));
    GUI.color = color;
  }

  /// <summary>
  /// Draws the text three times in a near-black colour, shifted one pixel left, down-right and up,
  /// as an outline, then once in the requested colour. The font size scales with the HUD but never
  /// drops below 10; for example 16·0.5 = 8 becomes 10.
  /// </summary>
  private static void DrawLabel(
    string text,
    Rect rect,
    int fontSize = 16,
    Color? color = null,
    TextAnchor anchor = TextAnchor.MiddleCenter)
  {
    if (labelStyle == null)
      labelStyle = new GUIStyle(GUI.skin.label);
    labelStyle.font = FontManager.GetUiFont(false);
    labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt((float) fontSize * scale * GuiPainter.uiScale));
    labelStyle.alignment = anchor;
    labelStyle.wordWrap = false;
    labelStyle.clipping = TextClipping.Clip;
    labelStyle.padding = new RectOffset();
    Rect screenRect = ToScreen(rect);
    labelStyle.normal.textColor = new Color(0.01f, 0.025f, 0.04f, 1f);
    GUI.Label(new Rect(screenRect.x - 1f, screenRect.y, screenRect.width, screenRect.height), text, labelStyle);
    GUI.Label(new Rect(screenRect.x + 1f, screenRect.y + 1f, screenRect.width, screenRect.height), text, labelStyle);
    GUI.Label(new Rect(screenRect.x, screenRect.y - 1f, screenRect.width, screenRect.height), text, labelStyle);
    labelStyle.normal.textColor = color ?? Color.white;
    GUI.Label(screenRect, text, labelStyle);
  }

  /// <summary>
  /// The four checks are layered: this one needs no result text, a local active player with the
  /// turn and State not 5. CanUseControls adds no pending or active shot and a cursor mode other
  /// than 0; CanAct adds no blocked action and no intro; CanUseAdvancedControls adds no modal, no
  /// weapon list and Player.els false.
  /// </summary>
  public static bool IsBattleControlActive(Player player)
  {
    return string.IsNullOrEmpty(BattleScene.ResultText) && player != null && BattleScene.MatchModel != null && BattleScene.MatchModel.IsActivePlayerLocal() && player.HasTurn && player.State != 5;
  }

  public static bool CanUseControls(Player player)
  {
    return string.IsNullOrEmpty(BattleScene.ResultText) && player != null && BattleScene.MatchModel != null && BattleScene.MatchModel.IsActivePlayerLocal() && player.HasTurn && player.State != 5 && !Player.IsShotPending && !ShootingController.IsActive && CursorController.CurrentMode != 0;
  }

  private static bool CanAct(Player player)
  {
    return CanUseControls(player) && !Player.IsActionBlocked && GameMain.GameScreenView != null && !GameMain.GameScreenView.IsIntroPlaying;
  }

  internal static bool CanUseAdvancedControls(Player player)
  {
    return CanAct(player) && !IsModalOpen && !GameMain.GameScreenView.IsWeaponListOpen && !Player.els;
  }

  /// <summary>
  /// Draws only in boss mode before a result is shown, and only the banner and status line while
  /// auto is enabled.
  /// </summary>
  internal static void DrawAutoStatus()
  {
    if (!BossAutoController.IsBossMode || !string.IsNullOrEmpty(BattleScene.ResultText))
      return;
    UpdateScale();
    Color color = GUI.color;
    if (BossAutoController.IsAutoEnabled)
    {
      DrawBossAutoBanner();
      DrawLabel(BossAutoController.Status, new Rect(160f, 327f, 704f, 28f), 14, new Color?(Color.yellow));
    }
    GUI.color = color;
  }

  private static Texture2D bossAutoTexture;

  /// <summary>
  /// Loads the banner texture on first use and draws nothing while it is missing. Glyphs are
  /// centred as a group across the 280-unit band; totalWidth starts at −spacing so n glyphs add
  /// only n−1 gaps.
  /// </summary>
  private static void DrawBossAutoBanner()
  {
    if ((UnityEngine.Object) bossAutoTexture == (UnityEngine.Object) null)
      bossAutoTexture = AssetLoader.Load<Texture2D>("res/gui/artillery/boss-auto-status");
    if ((UnityEngine.Object) bossAutoTexture == (UnityEngine.Object) null)
      return;
    float pixelScale = scale * GuiPainter.uiScale;
    float glyphScale = 0.359375f * pixelScale;
    float spacing = 0.3f * pixelScale;
    float totalWidth = -spacing;
    foreach (float glyphWidth in BossAutoGlyphWidths)
      totalWidth += glyphWidth * glyphScale + spacing;
    Rect band = ToScreen(new Rect(0.0f, 280f, 1024f, 40f));
    float x = band.center.x - totalWidth * 0.5f;
    float unscaledTime = Time.unscaledTime;
    Color color = GUI.color;
    for (int index = 0; index < BossAutoGlyphWidths.Length; ++index)
    {
      // Each glyph runs through a 2.5 s cycle offset by 0.065 s per index, so a wave travels along
      // the word. Between 6% and 28% of the cycle the glyph rises to 9 units at 16% and falls
      // back; for example a phase of 0.11 gives t = 0.5 and a lift of 4.5.
      float phase = Mathf.Repeat(unscaledTime - (float) index * 0.065f, 2.5f) / 2.5f;
      float lift = 0.0f;
      if (phase >= 0.06f && phase < 0.28f)
      {
        float t = phase < 0.16f ? Mathf.InverseLerp(0.06f, 0.16f, phase) : 1f - Mathf.InverseLerp(0.16f, 0.28f, phase);
        lift = Mathf.SmoothStep(0.0f, 9f, t);
      }
      Rect position = new Rect(x - 12f * glyphScale, band.y + 27f * pixelScale - 75f * glyphScale - lift * pixelScale, 80f * glyphScale, 100f * glyphScale);
      // Each glyph occupies an 80-pixel-wide cell in a 2048-wide texture, so cell i starts at u =
      // i·80/2048 and is 0.0390625 wide.
      Rect texCoords = new Rect((float) index * 80f / 2048f, 0.21875f, 0.0390625f, 0.78125f);
      GUI.color = new Color(0.09f, 0.025f, 0.035f);
      foreach (Vector2 offset in OutlineOffsets)
      {
        Rect shadow = position;
        shadow.position += offset * pixelScale;
        GUI.DrawTextureWithTexCoords(shadow, (Texture) bossAutoTexture, texCoords);
      }
      // The glyph colour moves toward the paler yellow as it lifts, reaching it at the full 9-unit
      // lift.
      GUI.color = Color.Lerp(new Color(1f, 0.9411765f, 0.0f), new Color(1f, 1f, 0.33333334f), lift / 9f);
      GUI.DrawTextureWithTexCoords(position, (Texture) bossAutoTexture, texCoords);
      x += BossAutoGlyphWidths[index] * glyphScale + spacing;
    }
    GUI.color = color;
  }

  /// <summary>
  /// Power, skip, items and the power knobs are usable only while emx and emy are both exactly zero
  /// and IsFireHeld is false.
  /// </summary>
  private static bool CanAdjustPower(Player player) => CanAct(player) && !player.IsFireHeld && player.ShotPower == 0f && player.SecondShotPower == 0f;

  /// <summary>
  /// Item and pow use also need the player's ItemUsed to be false.
  /// </summary>
  private static bool CanUseItem(Player player) => CanAdjustPower(player) && !player.ItemUsed;

  /// <summary>
  /// Aim-locked players never count. Otherwise a gun found for GunSlot counts at Level 6 or 8, and
  /// when no gun is found Bullet.UsesSecondForce(player.eoe) decides.
  /// </summary>
  public static bool HasSecondaryWeapon(Player player)
  {
    if (player == null || player.IsAimLocked)
      return false;
    Gun gun = Gun.FindById(player.GunSlot);
    return gun == null ? Bullet.UsesSecondForce(player.eoe) : gun.Level == 6 || gun.Level == 8;
  }

  /// <summary>
  /// Moves Angle by one degree per call; the sign flips when Direction is 2, so an upward step
  /// works the same way while facing either side. Ignored in State 1.
  /// </summary>
  public static void ChangeWeaponByStep(Player player, bool up)
  {
    if (player == null || player.State == 1)
      return;
    player.Angle += (up ? 1 : -1) * (player.Direction == 2 ? -1 : 1);
    player.NormalizeAngle();
    player.ChooseAimFrame();
  }

  /// <summary>
  /// Accepts only whole numbers from 1 to 30; other text returns false and changes nothing. second
  /// selects slot 1, the upper bound.
  /// </summary>
  public static bool TrySetPowerFromText(bool second, string text)
  {
    int result;
    if (!int.TryParse(text, out result) || result < 1 || result > 30)
      return false;
    SetPower(second ? 1 : 0, (float) result);
    AimGuide.SaveShotSettings();
    return true;
  }

  /// <summary>
  /// Rounds and clamps to 1..30 and enables the force limit; slot 1 writes ForceUpperBound and any
  /// other slot ForceLowerBound. For example 30.6 rounds to 31 and is clamped to 30.
  /// </summary>
  private static void SetPower(int slot, float value)
  {
    int power = Mathf.Clamp(Mathf.RoundToInt(value), 1, 30);
    if (slot == 1)
      AimGuide.ForceUpperBound = power;
    else
      AimGuide.ForceLowerBound = power;
    AimGuide.ForceLimitEnabled = true;
  }

  /// <summary>
  /// Because SetPower clamps, a step past either end leaves the value at 1 or 30; the new value is
  /// saved straight away.
  /// </summary>
  public static void AdjustPowerBy(bool second, int delta)
  {
    SetPower(second ? 1 : 0, (float) (AimGuide.GetForceCap(second) + delta));
    AimGuide.SaveShotSettings();
  }

  /// <summary>
  /// Clears every held or open HUD state. Shot settings are saved before the drag tracker is ended,
  /// so a value set mid-drag is kept.
  /// </summary>
  public static void ResetHudState()
  {
    ReleaseHeldMove();
    BattleOverlay.ResetAll();
    activeButton = -1;
    zoomDragging = zoomActive = zoomOpen = itemsOpen = draggingAim = holdActive = pressStarted = false;
    if (dragTracker.IsActive)
      AimGuide.SaveShotSettings();
    dragTracker.End();
    dragFingerId = -1;
    repeatTimes.Clear();
  }

  /// <summary>
  /// HandleHoldInput runs only while this is true: in theme 1 that means a held press has begun
  /// moving (holdActive), and in the other theme BattleOverlay's long press.
  /// </summary>
  public static bool IsHudEnabled => !IsDefaultTheme ? BattleOverlay.IsLongPressActive : holdActive;

  public static void ResetTouchState()
  {
    ReleaseHeldMove();
    BattleOverlay.ClearPressState();
    holdActive = pressStarted = false;
  }

  public static bool IsMenuOpen() => BattleChatPanel.ShouldShow();

  public static void CloseMenus() => BattleOverlay.ResetState();

  /// <summary>
  /// point is in screen pixels, because it is compared with ToScreen rects. In theme 1 a tap
  /// outside both the zoom panel and the zoom button closes the panel, unless a zoom drag is under
  /// way.
  /// </summary>
  internal static void HandleClickAt(Vector2 point)
  {
    if (!IsDefaultTheme)
    {
      BattleOverlay.CancelAimOnOutsideTap(point);
    }
    else
    {
      if (!zoomOpen || zoomDragging)
        return;
      UpdateScale();
      if (ToScreen(ZoomPanelRect).Contains(point) || ToScreen(ZoomButtonRect).Contains(point))
        return;
      zoomOpen = zoomActive = false;
    }
  }

  /// <summary>
  /// Returns true when the zoom controls claim the pointer this frame. A tap outside an open panel
  /// closes it; a tap on the zoom button toggles the panel (unless panel 30 is hidden) and claims
  /// the press; a tap inside the open panel starts a drag.
  /// </summary>
  public static bool HandleTouchInput()
  {
    UpdateScale();
    if (!IsDefaultTheme)
      return BattleOverlay.ProcessAimInput();
    if (!MapZoom.CanZoom || IsModalOpen)
      return false;
    UpdateScale();
    if (GameMain.IsTouched && zoomOpen && !zoomDragging && !IsPointerIn(ZoomPanelRect) && !IsButtonHit(2, ZoomButtonRect, PointerPosition))
      zoomOpen = zoomActive = false;
    if (GameMain.IsTouched && IsButtonHit(2, ZoomButtonRect, PointerPosition))
    {
      if (!IsButtonHidden(30))
        zoomOpen = !zoomOpen;
      zoomActive = true;
    }
    else if (GameMain.IsTouched && zoomOpen && !IsButtonHidden(30) && IsPointerIn(ZoomPanelRect))
      zoomActive = zoomDragging = true;
    if (!zoomActive)
      return false;
    // The slider spans the panel inset by 14 scaled units on each side. For a panel at x 12 with
    // width 220 at scale 1, the rail runs from 26 to 218, so pointer x 122 gives zoom 0.5.
    if (zoomDragging)
      MapZoom.SetZoom(Mathf.InverseLerp(ZoomPanelRect.x + 14f * GetPlacementScale(30), ZoomPanelRect.xMax - 14f * GetPlacementScale(30), PointerPosition.x));
    if (!GameMain.IsPointerDown || GameMain.IsPointerReleased)
      zoomActive = zoomDragging = false;
    ConsumeInput();
    return true;
  }

  /// <summary>
  /// Theme 1 only: a press on the player's icon, in world coordinates made of touch position plus
  /// view offset, starts an aim drag, provided no button press, power drag or modal is active.
  /// </summary>
  public static bool HandleDragInput()
  {
    if (!IsDefaultTheme)
      return BattleOverlay.ProcessDragInput();
    Player player = PlayerManager.GetCurrentPlayer();
    if (draggingAim)
    {
      // An aim drag ends on release, on loss of control, or when GameMain.IsPointerDown clears. esg is
      // cleared with it.
      if (player == null || !CanAct(player) || !GameMain.IsPointerDown || GameMain.IsPointerReleased)
      {
        draggingAim = false;
        if (player != null)
          player.IsDraggingAim = false;
        ConsumeInput();
        return true;
      }
      // While the drag lasts, the aim angle follows the pointer on every frame.
      AimAtTarget(player);
      ConsumeInput();
      return true;
    }
    if (player == null || !CanAct(player) || activeButton >= 0 || dragTracker.IsActive || IsModalOpen || !GameMain.IsTouched || !player.IsPointOverIcon(GameMain.TouchX + CursorController.ViewX, GameMain.TouchY + CursorController.ViewY))
      return false;
    draggingAim = true;
    player.IsDraggingAim = true;
    // Clears hold state so the press that starts an aim drag is not also read as a held move.
    ResetTouchState();
    ConsumeInput();
    return true;
  }

  /// <summary>
  /// Returns the power slot a press should drag, or -1. Each handle has a 34x24 box around it
  /// scaled with panel 27; when both boxes contain the point the selected slot wins, and a press
  /// anywhere on the band around the rail picks the selected slot.
  /// </summary>
  private static int HitTestPowerHandle(Vector2 point, Player player)
  {
    if (!CanAdjustPower(player) || IsButtonHidden(27))
      return -1;
    float placementScale = GetPlacementScale(27);
    float firstX = PowerToX(AimGuide.GetForceCap(false));
    float secondX = PowerToX(AimGuide.GetForceCap(true));
    bool firstHit = new Rect(firstX - 17f * placementScale, PowerRail.center.y - 11f * placementScale, 34f * placementScale, 24f * placementScale).Contains(point);
    bool secondHit = HasSecondaryWeapon(player) && new Rect(secondX - 17f * placementScale, PowerRail.center.y - 11f * placementScale, 34f * placementScale, 24f * placementScale).Contains(point);
    if (firstHit && secondHit)
      return selectedPowerSlot;
    if (secondHit)
      return 1;
    if (firstHit)
      return 0;
    Rect rail = PowerRail;
    return !new Rect(rail.x, rail.y - 7f * placementScale, rail.width, 27f * placementScale).Contains(point) ? -1 : selectedPowerSlot;
  }

  /// <summary>
  /// Maps power 1..30 linearly onto the rail; 1 is the left end, 30 the right end, and 15.5 the
  /// middle.
  /// </summary>
  private static float PowerToX(float power)
  {
    return PowerRail.x + (Mathf.Clamp(power, 1f, 30f) - 1f) / 29f * PowerRail.width;
  }

  /// <summary>
  /// Selects the slot, starts the tracker at the current cap and passes whether the press landed
  /// more than 18 scaled units from the handle, then applies the first value at once. Hold state is
  /// reset only for a main-pointer drag while no hold is active.
  /// </summary>
  private static void BeginPowerDrag(int slot, Vector2 point)
  {
    selectedPowerSlot = slot;
    float power = AimGuide.GetForceCap(slot == 1);
    dragTracker.Begin(slot, point, power, Mathf.Abs(point.x - PowerToX(power)) > 18f * GetPlacementScale(27));
    SetPower(slot, dragTracker.Update(point, PowerRail));
    if (dragFingerId >= 0 || holdActive)
      return;
    ResetTouchState();
  }

  /// <summary>
  /// Handles extra fingers in theme 1. Fingers claimed by BattleScene are skipped, and the first
  /// touch is skipped unless holdActive is set, since HandleFrameInput reads that one. Phases from
  /// Ended on cover both Ended and Canceled.
  /// </summary>
  public static void HandleTouches()
  {
    if (LauncherButton.IsInteractingThisFrame)
      return;
    if (!IsDefaultTheme)
    {
      if (!BattleOverlay.IsLongPressActive)
        return;
      BattleOverlay.ProcessMultiTouch();
    }
    else
    {
      Player player = PlayerManager.GetCurrentPlayer();
      if (player == null || IsModalOpen || !CanAct(player))
        return;
      UpdateScale();
      for (int index = 0; index < Input.touchCount; ++index)
      {
        Touch touch = Input.GetTouch(index);
        if (!BattleScene.IsActiveFinger(touch.fingerId) && (holdActive || index != 0))
        {
          Vector2 point = TouchToHud(touch);
          // The finger that owns the power drag moves the handle; its lift ends the drag and saves
          // the settings.
          if (dragFingerId == touch.fingerId && dragTracker.IsActive)
          {
            SetPower(dragTracker.PointerId, dragTracker.Update(point, PowerRail));
            if (touch.phase >= TouchPhase.Ended)
            {
              dragTracker.End();
              dragFingerId = -1;
              AimGuide.SaveShotSettings();
            }
          }
          else
          {
            // A new finger that lands on a power handle or the rail starts a finger-owned drag and
            // is not also tested against the buttons.
            if (touch.phase == TouchPhase.Began && !dragTracker.IsActive)
            {
              int slot = HitTestPowerHandle(point, player);
              if (slot >= 0)
              {
                BeginPowerDrag(slot, point);
                dragFingerId = touch.fingerId;
                continue;
              }
            }
            if (touch.phase >= TouchPhase.Ended)
            {
              repeatTimes.Remove(touch.fingerId);
            }
            else
            {
              // A finger held on the − (12) or + (13) button steps the selected cap by one at once
              // and then every 0.16 s for as long as it stays on the button.
              for (int button = 12; button <= 13; ++button)
              {
                if (CanAdjustPower(player) && IsButtonHit(button, GetPlacedButtonRect(button), point))
                {
                  if (!repeatTimes.TryGetValue(touch.fingerId, out float nextTime) || Time.unscaledTime >= nextTime)
                  {
                    AdjustPowerBy(selectedPowerSlot == 1, button == 12 ? -1 : 1);
                    repeatTimes[touch.fingerId] = Time.unscaledTime + 0.16f;
                  }
                }
              }
            }
          }
        }
      }
      // A finger-owned drag lasts only while at least two touches exist; once fewer remain, it is
      // ended and saved.
      if (dragFingerId < 0 || Input.touchCount >= 2)
        return;
      dragTracker.End();
      dragFingerId = -1;
      AimGuide.SaveShotSettings();
    }
  }

  /// <summary>
  /// Ends any move started by hold input and resets the angle repeat so the next hold begins with a
  /// fresh step.
  /// </summary>
  private static void ReleaseHeldMove()
  {
    if (movingPlayer != null)
      EndMove(movingPlayer);
    movingPlayer = null;
    heldAngleDirection = -1;
  }

  /// <summary>
  /// Returns -1 when both or neither flag is set, otherwise the value of the one that is set; for
  /// example (true, false, 4, 5) gives 4.
  /// </summary>
  internal static int PickDirection(bool first, bool second, int firstValue, int secondValue)
  {
    if (first == second)
      return -1;
    return !first ? secondValue : firstValue;
  }

  /// <summary>
  /// Each frame, collects held directions from keys (KeyHeld 4 and 6 for left and right, 2 and 8
  /// for angle) and from touches on the pad, then moves and steps the angle. Any blocking condition
  /// ends a held move instead.
  /// </summary>
  internal static void HandleHoldInput()
  {
    if (LauncherButton.IsInteractingThisFrame)
      return;
    Player player = PlayerManager.GetCurrentPlayer();
    if (!IsHudEnabled || IsModalOpen || BattleChatPanel.ShouldShow() || VolumeOverlay.IsPanelOpen || !CanAct(player) || player.IsFireHeld)
    {
      ReleaseHeldMove();
    }
    else
    {
      UpdateScale();
      bool left = GameMain.KeyHeld[4];
      bool right = GameMain.KeyHeld[6];
      bool angleUp = GameMain.KeyHeld[2];
      bool angleDown = GameMain.KeyHeld[8];
      bool up = false;
      bool down = false;
      for (int index = 0; index < Input.touchCount; ++index)
      {
        Touch touch = Input.GetTouch(index);
        if (!BattleScene.IsActiveFinger(touch.fingerId) && touch.phase < TouchPhase.Ended)
        {
          Vector2 point = TouchToHud(touch);
          left |= IsButtonHit(4, GetControlRect(4), point);
          right |= IsButtonHit(5, GetControlRect(5), point);
          // Theme 1 reads pad up/down as vertical movement and 10/11 as angle; the other theme
          // maps pad up and 11 to angle up, and pad down and 10 to angle down.
          if (IsDefaultTheme)
          {
            angleUp |= IsButtonHit(10, GetControlRect(10), point);
            angleDown |= IsButtonHit(11, GetControlRect(11), point);
            up |= IsButtonHit(3, GetControlRect(3), point);
            down |= IsButtonHit(6, GetControlRect(6), point);
          }
          else
          {
            angleUp |= IsButtonHit(3, GetControlRect(3), point) || IsButtonHit(11, GetControlRect(11), point);
            angleDown |= IsButtonHit(6, GetControlRect(6), point) || IsButtonHit(10, GetControlRect(10), point);
          }
        }
      }
      int moveButton = PickDirection(left, right, 4, 5);
      // Vertical movement is used only when no horizontal direction is held and the player
      // IsAiControlled.
      if (moveButton < 0 && player.IsAiControlled())
        moveButton = PickDirection(up, down, 3, 6);
      // KeyHeld[5] suppresses movement while it is held.
      if (moveButton >= 0 && !GameMain.KeyHeld[5])
      {
        ApplyDirection(player, moveButton);
        // Only a player whose IsMoveHeld is set is remembered, so the later EndMove has a move to end.
        if (player.IsMoveHeld)
          movingPlayer = player;
      }
      else if (movingPlayer != null)
      {
        EndMove(movingPlayer);
        movingPlayer = null;
      }
      // Angle down maps to button 11 and angle up to 10; holding both or neither cancels the
      // repeat.
      int angleButton = PickDirection(angleDown, angleUp, 11, 10);
      if (angleButton < 0 || player.State == 1)
      {
        heldAngleDirection = -1;
      }
      else
      {
        float unscaledTime = Time.unscaledTime;
        if (angleButton == heldAngleDirection && unscaledTime < nextHoldRepeatTime)
          return;
        ChangeWeaponByStep(player, angleButton == 10);
        // The first step happens at once, the second 0.32 s later, and then one every 0.1 s while
        // the same direction stays held.
        nextHoldRepeatTime = unscaledTime + (angleButton == heldAngleDirection ? 0.1f : 0.32f);
        heldAngleDirection = angleButton;
      }
    }
  }

  /// <summary>
  /// Maps buttons to direction codes 5→0, 4→2, 3→1 and 6→3; pad up and down are ignored unless the
  /// player IsAiControlled.
  /// </summary>
  private static void ApplyDirection(Player player, int button)
  {
    if ((button == 3 || button == 6) && !player.IsAiControlled())
      return;
    player.OnDirectionInput(button != 5 ? (button != 4 ? (button != 3 ? 3 : 1) : 2) : 0);
  }

  /// <summary>
  /// Does nothing unless a move is held. It clears the hold, returns State 1 to 0 with a fresh aim
  /// frame, and then sends the position to the server when the local player is active and State is
  /// not 5; positions are cast to short.
  /// </summary>
  internal static void EndMove(Player player)
  {
    if (player == null || !player.IsMoveHeld)
      return;
    player.IsMoveHeld = false;
    if (player.State == 1)
    {
      player.State = 0;
      player.ChooseAimFrame();
    }
    if (BattleScene.MatchModel == null || !BattleScene.MatchModel.IsActivePlayerLocal() || player.State == 5)
      return;
    ServerMessenger.GetInstance().SendMove((short) player.PosX, (short) player.PosY);
  }

  /// <summary>
  /// Main per-frame pointer handler for theme 1; returns true when it used the pointer. Order
  /// matters: other HUD parts first, then cleanup on turn change, loss of control or modal, then an
  /// ongoing power drag, a held button, a new press on buttons 0 to 13, items, the power panel, and
  /// finally hold detection.
  /// </summary>
  public static bool HandleFrameInput()
  {
    UpdateScale();
    if (GameMain.IsTouched)
      skipPressed = IsButtonHit(8, GetPlacedButtonRect(8), PointerPosition);
    // The launcher, chat, volume overlay and skill button take the pointer before any battle
    // control.
    if (LauncherButton.IsInteractingThisFrame || BattleChatPanel.ShouldShow() || VolumeOverlay.IsMouseOver() || HandleSkillButton())
      return true;
    if (!IsDefaultTheme)
      return BattleOverlay.ProcessInput();
    UpdateScale();
    Player player = PlayerManager.GetCurrentPlayer();
    if (!HasSecondaryWeapon(player))
      selectedPowerSlot = 0;
    bool released = GameMain.IsPointerReleased;
    // A change of active slot closes the item row.
    if (lastTurn != PlayerManager.ActiveSlot)
    {
      itemsOpen = false;
      lastTurn = PlayerManager.ActiveSlot;
    }
    // When control is lost, a held fire is dropped without shooting, a held move is ended, and a
    // power drag is ended and saved.
    if (!IsBattleControlActive(player))
    {
      if (activeButton == 7 && player != null)
        player.IsFireHeld = false;
      if (activeButton >= 3 && activeButton <= 6)
        EndMove(player);
      activeButton = -1;
      if (dragTracker.IsActive)
      {
        dragTracker.End();
        dragFingerId = -1;
        AimGuide.SaveShotSettings();
      }
    }
    if (IsModalOpen)
    {
      if (activeButton >= 3 && activeButton <= 6)
        EndMove(player);
      if (activeButton == 7 && player != null)
        player.IsFireHeld = false;
      if (dragTracker.IsActive)
      {
        dragTracker.End();
        dragFingerId = -1;
        AimGuide.SaveShotSettings();
      }
      activeButton = -1;
      return false;
    }
    // A main-pointer power drag ends and saves when power can no longer be adjusted or the pointer
    // is released or up; otherwise the cap follows the pointer along the rail.
    if (dragTracker.IsActive && dragFingerId < 0)
    {
      if (!CanAdjustPower(player) | released || !GameMain.IsPointerDown)
      {
        dragTracker.End();
        AimGuide.SaveShotSettings();
      }
      else
        SetPower(dragTracker.PointerId, dragTracker.Update(PointerPosition, PowerRail));
      ConsumeInput();
      return true;
    }
    // While Player.elr is set, a press on the 25x25 area beside the player (offset by Direction)
    // that hits no control, or Player.els, leaves the pointer for other handlers and clears hold
    // state.
    if (Player.elr && player != null && (Player.els || GameMain.IsTouched && GameMain.IsTouchInArea(player.PosX - CursorController.ViewX + (player.Direction != 0 ? 18 : -42), player.PosY - 15 - CursorController.ViewY, 25, 25) && !IsAnyControlHit()))
    {
      ResetTouchState();
      return false;
    }
    if (activeButton >= 0)
    {
      // Releasing fire while IsFireHeld is set shoots only if control is still held. A held move ends on
      // release.
      if (released || !GameMain.IsPointerDown || !CanAct(player))
      {
        int button = activeButton;
        activeButton = -1;
        if (player != null)
        {
          // On release, fire clears IsFireHeld first and shoots only if CanAct still holds at that
          // moment.
          if (button == 7 && player.IsFireHeld)
          {
            player.IsFireHeld = false;
            if (CanAct(player))
              player.ReleaseShot();
          }
          if (button >= 3 && button <= 6)
            EndMove(player);
        }
      }
      else if (activeButton == 7)
      {
        // While fire is held the shot keeps charging and the peak powers are updated each frame.
        player.ChargeShot();
        TrackPeakPower(player);
      }
      else if (activeButton >= 3 && activeButton <= 6)
        ApplyDirection(player, activeButton);
      else if (Time.unscaledTime >= nextRepeatTime)
      {
        if (activeButton == 10 || activeButton == 11)
          ChangeWeaponByStep(player, activeButton == 10);
        else if ((activeButton == 12 || activeButton == 13) && CanAdjustPower(player))
          AdjustPowerBy(selectedPowerSlot == 1, activeButton == 12 ? -1 : 1);
        nextRepeatTime = Time.unscaledTime + 0.1f;
      }
      ConsumeInput();
      return true;
    }
    for (int button = 0; button <= 13; ++button)
    {
      if (IsButtonHit(button, GetPlacedButtonRect(button), PointerPosition))
      {
        if (button < 3 || CanUseControls(player))
        {
          // A press on the pad or fire holds that button; fire also resets the peaks and binds
          // them to this turn before charging starts.
          if (button >= 3 && button <= 7 && CanAct(player) && GameMain.IsTouched)
          {
            activeButton = button;
            ResetTouchState();
            if (button >= 3 && button <= 6)
              ApplyDirection(player, button);
            if (button == 7)
            {
              peakPower1 = peakPower2 = 0.0f;
              peakTurn = PlayerManager.ActiveSlot;
              player.ChargeShot();
            }
            ConsumeInput();
            return true;
          }
          // A press on an angle or power button acts once at once and then waits 0.32 s before
          // repeating.
          if (button >= 10 && CanAct(player) && (button < 12 || CanAdjustPower(player)) && GameMain.IsTouched)
          {
            activeButton = button;
            nextRepeatTime = Time.unscaledTime + 0.32f;
            if (button <= 11)
              ChangeWeaponByStep(player, button == 10);
            else if (CanAdjustPower(player))
              AdjustPowerBy(selectedPowerSlot == 1, button == 12 ? -1 : 1);
            ConsumeInput();
            return true;
          }
          // Tap buttons act on release: settings opens the menu only during a match; chat toggles;
          // zoom toggles its panel; skip needs the press to have begun on skip; pow needs item use
          // allowed and energy at exactly 100.
          if (released)
          {
            if (button == 0 && BattleScene.MatchModel != null)
            {
              GameMain.Menu.ShowMenuTab();
              GameMain.Menu.Enter();
            }
            else if (button == 1)
            {
              BattleChatPanel.Toggle();
              ConsumeInput();
              return true;
            }
            else if (button == 2)
              zoomOpen = !zoomOpen;
            else if (button == 8 && skipPressed && CanAdjustPower(player))
              GameMain.GameScreenView.perform(1004, null);
            else if (button == 9 && CanUseItem(player) && player.SkillEnergy == 100f)
              GameMain.GameScreenView.perform(1002, null);
            ConsumeInput();
            return true;
          }
          // A press on a button that took no action is still swallowed so it does not reach the
          // map.
          if (GameMain.IsPointerDown || GameMain.IsTouched)
          {
            ConsumeInput();
            return true;
          }
        }
      }
    }
    // The items toggle flips on release, and presses on it are swallowed while down.
    if (CanUseControls(player) && IsButtonHit(17, ItemsToggleRect, PointerPosition) && (GameMain.IsPointerDown | released))
    {
      if (released)
        itemsOpen = !itemsOpen;
      ConsumeInput();
      return true;
    }
    for (int slot = 0; slot < 5 && (itemsOpen && CanUseControls(player)); ++slot)
    {
      // Releasing on a slot asks the server to use that item only when item use is allowed and the
      // slot holds an item; the release is consumed either way.
      if (IsButtonHit(19 + slot, GetItemSlotRect(slot), PointerPosition) & released)
      {
        if (CanUseItem(player) && Player.Items != null && slot < Player.Items.Length && Player.Items[slot] != null)
          ServerMessenger.GetInstance().TryUseItem((sbyte) slot);
        ConsumeInput();
        return true;
      }
    }
    // Touching a power label selects that slot; a press on a handle or the rail starts a
    // main-pointer power drag.
    if (CanAdjustPower(player) && !IsButtonHidden(27))
    {
      for (int slot = 0; slot < (HasSecondaryWeapon(player) ? 2 : 1); ++slot)
      {
        if (IsPointerIn(GetPowerSlotRect(slot)))
        {
          if (GameMain.IsTouched)
            selectedPowerSlot = slot;
          if (GameMain.IsPointerDown | released)
          {
            ConsumeInput();
            return true;
          }
        }
      }
      int hitSlot;
      if ((hitSlot = HitTestPowerHandle(PointerPosition, player)) >= 0 && GameMain.IsTouched)
      {
        BeginPowerDrag(hitSlot, PointerPosition);
        ConsumeInput();
        return true;
      }
    }
    // Presses anywhere else on the visible power panel are swallowed.
    if (IsBattleControlActive(player) && !IsButtonHidden(27) && (PowerPanelRect.Contains(PointerPosition) && (GameMain.IsPointerDown | released)))
    {
      ConsumeInput();
      return true;
    }
    // A release ends the press, so hold detection needs a fresh press.
    if (released)
    {
      pressStarted = false;
      return false;
    }
    if (GameMain.IsTouched)
      pressStarted = true;
    // A press held down without GameMain.IsPointerStill turns holdActive on. IsHudEnabled reports this in
    // theme 1, and it lets HandleTouches read the first touch.
    if (pressStarted && GameMain.IsPointerDown && !GameMain.IsPointerStill)
      holdActive = true;
    return false;
  }

  /// <summary>
  /// Records peaks only in State 3 and binds them to the current active slot.
  /// </summary>
  private static void TrackPeakPower(Player player)
  {
    if (player.State != 3)
      return;
    peakPower1 = Mathf.Max(peakPower1, player.ShotPower);
    peakPower2 = Mathf.Max(peakPower2, player.SecondShotPower);
    peakTurn = PlayerManager.ActiveSlot;
  }

  /// <summary>
  /// Maps x in 0..maxX to 822..1006 and y in 0..maxY to 187..262, clamped; max(1, …) avoids
  /// dividing by zero. For example x 50 of 100 gives 914.
  /// </summary>
  public static Vector2 GetBarPosition(int x, int y, int maxX, int maxY)
  {
    return new Vector2(822f + Mathf.Clamp01((float) x / (float) Mathf.Max(1, maxX)) * 184f, 187f + Mathf.Clamp01((float) y / (float) Mathf.Max(1, maxY)) * 75f);
  }

  public static bool IsSameTeam(Player player, Player other)
  {
    // Requires the player to be alive with State not 5. When IsHiddenFromEnemies is false, any non-null other
    // player counts. Otherwise only the same player or one with an equal epi counts.
    return player != null && other != null && player.Hp > 0 && player.State != 5 && (!player.IsHiddenFromEnemies || player == other || player.Team == other.Team);
  }

  /// <summary>
  /// dy is measured upward from 11 units above the player's position, in world coordinates; the
  /// Atan2Degrees result is turned 180° before SetAimAngle limits it.
  /// </summary>
  internal static void AimAtTarget(Player player)
  {
    int dx = GameMain.TouchX + CursorController.ViewX - player.PosX;
    int dy = player.PosY - 11 - GameMain.TouchY - CursorController.ViewY;
    SetAimAngle(player, GameUtil.Atan2Degrees(dx, dy) + 180);
  }

  /// <summary>
  /// Aim-locked players take the angle as it is. Otherwise the angle is measured from the facing
  /// direction; pointing behind (beyond ±90°) snaps to 89 or GunAngleLimit depending on which side
  /// of their midpoint the current angle lies, then the result is clamped to GunAngleLimit..89 and
  /// mirrored as 180 − value when facing left.
  /// </summary>
  internal static void SetAimAngle(Player player, int angle)
  {
    if (player.IsAimLocked)
    {
      player.Angle = GameUtil.NormalizeAngle(angle);
    }
    else
    {
      bool facingLeft = player.Direction == 2;
      float delta = facingLeft ? Mathf.DeltaAngle((float) angle, 180f) : Mathf.DeltaAngle(0.0f, (float) angle);
      // Example facing right with limit 10 and current angle 60: aiming at 120° gives a delta of
      // 120, beyond 90, and since 60 > 99/2 = 49.5 the angle snaps to 89.
      if (delta > 90f || delta < -90f)
        delta = (facingLeft ? 180 - player.Angle : player.Angle) > (89 + player.GunAngleLimit) * 0.5f ? 89f : (float) player.GunAngleLimit;
      int clamped = Mathf.Clamp(Mathf.RoundToInt(delta), player.GunAngleLimit, 89);
      player.Angle = facingLeft ? 180 - clamped : clamped;
    }
    player.NormalizeAngle();
    if (player.State == 1)
      return;
    player.ChooseAimFrame();
  }

  /// <summary>
  /// Reads keys battleButtonSize0 to battleButtonSize3; any stored value outside 50..200 becomes
  /// 100.
  /// </summary>
  private static int[] LoadSizePercents()
  {
    int[] percents = new int[SizeGroupNames.Length];
    for (int index = 0; index < percents.Length; ++index)
    {
      int value = Storage.LoadInt($"battleButtonSize{index}");
      percents[index] = value >= 50 && value <= 200 ? value : 100;
    }
    return percents;
  }

  /// <summary>
  /// Needs a current player. Clears HUD state, closes the scene and touch state, then opens the
  /// trajectory editor for that player.
  /// </summary>
  internal static void OpenButtonLayoutEditor()
  {
    if (PlayerManager.Players == null || PlayerManager.GetCurrentPlayer() == null)
      return;
    ResetHudState();
    GameMain.Scene.Close();
    GameMain.ResetTouchState();
    new BattleHud.TrajectoryEditor(PlayerManager.GetCurrentPlayer()).SwitchToMe();
  }

  /// <summary>
  /// One stored layout per theme index.
  /// </summary>
  private static string LayoutPrefsKey
  {
    get => "battleHudLayout.v1." + themeIndex;
  }

  /// <summary>
  /// Loads the theme's layout on first use and caches it, so later reads and editor changes share
  /// the same object. Unparsable JSON (ArgumentException) falls back to defaults; each of the 34
  /// entries takes a saved placement when present, with size clamped to 50..200 and opacity to
  /// 10..100, and a non-finite centre clears moved so the default position is used.
  /// </summary>
  private static BattleHud.ButtonLayout Layout
  {
    get
    {
      if (layouts[themeIndex] != null)
        return layouts[themeIndex];
      BattleHud.ButtonLayout saved = null;
      string json = PlayerPrefs.GetString(LayoutPrefsKey);
      if (!string.IsNullOrEmpty(json))
      {
        try
        {
          saved = JsonUtility.FromJson<BattleHud.ButtonLayout>(json);
        }
        catch (ArgumentException)
        {
        }
      }
      BattleHud.ButtonLayout layout = new BattleHud.ButtonLayout();
      for (int index = 0; index < 34; ++index)
      {
        BattleHud.ButtonPlacement placement = saved?.buttons != null && index < saved.buttons.Length ? saved.buttons[index] : null;
        layout.buttons[index] = placement ?? CreateDefaultPlacement(index);
        if (placement != null)
        {
          placement.size = Mathf.Clamp(placement.size, 50, 200);
          placement.opacity = Mathf.Clamp(placement.opacity, 10, 100);
          if (float.IsNaN(placement.center.x) || float.IsInfinity(placement.center.x) || float.IsNaN(placement.center.y) || float.IsInfinity(placement.center.y))
            placement.moved = false;
        }
      }
      layouts[themeIndex] = layout;
      return layout;
    }
  }

  private static void SaveLayout()
  {
    PlayerPrefs.SetString(LayoutPrefsKey, JsonUtility.ToJson((object) Layout));
    PlayerPrefs.Save();
  }

  internal static bool IsEditingLayout => GameMain.ActiveDialog is BattleHud.ButtonLayoutEditor;

  internal static bool IsButtonHidden(int index) => Layout.buttons[index].hidden;

  internal static float GetButtonOpacity(int index) => (float) Layout.buttons[index].opacity / 100f;

  /// <summary>
  /// Default size of a control equals its size-group percent, with 12 to 15 all in group 3 outside
  /// theme 1. A placement at this size counts as unscaled in ApplyPlacement.
  /// </summary>
  private static int GetDefaultSize(int index)
  {
    int group = !IsDefaultTheme && index >= 12 && index <= 15 ? 3 : GetSizeGroup(index);
    return group < 0 ? 100 : sizePercents[group];
  }

  private static BattleHud.ButtonPlacement CreateDefaultPlacement(int index)
  {
    return new BattleHud.ButtonPlacement() { size = GetDefaultSize(index) };
  }

  /// <summary>
  /// Returns rect unchanged when the placement is not moved, keeps the default size and the rect
  /// already fits the 1024x576 space. Otherwise it scales by size/default, capped so the rect fits
  /// the screen, centres it on the moved centre or its own, and clamps it inside. For example
  /// default 100, size 150 turns 40x40 into 60x60.
  /// </summary>
  internal static Rect ApplyPlacement(int index, Rect rect)
  {
    BattleHud.ButtonPlacement placement = Layout.buttons[index];
    int defaultSize = GetDefaultSize(index);
    if (!placement.moved && placement.size == defaultSize && rect.xMin >= 0f && rect.yMin >= 0f && rect.xMax <= 1024f && rect.yMax <= 576f)
      return rect;
    Vector2 center = placement.moved ? placement.center : rect.center;
    float factor = (float) placement.size / (float) defaultSize;
    rect.size *= Mathf.Min(factor, Mathf.Min(1024f / rect.width, 576f / rect.height));
    rect.center = center;
    rect.x = Mathf.Clamp(rect.x, 0.0f, 1024f - rect.width);
    rect.y = Mathf.Clamp(rect.y, 0.0f, 576f - rect.height);
    return rect;
  }

  /// <summary>
  /// Base rects of controls 24 to 33; panel 27 and zoom 30 differ by theme, and 31 hangs below the
  /// volume button, shrunk by a fixed factor in theme 1. Any other id throws.
  /// </summary>
  internal static Rect GetBaseRect(int id)
  {
    switch (id)
    {
      case 24:
        return new Rect(253.5f, 4f, 517f, 58f);
      case 25:
        return new Rect(480.5f, 68f, 63f, 70f);
      case 26:
        return new Rect(810f, 8f, 208f, 72f);
      case 27:
        return !IsDefaultTheme ? new Rect(231f, 447f, 427f, 116f) : PixelPowerPanelRect;
      case 28:
        return new Rect(658f, 453f, 130f, 51f);
      case 29:
        return new Rect(658f, 507f, 130f, 51f);
      case 30:
        return !IsDefaultTheme ? new Rect(12f, 55f, 286f, 56f) : new Rect(12f, (float) (IsAndroid ? 55 : 43), 220f, 35f);
      case 31:
        Rect volumeRect = VolumeButtonRect;
        float factor = IsDefaultTheme ? 0.7619048f : 1f;
        return new Rect(Mathf.Min(volumeRect.x, 1024f - 286f * factor), Mathf.Min(volumeRect.yMax + 6f * factor, 576f - 100f * factor), 286f * factor, 100f * factor);
      case 32:
        return new Rect(292f, 123f, 440f, 330f);
      case 33:
        return new Rect(212.5f, 478f, 58f, 40f);
      default:
        throw new ArgumentOutOfRangeException(nameof (id));
    }
  }

  internal static Rect GetPlacedRect(int index) => ApplyPlacement(index, GetBaseRect(index));

  /// <summary>
  /// Moves a child rect defined relative to a panel's base rect so it follows the panel's
  /// placement. For a base at x 231 placed at x 100 with width factor 1.5, a child at x 345 lands
  /// at 100 + 114·1.5 = 271.
  /// </summary>
  internal static Rect MapRectToPlacement(int index, Rect rect)
  {
    Rect baseRect = GetBaseRect(index);
    Rect placed = GetPlacedRect(index);
    float factor = placed.width / baseRect.width;
    return new Rect(placed.position + (rect.position - baseRect.position) * factor, rect.size * factor);
  }

  /// <summary>
  /// Placed width over base width; ApplyPlacement keeps the aspect ratio, so one factor serves both
  /// axes.
  /// </summary>
  internal static float GetPlacementScale(int index) => GetPlacedRect(index).width / GetBaseRect(index).width;

  internal static Rect GetScreenRect(int index)
  {
    UpdateScale();
    return ToScreen(GetPlacedRect(index));
  }

  /// <summary>
  /// Multiplies the current GUI alpha by the control's opacity and returns the previous colour,
  /// which callers restore after drawing.
  /// </summary>
  internal static Color TintButton(int index)
  {
    Color previous = GUI.color;
    Color tinted = previous;
    tinted.a *= GetButtonOpacity(index);
    GUI.color = tinted;
    return previous;
  }

  /// <summary>
  /// Counts a hit only where the texture's alpha at the point is at least 0.15, so transparent
  /// corners do not react; a texture that is not readable counts the whole rect. v is flipped
  /// because texture coordinates grow upward.
  /// </summary>
  internal static bool IsTextureHit(Texture2D texture, Rect rect, Vector2 point)
  {
    if (!rect.Contains(point) || (UnityEngine.Object) texture == (UnityEngine.Object) null)
      return false;
    return !texture.isReadable || texture.GetPixelBilinear((point.x - rect.x) / rect.width, (rect.yMax - point.y) / rect.height).a >= 0.15f;
  }

  /// <summary>
  /// The items button picks its open sprite only while the row is open and no layout editing is
  /// under way; otherwise pad and angle buttons use "arrow" and the rest "slot".
  /// </summary>
  private static string GetSpriteName(int index)
  {
    switch (index)
    {
      case 0:
        return "settings";
      case 1:
        return "chat";
      case 2:
        return "zoom";
      case 7:
        return "fire";
      case 8:
        return "skip";
      case 9:
        return "pow";
      case 17:
        return !itemsOpen || IsEditingLayout ? "items" : "items-open";
      default:
        return index > 6 && index != 10 && index != 11 ? "slot" : "arrow";
    }
  }

  /// <summary>
  /// One arrow sprite is rotated per button: 3 and 10 point up (0°), 5 uses 90°, 4 uses 270°, and 6
  /// and 11 use 180°.
  /// </summary>
  private static float GetArrowRotation(int index) => index == 6 || index == 11 ? 180f : (index == 5 ? 90f : (index == 4 ? 270f : 0.0f));

  /// <summary>
  /// Hidden controls never hit unless ignoreHidden is set, as the layout editor does. Panels use
  /// their plain rect, the skill and volume buttons have their own tests, and the other theme
  /// delegates; in theme 1 arrows rotate the point back by the arrow's rotation so the upright
  /// texture can be sampled.
  /// </summary>
  internal static bool IsButtonHit(int index, Rect rect, Vector2 point, bool ignoreHidden = false)
  {
    if (!ignoreHidden && IsButtonHidden(index))
      return false;
    if (index >= 24)
      return rect.Contains(point);
    if (index == 16)
    {
      Texture2D icon = SkillHud.LoadSkillIcon(UnitActionStatus.GetActionKind(PlayerManager.GetCurrentPlayer()));
      return (UnityEngine.Object) icon != (UnityEngine.Object) null && IsTextureHit(icon, PortraitRenderer.FitRect(rect, icon.width, icon.height), point);
    }
    if (index == 18)
      return LobbyButtons.HitTestButton("volume", rect, point);
    if (!IsDefaultTheme)
      return index == 7 || index == 9 ? BattleActionButtons.HitTestActionButton(index, rect, point) : ButtonSkin.IsInsideButton(index, rect, point, scale * GuiPainter.uiScale);
    if (GetSpriteName(index) == "arrow")
    {
      Vector2 offset = point - rect.center;
      float angle = -GetArrowRotation(index) * ((float) Math.PI / 180f);
      point = rect.center + new Vector2(offset.x * Mathf.Cos(angle) - offset.y * Mathf.Sin(angle), offset.x * Mathf.Sin(angle) + offset.y * Mathf.Cos(angle));
    }
    return IsTextureHit(GetTexture(GetSpriteName(index)), rect, point);
  }

  /// <summary>
  /// Reports whether the pointer is over any HUD control, used to tell map presses from control
  /// presses. The loop stops at the first index that needs controls when they are unavailable, and
  /// at 14 when there is no second weapon.
  /// </summary>
  internal static bool IsAnyControlHit()
  {
    UpdateScale();
    Player player = PlayerManager.GetCurrentPlayer();
    for (int index = 0; index < (IsDefaultTheme ? 14 : 16); ++index)
    {
      if (index >= 3 && !CanUseControls(player) || index >= 14 && !HasSecondaryWeapon(player))
        break;
      if (IsButtonHit(index, GetControlRect(index), PointerPosition))
        return true;
    }
    if (IsButtonHit(18, VolumeButtonRect, PointerPosition))
      return true;
    if (!CanUseControls(player))
      return false;
    if (IsDefaultTheme && CanAdjustPower(player) && !IsButtonHidden(27))
    {
      if (HitTestPowerHandle(PointerPosition, player) >= 0)
        return true;
      for (int slot = 0; slot < (HasSecondaryWeapon(player) ? 2 : 1); ++slot)
      {
        if (IsPointerIn(GetPowerSlotRect(slot)))
          return true;
      }
    }
    else if (!IsDefaultTheme && BattleOverlay.IsPointOnForceInput(PointerPosition, player))
      return true;
    if (UnitActionStatus.GetActionKind(player) >= 0 && IsButtonHit(16, WeaponPreviewRect, PointerPosition))
      return true;
    if (IsButtonHit(17, GetControlRect(17), PointerPosition))
      return true;
    if (!(IsDefaultTheme ? itemsOpen : BattleOverlay.IsPanelExpanded))
      return false;
    for (int index = 19; index < 24; ++index)
    {
      if (IsButtonHit(index, GetControlRect(index), PointerPosition))
        return true;
    }
    return false;
  }

  /// <summary>
  /// Picks the rect each control index uses in the current theme, so hit tests and the layout
  /// editor agree with drawing.
  /// </summary>
  private static Rect GetControlRect(int index)
  {
    if (index >= 24)
      return GetPlacedRect(index);
    if (index == 16)
      return WeaponPreviewRect;
    if (index == 18)
      return VolumeButtonRect;
    if (index == 17)
      return !IsDefaultTheme ? BattleOverlay.ForceToggleRect : ItemsToggleRect;
    if (index >= 19)
      return !IsDefaultTheme ? BattleOverlay.GetForceSlotRect(index - 19) : GetItemSlotRect(index - 19);
    return !IsDefaultTheme ? BattleOverlay.GetButtonRect(index) : GetPlacedButtonRect(index);
  }

  private static Rect VolumeButtonRect
  {
    get => ApplyPlacement(18, IsDefaultTheme ? new Rect(85f, 8f, 32f, 32f) : new Rect(116f, 5f, 42f, 42f));
  }

  /// <summary>
  /// Only passes the screen anchor; VolumeOverlay draws the button itself.
  /// </summary>
  internal static void DrawVolumeButton()
  {
    if (IsButtonHidden(18))
      return;
    VolumeOverlay.SetAnchor(ToScreen(VolumeButtonRect), 1);
  }

  /// <summary>
  /// Shown only while the settings button is hidden and no result is shown, so the layout editor
  /// stays reachable.
  /// </summary>
  private static void DrawLayoutButton()
  {
    if (!IsButtonHidden(0) || !string.IsNullOrEmpty(BattleScene.ResultText))
      return;
    ButtonSkin.DrawLabeledFrame("Bố cục HUD", ToScreen(LayoutButtonRect));
  }

  /// <summary>
  /// Tracks a press that began on the layout button, swallowing it while held, and opens the editor
  /// only when it is released inside the button.
  /// </summary>
  internal static bool IsLayoutToggled()
  {
    if (!IsButtonHidden(0) || IsModalOpen || BattleChatPanel.ShouldShow() || VolumeOverlay.IsPanelOpen || CursorController.CurrentMode == 0 || !string.IsNullOrEmpty(BattleScene.ResultText))
      return false;
    UpdateScale();
    if (GameMain.IsTouched)
      layoutButtonPressed = IsPointerIn(LayoutButtonRect);
    if (!layoutButtonPressed)
      return false;
    if (GameMain.IsPointerReleased || !GameMain.IsPointerDown)
    {
      layoutButtonPressed = false;
      if (GameMain.IsPointerReleased && IsPointerIn(LayoutButtonRect))
        OpenLayoutEditor();
    }
    ConsumeInput();
    return true;
  }

  /// <summary>
  /// Drops a held fire, an aim drag and a held move before switching, so none of them continue
  /// behind the editor.
  /// </summary>
  public static void OpenLayoutEditor()
  {
    ResetHudState();
    Player player = PlayerManager.GetCurrentPlayer();
    if (player != null)
    {
      player.IsFireHeld = player.IsDraggingAim = false;
      EndMove(player);
    }
    GameMain.ResetTouchState();
    new BattleHud.ButtonLayoutEditor().SwitchToMe();
  }

  /// <summary>
  /// Sized like the pow button and placed at 178° from the fire button, to its left, then pushed
  /// down so its bottom is no higher than the fire button's bottom; placement 16 is applied last.
  /// </summary>
  public static Rect WeaponPreviewRect
  {
    get
    {
      Rect fireRect = IsDefaultTheme ? GetButtonRect(7, IsAndroid) : BattleOverlay.GetBaseButtonRect(7);
      Rect powRect = IsDefaultTheme ? GetButtonRect(9, IsAndroid) : BattleOverlay.GetBaseButtonRect(9);
      Rect rect = PlaceNearAngle(14, new Rect(0.0f, 0.0f, powRect.width, powRect.height), fireRect);
      rect.y = Mathf.Max(rect.y, fireRect.yMax - rect.height);
      return ApplyPlacement(16, rect);
    }
  }

  /// <summary>
  /// Returns a rect of the same size moved up by its own height plus 22 units.
  /// </summary>
  public static Rect BelowRect(Rect rect) => new(rect.x, rect.y - rect.height - 22f, rect.width, rect.height);

  /// <summary>
  /// Kinds 1, 2, 3 and 5 map to perform codes; every other kind returns -1, which HandleSkillButton
  /// treats as no action.
  /// </summary>
  public static int GetActionCode(int kind)
  {
    switch (kind)
    {
      case 1:
        return 15002;
      case 2:
        return 15004;
      case 3:
        return 15005;
      case 5:
        return 15000;
      default:
        return -1;
    }
  }

  /// <summary>
  /// Claims any press on the skill button while controls are usable. Only a release fires the
  /// action, and only when power can be adjusted and the skill is ready; kinds 2 and 3 clear the
  /// ready flag afterwards.
  /// </summary>
  private static bool HandleSkillButton()
  {
    Player player = PlayerManager.GetCurrentPlayer();
    if (!CanUseControls(player) || UnitActionStatus.GetActionKind(player) < 0 || IsModalOpen)
      return false;
    UpdateScale();
    if (!IsButtonHit(16, WeaponPreviewRect, PointerPosition) || !GameMain.IsPointerDown && !GameMain.IsTouched && !GameMain.IsPointerReleased)
      return false;
    if (GameMain.IsPointerReleased && CanAdjustPower(player) && UnitActionStatus.IsReady(player))
    {
      int kind = UnitActionStatus.GetActionKind(player);
      int code = GetActionCode(kind);
      if (code >= 0)
      {
        ResetTouchState();
        GameMain.GameScreenView.perform(code, player);
        if (kind == 2 || kind == 3)
          UnitActionStatus.ClearReady(player);
      }
    }
    ConsumeInput();
    return true;
  }

  /// <summary>
  /// When ready, the icon's alpha pulses between 0.8 and 1.0 and theme 1 adds flames; the status
  /// line is gold when ready and grey otherwise.
  /// </summary>
  private static void DrawSkillButton()
  {
    Player player = PlayerManager.GetCurrentPlayer();
    if (IsButtonHidden(16) || !CanUseControls(player) || GameMain.CurrentScreen != GameMain.GameScreenView || player.Hp <= 0)
      return;
    int kind = UnitActionStatus.GetActionKind(player);
    UpdateScale();
    bool ready = UnitActionStatus.IsReady(player);
    Color previous = TintButton(16);
    Color tinted = GUI.color;
    Rect rect = WeaponPreviewRect;
    GUI.color = ready ? tinted * new Color(1f, 1f, 0.85f, 0.9f + 0.1f * Mathf.Sin(Time.unscaledTime * 5f)) : tinted;
    SkillHud.DrawSkillIcon(kind, ToScreen(rect));
    GUI.color = tinted;
    if (kind >= 0)
      SkillHud.DrawCooldownRing(ToScreen(rect), UnitActionStatus.GetGaugeFraction(player));
    if (ready && IsDefaultTheme)
      DrawFlames(rect);
    if (kind >= 0)
      DrawLabel(UnitActionStatus.GetStatusText(player), new Rect(rect.x - 18f, rect.yMax, rect.width + 36f, 15f), 10, new Color?(ready ? GoldColor : Color.gray));
    GUI.color = previous;
  }

  /// <summary>
  /// Theme 1 textures switch to point filtering when first loaded.
  /// </summary>
  private static Texture2D GetTexture(string name)
  {
    string key = $"{ThemeFolders[themeIndex]}/{name}";
    if (!textureCache.TryGetValue(key, out Texture2D texture))
    {
      texture = AssetLoader.Load<Texture2D>($"res/gui/battle/{key}");
      if ((UnityEngine.Object) texture != (UnityEngine.Object) null && IsDefaultTheme)
        texture.filterMode = FilterMode.Point;
      textureCache.Add(key, texture);
    }
    return texture;
  }

  private static void DrawSprite(string name, Rect rect)
  {
    Texture2D texture = GetTexture(name);
    if (!((UnityEngine.Object) texture != (UnityEngine.Object) null))
      return;
    GUI.DrawTexture(ToScreen(rect), (Texture) texture);
  }

  /// <summary>
  /// Input.mousePosition is bottom-left based, so y is flipped before comparing with the GUI-space
  /// rect.
  /// </summary>
  private static bool IsHovered(Rect rect)
  {
    Vector3 mousePosition = Input.mousePosition;
    return ToScreen(rect).Contains(new Vector2(mousePosition.x, (float) Screen.height - mousePosition.y));
  }

  /// <summary>
  /// Rotates the GUI matrix about the button's screen centre, draws disabled arrows at 28% alpha,
  /// then restores both matrix and colour.
  /// </summary>
  private static void DrawArrow(Rect rect, float rotation, bool enabled)
  {
    Matrix4x4 matrix = GUI.matrix;
    Color color = GUI.color;
    GUIUtility.RotateAroundPivot(rotation, ToScreen(rect).center);
    GUI.color = color * new Color(1f, 1f, 1f, enabled ? 1f : 0.28f);
    DrawSprite(enabled && IsHovered(rect) ? "arrow-hover" : "arrow", rect);
    GUI.matrix = matrix;
    GUI.color = color;
  }

  private static void DrawClock()
  {
    float top = ((Screen.height - Screen.safeArea.yMax) / GuiPainter.uiScale - offsetY) / scale + 3f;
    Rect rect = new(487f, top, 50f, 50f);
    DrawSprite("clock", rect);
    float angle = Mathf.Atan2((float) BattleScene.WindY, (float) BattleScene.WindX);
    DrawSprite("cyan", new Rect(rect.center.x + Mathf.Cos(angle) * 20f - 2f, rect.center.y + Mathf.Sin(angle) * 20f - 2f, 4f, 4f));
    DrawLabel((BattleScene.CameraTarget == null ? 0 : BattleScene.CameraTarget.Seconds).ToString("00"), new Rect(rect.x + 5f, rect.y + 10f, 40f, 30f), 22);
  }

  private static void DrawTeamScores()
  {
    if (BattleScene.ScoreIds == null || BattleScene.ScoreValues == null || PlayerManager.Players == null)
      return;
    for (int index = 0; index < Mathf.Min(4, BattleScene.ScoreIds.Length); ++index)
    {
      int playerIndex = BattleScene.ScoreIds[index];
      if (playerIndex >= 0 && playerIndex < PlayerManager.Players.Length && CharacterDisplay.IsNamed(PlayerManager.Players[playerIndex]) && index < BattleScene.ScoreValues.Length)
      {
        Color nameColor = index == 0 ? GoldColor : Color.white;
        DrawLabel(CharacterDisplay.GetDisplayName(PlayerManager.Players[playerIndex]), new Rect(835f, (float) (43 + index * 21), 120f, 23f), 14, new Color?(nameColor), TextAnchor.MiddleLeft);
        DrawLabel(CharacterDisplay.FormatPercent(playerIndex, BattleScene.ScoreValues[index]), new Rect(955f, (float) (43 + index * 21), 57f, 23f), 15, new Color?(index == 0 ? GoldColor : CyanColor), TextAnchor.MiddleRight);
      }
    }
  }

  /// <summary>
  /// Skipped while the layout editor is open, since the editor draws its own previews.
  /// </summary>
  public static void DrawOverlay()
  {
    if (IsEditingLayout)
      return;
    UpdateScale();
    UnitRenderer.DrawChatPanel(new Func<Rect, Rect>(ToScreen));
  }

  private static string EscapeRichText(string text) => (text ?? "").Replace("<", "‹").Replace(">", "›");

  /// <summary>
  /// Ten flames are spread over the top half of the rect from 0.05π to 0.95π; each grows and fades
  /// over its own cycle. Seven sparks rise 38 units and flash only near the peaks of a sine.
  /// </summary>
  private static void DrawFlames(Rect rect)
  {
    float unscaledTime = Time.unscaledTime;
    Color color = GUI.color;
    for (int index = 0; index < 10; ++index)
    {
      float phase = Mathf.Repeat(unscaledTime * (0.7f + index * 0.025f) + index * 0.23f, 1f);
      float angle = ((float) index + 0.5f) / 10f * 3.14159274f;
      float x = rect.center.x + Mathf.Cos(angle) * rect.width * 0.49f + Mathf.Sin(unscaledTime * 4f + (float) index) * 2f;
      float y = rect.center.y - Mathf.Sin(angle) * rect.height * 0.48f;
      float height = 25f + phase * 14f + Mathf.Sin(unscaledTime * 6f + (float) index) * 3f;
      GUI.color = color * new Color(1f, 1f, 1f, 0.72f * (1f - phase * 0.55f));
      DrawSprite("flame", new Rect(x - 8f, y - height + 7f - phase * 8f, 16f + 4f * Mathf.Sin(unscaledTime * 5f + (float) index), height));
    }
    for (int index = 0; index < 7; ++index)
    {
      float phase = Mathf.Repeat(unscaledTime * 0.5f + index * 0.19f, 1f);
      float x = rect.center.x + Mathf.Sin((float) index * 4.2f) * rect.width * 0.56f;
      float y = rect.y + rect.height * 0.5f - phase * 38f;
      float brightness = Mathf.Pow(Mathf.Max(0.0f, Mathf.Sin(unscaledTime * 5f + (float) index)), 3f) * (1f - phase);
      GUI.color = color * new Color(1f, 0.85f, 0.3f, brightness);
      float size = 2f + 2f * brightness;
      DrawSprite("spark", new Rect(x - 3f * size, y - 3f * size, 6f * size, 6f * size));
    }
    GUI.color = color;
  }

  /// <summary>
  /// preview skips pointer reads and peak tracking so the layout editor can draw it safely. While a
  /// main-pointer drag is active the tracker follows the first touch or the mouse, so the handle
  /// tracks the pointer on drawn frames too.
  /// </summary>
  private static void DrawPowerPanel(Player player, bool preview = false)
  {
    float placementScale = GetPlacementScale(27);
    bool hasSecond = HasSecondaryWeapon(player);
    if (!hasSecond)
      selectedPowerSlot = 0;
    if (!preview && dragTracker.IsActive && dragFingerId < 0)
    {
      if (Input.touchCount > 0)
        dragTracker.Update(TouchToHud(Input.GetTouch(0)), PowerRail);
      else if (Input.GetMouseButton(0))
      {
        Rect screen = ToScreen(new Rect(0.0f, 0.0f, 1024f, 576f));
        dragTracker.Update(new Vector2((Input.mousePosition.x - screen.x) / (scale * GuiPainter.uiScale), (Screen.height - Input.mousePosition.y - screen.y) / (scale * GuiPainter.uiScale)), PowerRail);
      }
    }
    DrawSprite("panel", PowerPanelRect);
    for (int slot = 0; slot < (hasSecond ? 2 : 1); ++slot)
    {
      Rect rect = GetPowerSlotRect(slot);
      if (selectedPowerSlot == slot)
        DrawSprite(slot == 0 ? "fill-gold" : "fill-violet", new Rect(rect.x + 10f * placementScale, rect.yMax - 2f * placementScale, rect.width - 20f * placementScale, 2f * placementScale));
      DrawLabel($"Lực {slot + 1}: {AimGuide.GetForceCap(slot == 1)}", rect, Mathf.RoundToInt(15f * placementScale), new Color?(slot == 0 ? GoldColor : VioletColor));
    }
    DrawSprite("rail", PowerRail);
    bool charging = player.IsFireHeld || player.State == 3;
    bool shooting = ShootingController.IsActive || Player.IsShotPending;
    if (!preview)
      TrackPeakPower(player);
    // The fill shows live power while charging; while a shot is in flight it shows the peaks only
    // if they belong to the current active slot, and otherwise it is empty. 30 fills the rail.
    float firstPower = charging ? player.ShotPower : (shooting && peakTurn == PlayerManager.ActiveSlot ? peakPower1 : 0.0f);
    float secondPower = charging ? player.SecondShotPower : (shooting && peakTurn == PlayerManager.ActiveSlot ? peakPower2 : 0.0f);
    DrawFill("fill-gold", PowerRail, firstPower / 30f);
    if (hasSecond)
      DrawFill("fill-violet", new Rect(PowerRail.x, PowerRail.y + 2f * placementScale, PowerRail.width, PowerRail.height - 4f * placementScale), secondPower / 30f);
    Color color = GUI.color;
    bool adjustable = CanAdjustPower(player);
    for (int slot = 0; slot < (hasSecond ? 2 : 1); ++slot)
    {
      bool dragging = dragTracker.IsActive && dragTracker.PointerId == slot;
      float x = PowerToX(dragging ? dragTracker.Value : AimGuide.GetForceCap(slot == 1));
      Rect rail = PowerRail;
      Rect position = new(x - 9f * placementScale, rail.center.y - 9f * placementScale, 18f * placementScale, 18f * placementScale);
      string sprite = slot == 0 ? "gold" : "violet";
      GUI.color = color * new Color(1f, 1f, 1f, adjustable ? 1f : 0.55f);
      DrawSprite(sprite + (adjustable && (dragging || IsHovered(position)) ? "-hover" : ""), position);
    }
    GUI.color = color;
    // The lower rail shows remaining stamina, 1 − used/max, or 0 when MaxStamina is not positive.
    float wind = player.MaxStamina <= 0 ? 0.0f : 1f - player.StaminaUsed / player.MaxStamina;
    DrawSprite("rail", WindRail);
    DrawFill("fill-cyan", WindRail, wind);
  }

  private static void DrawPowerButtons(Player player)
  {
    bool adjustable = CanAdjustPower(player);
    for (int index = 12; index <= 13; ++index)
    {
      if (!IsButtonHidden(index))
      {
        Color color = TintButton(index);
        Rect rect = GetPlacedButtonRect(index);
        DrawSprite(adjustable && IsHovered(rect) ? "slot-hover" : "slot", rect);
        DrawLabel(index == 12 ? "−" : "+", rect, 21, new Color?(adjustable ? Color.white : Color.gray));
        GUI.color = color;
      }
    }
  }

  /// <summary>
  /// Crops the rect's width to the clamped fraction and draws nothing at zero.
  /// </summary>
  private static void DrawFill(string name, Rect rect, float fraction)
  {
    rect.width *= Mathf.Clamp01(fraction);
    if (rect.width <= 0.0f)
      return;
    DrawSprite(name, rect);
  }

  private static void DrawSpriteButton(string name, Rect rect, bool enabled)
  {
    Color color = GUI.color;
    if (!enabled)
      GUI.color = color * new Color(1f, 1f, 1f, 0.35f);
    DrawSprite(name + (enabled && IsHovered(rect) ? "-hover" : ""), rect);
    GUI.color = color;
  }

  internal static Item GetItemAt(int slot)
  {
    Item[] items = Player.Items;
    return items != null && slot >= 0 && slot < items.Length ? items[slot] : null;
  }

  /// <summary>
  /// Returns false when there is no item or template, so the caller can draw the slot number
  /// instead; the icon fills 62% of the slot, and a count label appears when Enchant is above 1.
  /// </summary>
  internal static bool DrawItemSlot(Item item, Rect rect)
  {
    if (item == null || item.Template == null)
      return false;
    int level = LevelStyle.GetBadgeLevel(item);
    LevelStyle.DrawGlowOutline(ToScreen(rect), level);
    Rect iconRect = new(rect.x + rect.width * 0.19f, rect.y + rect.height * 0.1f, rect.width * 0.62f, rect.height * 0.62f);
    SpriteCache.DrawSpriteFrame(item.Template.Width, ToScreen(iconRect));
    if (item.Enchant > 1)
      DrawLabel("x" + item.Enchant.ToString(), new Rect(rect.x, rect.y + rect.height * 0.61f, rect.width, rect.height * 0.39f), Mathf.RoundToInt(rect.height * 0.27f), new Color?(GoldColor));
    LevelStyle.DrawSparkles(ToScreen(rect), level);
    return true;
  }

  private static void DrawButton(int index, Rect rect, bool enabled = true)
  {
    if (IsButtonHidden(index))
      return;
    Color color = TintButton(index);
    string sprite = GetSpriteName(index);
    if (sprite == "arrow")
      DrawArrow(rect, GetArrowRotation(index), enabled);
    else
      DrawSpriteButton(sprite, rect, enabled);
    GUI.color = color;
  }

  /// <summary>
  /// Shows the angle folded into 0..90 from the horizontal on either side; for example a normalised
  /// 120 gives 90 − |120 − 90| = 60.
  /// </summary>
  private static void DrawAngle(Player player)
  {
    if (player == null)
      return;
    DrawLabel(Mathf.RoundToInt((float) Mathf.Abs(90 - Mathf.Abs(GameUtil.NormalizeAngle(player.Angle) - 90))).ToString() + "°", GetPlacedRect(33), Mathf.RoundToInt(24f * GetPlacementScale(33)));
  }

  private static void DrawZoomPanel()
  {
    float placementScale = GetPlacementScale(30);
    DrawSprite("panel", ZoomPanelRect);
    // The rail is the panel inset by 14 scaled units, matching the mapping HandleTouchInput uses
    // while dragging.
    Rect rail = new(ZoomPanelRect.x + 14f * placementScale, ZoomPanelRect.center.y - 3f * placementScale, ZoomPanelRect.width - 28f * placementScale, 6f * placementScale);
    DrawSprite("rail", rail);
    DrawFill("fill-cyan", rail, MapZoom.CurrentZoom);
    DrawSprite(zoomDragging || IsHovered(ZoomPanelRect) ? "cyan-hover" : "cyan", new Rect(rail.x + MapZoom.CurrentZoom * rail.width - 7f * placementScale, rail.center.y - 7f * placementScale, 14f * placementScale, 14f * placementScale));
  }

  /// <summary>
  /// Theme 1 resets the painter's offset and clip to the full screen because everything here is
  /// drawn at absolute screen rects; the try/finally restores GUI.color even if a draw call throws.
  /// </summary>
  public static void DrawHud(GuiPainter painter)
  {
    if (IsEditingLayout)
      return;
    UpdateScale();
    DrawVolumeButton();
    if (!IsDefaultTheme)
    {
      BattleOverlay.DrawOverlay(painter);
      DrawSkillButton();
      DrawLayoutButton();
    }
    else
    {
      UpdateScale();
      painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
      painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
      Player player = PlayerManager.GetCurrentPlayer();
      if (player == null)
        return;
      Color color1 = GUI.color;
      GUI.color = Color.white;
      try
      {
        UnitRenderer.DrawUnitsFiltered(new Func<Rect, Rect>(ToScreen), player);
        DrawButton(0, GetPlacedButtonRect(0));
        DrawButton(1, GetPlacedButtonRect(1));
        DrawButton(2, ZoomButtonRect);
        if (zoomOpen && !IsButtonHidden(30))
        {
          Color previous = TintButton(30);
          DrawZoomPanel();
          GUI.color = previous;
        }
        if (IsBattleControlActive(player))
        {
          bool canAct = CanAct(player);
          for (int index = 3; index <= 6; ++index)
            DrawButton(index, GetPlacedButtonRect(index), canAct && (index == 4 || index == 5 || player.IsAiControlled()));
          DrawButton(10, GetPlacedButtonRect(10), canAct);
          DrawButton(11, GetPlacedButtonRect(11), canAct);
          if (!IsButtonHidden(27))
          {
            Color previous = TintButton(27);
            DrawPowerPanel(player);
            GUI.color = previous;
          }
          if (!IsButtonHidden(33))
          {
            Color previous = TintButton(33);
            DrawAngle(player);
            GUI.color = previous;
          }
          DrawPowerButtons(player);
          DrawButton(7, GetPlacedButtonRect(7), canAct);
          DrawButton(8, GetPlacedButtonRect(8), CanAdjustPower(player));
          if (!IsButtonHidden(9))
          {
            bool ready = CanUseItem(player) && player.SkillEnergy == 100f;
            Color color2 = TintButton(9);
            Rect powRect = GetPlacedButtonRect(9);
            if (ready)
              DrawFlames(powRect);
            DrawSpriteButton("pow", powRect, ready);
            DrawLabel(Mathf.Clamp((int) player.SkillEnergy, 0, 100).ToString() + "%", new Rect(powRect.x - 6f, powRect.yMax + 1f, powRect.width + 12f, 21f), 14, new Color?(player.SkillEnergy >= 100f ? GoldColor : Color.white));
            GUI.color = color2;
          }
          DrawButton(17, ItemsToggleRect, CanAdjustPower(player));
          for (int index = 0; index < 5 && itemsOpen; ++index)
          {
            int button = 19 + index;
            if (!IsButtonHidden(button))
            {
              Color previous = TintButton(button);
              Rect slotRect = GetItemSlotRect(index);
              PanelFrame.DrawPanel(ToScreen(slotRect), scale * GuiPainter.uiScale, GetItemAt(index) != null, IsHovered(slotRect), new Color?(), 0);
              DrawItemSlot(GetItemAt(index), slotRect);
              GUI.color = previous;
            }
          }
        }
        DrawSkillButton();
        DrawOverlay();
        DrawLayoutButton();
      }
      finally
      {
        GUI.color = color1;
      }
    }
  }

  /// <summary>
  /// Action codes are theme indexes plus one. Both HUDs are reset before the switch so no held
  /// state carries into the new theme, and the choice is stored.
  /// </summary>
  private sealed class ThemeOption : IActionHandler
  {
    public void perform(int action, object data)
    {
      int index = action - 1;
      if (index < 0 || index >= BattleHud.ThemeNames.Length)
        return;
      BattleHud.ResetHudState();
      BattleOverlay.ResetState();
      BattleHud.themeIndex = index;
      Storage.SaveInt(BattleHud.ThemePrefsKey, index);
    }
  }

  /// <summary>
  /// Dialog that edits the aim-guide appearance stored for one player: length, thickness and a red,
  /// green, blue colour, each with its own range.
  /// </summary>
  private sealed class TrajectoryEditor : ButtonScreen
  {
    private readonly string prefsKey;
    private readonly AimGuide.GuideAppearance appearance;
    private readonly string title;
    private readonly int[] values;
    private static readonly string[] FieldNames = new string[5]
    {
      "Độ dài",
      "Độ dày",
      "Đỏ",
      "Lục",
      "Lam"
    };
    private static readonly int[] MinValues = new int[5]
    {
      100,
      0,
      0,
      0,
      0
    };
    private static readonly int[] MaxValues = new int[5]
    {
      3200,
      12,
      byte.MaxValue,
      byte.MaxValue,
      byte.MaxValue
    };
    private static readonly Rect PanelRect = new(292f, 134f, 440f, 307f);
    private static readonly Rect DoneRect = new(570f, 396f, 141f, 32f);
    private static readonly Rect ResetColorRect = new(311f, 396f, 243f, 32f);

    private static Rect GetSliderRect(int index) => new(428f, (float) (187 + index * 35), 276f, 28f);

    internal TrajectoryEditor(Player player)
    {
      this.prefsKey = AimGuide.BuildPrefsKey(player);
      this.appearance = AimGuide.LoadAppearance(player);
      this.title = "Đường kẻ · Vũ khí #" + player.GunSlot.ToString();
      this.values = new int[5]
      {
        this.appearance.Length,
        this.appearance.Thickness,
        this.appearance.Red,
        this.appearance.Green,
        this.appearance.Blue
      };
    }

    public override void SwitchToMe() => GameMain.ActiveDialog = this;

    /// <summary>
    /// Index of the slider being dragged, or -1.
    /// </summary>
    private int activeSlider = -1;

    /// <summary>
    /// A press on a slider grabs it; the value follows pointer x across the rail inset by 8. For
    /// the length slider the inner rail runs from 436 to 696, so x 566 gives 0.5 and a length of
    /// 1650. Input and key state are cleared every frame so nothing reaches the battle below.
    /// </summary>
    public override void Update()
    {
      BattleHud.UpdateScale();
      if (GameMain.IsTouched)
      {
        for (int index = 0; index < FieldNames.Length; ++index)
        {
          if (BattleHud.IsPointerIn(GetSliderRect(index)))
          {
            this.activeSlider = index;
            break;
          }
        }
      }
      bool released = GameMain.IsPointerReleased;
      if (this.activeSlider >= 0)
      {
        Rect rect = GetSliderRect(this.activeSlider);
        this.values[this.activeSlider] = Mathf.RoundToInt(Mathf.Lerp((float) MinValues[this.activeSlider], (float) MaxValues[this.activeSlider], Mathf.InverseLerp(rect.x + 8f, rect.xMax - 8f, BattleHud.PointerPosition.x)));
        this.appearance.Length = this.values[0];
        this.appearance.Thickness = this.values[1];
        this.appearance.Red = this.values[2];
        this.appearance.Green = this.values[3];
        this.appearance.Blue = this.values[4];
        // Moving any colour slider turns the custom colour on.
        if (this.activeSlider >= 2)
          this.appearance.CustomColor = true;
        if (released || !GameMain.IsPointerDown)
        {
          this.activeSlider = -1;
          AimGuide.SaveAppearance(this.prefsKey, this.appearance);
        }
      }
      else if (released && BattleHud.IsPointerIn(ResetColorRect))
      {
        this.appearance.CustomColor = false;
        AimGuide.SaveAppearance(this.prefsKey, this.appearance);
      }
      else if (released)
      {
        // Done, or a release outside the panel, closes the dialog.
        if (BattleHud.IsPointerIn(DoneRect) || !BattleHud.IsPointerIn(PanelRect))
          GameMain.ClearDialog();
      }
      BattleHud.ConsumeInput();
      GameMain.ClearKeyState();
      GameMain.ClearKeyHold();
    }

    public override void Draw(GuiPainter painter)
    {
      BattleHud.UpdateScale();
      ButtonSkin.DrawFrame(BattleHud.ToScreen(PanelRect));
      BattleHud.DrawLabel(this.title, new Rect(305f, 145f, 414f, 34f), 20);
      for (int index = 0; index < FieldNames.Length; ++index)
      {
        Rect rect = GetSliderRect(index);
        int value = this.values[index];
        // Thickness 0 shows its own text instead of a number; length and thickness get a px
        // suffix.
        string valueText = index == 1 && value == 0 ? "Tự động" : $"{value}{(index < 2 ? " px" : "")}";
        BattleHud.DrawLabel($"{FieldNames[index]} {valueText}", new Rect(306f, rect.y, 118f, rect.height), 14);
        BattleHud.DrawSprite("rail", new Rect(rect.x + 8f, rect.center.y - 3f, rect.width - 16f, 6f));
        BattleHud.DrawSprite("cyan", new Rect(Mathf.Lerp(rect.x + 8f, rect.xMax - 8f, Mathf.InverseLerp((float) MinValues[index], (float) MaxValues[index], (float) this.values[index])) - 8f, rect.center.y - 8f, 16f, 16f));
      }
      // The preview line is drawn at least 1 unit thick, in the custom colour or cyan.
      float thickness = Mathf.Max(1, this.appearance.Thickness);
      GUI.DrawTexture(BattleHud.ToScreen(new Rect(429f, 371f - thickness * 0.5f, 270f, thickness)), (Texture) Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0.0f, this.appearance.CustomColor ? this.appearance.Color : Color.cyan, 0.0f, 0.0f);
      ButtonSkin.DrawLabeledFrame(this.appearance.CustomColor ? "Dùng màu mặc định" : "Đang dùng màu mặc định", BattleHud.ToScreen(ResetColorRect));
      ButtonSkin.DrawLabeledFrame("Xong", BattleHud.ToScreen(DoneRect));
    }
  }

  /// <summary>
  /// Serialised with JsonUtility. center matters only while moved is set; size and opacity are
  /// percents.
  /// </summary>
  [Serializable]
  private sealed class ButtonPlacement
  {
    public bool moved;
    public bool hidden;
    public Vector2 center;
    public int size = 100;
    public int opacity = 100;
  }

  /// <summary>
  /// One placement per control index, 34 in all.
  /// </summary>
  [Serializable]
  private sealed class ButtonLayout
  {
    public BattleHud.ButtonPlacement[] buttons = new BattleHud.ButtonPlacement[34];
  }

  /// <summary>
  /// Dialog for moving, resizing, fading and hiding HUD controls of the current theme; every change
  /// goes into the shared cached Layout and is saved.
  /// </summary>
  private sealed class ButtonLayoutEditor : ButtonScreen
  {
    private bool panelAtBottom;
    private Vector2 grabOffset;
    /// <summary>
    /// 0 means no slider is held, 1 the size slider and 2 the opacity slider.
    /// </summary>
    private int activeSlider;
    private bool pressedOnPanel;
    private int selectedIndex = 7;
    private int draggingIndex = -1;

    private float PanelY => this.panelAtBottom ? 451f : 8f;

    private Rect PanelRect => new(166f, this.PanelY, 692f, 117f);

    private Rect RowRect(float x, float y, float width) => new(x, this.PanelY + y, width, 31f);

    private Rect SizeSliderRect => this.RowRect(301f, 43f, 192f);

    private Rect OpacitySliderRect => this.RowRect(301f, 80f, 192f);

    private BattleHud.ButtonPlacement SelectedPlacement => BattleHud.Layout.buttons[this.selectedIndex];

    public override void SwitchToMe() => GameMain.ActiveDialog = this;

    /// <summary>
    /// Steps through control indexes with wrap-around, skipping ones the theme cannot edit; for
    /// example +1 from 33 goes to 0.
    /// </summary>
    private static int StepButtonIndex(int index, int step)
    {
      do
        index = (index + step + 34) % 34;
      while (!IsEditableButton(index));
      return index;
    }

    /// <summary>
    /// Theme 1 cannot edit 14, 15, 28 or 29; the other theme cannot edit 33.
    /// </summary>
    private static bool IsEditableButton(int index) => !BattleHud.IsDefaultTheme ? index != 33 : index != 14 && index != 15 && index != 28 && index != 29;

    public override void Update()
    {
      BattleHud.UpdateScale();
      if (GameMain.IsTouched)
      {
        this.pressedOnPanel = BattleHud.IsPointerIn(this.PanelRect);
        if (BattleHud.IsPointerIn(this.SizeSliderRect))
          this.activeSlider = 1;
        else if (BattleHud.IsPointerIn(this.OpacitySliderRect))
          this.activeSlider = 2;
        else if (!this.pressedOnPanel && !this.TryGrabButton(this.selectedIndex))
        {
          // The selected control is tried first so it wins where controls overlap. The rest are
          // tried as 23 down to 0, then 33 down to 24, skipping 32, so buttons drawn over panels
          // are hit first.
          for (int index = 33; index >= 0; --index)
          {
            int button = (index + 24) % 34;
            if (button != 32 && IsEditableButton(button) && this.TryGrabButton(button))
              break;
          }
        }
      }
      bool released = GameMain.IsPointerReleased;
      if (this.activeSlider != 0)
      {
        Rect rect = this.activeSlider == 1 ? this.SizeSliderRect : this.OpacitySliderRect;
        bool isSize = this.activeSlider == 1;
        // Size maps to 50..200 and opacity to 10..100 along the rail, inset by 8 units.
        int value = Mathf.RoundToInt(Mathf.Lerp(isSize ? 50f : 10f, (float) (isSize ? 200 : 100), Mathf.InverseLerp(rect.x + 8f, rect.xMax - 8f, BattleHud.PointerPosition.x)));
        if (this.activeSlider == 1)
          this.SelectedPlacement.size = value;
        else
          this.SelectedPlacement.opacity = value;
        if (released || !GameMain.IsPointerDown)
        {
          this.activeSlider = 0;
          BattleHud.SaveLayout();
        }
      }
      else if (this.draggingIndex >= 0)
      {
        Vector2 center = BattleHud.PointerPosition + this.grabOffset;
        // The control counts as moved only once its centre shifts more than 2 units, so a tap just
        // selects it.
        if (this.SelectedPlacement.moved || (center - BattleHud.GetControlRect(this.draggingIndex).center).sqrMagnitude > 4f)
        {
          this.SelectedPlacement.center = center;
          this.SelectedPlacement.moved = true;
        }
        if (released || !GameMain.IsPointerDown)
        {
          // On release the stored centre is replaced by the centre ApplyPlacement actually
          // produced, so clamping at the screen edge is kept.
          if (this.SelectedPlacement.moved)
            this.SelectedPlacement.center = BattleHud.GetControlRect(this.draggingIndex).center;
          this.draggingIndex = -1;
          BattleHud.SaveLayout();
        }
      }
      else if (released && this.pressedOnPanel)
      {
        // Row buttons act on release only when the press also began on the panel: previous, next,
        // hide, move panel, done, reset selected, reset all.
        if (BattleHud.IsPointerIn(this.RowRect(175f, 6f, 45f)))
          this.selectedIndex = StepButtonIndex(this.selectedIndex, -1);
        else if (BattleHud.IsPointerIn(this.RowRect(464f, 6f, 45f)))
          this.selectedIndex = StepButtonIndex(this.selectedIndex, 1);
        else if (BattleHud.IsPointerIn(this.RowRect(520f, 6f, 102f)))
        {
          this.SelectedPlacement.hidden = !this.SelectedPlacement.hidden;
          BattleHud.SaveLayout();
        }
        else if (BattleHud.IsPointerIn(this.RowRect(628f, 6f, 105f)))
          this.panelAtBottom = !this.panelAtBottom;
        else if (BattleHud.IsPointerIn(this.RowRect(738f, 6f, 111f)))
        {
          BattleHud.SaveLayout();
          GameMain.ClearDialog();
        }
        else if (BattleHud.IsPointerIn(this.RowRect(520f, 43f, 329f)))
        {
          BattleHud.Layout.buttons[this.selectedIndex] = BattleHud.CreateDefaultPlacement(this.selectedIndex);
          BattleHud.SaveLayout();
        }
        else if (BattleHud.IsPointerIn(this.RowRect(520f, 80f, 329f)))
          ResetAllPlacements();
      }
      if (released)
        this.pressedOnPanel = false;
      BattleHud.ConsumeInput();
      GameMain.ClearKeyState();
      GameMain.ClearKeyHold();
    }

    /// <summary>
    /// Hidden controls can still be grabbed because the hit test ignores the hidden flag.
    /// </summary>
    private bool TryGrabButton(int index)
    {
      Rect rect = BattleHud.GetControlRect(index);
      if (!BattleHud.IsButtonHit(index, rect, BattleHud.PointerPosition, true))
        return false;
      this.selectedIndex = this.draggingIndex = index;
      this.grabOffset = rect.center - BattleHud.PointerPosition;
      return true;
    }

    private static void ResetAllPlacements()
    {
      for (int index = 0; index < 34; ++index)
        BattleHud.Layout.buttons[index] = BattleHud.CreateDefaultPlacement(index);
      BattleHud.SaveLayout();
    }

    private static void DrawEditorLabel(Rect rect, string text) => ButtonSkin.DrawLabeledFrame(text, BattleHud.ToScreen(rect));

    private static void DrawEditorSlider(Rect rect, float fraction)
    {
      Rect rail = new(rect.x + 8f, rect.center.y - 3f, rect.width - 16f, 6f);
      BattleHud.DrawSprite("rail", rail);
      BattleHud.DrawSprite("cyan", new Rect(Mathf.Lerp(rail.x, rail.xMax, fraction) - 9f, rect.center.y - 9f, 18f, 18f));
    }

    /// <summary>
    /// Draws panels first and buttons over them, leaving the selected control for last, with a cyan
    /// frame 3 units outside its rect.
    /// </summary>
    public override void Draw(GuiPainter painter)
    {
      BattleHud.UpdateScale();
      painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
      painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
      for (int index = 24; index < 34; ++index)
      {
        if (index != this.selectedIndex && index != 32 && IsEditableButton(index))
          DrawEditorSlot(index);
      }
      for (int index = 0; index < 24; ++index)
      {
        if (index != this.selectedIndex && IsEditableButton(index))
          DrawEditorSlot(index);
      }
      Rect rect = BattleHud.GetControlRect(this.selectedIndex);
      GUI.DrawTexture(BattleHud.ToScreen(new Rect(rect.x - 3f, rect.y - 3f, rect.width + 6f, rect.height + 6f)), (Texture) Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0.0f, Color.cyan, 2f, 4f);
      DrawEditorSlot(this.selectedIndex);
      ButtonSkin.DrawFrame(BattleHud.ToScreen(this.PanelRect));
      DrawEditorLabel(this.RowRect(175f, 6f, 45f), "‹");
      BattleHud.DrawLabel(GetButtonTitle(this.selectedIndex), this.RowRect(221f, 6f, 242f), 18);
      DrawEditorLabel(this.RowRect(464f, 6f, 45f), "›");
      DrawEditorLabel(this.RowRect(520f, 6f, 102f), this.SelectedPlacement.hidden ? "Hiện" : "Ẩn");
      DrawEditorLabel(this.RowRect(628f, 6f, 105f), this.panelAtBottom ? "Lên trên" : "Xuống dưới");
      DrawEditorLabel(this.RowRect(738f, 6f, 111f), "Xong");
      BattleHud.DrawLabel("Cỡ " + this.SelectedPlacement.size.ToString() + "%", this.RowRect(175f, 43f, 125f), 16);
      BattleHud.DrawLabel("Độ rõ " + this.SelectedPlacement.opacity.ToString() + "%", this.RowRect(175f, 80f, 125f), 16);
      DrawEditorSlider(this.SizeSliderRect, Mathf.InverseLerp(50f, 200f, (float) this.SelectedPlacement.size));
      DrawEditorSlider(this.OpacitySliderRect, Mathf.InverseLerp(10f, 100f, (float) this.SelectedPlacement.opacity));
      DrawEditorLabel(this.RowRect(520f, 43f, 329f), "Đặt lại mục đang chọn");
      DrawEditorLabel(this.RowRect(520f, 80f, 329f), "Đặt lại toàn bộ");
    }

    /// <summary>
    /// Theme 1 gives the power buttons 12 and 13 their own titles.
    /// </summary>
    private static string GetButtonTitle(int index)
    {
      if (BattleHud.IsDefaultTheme && index == 12)
        return "Giảm lực";
      return BattleHud.IsDefaultTheme && index == 13 ? "Tăng lực" : BattleHud.ButtonTitles[index];
    }

    /// <summary>
    /// Draws the preview of each panel-like control 24 to 33 using the same renderers as the battle
    /// view.
    /// </summary>
    private static void DrawEditorButton(int index, Rect rect)
    {
      Player player = PlayerManager.GetCurrentPlayer();
      switch (index)
      {
        case 24:
          UnitRenderer.DrawUnits(BattleHud.ToScreen(rect), player);
          break;
        case 25:
          FrameArrowRenderer.DrawWindBadge(BattleHud.ToScreen(rect), BattleScene.WindX, BattleScene.WindY, BattleScene.WindSpeed);
          break;
        case 26:
          BattleChatPanel.DrawRecentLines(BattleHud.ToScreen(rect));
          break;
        case 27:
          if (BattleHud.IsDefaultTheme)
          {
            BattleHud.DrawPowerPanel(player, true);
            break;
          }
          BattleOverlay.DrawForcePanel(player);
          break;
        case 28:
        case 29:
          BattleOverlay.DrawForceSlot(index - 28, player, true);
          break;
        case 30:
          if (BattleHud.IsDefaultTheme)
          {
            BattleHud.DrawZoomPanel();
            break;
          }
          EnhanceSlider.DrawSlider(BattleHud.ToScreen(rect), MapZoom.CurrentZoom, MapZoom.EffectiveScale * 100f);
          break;
        case 33:
          BattleHud.DrawAngle(player);
          break;
        case 31:
        case 32:
          ButtonSkin.DrawFrame(BattleHud.ToScreen(rect));
          BattleHud.DrawLabel(index == 32 ? "Chat trong trận" : "Âm lượng", rect, 18);
          break;
        default:
          return;
      }
    }

    /// <summary>
    /// Hidden controls are drawn at 22% alpha in place of their opacity; an empty item slot shows
    /// its number from 1 to 5.
    /// </summary>
    private static void DrawEditorSlot(int index)
    {
      Rect rect = BattleHud.GetControlRect(index);
      Color previous = BattleHud.TintButton(index);
      if (BattleHud.IsButtonHidden(index))
        GUI.color = new Color(1f, 1f, 1f, 0.22f);
      if (index >= 24)
        DrawEditorButton(index, rect);
      else if (index >= 19)
      {
        int slot = index - 19;
        Item item = BattleHud.GetItemAt(slot);
        PanelFrame.DrawPanel(BattleHud.ToScreen(rect), BattleHud.scale * GuiPainter.uiScale, item != null, false, new Color?(), 0);
        if (!BattleHud.DrawItemSlot(item, rect))
          BattleHud.DrawLabel((slot + 1).ToString(), rect, 16);
      }
      else if (index == 18)
        LobbyButtons.DrawLobbyButton("volume", BattleHud.ToScreen(rect));
      else if (index == 16)
        SkillHud.DrawSkillIcon(UnitActionStatus.GetActionKind(PlayerManager.GetCurrentPlayer()), BattleHud.ToScreen(rect));
      else if (BattleHud.IsDefaultTheme)
      {
        string sprite = BattleHud.GetSpriteName(index);
        if (sprite == "arrow")
          BattleHud.DrawArrow(rect, BattleHud.GetArrowRotation(index), true);
        else
          BattleHud.DrawSprite(sprite, rect);
        if (index == 12 || index == 13)
          BattleHud.DrawLabel(index == 12 ? "−" : "+", rect, 21);
      }
      else
        BattleOverlay.DrawButtonContent(index, rect, true, false);
      GUI.color = previous;
    }
  }
}
