/*
 * Holds the static tab-label, tier and slot tables and builds the per-mode tab labels for
 * ActionMenu, then draws three kinds of scrolled lists (task rows, slot rows and two-sided trade
 * item lists) and routes selections in them. Every list drawer sets the content clip, shifts the
 * painter up by ScrollOffset, and draws only rows whose scrolled position falls in the visible
 * band. They share selectedIndex, RowCount, DragOffset and the trade flags IsLocked, IsLocked2 and
 * IsReady. OpenScreen must run before the trade list is drawn or used, because it clears the lists
 * and flags and then SetListMode sets RowCount to the item count plus three control rows.
 * HandleSelect reads those same last three rows to send lock, unlock and confirm messages through
 * ServerMessenger.
 */
using System;
public partial class ActionMenu : IActionHandler
{
    private static int VisibleRowCount = 4;
    private static int DefaultPanelWidth = 50;
    private static int DefaultPanelHeight = 50;
    /// <summary>
    /// Each inner array is one tab's label split into two strings. The constructor assigns this
    /// table to mode 0.
    /// </summary>
    public static string[][] CategoryNames = new string[][]
    {
        new string[]
        {
            "V\u1eadt",
            "ph\u1ea9m"
        },
        new string[]
        {
            "Trang",
            "b\u1ecb"
        },
        new string[]
        {
            "\u0110\u1eb7c",
            "bi\u1ec7t"
        },
        new string[]
        {
            "Bi\u1ec7t",
            "\u0111\u1ed9i"
        }
    };
    /// <summary>
    /// Repeats the four CategoryNames entries and adds a fifth whose strings equal the second
    /// entry's. The constructor assigns it to mode 1.
    /// </summary>
    public static string[][] CategoryNamesExtended = new string[][]
    {
        new string[]
        {
            "V\u1eadt",
            "ph\u1ea9m"
        },
        new string[]
        {
            "Trang",
            "b\u1ecb"
        },
        new string[]
        {
            "\u0110\u1eb7c",
            "bi\u1ec7t"
        },
        new string[]
        {
            "Bi\u1ec7t",
            "\u0111\u1ed9i"
        },
        new string[]
        {
            "Trang",
            "b\u1ecb"
        }
    };
    public static int CurrentCategory = 0;
    /// <summary>
    /// Three tabs used by mode 5. The second tab's second string is empty, so that label has only
    /// one part.
    /// </summary>
    private static string[][] ChestTabNames = new string[][]
    {
        new string[]
        {
            "R\u01b0\u01a1ng",
            "\u0110\u1ed3"
        },
        new string[]
        {
            "Ba l\u00f4",
            string.Empty
        },
        new string[]
        {
            "H\u00e0nh",
            "Trang"
        }
    };
    /// <summary>
    /// The first two ChestTabNames entries on their own, used by mode 2.
    /// </summary>
    private static string[][] BackpackTabNames = new string[][]
    {
        new string[]
        {
            "R\u01b0\u01a1ng",
            "\u0110\u1ed3"
        },
        new string[]
        {
            "Ba l\u00f4",
            string.Empty
        }
    };
    /// <summary>
    /// Two tabs for mode 16.
    /// </summary>
    private static string[][] FunctionTabNames = new string[][]
    {
        new string[]
        {
            "Ba l\u00f4",
            string.Empty
        },
        new string[]
        {
            "Ch\u1ee9c",
            "N\u0103ng"
        }
    };
    /// <summary>
    /// Five tabs for mode 23, the largest label table assigned in the constructor.
    /// </summary>
    private static string[][] MainTabNames = new string[][]
    {
        new string[]
        {
            "Nhi\u1ec7m",
            "V\u1ee5"
        },
        new string[]
        {
            "Trang",
            "b\u1ecb"
        },
        new string[]
        {
            "Ba l\u00f4",
            string.Empty
        },
        new string[]
        {
            "R\u01b0\u01a1ng",
            "\u0110\u1ed3"
        },
        new string[]
        {
            "Ch\u1ee9c",
            "N\u0103ng"
        }
    };
    /// <summary>
    /// A single tab used by mode 25, which is the mode OpenLobby switches to.
    /// </summary>
    private static string[][] AreaTabNames = new string[][]
    {
        new string[]
        {
            "Khu",
            "V\u1ef1c"
        }
    };
    /// <summary>
    /// A single tab for mode 26.
    /// </summary>
    private static string[][] MapTabNames = new string[][]
    {
        new string[]
        {
            "B\u1ea3n",
            "\u0111\u1ed3"
        }
    };
    /// <summary>
    /// One tab whose two strings are both empty. The constructor gives it to every mode it does not
    /// assign explicitly, so no mode's label table is null.
    /// </summary>
    public static string[][] EmptyTabNames = new string[][]
    {
        new string[]
        {
            string.Empty,
            string.Empty
        }
    };
    /// <summary>
    /// Two tabs for mode 19.
    /// </summary>
    public static string[][] GemTabNames = new string[][]
    {
        new string[]
        {
            "\u0110\u00ednh",
            "ng\u1ecdc"
        },
        new string[]
        {
            "Nh\u1eadp",
            "ng\u1ecdc"
        }
    };
    /// <summary>
    /// GemTabNames plus a third tab, used by mode 20.
    /// </summary>
    public static string[][] GemTabNamesWithBackpack = new string[][]
    {
        new string[]
        {
            "\u0110\u00ednh",
            "ng\u1ecdc"
        },
        new string[]
        {
            "Nh\u1eadp",
            "ng\u1ecdc"
        },
        new string[]
        {
            "H\u00e0nh",
            "Trang"
        }
    };
    /// <summary>
    /// Each of the five tier tables holds six integers in strictly descending order.
    /// </summary>
    private static int[] Tier1Colors = new int[]
    {
        18687,
        16869,
        15052,
        13235,
        11161,
        9344
    };
    private static int[] Tier2Colors = new int[]
    {
        45824,
        39168,
        32768,
        26112,
        19712,
        13056
    };
    private static int[] Tier3Colors = new int[]
    {
        16744192,
        15037184,
        13395456,
        11753728,
        10046464,
        8404992
    };
    private static int[] Tier4Colors = new int[]
    {
        13500671,
        12058853,
        10682572,
        9371827,
        7995545,
        6684800
    };
    private static int[] Tier5Colors = new int[]
    {
        16711705,
        15007767,
        13369364,
        11730962,
        10027023,
        8388621
    };
    /// <summary>
    /// Lists the five tier tables in order, so a tier index from 0 to 4 picks one table.
    /// </summary>
    private static int[][] AllTierColors = new int[][]
    {
        ActionMenu.Tier1Colors,
        ActionMenu.Tier2Colors,
        ActionMenu.Tier3Colors,
        ActionMenu.Tier4Colors,
        ActionMenu.Tier5Colors
    };
    private static int[] TierSizes = new int[]
    {
        2,
        1,
        1,
        1,
        1,
        1
    };
    /// <summary>
    /// SlotKinds, SlotCostsA, SlotCostsB, SlotLevels, SlotPrices and SlotWeights all have 13
    /// entries, so an index from 0 to 12 is valid in every one of them.
    /// </summary>
    public static int[] SlotKinds = new int[]
    {
        21,
        0,
        1,
        2,
        24,
        3,
        4,
        5,
        6,
        27,
        28,
        29,
        30
    };
    public static int[] SlotCostsA = new int[]
    {
        24,
        28,
        92,
        81,
        49,
        80,
        131,
        154,
        199,
        85,
        154,
        208,
        218
    };
    public static int[] SlotCostsB = new int[]
    {
        27,
        63,
        48,
        96,
        98,
        131,
        137,
        95,
        36,
        203,
        188,
        167,
        123
    };
    public static int[] SlotLevels = new int[]
    {
        22,
        7,
        8,
        9,
        25,
        11,
        12,
        13,
        10,
        31,
        32,
        33,
        34
    };
    public static int[] SlotPrices = new int[]
    {
        42,
        26,
        55,
        29,
        46,
        115,
        139,
        188,
        168,
        145,
        198,
        219,
        203
    };
    public static int[] SlotWeights = new int[]
    {
        62,
        11,
        110,
        167,
        208,
        67,
        37,
        67,
        9,
        192,
        202,
        99,
        156
    };
    /// <summary>
    /// Zero-length arrays, so any loop over them runs no times.
    /// </summary>
    public static int[] EmptyIds = new int[0];
    public static int[] EmptyCounts = new int[0];
    public static int[] EmptyValues = new int[0];
    /// <summary>
    /// Width of the filled background drawn for every row by the row drawers. DrawHelpText centers
    /// its lines on half of it (176 &gt;&gt; 1 = 88).
    /// </summary>
    public static int ItemCellWidth = 176;
    /// <summary>
    /// X offset, from originX, for the task name and reward lines in DrawItemRows. The progress
    /// drawing starts 50 pixels left of it, at originX + 38.
    /// </summary>
    public static int NameColumnWidth = 88;
    public static string[] PriceRanges = new string[]
    {
        "0",
        "100-1000",
        "1000-10000",
        "10000-50000"
    };
    public static int MinPanelWidth = 140;
    public static int MaxPanelWidth = 160;
    public static int CellHeight = 28;
    public static int DefaultSelection = 0;
    public static int InitialSelection = 0;
    public static int NoSelection = -1;
    public static int DetailPage = 0;
    public static int MaxTabs = 6;
    private static string[] Labels = new string[]
    {
        string.Empty,
        "Ch\u1ecdn chi\u1ebfn tr\u01b0\u1eddng",
        "Ch\u1ecdn ti\u1ec1n c\u01b0\u1ee3c",
        "Tho\u00e1t"
    };
    public static string StatusText2 = string.Empty;
    /// <summary>
    /// Three tabs built from Strings line arrays. OpenScreen writes this table back into mode 24 on
    /// every open, so any other table placed there is replaced.
    /// </summary>
    private static string[][] DefaultLabels = new string[][]
    {
        Strings.BagLines,
        Strings.ExchangeLines,
        Strings.OpponentLines
    };
    /// <summary>
    /// Tab labels for the 31 modes; the server relabels 0, 1, 18 and 21 when their data arrives.
    /// </summary>
    public ActionMenu()
    {
        // Both trade lists start empty, and OpenScreen clears them again on each open.
        this.BackpackItems = new ObjectList(string.Empty);
        this.ChestItems = new ObjectList(string.Empty);
        this.HighlightOverlay = new MenuButton();
        // One label table per mode, indices 0 to 30. Every entry first gets EmptyTabNames, then
        // the listed modes are overwritten with their own tables.
        this.ModeLabels = new string[31][][];
        for (int i = 0; i < this.ModeLabels.Length; i++)
        {
            this.ModeLabels[i] = ActionMenu.EmptyTabNames;
        }
        this.ModeLabels[0] = ActionMenu.CategoryNames;
        this.ModeLabels[1] = ActionMenu.CategoryNamesExtended;
        this.ModeLabels[2] = ActionMenu.BackpackTabNames;
        this.ModeLabels[5] = ActionMenu.ChestTabNames;
        this.ModeLabels[16] = ActionMenu.FunctionTabNames;
        // Mode 18 gets a zero-length table, so it has no tabs at all. This differs from
        // EmptyTabNames, which is one blank tab.
        this.ModeLabels[18] = new string[0][];
        this.ModeLabels[19] = ActionMenu.GemTabNames;
        this.ModeLabels[20] = ActionMenu.GemTabNamesWithBackpack;
        this.ModeLabels[23] = ActionMenu.MainTabNames;
        this.ModeLabels[24] = ActionMenu.DefaultLabels;
        this.ModeLabels[25] = ActionMenu.AreaTabNames;
        this.ModeLabels[26] = ActionMenu.MapTabNames;
        this.ResetSubSelections();
    }
    /// <summary>
    /// Draws only the visible TaskProgress rows. firstRow is ScrollOffset / RowHeight and lastRow
    /// is one past the row at the bottom edge, clamped to the list count. For example, with
    /// ScrollOffset 60, ContentHeight 100 and RowHeight 30, the range is 2 up to 6; with only 4
    /// tasks it is clamped to 4, so rows 2 and 3 are drawn.
    /// </summary>
    private void DrawItemRows(GuiPainter painter)
    {
        int firstRow = this.ScrollOffset / this.RowHeight;
        int lastRow = (this.ScrollOffset + this.ContentHeight) / this.RowHeight + 1;
        if (firstRow < 0)
        {
            firstRow = 0;
        }
        if (lastRow > this.ItemList.GetCount())
        {
            lastRow = this.ItemList.GetCount();
        }
        // Clips to the content area and shifts the painter up by ScrollOffset, so row positions
        // computed from originY scroll into view.
        painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
        painter.AddOffset(0, -this.ScrollOffset);
        for (int i = firstRow; i < lastRow; i++)
        {
            // Every ItemList entry is cast to TaskProgress, so any other type in the list throws
            // InvalidCastException.
            TaskProgress task = (TaskProgress)this.ItemList.GetAt(i);
            int x = this.originX;
            int iconY = this.originY + i * this.RowHeight;
            int iconWidth = 32;
            int height = this.RowHeight - 1;
            int textX = this.originX + iconWidth;
            int rowY = this.originY + i * this.RowHeight;
            int textWidth = this.ContentWidth - iconWidth;
            int rowHeight = this.RowHeight - 1;
            TextStyle style = TextStyle.BlackListText;
            // The selected row is drawn with SelectedRowHeight and a clip extended by DragOffset,
            // so its expanded area can show.
            if (i == this.selectedIndex)
            {
                rowHeight = this.SelectedRowHeight;
                style = TextStyle.WhitePanelText;
                painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, height + this.DragOffset);
            }
            // Rows below the selection move down by DragOffset, which leaves room for the expanded
            // selected row.
            if (i > this.selectedIndex)
            {
                iconY += this.DragOffset;
                rowY += this.DragOffset;
            }
            int rowColor = (i == this.selectedIndex) ? 24725 : 11657202;
            painter.SetColor(rowColor);
            painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
            // Draws one icon per Level, 10 pixels apart. Level 3 places them at x+9, x+19 and
            // x+29.
            for (int j = 0; j < task.Level; j++)
            {
                painter.DrawIcon(ActionMenu.IconApp, 0, 14, 12, 14, 0, x + 9 + j * 10, iconY + 10, 3, true);
            }
            ((i == this.selectedIndex) ? TextStyle.YellowSelected : TextStyle.WhiteLabel).DrawString(painter, task.Name, this.originX + ActionMenu.NameColumnWidth, rowY + 1, 2);
            this.DrawProgress(painter, this.originX + ActionMenu.NameColumnWidth - 50, rowY + 14, task.Reward);
            // Progress is shown as "Progress/Goal", centered at half the content width
            // (ContentWidth >> 1).
            TextStyle.WhitePanelText.DrawString(painter, task.Progress.ToString() + "/" + task.Goal.ToString(), this.originX + (this.ContentWidth >> 1), rowY + 12, 2);
            style.DrawString(painter, task.Cost.ToString() + string.Empty, textX + textWidth - 17, rowY + 5, 1);
            painter.DrawIconAt(ActionMenu.BadgeTexture, textX + textWidth - 16, rowY + 1, 0, true);
            // Each reward string gets its own 12-pixel line, starting 24 pixels below the row top.
            for (int k = 0; k < task.Rewards.Length; k++)
            {
                style.DrawString(painter, task.Rewards[k], this.originX + ActionMenu.NameColumnWidth, rowY + 24 + k * 12, 2);
            }
            // After the selected row's header bar is drawn, the offset is cleared, shifted by
            // -CurrentIndex and by OffsetX/OffsetY, and the content clip and -ScrollOffset shift
            // are set again. This lets the following rows use the content clip instead of the
            // narrower clip set for the selected row.
            if (i == this.selectedIndex)
            {
                this.DrawHeaderBar(painter, 2 + this.OffsetX, rowY + this.RowHeight - 1);
                painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                painter.AddOffset(-this.CurrentIndex, 0);
                painter.AddOffset(this.OffsetX, this.OffsetY);
                painter.SetClip(-1000, -1000, 2000, 2000);
                painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
                painter.AddOffset(0, -this.ScrollOffset);
            }
        }
    }
    /// <summary>
    /// Creates the PagedItemPanel only on first use and reuses it afterwards. Before Open(false),
    /// it copies the current text of the card entry's primary field into the panel.
    /// </summary>
    public void ApplySettings()
    {
        if (this.activeDialog == null)
        {
            this.activeDialog = new PagedItemPanel();
        }
        this.activeDialog.selectedText = GameMain.CardEntry.PrimaryField.GetText();
        this.activeDialog.Open(false);
    }
    /// <summary>
    /// Acts only when a row is selected and lies inside RowCount. A selectedIndex of -1 (the
    /// touch-device start) sends nothing and leaves the menu open.
    /// </summary>
    private void CommitSelection()
    {
        if (this.selectedIndex != -1 && this.selectedIndex < this.RowCount)
        {
            // Sends SendTradeGold with the row index unless that row's SlotIds value equals
            // MainScene.LastSkillIndex. The menu closes in both cases.
            if (ActionMenu.SlotIds[this.selectedIndex] != MainScene.LastSkillIndex)
            {
                GameMain.ShowStatus(Strings.PleaseWait());
                ServerMessenger.GetInstance().SendTradeGold(this.selectedIndex, -1);
            }
            GameMain.Menu.CloseMenu();
        }
    }
    /// <summary>
    /// Switches to mode 25 and opens at tab 0. ResetRowCount then makes one row per SlotIds entry
    /// and resets scrolling.
    /// </summary>
    public void OpenLobby()
    {
        this.Mode = 25;
        this.Open(0);
        this.ResetRowCount();
    }
    private void ResetRowCount()
    {
        this.RowCount = ActionMenu.SlotIds.Length;
        this.ResetScroll();
    }
    /// <summary>
    /// Draws one row per SlotTypes entry. SlotIds, SlotCurrentValues and SlotMaxValues are read at
    /// the same index, so each must have at least SlotTypes.Length entries.
    /// </summary>
    private void DrawSlotRows(GuiPainter painter)
    {
        painter.SetColor(16711680);
        painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
        painter.AddOffset(0, -this.ScrollOffset);
        for (int i = 0; i < ActionMenu.SlotTypes.Length; i++)
        {
            int textX = this.originX + 36;
            int rowY = this.originY + i * this.RowHeight;
            int textWidth = this.ContentWidth - 36;
            int height = this.RowHeight - 1;
            int x = this.originX;
            int iconY = this.originY + i * this.RowHeight;
            int width = 34;
            int height2 = this.RowHeight - 1;
            // A row is drawn only if its scrolled y lies between originY - RowHeight and originY +
            // ContentHeight. With originY 40, RowHeight 30, ContentHeight 120 and ScrollOffset 90,
            // row 0 sits at -50, below 10, and is skipped; row 2 sits at 10 and is drawn.
            if (rowY - this.ScrollOffset <= this.originY + this.ContentHeight && rowY - this.ScrollOffset >= this.originY - this.RowHeight)
            {
                painter.SetColor((i != this.selectedIndex) ? 15196114 : 16383818);
                painter.FillRect(textX, rowY, textWidth, height, true);
                // The left 34-pixel cell takes its color from RarityColors indexed by the row's
                // SlotTypes value, so every SlotTypes value must be a valid RarityColors index.
                painter.SetColor(this.RarityColors[ActionMenu.SlotTypes[i]]);
                painter.FillRect(x, iconY, width, height2, true);
                // A SlotIds value of -1 leaves the row with only its two background fills, with no
                // id or counts drawn. SlotTypes 1 uses BlackListText for the id, and all other
                // types use YellowValue.
                if (ActionMenu.SlotIds[i] != -1)
                {
                    if (ActionMenu.SlotTypes[i] != 1)
                    {
                        TextStyle.YellowValue.DrawString(painter, ActionMenu.SlotIds[i].ToString() + string.Empty, x + width / 2, rowY + 6, TextStyle.AlignCenter);
                    }
                    else
                    {
                        TextStyle.BlackListText.DrawString(painter, ActionMenu.SlotIds[i].ToString() + string.Empty, x + width / 2, rowY + 6, TextStyle.AlignCenter);
                    }
                    TextStyle.SmallSilver.DrawString(painter, ActionMenu.SlotCurrentValues[i].ToString() + "/" + ActionMenu.SlotMaxValues[i].ToString(), textX + 5, rowY + 6, 0);
                }
                if (i == this.selectedIndex)
                {
                    this.DrawHeaderBar(painter, 2 + this.OffsetX, rowY + this.RowHeight - 1);
                    painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
                    painter.AddOffset(-this.CurrentIndex, 0);
                    painter.AddOffset(this.OffsetX, this.OffsetY);
                    painter.SetClip(-1000, -1000, 2000, 2000);
                    painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
                    painter.AddOffset(0, -this.ScrollOffset);
                }
            }
        }
    }
    public void SetListMode(bool backpack)
    {
        // Adds three control rows after the items. For example, 5 chest items give RowCount 8:
        // rows 0 to 4 are items, 5 is the money row, 6 the lock row and 7 the trade row, matching
        // the checks in DrawListRows and HandleSelect.
        this.RowCount = (backpack ? (this.BackpackItems.GetCount() + 3) : (this.ChestItems.GetCount() + 3));
        // Starts on the first row, or with nothing selected (-1) when GameMain.IsTouchDevice is set.
        this.selectedIndex = ((!GameMain.IsTouchDevice) ? 0 : -1);
        this.ResetScroll();
    }
    /// <summary>
    /// Starts a trade screen in mode 24. It resets TradeWindow, all three lock flags, both lists
    /// and both indices, and opens at tab 0 only when this instance is GameMain.Menu. It then
    /// builds the list for the current SubMode: 0 shows equipment, 1 the backpack list, 2 the chest
    /// list. Because the lists were just cleared, SetListMode leaves only the three control rows.
    /// </summary>
    public void OpenScreen(Player player)
    {
        this.Mode = 24;
        TradeWindow.Reset();
        this.ModeLabels[this.Mode] = ActionMenu.DefaultLabels;
        this.IsLocked2 = false;
        this.IsLocked = false;
        this.IsReady = false;
        this.BackpackItems.ClearAll();
        this.ChestItems.ClearAll();
        this.ChestIndex = 0;
        this.BackpackIndex = 0;
        if (this.Equals(GameMain.Menu))
        {
            this.Open(0);
        }
        if (this.SubMode == 0)
        {
            this.ShowEquipmentList();
        }
        if (this.SubMode == 1)
        {
            this.SetListMode(true);
        }
        if (this.SubMode == 2)
        {
            this.SetListMode(false);
        }
        this.previousScreen = player;
    }
    public void RegisterHandlers()
    {
        // Both buttons route back to this handler with action ids 7004 and 7005. The field is
        // focused before SwitchToMe, and the on-screen keyboard opens only on touch devices when
        // uiScale is above 1.
        GameMain.CardEntry.SetupSerialEntry(Strings.PromptTradeGold, new MenuButton(Strings.Ok(), this, 7004, null), new MenuButton(Strings.No(), this, 7005, null), ArtSprite.NumberInput, false);
        GameMain.CardEntry.PrimaryField.IsFocused = true;
        GameMain.CardEntry.SwitchToMe();
        if (GameMain.IsTouchDevice && GuiPainter.uiScale > 1)
        {
            GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
        }
    }
    public void ResetChestIndex()
    {
        this.ChestIndex = 0;
    }
    /// <summary>
    /// Routes a selection by sub-mode and by which shared instance this is. The order of the checks
    /// matters, because SubMode 0 is handled differently for GameMain.Menu and GameMain.SubMenu.
    /// </summary>
    private void HandleSelect()
    {
        if (this.SubMode == 0 && this.Equals(GameMain.Menu))
        {
            this.DoFireEquip();
            return;
        }
        // SubMode 2, or SubMode 0 on GameMain.SubMenu, looks up the chest item of whichever shared
        // instance this is. It builds a one-button action menu (Close, id 8000, carrying the item)
        // and shows the item's detail, or clears Tooltip if that index holds no item.
        if ((this.SubMode == 0 && this.Equals(GameMain.SubMenu)) || this.SubMode == 2)
        {
            if (this.Equals(GameMain.SubMenu))
            {
                this.selectedItem = (Item)GameMain.SubMenu.ChestItems.GetAt(this.selectedIndex);
            }
            else
            {
                this.selectedItem = (Item)GameMain.Menu.ChestItems.GetAt(this.selectedIndex);
            }
            this.actionMenu = new ObjectList(string.Empty);
            this.actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, this.selectedItem));
            if (this.selectedItem != null)
            {
                this.ShowItemDetail(this.selectedItem);
                return;
            }
            this.Tooltip = null;
            return;
        }
        else
        {
            // Any SubMode other than 0, 1 or 2 does nothing.
            if (this.SubMode != 1)
            {
                return;
            }
            // Money row: while unlocked, a press resets ChestIndex to 0; while locked, the press
            // is ignored.
            if (this.selectedIndex == this.RowCount - 3)
            {
                if (!this.IsLocked)
                {
                    this.ResetChestIndex();
                    return;
                }
            }
            else if (this.selectedIndex == this.RowCount - 2)
            {
                // Lock row: if IsLocked2 is set, the first press only clears it. Otherwise
                // IsLocked toggles. Locking sends trade action 5, while unlocking closes the menu,
                // shows a status and sends trade action 3.
                if (this.IsLocked2)
                {
                    this.IsLocked2 = false;
                    return;
                }
                this.IsLocked = !this.IsLocked;
                if (this.IsLocked)
                {
                    ServerMessenger.GetInstance().SendTradeAction(5, -1, -1, -1);
                    return;
                }
                this.CloseMenu();
                Toast.ShowStatus();
                ServerMessenger.GetInstance().SendTradeAction(3, -1, -1, -1);
                return;
            }
            else
            {
                // Trade row: confirmation appears only when this side is locked, IsLocked2 is
                // clear and IsReady is set. Yes maps to id 7002 and No to id 4005; in every other
                // state the press does nothing.
                if (this.selectedIndex == this.RowCount - 1)
                {
                    if (this.IsLocked && !this.IsLocked2 && this.IsReady)
                    {
                        GameMain.ShowConfirm(Strings.ConfirmTrade, new MenuButton(Strings.Yes(), this, 7002, null), new MenuButton(Strings.No(), this, 4005, null));
                        return;
                    }
                }
                else if (!this.IsLocked)
                {
                    // Item rows respond only while unlocked and always read from GameMain.Menu's
                    // backpack list.
                    this.selectedItem = (Item)GameMain.Menu.BackpackItems.GetAt(this.selectedIndex);
                    this.actionMenu = new ObjectList(string.Empty);
                    this.actionMenu.Add(new MenuButton(Strings.Close(), this, 8000, this.selectedItem));
                    if (this.selectedItem != null)
                    {
                        this.ShowItemDetail(this.selectedItem);
                        return;
                    }
                    this.Tooltip = null;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Draws the trade list row by row with the same visibility band as DrawSlotRows. The last
    /// three rows are control rows (trade, lock, money, counting back from the end), and every row
    /// before them shows an item from the backpack or chest list.
    /// </summary>
    private void DrawListRows(GuiPainter painter, bool backpack)
    {
        painter.SetColor(16711680);
        painter.SetClip(this.originX, this.originY, this.ContentWidth, this.ContentHeight);
        painter.AddOffset(0, -this.ScrollOffset);
        ObjectList items = backpack ? this.BackpackItems : this.ChestItems;
        for (int i = 0; i < this.RowCount; i++)
        {
            int x = this.originX;
            int iconY = this.originY + i * this.RowHeight;
            int width = 32;
            int height = this.RowHeight - 1;
            int textX = this.originX + width;
            int rowY = this.originY + i * this.RowHeight;
            int contentWidth = this.ContentWidth;
            int rowHeight = this.RowHeight - 1;
            // Only an item row expands when selected; a selected control row keeps the normal
            // height and clip.
            if (i == this.selectedIndex && i < this.RowCount - 3)
            {
                rowHeight = this.SelectedRowHeight;
                painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, height + this.DragOffset);
            }
            if (i > this.selectedIndex)
            {
                iconY += this.DragOffset;
                rowY += this.DragOffset;
            }
            if (rowY - this.ScrollOffset <= this.originY + this.ContentHeight && rowY - this.ScrollOffset >= this.originY - this.RowHeight)
            {
                // Last row: only the backpack list draws here. It shows the opponent's lock state,
                // plus a Trade button when this side is locked and IsReady is set. The button
                // image and text style switch when the row is selected.
                if (i == this.RowCount - 1)
                {
                    if (backpack)
                    {
                        painter.SetColor(11657202);
                        painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
                        if (!this.IsLocked)
                        {
                            if (!this.IsReady)
                            {
                                TextStyle.BlackListText.DrawString(painter, Strings.Opponent + Strings.NotLockedSuffix, this.originX + contentWidth / 2, rowY + rowHeight / 2 - 4, TextStyle.AlignCenter);
                            }
                            else
                            {
                                TextStyle.BlackListText.DrawString(painter, Strings.Opponent + Strings.LockedSuffix, this.originX + contentWidth / 2, rowY + rowHeight / 2 - 4, TextStyle.AlignCenter);
                            }
                        }
                        else if (this.IsReady)
                        {
                            painter.SetColor(11657202);
                            painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
                            painter.DrawIconAt((i != this.selectedIndex) ? BattleScene.LeftButtonImage : BattleScene.RightButtonImage, this.originX + contentWidth - 5, rowY + 2, GameUtil.FlagSetC, false);
                            ((i != this.selectedIndex) ? TextStyle.BlackText : TextStyle.WhiteLabel).DrawString(painter, Strings.Trade, this.originX + contentWidth - 22, rowY + 7, 2);
                            TextStyle.BlackListText.DrawString(painter, Strings.Opponent + Strings.LockedSuffix, this.originX + 5, rowY + rowHeight / 2 - 4, TextStyle.AlignLeft);
                        }
                        else
                        {
                            TextStyle.BlackListText.DrawString(painter, Strings.Opponent + Strings.NotLockedSuffix, this.originX + contentWidth / 2, rowY + rowHeight / 2 - 4, TextStyle.AlignCenter);
                        }
                    }
                }
                else if (i == this.RowCount - 2)
                {
                    // Second-to-last row: the backpack list shows a Lock button while unlocked and
                    // an Accept button while locked, each with this side's state text, and nothing
                    // more while IsLocked2 is set. The chest list instead shows one of two waiting
                    // texts depending on IsReady.
                    if (backpack)
                    {
                        painter.SetColor(11657202);
                        painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
                        if (!this.IsLocked2)
                        {
                            if (!this.IsLocked)
                            {
                                painter.DrawIconAt((i != this.selectedIndex) ? BattleScene.LeftButtonImage : BattleScene.RightButtonImage, this.originX + contentWidth - 5, rowY + 2, GameUtil.FlagSetC, false);
                                ((i != this.selectedIndex) ? TextStyle.BlackText : TextStyle.WhiteLabel).DrawString(painter, Strings.Lock, this.originX + contentWidth - 22, rowY + 7, 2);
                                TextStyle.BlackListText.DrawString(painter, Strings.You + Strings.NotLockedSuffix, this.originX + 5, rowY + rowHeight / 2 - 4, TextStyle.AlignLeft);
                            }
                            else
                            {
                                painter.DrawIconAt((i != this.selectedIndex) ? BattleScene.LeftButtonImage : BattleScene.RightButtonImage, this.originX + contentWidth - 5, rowY + 2, GameUtil.FlagSetC, false);
                                ((i != this.selectedIndex) ? TextStyle.BlackText : TextStyle.WhiteLabel).DrawString(painter, Strings.Accept(), this.originX + contentWidth - 22, rowY + 7, 2);
                                TextStyle.BlackListText.DrawString(painter, Strings.You + Strings.LockedSuffix, this.originX + 5, rowY + rowHeight / 2 - 4, TextStyle.AlignLeft);
                            }
                        }
                    }
                    else if (!this.IsReady)
                    {
                        TextStyle.BlackText.DrawString(painter, Strings.WaitingForOpponentLock, this.originX + contentWidth / 2, rowY + rowHeight / 2 - 4, TextStyle.AlignCenter);
                    }
                    else
                    {
                        TextStyle.BlackText.DrawString(painter, Strings.OpponentHasLocked, this.originX + contentWidth / 2, rowY + rowHeight / 2 - 4, TextStyle.AlignCenter);
                    }
                }
                else if (i == this.RowCount - 3)
                {
                    // Money row: tinted with the locked color while locked, otherwise by
                    // selection. The amount text reads ChestIndex on the backpack list and
                    // BackpackIndex on the chest list, formatted by FormatMilliseconds and
                    // followed by the currency label.
                    if (this.IsLocked)
                    {
                        painter.SetColor(8967679);
                    }
                    else
                    {
                        painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
                    }
                    painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
                    if (this.IsLocked)
                    {
                        painter.SetColor(8967679);
                    }
                    else
                    {
                        painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
                    }
                    painter.FillRect(x, iconY, width, height, true);
                    painter.DrawIconAt(ActionMenu.IconMoney, x + width / 2, iconY + height / 2, 3, false);
                    TextStyle.SmallSilver.DrawString(painter, FormatUtils.FormatMilliseconds(backpack ? this.ChestIndex : this.BackpackIndex) + " " + Strings.CurrencyLabel(), textX + 5, rowY + 11, 0);
                    TextStyle.YellowValue.DrawString(painter, Strings.TradeMoney, textX + 5, rowY, 0);
                }
                else
                {
                    // An empty item list returns from the whole method at this point, so the
                    // remaining rows and DrawOverlay are not drawn.
                    if (items.GetCount() == 0)
                    {
                        return;
                    }
                    if (this.IsLocked)
                    {
                        painter.SetColor(8967679);
                    }
                    else
                    {
                        painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
                    }
                    painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
                    if (this.IsLocked)
                    {
                        painter.SetColor(8967679);
                    }
                    else
                    {
                        painter.SetColor((i != this.selectedIndex) ? 11657202 : 24725);
                    }
                    painter.FillRect(x, iconY, width, height, true);
                    TextStyle nameStyle = TextStyle.BlackListText;
                    if (i == this.selectedIndex)
                    {
                        rowHeight = this.SelectedRowHeight;
                        nameStyle = TextStyle.YellowValue;
                        painter.SetClip(2 + this.OffsetX, rowY, this.ContentWidth, height + this.DragOffset);
                    }
                    // The entry may be null; the later item and template checks skip the icon and
                    // name for it.
                    Item item = (Item)items.GetAt(i);
                    // Row tint priority is selection first, then the first seven rows, then
                    // Player.Inventory entries offset by 7. A null entry keeps the default tint, and the
                    // second special tint applies only when GameMain.Menu is in mode 19 or 20.
                    int rowColor = 11657202;
                    if (i == this.selectedIndex)
                    {
                        rowColor = 24725;
                    }
                    else if (i < 7)
                    {
                        rowColor = 14281983;
                    }
                    else if (Player.Inventory[i - 7] != null)
                    {
                        if (Player.Inventory[i - 7].IsRanged)
                        {
                            rowColor = 16755251;
                        }
                        else if (GameMain.Menu != null && ((GameMain.Menu.Mode == 19 || GameMain.Menu.Mode == 20) && Player.Inventory[i - 7].IsMarked))
                        {
                            rowColor = 8967679;
                        }
                    }
                    painter.SetColor(rowColor);
                    painter.FillRect(2 + this.OffsetX, rowY, ActionMenu.ItemCellWidth, rowHeight, true);
                    if (item != null && item.Template != null)
                    {
                        // The sprite is nudged 5 pixels right for Category 5 and 5 pixels left for
                        // Categories 10 and 12. With x 40 and width 32 the base is 56, so Category
                        // 5 draws at 61.
                        int spriteX = x + width / 2 + ((item.Template.Category == 5) ? 5 : 0) + ((item.Template.Category == 10 || item.Template.Category == 12) ? -5 : 0);
                        int spriteY = iconY + height / 2;
                        SpriteCache.DrawUnit(painter, item, (float)spriteX, (float)spriteY, 0, 3, true);
                        this.DrawPlaceholder(spriteX, spriteY, 20, 20, item.Weight, painter);
                        // Hidden items get a cursor and a DrillClock status text near the right
                        // edge, drawn white on the selected row.
                        if (item.IsHidden)
                        {
                            this.DrawCursor(painter, this.OffsetX + this.ContentWidth - 13, iconY + 2);
                            if (i == this.selectedIndex)
                            {
                                TextStyle.WhitePanelText.DrawString(painter, DrillClock.GetStatusText(item), this.OffsetX + this.ContentWidth - 24, rowY + 5, 1);
                            }
                            else
                            {
                                TextStyle.BlackListText.DrawString(painter, DrillClock.GetStatusText(item), this.OffsetX + this.ContentWidth - 24, rowY + 5, 1);
                            }
                        }
                    }
                    if (item != null && item.Template != null)
                    {
                        int nameShift = (item.Template.Category == 5) ? 7 : 0;
                        // The name gets " +Weight" when Weight is above 0, so a Weight of 3 shows
                        // "Title +3". Category 5 shifts the name 12 pixels right (7 + 5).
                        nameStyle.DrawString(painter, item.Template.Title + ((item.Weight > 0) ? (" +" + item.Weight.ToString()) : string.Empty), textX + 5 + nameShift + ((item.Template.Category == 5) ? 5 : 0), rowY + 5, 0);
                        // The Enchant count is drawn only when it is above 1.
                        if (item.Enchant > 1)
                        {
                            ActionMenu.DrawCount(painter, item.Enchant, x + 23, iconY + 10);
                        }
                        // Picks a 15-pixel frame row from Variant. Variant 45 gives 5 - 2 = 3, and
                        // Variant 0 to 39 gives 5 or 4, both drawn as frame 4.
                        int frameIndex = 5 - item.Variant / 20;
                        if (frameIndex == 5)
                        {
                            frameIndex = 4;
                        }
                        painter.DrawIcon(ActionMenu.FrameTexture, 0, frameIndex * 15, 15, 15, 0, this.originX + this.ContentWidth + 3, rowY + rowHeight + 3, GuiPainter.AlignRight | GuiPainter.AlignBottom, true);
                    }
                    // DrawSlotExtras runs for the selected item row only, after its icon and name
                    // are drawn.
                    if (i == this.selectedIndex)
                    {
                        this.DrawSlotExtras(painter, rowY, item);
                    }
                }
            }
        }
        // Draws the overlay after all rows, on top of the list.
        this.DrawOverlay(painter);
    }
    private void DrawHelpText(GuiPainter painter)
    {
        // Two help lines at y 32 and 43, centered on OffsetX + 88 (half of ItemCellWidth), with
        // BlackListText passed as the second style.
        TextStyle.YellowValue.DrawString(painter, Strings.ChooseItems + ", " + Strings.PressLock, this.OffsetX + (ActionMenu.ItemCellWidth >> 1), 32, 2, TextStyle.BlackListText);
        TextStyle.YellowValue.DrawString(painter, Strings.OpponentLocks + ", " + Strings.PressTrade, this.OffsetX + (ActionMenu.ItemCellWidth >> 1), 43, 2, TextStyle.BlackListText);
    }
}
