/*
 * Keeps one UI font chosen from five asset names, loads each font on first use and caches it, and
 * persists the choice under a storage key. TrySelectFont checks and saves a new index, bumps the
 * revision and marks fonts dirty. ApplyFont sets the skin font on every call, but pushes the font
 * into static style and font fields only after a selection has marked them dirty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Static UI-font provider. Loads the selectable fonts, persists the chosen one
// and pushes it into every static GUI style and font field.
public static class FontManager
{
    private static readonly string[] FontFiles = { "asap-condensed-bold", "rajdhani-vi-semibold", "teko-vi-semibold", "be-vietnam-pro-semibold", "baloo2" };
    public static readonly string[] FontLabels = { "Font 1", "Font 2", "Font 3", "Font 4", "Font 5" };
    private static readonly Font[] LoadedFonts = new Font[5];
    private static int selectedFont = -1;
    private static bool fontsDirty = false;
    private static List<FieldInfo> fontFields = null;
    private static int fontRevision = 0;
    private const string FontChoiceKey = "uiFontChoice";
    /// <summary>
    /// Reads the stored index only on first access and clamps it to 0..4, so a missing or
    /// out-of-range saved value still gives a valid index.
    /// </summary>
    public static int SelectedFontIndex { get { if (selectedFont < 0) { selectedFont = Mathf.Clamp(Storage.LoadInt(FontChoiceKey), 0, FontFiles.Length - 1); } return selectedFont; } }
    public static int FontRevision { get { return fontRevision; } private set { fontRevision = value; } }

    /// <summary>
    /// Falls back to the first font when the selected one fails to load; the result can still be
    /// null if that load fails too.
    /// </summary>
    public static Font GetUiFont(bool reserved = false)
        => (LoadFont(SelectedFontIndex) ?? LoadFont(0));

    private static Font LoadFont(int index)
    {
        // The last entry loads from the equipment folder and the others from the artillery folder;
        // a failed load leaves the slot null, so it is tried again on the next call.
        if (LoadedFonts[index] == null) LoadedFonts[index] = AssetLoader.Load<Font>((index == FontLabels.Length - 1 ? "res/gui/equipment/" : "res/gui/artillery/") + FontFiles[index]);
        return LoadedFonts[index];
    }

    public static bool TrySelectFont(int index)
    {
        // An index out of range, or one whose font cannot load, returns false and leaves the
        // choice and revision unchanged.
        if (index < 0 || index >= FontLabels.Length || LoadFont(index) == null) return false;
        selectedFont = index;
        Storage.SaveInt(FontChoiceKey, index);
        // Incremented on every successful call, including one that reselects the current font, so
        // readers can compare revisions to notice a change.
        FontRevision++;
        fontsDirty = true;
        return true;
    }

    public static void ApplyFont()
    {
        Font font = GetUiFont();
        if (font == null) return;
        GUI.skin.font = font;
        if (!fontsDirty) return;
        fontsDirty = false;
        // Built once by reflection: static fields of every other type in this assembly, skipping
        // const and readonly ones, whose declared type is GUIStyle or Font.
        if (fontFields == null) { fontFields = new List<FieldInfo>(); foreach (Type type in typeof(FontManager).Assembly.GetTypes()) { if (type == typeof(FontManager)) continue; foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) if (!field.IsLiteral && !field.IsInitOnly) { if (field.FieldType == typeof(GUIStyle) || field.FieldType == typeof(Font)) { fontFields.Add(field); } } } }
        // Styles are changed in place and Font fields are overwritten; a field that throws is
        // logged and skipped so the rest still update.
        foreach (FieldInfo field2 in fontFields) { try { object obj = field2.GetValue(null); GUIStyle style = obj as GUIStyle; if (style != null) style.font = font; else if (obj is Font) field2.SetValue(null, font); } catch (Exception e) { Debug.LogWarning("Cannot refresh UI font: " + field2.Name + " " + e.Message); } }
    }
}
