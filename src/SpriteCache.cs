/*
 * Resolves sprite ids to images in two ways: a row in Table that points into one of five big
 * sheets, or a per-id small image kept in Slots. LoadBigSheets and ParseTable have to run before
 * the sheet path is used; until then, and for rows that fail their checks, the draw methods fall
 * back to slots, which LoadSmall fills from bundled files, stored scaled data or a 1×1 fallback
 * plus a server request. DrawSpriteFrame draws through Unity's immediate GUI, DrawSprite and
 * DrawWithShadow through GuiPainter, and EnsureLoaded preloads what DrawSprite would need.
 * UpdateCache ages slots periodically and can drop them all.
 */
using UnityEngine;

public class SpriteCache
{
    public static SpriteCache Instance;

    /// <summary>
    /// Indexed directly by sprite id; the draw methods ignore ids outside 0 to 2999.
    /// </summary>
    public static SpriteSlot[] Slots = new SpriteSlot[3000];

    public static ObjectList Store = new ObjectList("vKey");

    /// <summary>
    /// 1×1 image put into a slot when an icon can't be loaded, so the slot is no longer null and
    /// the draw paths stop reloading that id.
    /// </summary>
    public static Texture2 Fallback = null;

    /// <summary>
    /// Five big sheets, or null when they are unloaded, which sends every draw to the slot path.
    /// </summary>
    public static Texture2[] BigTextures;

    /// <summary>
    /// One row per id: sheet index, x, y, width, height in unscaled pixels; a row is null when any
    /// of the four coordinates is 256 or more.
    /// </summary>
    public static int[][] Table;

    /// <summary>
    /// Expected data length modulo 127 for each id, checked in LoadSmall when present.
    /// </summary>
    public static sbyte[] Checksums;

    /// <summary>
    /// Loads the sheets only while they are null, so a second call does nothing; Fallback is
    /// created at the same time.
    /// </summary>
    public static void LoadBigSheets()
    {
        if (SpriteCache.BigTextures == null)
        {
            SpriteCache.BigTextures = new Texture2[5]
            {
                GameMain.LoadImageRms("/Big0.png"),
                GameMain.LoadImageRms("/Big1.png"),
                GameMain.LoadImageRms("/Big2.png"),
                GameMain.LoadImageRms("/Big3.png"),
                GameMain.LoadImageRms("/Big4.png")
            };
            SpriteCache.InitFallback();
            Clock.ljo();
        }
    }

    public static void UnloadBigSheets()
    {
        SpriteCache.BigTextures = null;
        Clock.ljo();
    }

    public static void InitFallback()
    {
        Clock.ljo();
        SpriteCache.Fallback = Texture2.CreateRGBImage(new int[1]
        {
            8912896
        }, 1, 1, true);
    }

    public static void ResetInstance()
    {
        SpriteCache.Instance = null;
        SpriteCache.Instance = new SpriteCache();
    }

    public void OnDataLoaded(sbyte[] data)
    {
    }

    /// <summary>
    /// Reads the table from the stored "dataImage" record: an int16 count, then per entry one byte
    /// and four int16 values.
    /// </summary>
    public static void ParseTable(sbyte[] data)
    {
        // Any exception is swallowed, leaving Table null or with only its earlier rows filled; ids
        // not covered use the slot path.
        try
        {
            AssetReader reader = new AssetReader(Storage.LoadData("dataImage"));
            int count = reader.ReadInt16();
            SpriteCache.Table = new int[count][];
            for (int i = 0; i < SpriteCache.Table.Length; i++)
            {
                SpriteCache.Table[i] = new int[5];
            }

            for (int i = 0; i < count; i++)
            {
                SpriteCache.Table[i][0] = reader.ReadByte();
                SpriteCache.Table[i][1] = reader.ReadInt16();
                SpriteCache.Table[i][2] = reader.ReadInt16();
                SpriteCache.Table[i][3] = reader.ReadInt16();
                SpriteCache.Table[i][4] = reader.ReadInt16();
                // Example: an entry with x = 300 becomes a null row, so that id is drawn from its
                // slot instead.
                if (SpriteCache.Table[i][1] >= 256 || SpriteCache.Table[i][3] >= 256 || SpriteCache.Table[i][2] >= 256 || SpriteCache.Table[i][4] >= 256)
                {
                    SpriteCache.Table[i] = null;
                }
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Gives Slots a fresh array, so references to the old array are not cleared.
    /// </summary>
    public static void InitSlots()
    {
        SpriteCache.Store.ClearAll();
        SpriteCache.Slots = new SpriteSlot[3000];
    }

    /// <summary>
    /// Nulls each slot in place, keeping the same array.
    /// </summary>
    public static void ClearSlots()
    {
        SpriteCache.Store.ClearAll();
        for (int i = 0; i < 3000; i++)
        {
            SpriteCache.Slots[i] = null;
        }
    }

    public static void LoadSmall(int id)
    {
        // At scale 1 only bundled files are tried; a missing one gets Fallback and an icon request
        // to the server.
        if (GuiPainter.uiScale == 1)
        {
            Texture2 image = GameMain.LoadImage("/Small/Small" + id.ToString() + ".png");
            if (image != null)
            {
                SpriteCache.Slots[id] = new SpriteSlot(image, id);
            }
            else
            {
                SpriteCache.Slots[id] = new SpriteSlot(SpriteCache.Fallback, id);
                ServerMessenger.GetInstance().SendRequestIcon(id);
            }
        }
        else
        {
            Texture2 image = GameMain.LoadImage("/Small/Small" + id.ToString() + ".png");
            if (image != null)
            {
                SpriteCache.Slots[id] = new SpriteSlot(image, id);
                return;
            }
            bool failed = false;
            // At other scales, stored data comes next under a key such as "2Small15" for scale 2
            // and id 15.
            sbyte[] data = Storage.LoadData(GuiPainter.uiScale.ToString() + "Small" + id.ToString());
            if (data != null)
            {
                // Example: 1000 bytes give 1000 % 127 = 111, which must equal Checksums[id] or the
                // data is rejected.
                if (SpriteCache.Checksums != null && data.Length % 127 != (int)SpriteCache.Checksums[id])
                {
                    failed = true;
                }
                if (!failed)
                {
                    Texture2 decoded = Texture2.CreateImage(data, 0, data.Length);
                    if (decoded != null)
                    {
                        SpriteCache.Slots[id] = new SpriteSlot(decoded, id);
                    }
                    else
                    {
                        failed = true;
                    }
                }
            }
            else
            {
                failed = true;
            }
            // Any failure stores Fallback and asks the server for the icon.
            if (failed)
            {
                SpriteCache.Slots[id] = new SpriteSlot(SpriteCache.Fallback, id);
                ServerMessenger.GetInstance().SendRequestIcon(id);
            }
        }
    }

    /// <summary>
    /// Draws sprite id fitted into area with immediate GUI calls; the sheet path is tried first,
    /// then the slot path.
    /// </summary>
    internal static void DrawSpriteFrame(int id, Rect area)
    {
        if (id < 0 || id >= SpriteCache.Slots.Length)
        {
            return;
        }

        Texture2 texture = null;
        Rect uv = new Rect(0f, 0f, 1f, 1f);
        float aspect = 1f;

        // Example: at uiScale 2 the row (1, 10, 20, 30, 40) selects sheet 1 and the source rect
        // (20, 40, 60, 80).
        if (SpriteCache.BigTextures != null && SpriteCache.Table != null && id < SpriteCache.Table.Length && SpriteCache.Table[id] != null)
        {
            int[] entry = SpriteCache.Table[id];
            Texture2 sheet = (entry[0] >= 0 && entry[0] < SpriteCache.BigTextures.Length) ? SpriteCache.BigTextures[entry[0]] : null;
            if (sheet != null && sheet.Texture != null)
            {
                int scale = GuiPainter.uiScale;
                float sheetWidth = sheet.Texture.width;
                float sheetHeight = sheet.Texture.height;
                Rect source = new Rect(entry[1] * scale, entry[2] * scale, entry[3] * scale, entry[4] * scale);
                // The scaled rect has to lie fully inside the sheet; otherwise texture stays null
                // and the slot path is used.
                if (source.x >= 0f && source.y >= 0f && source.width > 0f && source.height > 0f && source.xMax <= sheetWidth && source.yMax <= sheetHeight)
                {
                    Texture2 trimmed = TextureTrimmer.TrimBorder(sheet, entry[1], entry[2], entry[3], entry[4]);
                    if (trimmed == null)
                    {
                        texture = sheet;
                        // Unity texture coordinates start at the bottom, so y is flipped: rows 10
                        // to 30 on a 512-high sheet give a y of 1 - 30/512.
                        uv = new Rect(source.x / sheetWidth, 1f - source.yMax / sheetHeight, source.width / sheetWidth, source.height / sheetHeight);
                    }
                    else
                    {
                        texture = trimmed;
                    }
                    // The aspect ratio comes from the source rect even when a trimmed texture is
                    // drawn.
                    aspect = source.width / source.height;
                }
            }
        }

        if (texture == null)
        {
            // A missing slot starts a load and nothing is drawn on this call.
            if (SpriteCache.Slots[id] == null)
            {
                SpriteCache.LoadSmall(id);
                return;
            }

            Texture2 slotTexture = SpriteCache.Slots[id].Texture;
            if (slotTexture == null || slotTexture.Texture == null)
            {
                return;
            }

            Texture2 trimmed = TextureTrimmer.TrimBorder(slotTexture, 0, 0, 0, 0);
            texture = ((trimmed != null) ? trimmed : slotTexture);
            aspect = (float)texture.Texture.width / (float)texture.Texture.height;
        }

        // The texture is drawn inside area at its aspect ratio, using the sub-rect uv or the whole
        // texture.
        GUI.DrawTextureWithTexCoords(PortraitRenderer.FitRect(area, aspect, 1f), texture.Texture, uv, true);
    }

    /// <summary>
    /// Draws an item's sprite, using its template's Width value as the sprite id; items without a
    /// template draw nothing.
    /// </summary>
    public static void DrawUnit(GuiPainter painter, Item item, float x, float y, int transform, int anchor, bool option)
    {
        if (((item != null) ? item.Template : null) == null)
        {
            return;
        }
        SpriteCache.DrawWithShadow(painter, item.Template.Width, x, y, transform, anchor, option, LevelStyle.GetBadgeLevel(item));
    }

    /// <summary>
    /// Sizes the sprite from its table row or its slot's frame, or 20×20 when neither is known,
    /// then passes that size to the painter around the sprite draw.
    /// </summary>
    public static void DrawWithShadow(GuiPainter painter, int id, float x, float y, int transform, int anchor, bool option, int level)
    {
        float width = 20f;
        float height = 20f;
        if (id >= 0 && id < SpriteCache.Slots.Length)
        {
            if (SpriteCache.BigTextures != null && SpriteCache.Table != null && id < SpriteCache.Table.Length && SpriteCache.Table[id] != null && SpriteCache.Table[id].Length >= 5)
            {
                width = (float)SpriteCache.Table[id][3];
                height = (float)SpriteCache.Table[id][4];
            }
            else if (SpriteCache.Slots[id]?.Texture != null)
            {
                width = (float)SpriteCache.Slots[id].Texture.GetFrameWidth();
                height = (float)SpriteCache.Slots[id].Texture.GetFrameHeight();
            }
        }

        // DrawAligned runs once before and once after the sprite, with the final flag false and
        // then true, so its two passes bracket the sprite.
        painter.DrawAligned(x, y, width, height, anchor, option, level, false);
        SpriteCache.DrawSprite(painter, id, x, y, transform, anchor, option);
        painter.DrawAligned(x, y, width, height, anchor, option, level, true);
    }

    /// <summary>
    /// Draws sprite id through the painter, preferring a trimmed image and then falling back to the
    /// raw sheet rect or the slot.
    /// </summary>
    public static void DrawSprite(GuiPainter painter, int id, float x, float y, int transform, int anchor, bool option)
    {
        if (id < 0 || id >= SpriteCache.Slots.Length)
        {
            return;
        }

        Texture2 trimmed = null;
        if (SpriteCache.BigTextures != null && SpriteCache.Table != null && id < SpriteCache.Table.Length && SpriteCache.Table[id] != null)
        {
            int[] entry = SpriteCache.Table[id];
            if (entry[0] >= 0 && entry[0] < SpriteCache.BigTextures.Length)
            {
                trimmed = TextureTrimmer.TrimBorder(SpriteCache.BigTextures[entry[0]], entry[1], entry[2], entry[3], entry[4]);
            }
        }
        else if (SpriteCache.Slots[id] != null)
        {
            trimmed = TextureTrimmer.TrimBorder(SpriteCache.Slots[id].Texture, 0, 0, 0, 0);
        }

        // A trimmed image is drawn at its full frame size and ends the call.
        if (trimmed != null)
        {
            painter.DrawIcon(trimmed, 0, 0, trimmed.GetFrameWidth(), trimmed.GetFrameHeight(), transform, x, y, anchor, option);
            return;
        }

        // Without big sheets only slots are used, loading them lazily; a missing slot draws
        // nothing this call.
        if (SpriteCache.BigTextures == null)
        {
            SpriteSlot slot = SpriteCache.Slots[id];
            if (slot == null)
            {
                SpriteCache.LoadSmall(id);
                return;
            }
            painter.DrawIcon(slot.Texture, 0, 0, GuiPainter.GetIconWidth(slot.Texture), GuiPainter.GetIconHeight(slot.Texture), transform, x, y, anchor, option);
        }
        else if (SpriteCache.Table != null)
        {
            // Each of x and width is compared against the sheet width, and y and height against
            // its height; rows that fail use the slot path.
            if (id < SpriteCache.Table.Length && SpriteCache.Table[id] != null && SpriteCache.Table[id][1] < GuiPainter.GetIconWidth(SpriteCache.BigTextures[SpriteCache.Table[id][0]]) && SpriteCache.Table[id][3] < GuiPainter.GetIconWidth(SpriteCache.BigTextures[SpriteCache.Table[id][0]]) && SpriteCache.Table[id][2] < GuiPainter.GetIconHeight(SpriteCache.BigTextures[SpriteCache.Table[id][0]]) && SpriteCache.Table[id][4] < GuiPainter.GetIconHeight(SpriteCache.BigTextures[SpriteCache.Table[id][0]]))
            {
                if (SpriteCache.BigTextures[SpriteCache.Table[id][0]] != null)
                {
                    painter.DrawIcon(SpriteCache.BigTextures[SpriteCache.Table[id][0]], SpriteCache.Table[id][1], SpriteCache.Table[id][2], SpriteCache.Table[id][3], SpriteCache.Table[id][4], transform, x, y, anchor, option);
                }
            }
            else
            {
                SpriteSlot slot = SpriteCache.Slots[id];
                if (slot == null)
                {
                    SpriteCache.LoadSmall(id);
                    return;
                }
                slot.Draw(painter, transform, x, y, anchor, option);
            }
        }
        else if (GameMain.CurrentScreen != GameMain.GameScreenView)
        {
            // Reached when big sheets exist but no Table is parsed: slots are used only outside
            // GameScreenView, and on that screen nothing is drawn.
            SpriteSlot slot = SpriteCache.Slots[id];
            if (slot == null)
            {
                SpriteCache.LoadSmall(id);
                return;
            }
            slot.Draw(painter, transform, x, y, anchor, option);
        }
    }

    /// <summary>
    /// Uses the same conditions as DrawSprite so that a slot is loaded exactly when DrawSprite
    /// would fall back to it.
    /// </summary>
    public static void EnsureLoaded(int id)
    {
        if (SpriteCache.BigTextures == null)
        {
            if (SpriteCache.Slots[id] == null)
            {
                SpriteCache.LoadSmall(id);
            }
        }
        else if (SpriteCache.Table != null)
        {
            if ((id >= SpriteCache.Table.Length || SpriteCache.Table[id] == null || SpriteCache.Table[id][1] >= GuiPainter.GetIconWidth(SpriteCache.BigTextures[SpriteCache.Table[id][0]]) || SpriteCache.Table[id][3] >= GuiPainter.GetIconWidth(SpriteCache.BigTextures[SpriteCache.Table[id][0]]) || SpriteCache.Table[id][2] >= GuiPainter.GetIconHeight(SpriteCache.BigTextures[SpriteCache.Table[id][0]]) || SpriteCache.Table[id][4] >= GuiPainter.GetIconHeight(SpriteCache.BigTextures[SpriteCache.Table[id][0]])) && SpriteCache.Slots[id] == null)
            {
                SpriteCache.LoadSmall(id);
            }
        }
        else if (GameMain.CurrentScreen != GameMain.GameScreenView && SpriteCache.Slots[id] == null)
        {
            SpriteCache.LoadSmall(id);
        }
    }

    /// <summary>
    /// Every 400th frame this counts the filled slots and calls Tick on each; used stays 0 on other
    /// frames, so the reset below can only happen on those frames.
    /// </summary>
    public static void UpdateCache()
    {
        int used = 0;
        if (GameMain.FrameCount % 400 == 0)
        {
            for (int i = 0; i < SpriteCache.Slots.Length; i++)
            {
                if (SpriteCache.Slots[i] != null)
                {
                    used++;
                    SpriteCache.Slots[i].Tick();
                }
            }
        }

        // With more than 200 filled slots and the background disabled, every slot is dropped; the
        // draw methods reload them lazily.
        if (used > 200 && BackgroundRenderer.IsDisabled)
        {
            SpriteCache.Slots = new SpriteSlot[3000];
        }
    }
}
