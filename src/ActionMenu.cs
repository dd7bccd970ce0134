/*
 * Runs a tabbed, scrollable list menu and carries out the button actions it raises. Open picks the
 * current mode's tab labels, lays out the panel and resets per-tab memory. Enter resets the other
 * panels and the input counters. Each frame, Update first passes control to whichever overlay
 * panel claims this menu; otherwise it handles back and confirm keys, tab switching through
 * HandleTabInput, and row selection, dragging and flicking through HandleSelectionInput. Those
 * methods share selectedIndex, SubMode, scrollOffset/ScrollOffset, IsEditing and the per-tab
 * SavedSelections. Buttons built with this object as handler call perform with an id, which sends
 * server requests, edits the player's gem socket and merge arrays, or opens a text prompt whose OK
 * button calls perform again with a follow-up id.
 */
using UnityEngine;

public partial class ActionMenu : IActionHandler
{
    /// <summary>
    /// Target and rectangle passed to SkillHud.HandleSkillTooltip in Update while a row's action
    /// buttons are open; that call can use up the whole frame.
    /// </summary>
    private Item clipTarget;
    private Rect clipRect;

    private const sbyte tabStage = 0;

    private const sbyte tabEquip = 1;

    private const sbyte tabCraft = 2;

    private const sbyte tabShop = 3;

    private const sbyte tabSell = 4;

    private const sbyte tabGift = 5;

    private const sbyte tabBuy = 6;

    private const sbyte tabCount = 7;

    public const int ActionCode0 = 0;

    public const int ActionCode1 = 1;

    public const int ActionCode2 = 2;

    public const int ActionCode4 = 4;

    public const int ActionCode5 = 5;

    public const int ActionCode6 = 6;

    public const int ActionCode7 = 7;

    public const int ActionCode8 = 8;

    public const int ActionCode9 = 9;

    public const int ActionCode10 = 10;

    public const int ActionCode11 = 11;

    public const int ActionCode12 = 12;

    public const int ActionCode13 = 13;

    public const int ActionCode14 = 14;

    public const int ActionCode15 = 15;

    public const int ActionCode16 = 16;

    public const int ActionCode17 = 17;

    public const int ActionCode18 = 18;

    public const int ActionCode19 = 19;

    public const int ActionCode20 = 20;

    public const int ActionCode21 = 21;

    public const int ActionCode22 = 22;

    public const int ActionCode23 = 23;

    public const int ActionCode24 = 24;

    public const int ActionCode25 = 25;

    public const int ActionCode26 = 26;

    public const int ActionCode27 = 27;

    public const int ActionCode28 = 28;

    public const int ActionCode29 = 29;

    private const sbyte lastTab = 7;

    /// <summary>
    /// While false, Update returns before handling any input. Enter sets it to true.
    /// </summary>
    public bool isActive;

    /// <summary>
    /// Left edge of the action button row used by HandleEntryInput and HandleSelectionInput. The
    /// layout methods set it to 0 for the left side, or to originX - 2 for the right side.
    /// </summary>
    public int OffsetX;

    public int OffsetY;

    public int PanelWidth;

    public int ListBottom;

    public int RowHeight;

    public int ItemSpacing;

    /// <summary>
    /// Pixel offset of the list top, kept within 0..maxScroll. The row under a touch is computed
    /// from it as (scrollOffset + TouchY - originY) / RowHeight.
    /// </summary>
    public int scrollOffset;

    /// <summary>
    /// Second scroll offset that follows the finger during a drag and may leave 0..maxScroll.
    /// HandleSelectionInput uses its out-of-range value to detect overscroll and to snap back on
    /// release.
    /// </summary>
    public int ScrollOffset;

    public int dragStartX;

    public int dragStartY;

    /// <summary>
    /// Largest scroll offset, set by ResetScroll to RowCount * RowHeight - ContentHeight and raised
    /// to 0 when the list fits. For example, 20 rows of 24 px in a 240 px area give 240.
    /// </summary>
    public int maxScroll;

    public int pressFrames;

    /// <summary>
    /// Per-tab scroll offsets that ResetScroll restores. Open sizes this array to the current
    /// mode's tab count, so SubMode must stay below that count.
    /// </summary>
    public int[] SavedScrollOffsets;

    /// <summary>
    /// Set by the layout methods: 0 for the left side, or ScreenWidth - PanelWidth for the right
    /// side. In modes 0 and 1, HandleTabInput keeps CurrentIndex across ResetTab and copies it
    /// here.
    /// </summary>
    public int TargetIndex;

    public int CurrentIndex;

    public int gridOffsetX;

    public int contentX;

    public int contentY;

    public int contentMaxX;

    public int contentMaxY;

    public int lastDragDelta;

    public static Texture2 IconShield;

    public static Texture2 IconSword;

    public static Texture2 IconBag;

    public static Texture2 IconGold;

    public static Texture2 IconApp;

    public static Texture2 ArrowSprite;

    private MenuButton slotHover;

    /// <summary>
    /// Selects this menu's row in ModeLabels and many mode-specific branches. SubMode is the index
    /// of the current tab within that row.
    /// </summary>
    public int Mode;

    public int SubMode;

    public int gridStartX;

    public int TabGap;

    /// <summary>
    /// Last tab chosen per mode, with -1 meaning none yet. Open reads LastSubTabs[Mode], so
    /// ResetSubSelections must run before the first Open.
    /// </summary>
    public int[] LastSubTabs;

    private string[][] TabLabels;

    /// <summary>
    /// Column indices for the selected row in Mode 21, tab 0. They are built by UpdateFilter and
    /// bound the left/right wrap in UpdateSubSelection.
    /// </summary>
    private int[] filteredIndices;

    public static string[][] StaticRows;

    public static int[] MaxLevels;

    public static int[] CurrentLevels;

    public string[][] tabRows;

    public string[][][] ModeLabels;

    public static Texture2 FrameTexture;

    public static int currencyCountA;

    public static int currencyCountB;

    public int RowCount;

    /// <summary>
    /// Selected row remembered per tab. Every tab switch restores selectedIndex from here, and key
    /// moves write it back.
    /// </summary>
    private int[] SavedSelections;

    private Item selectedItem;

    public ProfileRecord CurrentPartner;

    public ProfileRecord[] entryList;

    public ProfileRecord[] PartyMembers;

    public ObjectList PrimaryList;

    public ObjectList SecondaryList;

    public Item[] SlotItems;

    public Item[] BagItems;

    public MenuButton HighlightOverlay;

    public MenuButton summaryPanel;

    public static Texture2 IconHeart;

    public static Texture2 IconSlot1;

    public static Texture2 IconSlot2;

    public static Texture2 IconSlot3;

    public static Texture2 IconSlot4;

    public static Texture2 IconSlot5;

    public static Texture2 IconSlot6;

    public static Texture2 IconSlot7;

    public static Texture2 IconSlot8;

    public static Texture2 IconSlot9;

    public static Texture2 IconMoney;

    public static Texture2 BadgeTexture;

    /// <summary>
    /// Earliest real time at which LoadCurrencyIcons may try loading again.
    /// </summary>
    private static float nextIconRefresh;

    public static Texture2 IconPotion;

    public static Texture2 IconScroll;

    public static Texture2 IconKey;

    public static Texture2 EmptySlotSprite;

    public static Texture2[] ItemIcons;

    public sbyte CurrentIndex2;

    public sbyte MaxLevel;

    private int layoutSide;

    public int originX;

    public int originY;

    public int ContentWidth;

    public int ContentHeight;

    public ChatPopup Tooltip;

    public int rowCount;

    public int[] pendingIds;

    private int lastSelected;

    public int maxSelect;

    private int pressOffsetX;

    /// <summary>
    /// Row under the cursor, or -1 for none. Many perform cases send it to the server as a slot
    /// number.
    /// </summary>
    private int selectedIndex;

    /// <summary>
    /// Column inside the selected row used by Mode 21 navigation. -1 means no column.
    /// </summary>
    private int FocusIndex;

    /// <summary>
    /// True when the selected row has sub-columns. On non-touch devices this stops tab switching,
    /// and wrapping above the first row then leaves no row selected.
    /// </summary>
    private bool hasSubFocus;

    public bool allowMulti;

    public bool IsInteractive;

    private bool dragLocked;

    public bool ShowDetail;

    private int dragFrames;

    private int dragOriginY;

    /// <summary>
    /// Last three pointer Y samples, newest at index 0. Release uses them to measure flick speed.
    /// </summary>
    private int[] dragHistory = new int[3];

    /// <summary>
    /// True while a drag on the list is in progress. HandleTabInput ignores all input while it is
    /// set.
    /// </summary>
    private bool isActive2;

    /// <summary>
    /// Set when a press starts while momentum is still running. Such a press does not select a row
    /// by holding, and its release adds no new momentum.
    /// </summary>
    private bool dragFlick;

    private bool dragOverscroll;

    private int fireDelay;

    /// <summary>
    /// Set on release to -1000, 0 or 1000 from the flick speed, and cleared when the next drag
    /// starts.
    /// </summary>
    private int ScrollMomentum;

    /// <summary>
    /// Frames the plus or minus area has been held since the last step. HandleScrollInput compares
    /// it with holdThreshold to auto-repeat.
    /// </summary>
    private int holdFrames;

    /// <summary>
    /// Hold frames needed before the next auto-repeat step. It starts at 4 and drops by one per
    /// step down to 0, so repeats speed up.
    /// </summary>
    private int holdThreshold;

    /// <summary>
    /// Set when HandleScrollInput changed Quantity this frame, so the same release is not also
    /// taken as a tap on a row.
    /// </summary>
    private bool scrolledThisFrame;

    /// <summary>
    /// Content position captured at the start of a pointer drag in DragContent. Later frames add
    /// the finger offset to this base.
    /// </summary>
    private int dragBaseX;

    private int dragBaseY;

    private bool dragCaptured;

    public ChatBubble currentMessage;

    public int repeatCount;

    public string[][] DetailLines;

    public string headerText;

    public string StatusText;

    public int ChatStartIndex;

    private int anchorX;

    private int anchorY;

    private bool CanNavigate;

    /// <summary>
    /// One toggle per price range, flipped by action 1201 and sent to the server with the row
    /// index.
    /// </summary>
    public bool[] ToggleStates = new bool[PriceRanges.Length];

    private bool IsWaiting;

    /// <summary>
    /// Top Y of the action button row. Buttons are 42 x 24 px, start at OffsetX + entryGap and are
    /// spaced entryGap px apart.
    /// </summary>
    private int entryTopY;

    private int entryLeftX;

    private int entryGap;

    /// <summary>
    /// Index of the action button focused by keys or by the finger. It wraps at both ends in
    /// HandleEntryInput.
    /// </summary>
    private int activeSlot;

    private int DragOffset;

    private int ScrollPosition;

    public ObjectList ActionMenu2 = new ObjectList();

    private string[] optionLabels = new string[] { "HP", "Giáp", "Tấn công", "Lucky", "Đồng đội", "Hiệu quả nạp" };

    private Player PreviewPlayer;

    /// <summary>
    /// Amount changed by the plus and minus areas in HandleScrollInput, never below 1. Enter resets
    /// it to 1.
    /// </summary>
    private int Quantity;

    private int AvailablePoints;

    private int[] StatTotals;

    private int[] StatLevels = new int[6];

    public static Texture2 IconFrameLarge;

    public static Texture2 IconFrameSmall;

    private int cachedLayout;

    public static int StaticWidthA;

    public static int StaticWidthB;

    public static int StaticColumnA;

    public static int StaticColumnB;

    public static int StaticRowA;

    public static int StaticRowB;

    public static int StaticPadA;

    public static int StaticPadB;

    public static int StaticGapA;

    public static int StaticGapB;

    public static int StaticCapA;

    public static int RenderedLineCount;

    public static int StaticCapC;

    public static int StaticCapD;

    public static int StaticCapE;

    public static int StaticCapF;

    public static int StaticCapG;

    private int CurrentLineY;

    private int touchStartY;

    private int touchLastX;

    private int touchLastY;

    private int touchDeltaX;

    private int touchDeltaY;

    private int touchDeltaZ;

    public bool HasPendingSelect;

    public bool IsEditing;

    public bool isSelecting;

    private int hoverIndex;

    private int hoverSub;

    public bool IsEnteringRoom;

    private int cursorState;

    private int cursorTimer;

    private string[] entryNames;

    private string[] ItemNames;

    private ObjectList actionMenu;

    private string[][] entryLabels;

    private sbyte entryKind;

    public PagedItemPanel activeDialog;

    private bool dialogOpen;

    private bool confirmPending;

    private bool cancelPending;

    private bool closeRequested;

    public ObjectList FriendList;

    public ObjectList RoomList;

    public ObjectList ItemList;

    private Player itemIndex;

    public DialogText craftResult;

    private ObjectList detailList;

    private string[] ActionLabels;

    private string[] tagValues;

    private int SelectedRowHeight;

    private int scrollSpeed;

    private int menuWidth;

    public int[] CharacterIds;

    public int[] ownedIndices = new int[6];

    public sbyte[] StatIncrements = new sbyte[6];

    private bool hasExtraLine;

    public bool HasPartner;

    public static string ScreenTitle;

    private int[] RarityColors = new int[] { 3519802, 15778841, 15022389 };

    public static int[] SlotIds;

    public static int[] SlotTypes;

    public static int[] SlotCurrentValues;

    public static int[] SlotMaxValues;

    public ObjectList BackpackItems;

    public ObjectList ChestItems;

    public bool IsLocked;

    public bool IsReady;

    public bool IsLocked2;

    public bool showDescription;

    public int ChestIndex;

    public int BackpackIndex;

    public Player previousScreen;

    /// <summary>
    /// Loads six icons, /item/0.png through /item/5.png, only when the array is null. After
    /// UnloadItemIcons, the next call loads them again.
    /// </summary>
    public static void LoadItemIcons()
    {
        if (ItemIcons == null)
        {
            ItemIcons = new Texture2[6];
            for (int i = 0; i < ItemIcons.Length; i++)
            {
                ItemIcons[i] = GameMain.LoadImage(string.Concat("/item/", i.ToString(), ".png"));
            }
        }
    }

    public static void UnloadItemIcons()
    {
        ItemIcons = null;
    }

    /// <summary>
    /// Returns at once when both currency textures are loaded. Otherwise it retries at most every
    /// 0.5 s of real time and reloads only the missing ones. For example, a failed attempt at 3.0 s
    /// blocks calls until 3.5 s.
    /// </summary>
    public static void LoadCurrencyIcons()
    {
        if (IconMoney != null && IconMoney.Texture != null && BadgeTexture != null && BadgeTexture.Texture != null)
        {
            return;
        }
        if (Time.realtimeSinceStartup < nextIconRefresh)
        {
            return;
        }
        nextIconRefresh = Time.realtimeSinceStartup + 0.5f;
        // Checks each icon on its own, so a texture that is already loaded is not reloaded.
        if (IconMoney == null || IconMoney.Texture == null)
        {
            IconMoney = GameMain.LoadImage("/imgMoney.png");
        }
        if (BadgeTexture == null || BadgeTexture.Texture == null)
        {
            BadgeTexture = GameMain.LoadImage("/imgDiamond.png");
        }
    }

    /// <summary>
    /// Loads the popup frames and small icons on every call, replacing any earlier textures.
    /// </summary>
    public static void LoadPopupIcons()
    {
        IconFrameLarge = GameMain.LoadImage("/gui/imgPopup2.png");
        IconFrameSmall = GameMain.LoadImage("/gui/imgPopup1.png");
        IconApp = GameMain.LoadImage("/gui/icon.png");
        ArrowSprite = GameMain.LoadImage("/gui/stat.png");
    }

    /// <summary>
    /// One entry per mode in ModeLabels, all -1, so Open falls back to tab 0 for every mode.
    /// </summary>
    public void ResetSubSelections()
    {
        LastSubTabs = new int[ModeLabels.Length];
        for (int i = 0; i < LastSubTabs.Length; i++)
        {
            LastSubTabs[i] = -1;
        }
    }

    public void SetIcon(int index, Texture2 icon)
    {
    }

    /// <summary>
    /// Lays out a panel with its top at 30 px and a height of ListBottom - 52, either at the left
    /// edge (side 0) or right-aligned (side 1). For example, with ScreenWidth 320 and PanelWidth
    /// 160, side 1 gives ContentWidth 156, originX 164, OffsetX 162 and TargetIndex 160.
    /// </summary>
    private void ConfigureSmallLayout()
    {
        if (layoutSide == 0)
        {
            originX = 2;
            originY = 30;
            ContentWidth = PanelWidth - 4;
            ContentHeight = ListBottom - 52;
            CurrentIndex = ContentWidth;
            TargetIndex = 0;
            OffsetX = 0;
        }
        else if (layoutSide == 1)
        {
            ContentWidth = PanelWidth - 4;
            originX = GameMain.ScreenWidth - ContentWidth;
            originY = 30;
            ContentHeight = ListBottom - 52;
            OffsetX = originX - 2;
            CurrentIndex = -(GameMain.ScreenWidth + PanelWidth);
            TargetIndex = GameMain.ScreenWidth - PanelWidth;
        }
        // Mode 4 gains 20 px of list height in this layout.
        if (Mode == 4)
        {
            ContentHeight = ListBottom - 32;
        }
    }

    /// <summary>
    /// Same placement as ConfigureSmallLayout, but with the top at 60 px and a height of ListBottom
    /// - 81, leaving room for the tab strip.
    /// </summary>
    private void ConfigureLargeLayout()
    {
        if (layoutSide == 0)
        {
            originX = 2;
            originY = 60;
            ContentWidth = PanelWidth - 4;
            ContentHeight = ListBottom - 81;
            CurrentIndex = ContentWidth;
            TargetIndex = 0;
            OffsetX = 0;
        }
        else if (layoutSide == 1)
        {
            ContentWidth = PanelWidth - 4;
            originX = GameMain.ScreenWidth - ContentWidth;
            originY = 60;
            ContentHeight = ListBottom - 81;
            OffsetX = originX - 2;
            CurrentIndex = -(GameMain.ScreenWidth + PanelWidth);
            TargetIndex = GameMain.ScreenWidth - PanelWidth;
        }
    }

    /// <summary>
    /// Reopens the menu for the current Mode on the given side. It restores the last tab, sets the
    /// panel to full screen height, builds the tab strip and resets each tab's remembered row.
    /// </summary>
    public void Open(int side)
    {
        ClearSelection();
        SubMode = 0;
        // Restores the tab last used in this mode; -1 keeps tab 0.
        if (LastSubTabs[Mode] != -1)
        {
            SubMode = LastSubTabs[Mode];
        }
        PanelWidth = ItemCellWidth;
        ListBottom = GameMain.ScreenHeight;
        OffsetY = 0;
        RowHeight = 24;
        layoutSide = side;
        // Open always uses the large layout; menuWidth keeps the resulting content width.
        ConfigureLargeLayout();
        menuWidth = ContentWidth;
        TabLabels = ModeLabels[Mode];
        // More than four tabs get narrower 35 px slots instead of 42 px.
        if (TabLabels.Length > 4)
        {
            ItemSpacing = 35;
        }
        else
        {
            ItemSpacing = 42;
        }
        // Centers the tab strip in the content. For example, originX 2, ContentWidth 156 and three
        // 42 px tabs give 2 + 78 - 63 = 17. TabGap spreads the rest of PanelWidth over four gaps:
        // (160 - 126) / 4 = 8.
        gridStartX = originX + ContentWidth / 2 - TabLabels.Length * ItemSpacing / 2;
        TabGap = (PanelWidth - TabLabels.Length * ItemSpacing) / (TabLabels.Length + 1);
        // The per-tab arrays are rebuilt here, so selections and scroll offsets from a previous
        // Open are dropped.
        SavedSelections = new int[TabLabels.Length];
        SavedScrollOffsets = new int[TabLabels.Length];
        for (int i = 0; i < TabLabels.Length; i++)
        {
            // With GameMain.IsTouchDevice no row starts selected. Otherwise each tab starts on row 0.
            SavedSelections[i] = ((!GameMain.IsTouchDevice) ? 0 : (-1));
        }
        // Outside Modes 19 and 20, every filled GemSocketItems slot first clears hex on the ewx entry its
        // Cost indexes, then is emptied. Cost has to be read before the slot is set to null.
        if (Mode != 19 && Mode != 20)
        {
            if (Player.GemSocketItems[0] != null)
            {
                Player.Inventory[Player.GemSocketItems[0].Cost].IsMarked = false;
                Player.GemSocketItems[0] = null;
            }
            if (Player.GemSocketItems[1] != null)
            {
                Player.Inventory[Player.GemSocketItems[1].Cost].IsMarked = false;
                Player.GemSocketItems[1] = null;
            }
            if (Player.GemSocketItems[2] != null)
            {
                Player.Inventory[Player.GemSocketItems[2].Cost].IsMarked = false;
                Player.GemSocketItems[2] = null;
            }
            if (Player.GemSocketItems[3] != null)
            {
                Player.Inventory[Player.GemSocketItems[3].Cost].IsMarked = false;
                Player.GemSocketItems[3] = null;
            }
        }
    }

    /// <summary>
    /// Prepares the menu for display. It resets the shared overlay panels, the hold and cursor
    /// counters, Quantity and the last selection, places the highlight overlay and makes the menu
    /// active.
    /// </summary>
    public void Enter()
    {
        MainMenuUi.ResetMenuState();
        ShopWindow.ResetState();
        // The clan panel is reset only when this object is the main menu.
        if (this == GameMain.Menu)
        {
            ClanPanel.Reset();
        }
        GemWorkshop.ResetState();
        SelectedRowHeight = RowHeight;
        holdFrames = 0;
        // The first auto-repeat step on plus or minus needs more than 4 held frames.
        holdThreshold = 4;
        // cursorState -1 hides the plus/minus press marker, and cursorTimer -1 means it is not
        // counting down.
        cursorTimer = -1;
        cursorState = -1;
        Quantity = 1;
        lastSelected = -1;
        if (GameMain.IsTouchDevice)
        {
            // With GameMain.IsTouchDevice the overlay sits at (156,3). Otherwise it sits 19 px in from the
            // bottom-right corner.
            HighlightOverlay.PosX = 156;
            HighlightOverlay.PosY = 3;
        }
        else
        {
            HighlightOverlay.PosX = GameMain.ScreenWidth - 19;
            HighlightOverlay.PosY = GameMain.ScreenHeight - 19;
        }
        isActive = true;
        // A pending selection blocks every branch of Update, so it is cleared here.
        HasPendingSelect = false;
        if (this == GameMain.Menu)
        {
            // The haptic cue plays only for the main menu.
            Haptics.Play(Haptics.lld, 10f);
        }
    }

    /// <summary>
    /// Acts only when a row is selected, and only on tab 0. It picks action 1003 when the selected
    /// shop entry has an Amount, otherwise 1004 when it has Capacity.
    /// </summary>
    private void CheckItemUse()
    {
        if (selectedIndex == -1)
        {
            return;
        }
        // Clears key and hold state first so the press that triggered the use does not also act
        // elsewhere this frame.
        GameMain.ClearKeyState();
        GameMain.ClearKeyHold();
        switch (SubMode)
        {
            case 0:
                if (Player.ShopTabs[SubMode][selectedIndex].Amount > 0)
                {
                    perform(1003, null);
                }
                else if (Player.ShopTabs[SubMode][selectedIndex].Capacity > 0)
                {
                    perform(1004, null);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Changes Quantity from the plus area at (36,32) and the minus area at (116,32), each 24 x 21
    /// px. This works only in modes 0 and 1, on tabs 0 and 2, and only while a row is selected.
    /// </summary>
    public void HandleScrollInput()
    {
        scrolledThisFrame = false;
        if (GameMain.IsTouchDevice)
        {
            // cursorState marks the last pressed button: 0 is plus and 1 is minus. With
            // GameMain.IsTouchDevice it shows for 5 frames, then returns to -1.
            if (cursorTimer > 0)
            {
                cursorTimer--;
            }
            else
            {
                cursorState = -1;
            }
        }
        // The cursor timer above counts down in every mode; the Quantity changes below apply only
        // here.
        if ((Mode != 0 && Mode != 1) || (SubMode != 0 && SubMode != 2))
        {
            return;
        }
        // A release gives exactly one step and resets the hold counters, so the next hold starts
        // slow again.
        if (GameMain.IsPointerReleased)
        {
            holdFrames = 0;
            holdThreshold = 4;
            if (GameMain.IsTouchInArea(36, 32, 24, 21))
            {
                GameMain.ResetTouchState();
                if (selectedIndex != -1)
                {
                    Quantity++;
                    cursorState = 0;
                    cursorTimer = 5;
                    scrolledThisFrame = true;
                }
            }
            else if (GameMain.IsTouchInArea(116, 32, 24, 21))
            {
                GameMain.ResetTouchState();
                if (selectedIndex != -1)
                {
                    Quantity--;
                    if (Quantity < 1)
                    {
                        Quantity = 1;
                    }
                    cursorState = 1;
                    cursorTimer = 5;
                    scrolledThisFrame = true;
                }
            }
        }
        else if (GameMain.IsPointerDown)
        {
            // While held, a step fires when holdFrames exceeds holdThreshold, and each step lowers
            // the threshold by one. Gaps between steps are therefore 5, 4, 3, 2 frames, then one
            // step every frame.
            holdFrames++;
            if (GameMain.IsTouchInArea(36, 32, 24, 21))
            {
                if (selectedIndex != -1 && holdFrames > holdThreshold)
                {
                    if (holdThreshold > 0)
                    {
                        holdThreshold--;
                    }
                    holdFrames = 0;
                    Quantity++;
                    cursorState = 0;
                    cursorTimer = 5;
                    scrolledThisFrame = true;
                }
            }
            else if (GameMain.IsTouchInArea(116, 32, 24, 21) && selectedIndex != -1 && holdFrames > holdThreshold)
            {
                if (holdThreshold > 0)
                {
                    holdThreshold--;
                }
                holdFrames = 0;
                Quantity--;
                if (Quantity < 1)
                {
                    Quantity = 1;
                }
                cursorState = 1;
                cursorTimer = 5;
                scrolledThisFrame = true;
            }
        }
    }

    /// <summary>
    /// Draws the stack count only for counts above 1, so single items show no number.
    /// </summary>
    private static void DrawCount(GuiPainter painter, int count, int x, int y)
    {
        if (count > 1)
        {
            TextStyle.WhiteText.DrawString(painter, count.ToString(), x, y, 0);
        }
    }

    /// <summary>
    /// Each frame, input goes to the first overlay panel that claims this menu, unless a selection
    /// is pending; each of those branches ends the frame.
    /// </summary>
    public void Update()
    {
        if (TradeWindow.IsTradeActive(this) && !HasPendingSelect)
        {
            TradeWindow.Tick(this);
            return;
        }
        if (LobbyMenuView.IsPanelAvailable(this) && !HasPendingSelect)
        {
            LobbyMenuView.HandleInput(this);
            return;
        }
        if (ShopWindow.ShouldShowShop(this) && !HasPendingSelect)
        {
            ShopWindow.UpdateShop(this);
            return;
        }
        if (GemWorkshop.IsWorkshopOpen(this) && !HasPendingSelect)
        {
            GemWorkshop.Update(this);
            return;
        }
        if (MainMenuUi.IsMenuTargetValid(this) && !HasPendingSelect)
        {
            MainMenuUi.HandleInput(this);
            return;
        }
        // While action buttons are open, the skill tooltip may use up the frame's input.
        if (isActive && !HasPendingSelect && IsEditing && !Toast.IsActive && SkillHud.HandleSkillTooltip(clipTarget, clipRect))
        {
            return;
        }
        // With a pending selection, an inactive menu or a visible toast, the list takes no input.
        if (HasPendingSelect || !isActive || Toast.IsActive)
        {
            return;
        }
        // A scrolling dialog takes all input, and key state is cleared so the list underneath does
        // not also react.
        if (activeDialog != null && activeDialog.isScrolling)
        {
            activeDialog.HandleInput();
            GameMain.ClearKeyState();
            GameMain.ClearKeyHold();
            return;
        }
        // Key 13 closes the open action buttons if there are any; otherwise it closes the whole
        // menu.
        if (GameMain.KeyPressed[13])
        {
            if (IsEditing)
            {
                Cancel();
            }
            else
            {
                CloseMenu();
            }
            GameMain.ClearKeyState();
            return;
        }
        // Keys 12 and 5 open the action buttons on the selected row and focus the first button.
        if (GameMain.KeyPressed[12] || GameMain.KeyPressed[5])
        {
            if (!IsEditing && selectedIndex != -1)
            {
                IsEditing = true;
                isSelecting = true;
                fireDelay = 1;
                DragOffset = (ScrollPosition = 0);
                activeSlot = 0;
                GameMain.ClearKeyState();
            }
        }
        // This is the same as GameMain.IsTouchDevice || !hasSubFocus. Without dbi, left and right move
        // between sub-columns instead of tabs while a sub-column has focus.
        if ((!GameMain.IsTouchDevice && !hasSubFocus) || GameMain.IsTouchDevice)
        {
            HandleTabInput();
        }
        // Checked again because the tab input above may have made the main menu panel valid. That
        // panel then takes over next frame, and this frame's input is thrown away.
        if (MainMenuUi.IsMenuTargetValid(this))
        {
            fireDelay = 0;
            GameMain.ResetTouchState();
            GameMain.ClearKeyState();
        }
        else if (Mode == 21)
        {
            HandleSelectionInput();
            if (SubMode == 0)
            {
                UpdateSubSelection();
            }
        }
        else
        {
            HandleSelectionInput();
        }
    }

    private void RefreshCursorA()
    {
        HandleSelectionInput();
    }

    private void RefreshCursorB()
    {
        HandleSelectionInput();
    }

    /// <summary>
    /// Pans content held in contentX/contentY by 2 px per frame while keys 2, 8, 4 or 6 are held,
    /// or by following the pointer.
    /// </summary>
    private void DragContent()
    {
        if (GameMain.KeyHeld[2])
        {
            touchDeltaZ -= 2;
            contentY = touchDeltaZ - (originY + ContentHeight / 2);
        }
        if (GameMain.KeyHeld[8])
        {
            touchDeltaZ += 2;
            contentY = touchDeltaZ - (originY + ContentHeight / 2);
        }
        if (GameMain.KeyHeld[4])
        {
            touchDeltaY -= 2;
            contentX = touchDeltaY - ContentWidth / 2;
        }
        if (GameMain.KeyHeld[6])
        {
            touchDeltaY += 2;
            contentX = touchDeltaY - ContentWidth / 2;
        }
        // The content moves opposite to the finger: dragging 30 px left adds 30 to contentX
        // relative to where the drag began.
        if (GameMain.IsPointerDown)
        {
            isActive2 = true;
            if (!dragCaptured)
            {
                dragBaseX = contentX;
                dragBaseY = contentY;
                dragCaptured = true;
            }
            contentX = dragBaseX + (GameMain.TouchDownX - GameMain.TouchX);
            contentY = dragBaseY + (GameMain.TouchDownY - GameMain.TouchY);
        }
        // Release moves the touch-down point to the current point, and the next press captures a
        // new base.
        if (GameMain.IsPointerReleased)
        {
            dragCaptured = false;
            GameMain.TouchDownX = GameMain.TouchX;
            GameMain.TouchDownY = GameMain.TouchY;
        }
        if (GameMain.IsPointerStill)
        {
            isActive2 = false;
        }
        // The position is always clamped to 0..contentMax on both axes, whatever moved it.
        if (contentX < 0)
        {
            contentX = 0;
        }
        if (contentX > contentMaxX)
        {
            contentX = contentMaxX;
        }
        if (contentY < 0)
        {
            contentY = 0;
        }
        if (contentY > contentMaxY)
        {
            contentY = contentMaxY;
        }
    }

    /// <summary>
    /// Handles input while a row's action buttons are open. It does nothing when there are no
    /// buttons, no selection, or while Mode 22 is waiting.
    /// </summary>
    private void HandleEntryInput()
    {
        if (!IsEditing || selectedIndex == -1 || actionMenu == null || actionMenu.GetCount() == 0 || (Mode == 22 && IsWaiting))
        {
            return;
        }
        // Keys 6 and 4 move button focus and wrap. With three buttons, moving right from button 2
        // goes to 0, and moving left from 0 goes to 2. The key is cleared so other handlers do not
        // also use it.
        if (GameMain.KeyPressed[6])
        {
            activeSlot++;
            if (activeSlot >= actionMenu.GetCount())
            {
                activeSlot = 0;
            }
            GameMain.KeyPressed[6] = false;
        }
        if (GameMain.KeyPressed[4])
        {
            activeSlot--;
            if (activeSlot < 0)
            {
                activeSlot = actionMenu.GetCount() - 1;
            }
            GameMain.KeyPressed[4] = false;
        }
        if (GameMain.KeyPressed[12] || GameMain.KeyPressed[5])
        {
            if (activeSlot == -1)
            {
                activeSlot = 0;
            }
            ((MenuButton) actionMenu.GetAt(activeSlot)).Execute();
        }
        // A release runs the first button under the pointer, then clears all input so nothing else
        // reacts to the same tap.
        if (GameMain.IsPointerReleased)
        {
            int buttonCount = actionMenu.GetCount();
            int buttonX = OffsetX + entryGap;
            for (int i = 0; i < buttonCount; i++)
            {
                int buttonY = entryTopY;
                // In modes 28 and 29 the buttons stay in place; in other modes they move up with
                // ScrollOffset.
                if (Mode != 28 && Mode != 29)
                {
                    buttonY -= ScrollOffset;
                }
                if (GameMain.IsTouchInArea(buttonX, buttonY, 42, 24))
                {
                    ((MenuButton) actionMenu.GetAt(i)).Execute();
                    GameMain.IsPointerReleased = false;
                    GameMain.ClearKeyHold();
                    GameMain.ClearKeyState();
                    GameMain.ResetTouchState();
                    return;
                }
                buttonX += entryGap + 42;
            }
            // A release inside the panel that hits no button closes the buttons and deselects the
            // row.
            if (GameMain.IsTouchInArea(OffsetX, OffsetY, PanelWidth, ListBottom) && IsEditing)
            {
                IsEditing = false;
                if (scrollOffset > maxScroll)
                {
                    scrollOffset = maxScroll;
                }
                selectedIndex = -1;
                DragOffset = (ScrollPosition = 0);
                isActive2 = false;
                GameMain.IsPointerReleased = false;
                GameMain.ClearKeyHold();
                GameMain.ClearKeyState();
                GameMain.ResetTouchState();
            }
        }
        // While the pointer is down, the button under it gets focus.
        if (!GameMain.IsPointerDown)
        {
            return;
        }
        int hoverCount = actionMenu.GetCount();
        int hoverX = OffsetX + entryGap;
        for (int j = 0; j < hoverCount; j++)
        {
            if (GameMain.IsTouchInArea(hoverX, entryTopY - scrollOffset, 42, 24))
            {
                activeSlot = j;
                break;
            }
            hoverX += entryGap + 42;
        }
    }

    /// <summary>
    /// Rows 0 and 1 are fixed entries, and row n from 2 on maps to message n - 2. With four
    /// messages, rows 2..5 return messages 0..3, and row 6 or any row below 2 returns null.
    /// </summary>
    public ChatBubble GetSelectedRecipe()
    {
        if (selectedIndex < 2)
        {
            return null;
        }
        if (selectedIndex > ChatBubble.Messages.GetCount() + 1)
        {
            return null;
        }
        return (ChatBubble) ChatBubble.Messages.GetAt(selectedIndex - 2);
    }

    /// <summary>
    /// Moves FocusIndex left or right inside the selected row. Without a selected row it clears the
    /// focus; without filteredIndices it does nothing.
    /// </summary>
    private void UpdateSubSelection()
    {
        if (selectedIndex == -1)
        {
            FocusIndex = -1;
            return;
        }
        if (filteredIndices == null)
        {
            return;
        }
        if (GameMain.KeyPressed[4])
        {
            currentMessage = GetSelectedRecipe();
            FocusIndex--;
            // In row 0, moving left past column 0 wraps to the last column.
            if (selectedIndex == 0 && FocusIndex < 0)
            {
                FocusIndex = filteredIndices.Length - 1;
            }
            // In message rows with IsInteractive set, moving left past column 0 wraps to the last
            // of the message's Extra entries.
            if (selectedIndex > 1 && IsInteractive && currentMessage.Extra != null && FocusIndex < 0)
            {
                FocusIndex = currentMessage.Extra.Length - 1;
            }
            GameMain.KeyPressed[6] = false;
        }
        else if (GameMain.KeyPressed[6])
        {
            FocusIndex++;
            // Moving right wraps only in row 0.
            if (selectedIndex == 0 && FocusIndex > filteredIndices.Length - 1)
            {
                FocusIndex = 0;
            }
        }
    }

    /// <summary>
    /// Turns the touch X into a column index after a row is picked in Mode 21, tab 0.
    /// </summary>
    private void SetInitialSelection()
    {
        if (Mode != 21 || SubMode != 0 || selectedIndex == -1)
        {
            return;
        }
        int left = 0;
        if (selectedIndex == 0)
        {
            // Row 0 has centered columns ItemSpacing wide. For example, originX 2, ContentWidth
            // 156, four lines and spacing 35 give left = 10, so a touch at x 80 picks (80 - 10) /
            // 35 = column 2.
            left = originX + ContentWidth / 2 - DetailLines.Length * ItemSpacing / 2;
            FocusIndex = (GameMain.TouchX - left) / ItemSpacing;
        }
        else
        {
            currentMessage = GetSelectedRecipe();
            if (currentMessage != null)
            {
                if (currentMessage.Extra != null)
                {
                    // Message rows have 40 px columns that end 2 px before the right edge. With
                    // three Extra entries and the same panel, left = 36, so a touch at x 100 picks
                    // column 1.
                    left = originX + ContentWidth - 2 - currentMessage.Extra.Length * 40;
                    FocusIndex = (GameMain.TouchX - left) / 40;
                }
                if (currentMessage.Kind == 2)
                {
                    SelectedRowHeight = RowHeight;
                }
            }
        }
        // A touch left of the first column leaves no column focused.
        if (GameMain.TouchX < left)
        {
            FocusIndex = -1;
        }
    }

    private void RefreshAll()
    {
        HandleSelectionInput();
        UpdateSubSelection();
    }

    /// <summary>
    /// In modes 28 and 29 there are no row buttons to close, so cancel closes the whole menu.
    /// Otherwise it closes the buttons, keeps the row selected and clamps the scroll.
    /// </summary>
    public void Cancel()
    {
        if (Mode == 28 || Mode == 29)
        {
            GameMain.IsPointerReleased = false;
            CloseMenu();
            return;
        }
        // The release is consumed so the same tap is not handled again this frame.
        GameMain.IsPointerReleased = false;
        IsEditing = false;
        if (scrollOffset > maxScroll)
        {
            scrollOffset = maxScroll;
        }
        DragOffset = (ScrollPosition = 0);
    }

    /// <summary>
    /// Rebuilds the column list for the selected row in Mode 21, tab 0. Row 0 gets one column per
    /// DetailLines entry, row 1 gets none, and other rows get one column unless allowMulti is set.
    /// </summary>
    private void UpdateFilter()
    {
        if (Mode != 21 || SubMode != 0)
        {
            return;
        }
        hasSubFocus = false;
        GameUtil.Log("select= " + selectedIndex);
        if (selectedIndex == 0)
        {
            filteredIndices = new int[DetailLines.Length];
            for (int i = 0; i < filteredIndices.Length; i++)
            {
                filteredIndices[i] = i;
            }
            hasSubFocus = true;
        }
        else if (selectedIndex == 1)
        {
            hasSubFocus = false;
        }
        else if (!allowMulti && selectedIndex > 0)
        {
            filteredIndices = new int[1];
            for (int j = 0; j < filteredIndices.Length; j++)
            {
                filteredIndices[j] = j;
            }
            hasSubFocus = true;
        }
    }

    /// <summary>
    /// Moves a wheel row cursor and scrolls 12 px per row. A positive delta moves up. For example,
    /// selectedIndex 4 and delta +1 give cursor 3 and scrollOffset 36, then clamped to
    /// 0..maxScroll.
    /// </summary>
    public void ScrollBy(int delta)
    {
        bool changed = false;
        // Scroll requests are ignored when GameMain.PointerX exceeds the content width.
        if (GameMain.PointerX > ContentWidth)
        {
            return;
        }
        // -1 means the cursor is not set yet, so it starts from the selected row. A drag resets it
        // to -1.
        if (repeatCount == -1)
        {
            repeatCount = selectedIndex;
        }
        if (delta > 0)
        {
            repeatCount -= delta;
            changed = true;
        }
        else if (delta < 0)
        {
            repeatCount += -delta;
            changed = true;
        }
        if (repeatCount < 0)
        {
            repeatCount = 0;
        }
        if (changed)
        {
            scrollOffset = repeatCount * 12;
            if (scrollOffset > maxScroll)
            {
                scrollOffset = maxScroll;
            }
            if (scrollOffset < 0)
            {
                scrollOffset = 0;
            }
        }
    }

    /// <summary>
    /// Handles row selection by keys and by touch. Key moves wrap or request another page. A touch
    /// drag scrolls with rubber-band overscroll; a hold or tap selects a row; a tap on open buttons
    /// runs them; a release can start flick momentum.
    /// </summary>
    private void HandleSelectionInput()
    {
        bool moved = false;
        if (IsEditing)
        {
            // Open action buttons get their keys and taps first; they may close the buttons or
            // consume the release.
            HandleEntryInput();
        }
        if (GameMain.KeyPressed[2])
        {
            moved = true;
            if (Mode == 0)
            {
                // With buttons open on row 0, up does not move the selection.
                if (!IsEditing || selectedIndex != 0)
                {
                    selectedIndex--;
                }
                if (selectedIndex < 0)
                {
                    // Above the first row of a multi-page main menu list, the server is asked for
                    // the previous page, wrapping from page 0 to the last. For example, with three
                    // pages on page 0, page 2 is requested.
                    if (SubMode < Player.ShopTabs.Length && this == GameMain.Menu && MaxLevels[SubMode] > 1)
                    {
                        if (CurrentLevels[SubMode] <= 0)
                        {
                            ServerMessenger.GetInstance().SendRequestTab((sbyte) CharacterIds[SubMode], (sbyte) (MaxLevels[SubMode] - 1));
                        }
                        else
                        {
                            ServerMessenger.GetInstance().SendRequestTab((sbyte) CharacterIds[SubMode], (sbyte) (CurrentLevels[SubMode] - 1));
                        }
                        GameMain.KeyPressed[2] = false;
                    }
                    selectedIndex = 0;
                    if (hasSubFocus)
                    {
                        selectedIndex = -1;
                    }
                }
                SavedSelections[SubMode] = selectedIndex;
                FocusIndex = 0;
            }
            else
            {
                selectedIndex--;
                // Mode 8 skips a single row whose Level is -1 when moving up.
                if (selectedIndex > 0 && Mode == 8 && ((ItemState) RoomList.GetAt(selectedIndex)).Level == -1)
                {
                    selectedIndex--;
                }
                if (selectedIndex < 0)
                {
                    // Outside Mode 0, moving up from the first row wraps to the last. In Mode 21,
                    // tab 2, with several pages, it instead asks for the previous page and ends
                    // the frame.
                    selectedIndex = RowCount - 1;
                    if (Mode == 21 && SubMode == 2 && MaxLevel > 1)
                    {
                        if (CurrentIndex2 <= 0)
                        {
                            ServerMessenger.GetInstance().SendClanShopPage((sbyte) (MaxLevel - 1));
                        }
                        else
                        {
                            ServerMessenger.GetInstance().SendClanShopPage((sbyte) (CurrentIndex2 - 1));
                        }
                        GameMain.KeyPressed[2] = false;
                        return;
                    }
                    if (hasSubFocus)
                    {
                        selectedIndex = -1;
                    }
                }
                SavedSelections[SubMode] = selectedIndex;
                FocusIndex = 0;
            }
            // Any key move closes the action buttons and restores the normal row height.
            IsEditing = false;
            SelectedRowHeight = RowHeight;
            if (scrollOffset > maxScroll)
            {
                scrollOffset = maxScroll;
            }
            DragOffset = (ScrollPosition = 0);
            UpdateFilter();
            GameMain.KeyPressed[2] = false;
        }
        else if (GameMain.KeyPressed[8])
        {
            moved = true;
            if (Mode == 0)
            {
                // Mode 0 mirrors the up case: with buttons open on the last row, down does not
                // move.
                if (!IsEditing || selectedIndex != RowCount - 1)
                {
                    selectedIndex++;
                }
                if (selectedIndex > RowCount - 1)
                {
                    if (SubMode < Player.ShopTabs.Length && this == GameMain.Menu && MaxLevels[SubMode] > 1)
                    {
                        // Below the last row of a multi-page list, the next page is requested,
                        // wrapping from the last page to 0, and the frame ends.
                        if (CurrentLevels[SubMode] >= MaxLevels[SubMode] - 1)
                        {
                            ServerMessenger.GetInstance().SendRequestTab((sbyte) CharacterIds[SubMode], 0);
                        }
                        else
                        {
                            ServerMessenger.GetInstance().SendRequestTab((sbyte) CharacterIds[SubMode], (sbyte) (CurrentLevels[SubMode] + 1));
                        }
                        GameMain.KeyPressed[8] = false;
                        return;
                    }
                    selectedIndex = 0;
                }
                SavedSelections[SubMode] = selectedIndex;
                FocusIndex = 0;
            }
            else
            {
                selectedIndex++;
                if (Mode == 8 && selectedIndex < RoomList.GetCount() - 1 && ((ItemState) RoomList.GetAt(selectedIndex)).Level == -1)
                {
                    selectedIndex++;
                }
                if (selectedIndex > RowCount - 1)
                {
                    if (Mode == 21 && SubMode == 2 && MaxLevel > 1)
                    {
                        if (CurrentIndex2 >= MaxLevel - 1)
                        {
                            ServerMessenger.GetInstance().SendClanShopPage(0);
                        }
                        else
                        {
                            ServerMessenger.GetInstance().SendClanShopPage((sbyte) (CurrentIndex2 + 1));
                        }
                        GameMain.KeyPressed[8] = false;
                        return;
                    }
                    selectedIndex = 0;
                }
                SavedSelections[SubMode] = selectedIndex;
                FocusIndex = 0;
            }
            IsEditing = false;
            SelectedRowHeight = RowHeight;
            if (scrollOffset > maxScroll)
            {
                scrollOffset = maxScroll;
            }
            DragOffset = (ScrollPosition = 0);
            UpdateFilter();
            GameMain.KeyPressed[8] = false;
        }
        if (moved)
        {
            // Centers the selected row. For example, row 10 with 24 px rows in a 200 px area gives
            // 240 - 100 = 140, then clamped to 0..maxScroll.
            scrollOffset = selectedIndex * RowHeight - ContentHeight / 2;
            if (scrollOffset > maxScroll)
            {
                scrollOffset = maxScroll;
            }
            if (scrollOffset < 0)
            {
                scrollOffset = 0;
            }
            // The drag offset is synced only when the selection lands on row 0 or RowCount.
            if (selectedIndex == RowCount || selectedIndex == 0)
            {
                ScrollOffset = scrollOffset;
            }
        }
        if (GameMain.IsPointerDown)
        {
            CanNavigate = false;
            // The first frame of a press inside the list starts a drag. It fills the history with
            // the current Y and stops momentum, noting whether momentum was running.
            if (!isActive2 && GameMain.IsTouchInArea(originX, originY, ContentWidth, ContentHeight))
            {
                for (int i = 0; i < dragHistory.Length; i++)
                {
                    dragHistory[i] = GameMain.TouchY;
                }
                dragOriginY = GameMain.TouchY;
                isActive2 = true;
                dragFlick = ScrollMomentum != 0;
                ScrollMomentum = 0;
            }
            else if (isActive2 && !IsEditing)
            {
                dragFrames++;
                // Holding more than 5 frames without moving selects the row under the finger. For
                // example, scrollOffset 48, TouchY 130, originY 60 and 24 px rows give row 4; a
                // row past RowCount gives -1.
                if (dragFrames > 5 && dragOriginY == GameMain.TouchY && !dragFlick)
                {
                    selectedIndex = (scrollOffset + GameMain.TouchY - originY) / RowHeight;
                    if (selectedIndex >= RowCount)
                    {
                        selectedIndex = -1;
                    }
                    SetInitialSelection();
                    IsEditing = false;
                    DragOffset = (ScrollPosition = 0);
                    if (scrollOffset > maxScroll)
                    {
                        scrollOffset = maxScroll;
                    }
                }
                else
                {
                    // Any other drag frame resets the wheel cursor used by ScrollBy.
                    repeatCount = -1;
                }
                // Movement since the last sample scrolls the list, and any movement drops the
                // selection and column focus.
                int delta = GameMain.TouchY - dragHistory[0];
                if (delta != 0 && selectedIndex != -1)
                {
                    selectedIndex = -1;
                    FocusIndex = -1;
                }
                for (int j = dragHistory.Length - 1; j > 0; j--)
                {
                    dragHistory[j] = dragHistory[j - 1];
                }
                dragHistory[0] = GameMain.TouchY;
                scrollOffset -= delta;
                if (scrollOffset < 0)
                {
                    scrollOffset = 0;
                }
                if (scrollOffset > maxScroll)
                {
                    scrollOffset = maxScroll;
                }
                // Once the drag offset is already out of range, it moves at half the finger speed;
                // integer division turns 7 px into 3.
                if (ScrollOffset < 0 || ScrollOffset > maxScroll)
                {
                    delta /= 2;
                }
                ScrollOffset -= delta;
                // Pulling past the top by more than a third of the screen height sets the
                // overscroll flag.
                if (ScrollOffset < -GameMain.ScreenHeight / 3)
                {
                    dragOverscroll = true;
                }
                else
                {
                    dragOverscroll = false;
                }
            }
        }
        if (GameMain.IsPointerReleased && isActive2)
        {
            CanNavigate = true;
            int delta = GameMain.TouchY - dragHistory[0];
            GameMain.IsPointerReleased = false;
            // A tap means moving under 20 px since the last sample and since the press began, with
            // no plus/minus change this frame.
            if (GameUtil.Abs(delta) < 20 && GameUtil.Abs(GameMain.TouchY - dragOriginY) < 20 && !scrolledThisFrame)
            {
                ScrollMomentum = 0;
                scrollOffset = ScrollOffset;
                dragOriginY = -1000;
                // A tap with no buttons open selects the tapped row and opens its action buttons.
                // A tap below the last row cancels both.
                if (!IsEditing)
                {
                    selectedIndex = (scrollOffset + GameMain.TouchY - originY) / RowHeight;
                    IsEditing = true;
                    isSelecting = true;
                    if (selectedIndex >= RowCount)
                    {
                        selectedIndex = -1;
                        IsEditing = false;
                        if (scrollOffset > maxScroll)
                        {
                            scrollOffset = maxScroll;
                        }
                        DragOffset = (ScrollPosition = 0);
                        isSelecting = false;
                    }
                    SetInitialSelection();
                    dragFrames = 0;
                    fireDelay = 1;
                    DragOffset = (ScrollPosition = 0);
                }
                else
                {
                    // A tap while buttons are open runs the button under it; in Mode 22 only while
                    // not waiting. Any other tap closes the buttons and deselects.
                    if (Mode == 22)
                    {
                        if (!IsWaiting && actionMenu != null)
                        {
                            int buttonCount = actionMenu.GetCount();
                            int buttonX = OffsetX + entryGap;
                            for (int i = 0; i < buttonCount; i++)
                            {
                                if (GameMain.IsTouchInArea(buttonX, entryTopY - scrollOffset, 42, 24))
                                {
                                    ((MenuButton) actionMenu.GetAt(i)).Execute();
                                    GameMain.IsPointerReleased = false;
                                    GameMain.ClearKeyHold();
                                    GameMain.ClearKeyState();
                                    GameMain.ResetTouchState();
                                    isActive2 = false;
                                    dragFrames = 0;
                                    GameMain.IsPointerReleased = false;
                                    return;
                                }
                                buttonX += entryGap + 42;
                            }
                        }
                    }
                    else if (actionMenu != null)
                    {
                        int buttonCount = actionMenu.GetCount();
                        int buttonX = OffsetX + entryGap;
                        for (int i = 0; i < buttonCount; i++)
                        {
                            if (GameMain.IsTouchInArea(buttonX, entryTopY - scrollOffset, 42, 24))
                            {
                                ((MenuButton) actionMenu.GetAt(i)).Execute();
                                GameMain.IsPointerReleased = false;
                                GameMain.ClearKeyHold();
                                GameMain.ClearKeyState();
                                GameMain.ResetTouchState();
                                isActive2 = false;
                                dragFrames = 0;
                                GameMain.IsPointerReleased = false;
                                return;
                            }
                            buttonX += entryGap + 42;
                        }
                    }
                    selectedIndex = -1;
                    IsEditing = false;
                    if (scrollOffset > maxScroll)
                    {
                        scrollOffset = maxScroll;
                    }
                    DragOffset = (ScrollPosition = 0);
                    isSelecting = false;
                }
            }
            else if (selectedIndex != -1 && dragFrames > 5)
            {
                CanNavigate = true;
                dragFrames = 0;
                fireDelay = 1;
                DragOffset = (ScrollPosition = 0);
            }
            else if (selectedIndex == -1 && !dragFlick)
            {
                CanNavigate = true;
                // Releasing while overscrolled snaps scrollOffset to the nearer bound instead of
                // adding momentum.
                if (ScrollOffset < 0)
                {
                    scrollOffset = 0;
                }
                else if (ScrollOffset > maxScroll)
                {
                    scrollOffset = maxScroll;
                }
                else
                {
                    // The three terms add up to TouchY - dragHistory[2], the movement over the
                    // last samples. Sums above 10 become 10, below -10 become -10, and anything
                    // else 0. For example, an upward flick of 15 px gives -10 and momentum 1000.
                    int flick = GameMain.TouchY - dragHistory[0] + (dragHistory[0] - dragHistory[1]) + (dragHistory[1] - dragHistory[2]);
                    flick = ((flick <= 10) ? ((flick >= -10) ? 0 : -10) : 10);
                    ScrollMomentum = -flick * 100;
                }
            }
            // Every release ends the drag and clears the release flag.
            isActive2 = false;
            dragFrames = 0;
            GameMain.IsPointerReleased = false;
        }
    }

    /// <summary>
    /// Switches tabs by key or by tapping the tab strip, then reloads the new tab's list for the
    /// current Mode and restores its remembered row. While a drag is in progress it does nothing.
    /// </summary>
    private void HandleTabInput()
    {
        if (isActive2)
        {
            return;
        }
        int previousSubMode = SubMode;
        if (!IsEditing)
        {
            // Without open action buttons, right steps to the next tab. Past the last tab, it
            // stays there and sets GameMain.IsSubMenuFocused when GameMain.SubMenu is set. Otherwise it wraps to
            // tab 0.
            if (GameMain.KeyPressed[6])
            {
                SubMode++;
                if (SubMode >= TabLabels.Length)
                {
                    if (GameMain.SubMenu != null)
                    {
                        SubMode = TabLabels.Length - 1;
                        GameMain.IsSubMenuFocused = true;
                    }
                    else
                    {
                        SubMode = 0;
                    }
                }
                selectedIndex = SavedSelections[SubMode];
                LastSubTabs[Mode] = SubMode;
                GameMain.KeyPressed[6] = false;
            }
            if (GameMain.KeyPressed[4])
            {
                // Left wraps from tab 0 to the last tab.
                SubMode--;
                if (SubMode < 0)
                {
                    SubMode = TabLabels.Length - 1;
                }
                // Stepping left always clears GameMain.IsSubMenuFocused, the flag set when right was pressed on
                // the last tab.
                if (GameMain.IsSubMenuFocused)
                {
                    GameMain.IsSubMenuFocused = false;
                }
                // Every tab change restores that tab's remembered row and records the tab for this
                // mode in LastSubTabs.
                selectedIndex = SavedSelections[SubMode];
                LastSubTabs[Mode] = SubMode;
                GameMain.KeyPressed[4] = false;
            }
        }
        if (GameMain.IsPointerReleased)
        {
            int tabX = 0;
            // Tab i is hit-tested at x = i * ItemSpacing + (i + 1) * TabGap, y 2, 25 px high. For
            // example, spacing 42 and gap 8 put tabs at 8, 58 and 108.
            for (int i = 0; i < TabLabels.Length; i++)
            {
                tabX += TabGap;
                if (GameMain.IsTouchInArea(i * ItemSpacing + tabX, 2, ItemSpacing, 25))
                {
                    SubMode = i;
                    LastSubTabs[Mode] = i;
                    GameMain.IsPointerReleased = false;
                    selectedIndex = SavedSelections[SubMode];
                    break;
                }
            }
        }
        // If the tab did not change, no list is reloaded.
        if (previousSubMode == SubMode)
        {
            return;
        }
        switch (Mode)
        {
            case 21:
                HasPartner = false;
                if (SubMode == 0)
                {
                    ResetToHome();
                }
                if (SubMode == 1)
                {
                    ShowLentList2();
                }
                if (SubMode == 2)
                {
                    ShowLentList();
                }
                if (SubMode == 3)
                {
                    ShowLentItems();
                }
                break;
            case 0:
            {
                // Modes 0 and 1 rebuild the list but keep the panel position that ResetTab would
                // otherwise leave untouched in CurrentIndex, and set TargetIndex to match.
                int savedIndex = CurrentIndex;
                ResetTab();
                CurrentIndex = (TargetIndex = savedIndex);
                break;
            }
            case 1:
            {
                int savedIndex = CurrentIndex;
                ResetTab();
                CurrentIndex = (TargetIndex = savedIndex);
                break;
            }
            case 5:
                RefreshItemCount();
                break;
            case 2:
                if (SubMode == 0)
                {
                    ShowShopList();
                }
                else
                {
                    RowCount = Player.Items.Length;
                    ResetScroll();
                }
                break;
            case 18:
                ShowTopList();
                break;
            case 16:
                if (SubMode == 0)
                {
                    RowCount = Player.Items.Length;
                }
                else
                {
                    RowCount = Labels.Length;
                }
                ResetScroll();
                break;
            case 19:
                if (SubMode == 0)
                {
                    RowCount = Player.GemSocketItems.Length;
                }
                else
                {
                    RowCount = Player.GemMergeItems.Length;
                }
                ResetScroll();
                break;
            case 20:
                if (SubMode == 0)
                {
                    RowCount = Player.GemSocketItems.Length;
                }
                else if (SubMode == 1)
                {
                    RowCount = Player.GemMergeItems.Length;
                }
                else
                {
                    ShowEquipmentList();
                }
                ResetScroll();
                break;
            case 23:
                if (SubMode == 1)
                {
                    ShowEquipmentList();
                }
                else if (SubMode == 2)
                {
                    RowCount = Player.Items.Length;
                }
                else if (SubMode == 3)
                {
                    RowCount = Player.StorageItems.Length;
                }
                else
                {
                    RowCount = Labels.Length;
                }
                ResetScroll();
                break;
            case 24:
                if (SubMode == 0)
                {
                    if (this == GameMain.Menu)
                    {
                        ShowEquipmentList();
                    }
                    else if (this == GameMain.SubMenu)
                    {
                        SetListMode(false);
                    }
                }
                if (SubMode == 1)
                {
                    SetListMode(true);
                }
                if (SubMode == 2)
                {
                    SetListMode(false);
                }
                break;
            case 3:
            case 4:
            case 17:
            case 22:
                break;
        }
        // The reload helpers reset selectedIndex through ResetScroll, so the remembered row is
        // restored afterwards.
        selectedIndex = SavedSelections[SubMode];
        if (IsEditing)
        {
            IsEditing = false;
            DragOffset = (ScrollPosition = 0);
            if (scrollOffset > maxScroll)
            {
                scrollOffset = maxScroll;
            }
        }
        // Input is cleared so the tab press does not also act on the new list.
        GameMain.ClearKeyHold();
        GameMain.ClearKeyState();
        GameMain.ResetTouchState();
    }

    /// <summary>
    /// Lists the lent slot items, with zero rows when there are none.
    /// </summary>
    public void ShowLentList()
    {
        RowCount = 0;
        if (SlotItems != null)
        {
            RowCount = SlotItems.Length;
            GameUtil.Log("currListLent= " + SlotItems.Length);
            selectedIndex = (GameMain.IsTouchDevice ? (-1) : 0);
        }
        selectedIndex = (GameMain.IsTouchDevice ? (-1) : 0);
        ResetScroll();
    }

    /// <summary>
    /// Recomputes maxScroll for the current RowCount and restores the tab's saved offset into both
    /// scroll fields, clamped to 0..maxScroll. It also resets the selection (-1 on touch devices,
    /// else 0) and closes the action buttons.
    /// </summary>
    private void ResetScroll()
    {
        maxScroll = RowCount * RowHeight - ContentHeight;
        if (maxScroll < 0)
        {
            maxScroll = 0;
        }
        ScrollOffset = (scrollOffset = SavedScrollOffsets[SubMode]);
        if (ScrollOffset < 0)
        {
            ScrollOffset = (scrollOffset = 0);
        }
        if (ScrollOffset > maxScroll)
        {
            ScrollOffset = (scrollOffset = maxScroll);
        }
        selectedIndex = (GameMain.IsTouchDevice ? (-1) : 0);
        IsEditing = false;
        DragOffset = (ScrollPosition = 0);
        if (scrollOffset > maxScroll)
        {
            scrollOffset = maxScroll;
        }
    }

    /// <summary>
    /// Rebuilds the current tab of modes 0 and 1 with 24 px rows. Without a sub-menu, the last tab
    /// is the equipment list; for example, 10 inventory items give 17 rows.
    /// </summary>
    public void ResetTab()
    {
        hasSubFocus = false;
        RowHeight = 24;
        // Without GameMain.SubMenu, the last tab is the equipment list: 7 fixed rows plus one per ewx
        // item. Other tabs are clamped into the ewv range and list that tab's items.
        if (SubMode == TabLabels.Length - 1 && GameMain.SubMenu == null)
        {
            RowCount = Player.Inventory.Length + 7;
        }
        else
        {
            // SubMode is clamped so it indexes an existing shop tab.
            if (SubMode > Player.ShopTabs.Length - 1)
            {
                SubMode = Player.ShopTabs.Length - 1;
            }
            RowCount = Player.ShopTabs[SubMode].Length;
        }
        if (GameMain.IsTouchDevice)
        {
            selectedIndex = -1;
        }
        else
        {
            selectedIndex = 0;
        }
        // ResetScroll, called next, replaces this zero with the tab's saved offset.
        ScrollOffset = (scrollOffset = 0);
        ResetScroll();
    }

    private void SetList(ObjectList list)
    {
        detailList = list;
        RowCount = detailList.GetCount();
        ResetScroll();
    }

    /// <summary>
    /// Seven fixed rows come before the inventory items; perform takes selectedIndex - 7 as the bag
    /// slot for rows below them.
    /// </summary>
    private void ShowEquipmentList()
    {
        Item[] items = Player.Inventory;
        RowCount = 7 + items.Length;
        ResetScroll();
    }

    /// <summary>
    /// A fixed list of four rows.
    /// </summary>
    private void ShowFixedList()
    {
        RowCount = 4;
        ResetScroll();
    }

    /// <summary>
    /// Tab 0 lists storage items; other tabs list the player's items.
    /// </summary>
    private void ShowShopList()
    {
        if (SubMode == 0)
        {
            RowCount = Player.StorageItems.Length;
        }
        else
        {
            RowCount = Player.Items.Length;
        }
        ResetScroll();
    }

    /// <summary>
    /// The ids of the buttons this menu builds. Text prompts come back as the id after theirs
    /// (1036 chat, 1062 points, 1095 room search, 12001 gift code, 12113 bulk buy, 12115 split).
    /// </summary>
    public void perform(int actionId, object data)
    {
        // Every server request below goes through this single instance.
        ServerMessenger net = ServerMessenger.GetInstance();
        // Text from the entry dialog, read once for every action; missing fields give null.
        // int.TryParse leaves amount at 0 when the text is not a number, and each amount use below
        // requires a positive value.
        string text = GameMain.CardEntry?.PrimaryField?.GetText();
        int.TryParse(text, out int amount);
        // Bag slot below the seven fixed equipment rows; for example, row 9 gives slot 2.
        int slot = selectedIndex - 7;
        switch (actionId)
        {
            case 1006: ApplySettings(); net.SendClanUpdate(1, -1, null, 0); break;
            case 1007: case 1026: case 1027: case 2005: case 4005: case 7005: GameMain.ClearDialog(); break;
            // The three ids use 1, 10 or 50 of the item.
            case 1020: case 1021: case 1022: UseItem((Item)data, actionId == 1020 ? 1 : actionId == 1021 ? 10 : 50); break;
            // 1101 and 1102 send buy type 0 or 1 for one unit of the item.
            case 1101: case 1102: net.SendBuyItem((sbyte)(actionId - 1101), ((Item)data).Template.Id, 1); GameMain.ClearDialog(); break;
            case 1030: ActionMenu2.RemoveAt(selectedIndex); LoadChatMessages(); break;
            // Removes every chat entry except the first, then reloads the messages.
            case 1031: while (ActionMenu2.GetCount() > 1) ActionMenu2.RemoveAt(1); LoadChatMessages(); break;
            // The reply prompt carries the sender name to action 1036, which sends a private
            // message when data is a string; otherwise it sends to channel -1.
            case 1032: Prompt("Trả lời " + ((ChatMessage)data).SenderName + ":", 1036, ((ChatMessage)data).SenderName, ArtSprite.AnyText); break;
            case 1035: Prompt("Chat thế giới:", 1036, null, ArtSprite.AnyText); break;
            case 1073: Prompt("Chat với " + ((Player)data).NameText + ":", 1036, ((Player)data).NameText, ArtSprite.AnyText); break;
            case 1036:
                GameMain.ClearDialog();
                if (data is string name) net.SendWithChatLog(name, text); else net.SendNamedValue(-1, text);
                break;
            case 1033: net.SendFriendAction(1, ((ChatMessage)data).SenderId); Toast.ShowStatus(); break;
            case 1070: net.SendFriendAction(2, ((Player)data).Id); Toast.ShowStatus(); break;
            // Body slots use the row index as is; bag actions below use slot.
            case 1050: case 1093: net.SendUseBodyItem((sbyte)selectedIndex); break;
            case 1051: net.SendUseBagItem((sbyte)slot); break;
            case 1058: case 1059: QuantityDialog.OpenForUse(slot, actionId == 1058); break;
            case 1052: net.SendGetItem(4, (sbyte)slot); break;
            case 1053: net.SendGetItem(5, (sbyte)selectedIndex); break;
            case 1054: net.SendGetItem(6, (sbyte)slot); break;
            case 1056: net.SendGetItem(7, (sbyte)selectedIndex); break;
            case 1057: net.TryUseItem((sbyte)selectedIndex); CloseMenu(); break;
            case 1060: net.SendTypedValue((sbyte)selectedIndex, 1); break;
            // The stat index in data is carried to 1062, which sends the entered amount only when
            // it is positive.
            case 1061: Prompt("Nhập số điểm muốn tăng (tối đa " + AvailablePoints + "):", 1062, data, ArtSprite.NumberInput); break;
            case 1062: GameMain.ClearDialog(); if (amount > 0) net.SendTypedValue((sbyte)(int)data, amount); break;
            case 1084: GameMain.ShowTopUpMenu((sbyte)(selectedIndex == 0 ? 0 : 1)); break;
            // 1090 and 1091 send the record type with option 0 or 1.
            case 1090: case 1091: net.SendOptionPair(1, ((ServerRecord)data).Type, (sbyte)(actionId - 1090)); Toast.ShowStatus(); break;
            case 1092:
                // Finds the map whose name starts with "Boss" at position selectedIndex among such
                // maps, sends it, and closes the menu.
                for (int i = 0, n = 0; i < MapManager.MapFiles.GetCount(); i++)
                {
                    MapInfo map = (MapInfo)MapManager.MapFiles.GetAt(i);
                    if (map.MapName.StartsWith("Boss") && n++ == selectedIndex) net.SendMapSelect(map.MapId);
                }
                CloseMenu();
                break;
            case 1094: Prompt("Nhập tên hoặc số phòng:", 1095, null, ArtSprite.AnyText); break;
            case 1095: GameMain.ClearDialog(); net.SendEmptyRoomRequest(2, -1, text); break;
            case 1097:
                // Puts the item into the first empty gem socket, keeps its bag slot in Cost and
                // marks it. Open and 1098 read that Cost later. When every socket is filled, a
                // message is shown instead.
                for (int i = 0; i < Player.GemSocketItems.Length; i++)
                {
                    if (Player.GemSocketItems[i] == null)
                    {
                        ((Item)data).Cost = slot;
                        ((Item)data).IsMarked = true;
                        Player.GemSocketItems[i] = (Item)data;
                        return;
                    }
                }
                GameMain.ShowMessage("Đã chọn đủ vật phẩm để đính ngọc.");
                break;
            // Sends each socket's bag slot, or -1 for an empty socket.
            case 1098: net.SendOptionalValues(Player.GemSocketItems[0]?.Cost ?? -1, Player.GemSocketItems[1]?.Cost ?? -1, Player.GemSocketItems[2]?.Cost ?? -1, Player.GemSocketItems[3]?.Cost ?? -1); Toast.ShowStatus(); break;
            case 1099: case 1100:
                for (int i = 0; i < Player.GemSocketItems.Length; i++)
                {
                    // 1099 removes the socket at the selected row; 1100 removes the socket that
                    // holds the given item. The item is unmarked before the socket is emptied.
                    if (Player.GemSocketItems[i] != null && (actionId == 1099 ? i == selectedIndex : Player.GemSocketItems[i] == data))
                    {
                        Player.GemSocketItems[i].IsMarked = false;
                        Player.GemSocketItems[i] = null;
                    }
                }
                Cancel();
                break;
            case 1200: case 1201:
                if (actionId == 1200)
                {
                    // Flips the selected map's ready flag and sends the new state. 1201 instead
                    // flips the toggle for the selected price range.
                    MapInfo map = (MapInfo)MapManager.MapFiles.GetAt(selectedIndex);
                    map.IsReady = !map.IsReady;
                    net.SendTradeWindowToggle(map.IsReady, map.MapId);
                }
                else
                {
                    ToggleStates[selectedIndex] = !ToggleStates[selectedIndex];
                    net.SendTradeWindowMode(ToggleStates[selectedIndex], (sbyte)selectedIndex);
                }
                break;
            case 1202: GameMain.ClearDialog(); ConfirmLeaveTeam(); break;
            case 1203: GameMain.ClearDialog(); net.SendLeaveClan(); Toast.ShowStatus(); break;
            case 2000:
                // Adds the item to the first empty merge slot and marks it. When every merge slot
                // is filled, a message is shown instead.
                for (int i = 0; i < Player.GemMergeItems.Length; i++)
                {
                    if (Player.GemMergeItems[i] == null)
                    {
                        ((Item)data).IsMarked = true;
                        Player.GemMergeItems[i] = (Item)data;
                        return;
                    }
                }
                GameMain.ShowMessage("Đã chọn đủ vật phẩm để nhập ngọc.");
                break;
            case 2001: case 8000: Cancel(); break;
            case 2002: net.SendCombineSlots(Player.GemMergeItems); Toast.ShowStatus(); break;
            case 2003:
                // Unmarks the merge item at the selected row before emptying its slot.
                Player.GemMergeItems[selectedIndex].IsMarked = false;
                Player.GemMergeItems[selectedIndex] = null;
                Cancel();
                break;
            case 2004: GameMain.ClearDialog(); net.SendLeaveClan(); Toast.ShowStatus(); break;
            case 2006: GameMain.ClearDialog(); net.SendSearchClan(text); Toast.ShowStatus(); break;
            case 2007: GameMain.ClearDialog(); net.SendClanMessage(0, text, -1); break;
            // The partner is remembered before the member request is sent.
            case 4001: CurrentPartner = (ProfileRecord)data; net.SendClanMember(CurrentPartner.Index); Toast.ShowStatus(); break;
            case 4004: net.SendJoinClan(((ProfileRecord)data).Index, 2); Toast.ShowStatus(); break;
            // 5001 to 5003 send role 0 to 2 for the member.
            case 5001: case 5002: case 5003: net.SendRemoteClanRole(((DialogText)data).Id, (sbyte)(actionId - 5001)); Toast.ShowStatus(); break;
            case 5004: net.SendKickFromClan(((DialogText)data).Id); break;
            case 6000: case 6001: net.SendRequestClanItem((sbyte)selectedIndex); Toast.ShowStatus(); break;
            // Opens a quantity dialog for the bag slot; its callback sends the chosen count.
            case 7000: QuantityDialog.OpenForTrade((Item)data, slot, n => net.SendTradeAction(2, -1, (sbyte)slot, n)); break;
            case 7002: GameMain.ClearDialog(); net.SendTradeAction(7, -1, -1, -1); break;
            case 7004: GameMain.ClearDialog(); if (amount > 0) net.SendTradeAction(2, -1, -1, amount); break;
            case 12000: Prompt("Nhập GiftCode:", 12001, null, ArtSprite.AnyText); break;
            case 12001: GameMain.ClearDialog(); net.SendGiftCode(text); Toast.ShowStatus(); break;
            case 12090: net.SendTradeOpen(); Toast.ShowStatus(); break;
            case 12112: Prompt("Nhập số lượng muốn mua:", 12113, data, ArtSprite.NumberInput); break;
            // data is an object array holding the item and an int type, carried from 12112.
            case 12113: GameMain.ClearDialog(); BulkPurchase.StartBulkPurchase((Item)((object[])data)[0], (sbyte)(int)((object[])data)[1], amount); break;
            case 12114: Prompt("Nhập số lượng muốn tách:", 12115, data, ArtSprite.NumberInput); break;
            case 12115:
            {
                GameMain.ClearDialog();
                // data is a tuple carried from 12114. The split is sent only for amounts from 1 to
                // one below its fourth value; for example, 10 allows 1 to 9.
                var split = ((int, int, Item, int))data;
                if (amount > 0 && amount < split.Item4) net.SendTimedAction(split.Item1 == 3, split.Item2, split.Item3.Template.Id, amount, split.Item4);
                break;
            }
            case 12121: GemAutoInserter.Cancel(); break;
            // Marks the entry busy and sends its index in ItemList.
            case 70001: ((TaskProgress)data).isBusy = true; net.SendTradeMode((sbyte)ItemList.IndexOfItem(data)); Toast.ShowStatus(); break;
        }
    }

    /// <summary>
    /// Opens the text entry dialog. Its OK button sends okId and data back to perform, and its
    /// close button sends 2005, which only clears the dialog. The field starts empty and focused.
    /// </summary>
    private void Prompt(string text, int okId, object data, int inputType)
    {
        GameMain.CardEntry.SetupSerialEntry(text, new MenuButton(Strings.Ok(), this, okId, data), new MenuButton(Strings.Close(), this, 2005, null), inputType, false);
        GameMain.CardEntry.PrimaryField.SetText(string.Empty);
        GameMain.CardEntry.PrimaryField.IsFocused = true;
        GameMain.CardEntry.SwitchToMe();
    }
}
