/*
 * Defines the game's text styles. Each style builds a Unity GUIStyle on first use, scaled by
 * GuiPainter.uiScale, and uses it to measure, wrap and draw strings in game units. Every style
 * adds itself to a static list when constructed, so Reload can drop all cached GUIStyles at once.
 * Measurements divide pixel sizes by uiScale and round up. DrawString shifts x for alignment, then
 * draws an optional outline before the main text.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's fonts: a colour, a size and a weight in game units, drawn through
/// GuiPainter.DrawLabel. Align 0 is left, 1 right and 2 centre on x. A second style, when
/// given, is drawn 1 unit down and right behind the text as its outline.
/// </summary>
public class TextStyle
{
	public const int AlignLeft = 0, AlignRight = 1, AlignCenter = 2;

	/// <summary>
	/// Holds every instance ever constructed, presets included; this class never removes entries.
	/// </summary>
	private static readonly List<TextStyle> all = new List<TextStyle>();

	/// <summary>
	/// The presets are built when the class loads, and each one adds itself to all. Size defaults
	/// to 11 and bold to false. Names with the same settings are still separate instances.
	/// </summary>
	public static TextStyle Normal = new TextStyle(16777215), Default = new TextStyle(16777215), DefaultText = new TextStyle(16777215), Regular = new TextStyle(16777215),
		Body = new TextStyle(16777215), BodyText = new TextStyle(16777215), Label = new TextStyle(16777215), Bright = new TextStyle(16773120), BrightAlt = new TextStyle(16760832),
		BrightText = new TextStyle(16777088), Selected = new TextStyle(16776960), SelectedText = new TextStyle(16776960), Highlight = new TextStyle(16776960), Blinking = new TextStyle(16776960),
		Notice = new TextStyle(16776960), Yellow = new TextStyle(16776960), TimeText = new TextStyle(16776960), Accent = new TextStyle(16766720), Gold = new TextStyle(16763904),
		Emphasis = new TextStyle(16750848), Orange = new TextStyle(16747520), WarningText = new TextStyle(16744448), Alert = new TextStyle(16724016), Red = new TextStyle(16724016),
		TeamRed = new TextStyle(16724016), Green = new TextStyle(57344), TeamGreen = new TextStyle(57344), Completed = new TextStyle(49152), GoodText = new TextStyle(4259648),
		Stat = new TextStyle(8454016), Blue = new TextStyle(4172287), TeamBlue = new TextStyle(4172287), Cyan = new TextStyle(65535), InfoText = new TextStyle(8442111),
		Purple = new TextStyle(12607743), Special = new TextStyle(16736511), Gray = new TextStyle(10526880), Faded = new TextStyle(9474192), Hint = new TextStyle(11579568),
		HintText = new TextStyle(11579568), Caption = new TextStyle(12632256), Outline = new TextStyle(0), OutlineStyle = new TextStyle(0), Small = new TextStyle(16777215, 9),
		SmallFont = new TextStyle(16777215, 9), SmallWhite = new TextStyle(16777215, 9), Large = new TextStyle(16777215, 14, true), Title = new TextStyle(16776960, 14, true),
		Header = new TextStyle(16769152, 11, true), HeaderFont = new TextStyle(16777215, 14, true), HeaderOutline = new TextStyle(0, 14, true), SubtitleFont = new TextStyle(16777215, 12, true),
		ValueFont = new TextStyle(16777215, 12, true), ValueOutline = new TextStyle(0, 12, true),
		ChatPopupWhite = new TextStyle(16777215), YellowRowTitle = new TextStyle(16776960), YellowBold11 = new TextStyle(16776960, 11, true), YellowSelected = new TextStyle(16776960), BlackText = new TextStyle(0), WhiteLabel = new TextStyle(16777215),
		BrightGreen = new TextStyle(65280), WhiteBoldPanelTitle = new TextStyle(16777215, 11, true), WhiteText = new TextStyle(16777215), YellowSeatName = new TextStyle(16776960), SmallSilver = new TextStyle(12632256, 9), YellowValue = new TextStyle(16776960),
		BlackListText = new TextStyle(0), LightRed = new TextStyle(16736352), GrayNote = new TextStyle(10526880), LightBlue = new TextStyle(8442111), WhitePanelText = new TextStyle(16777215), WhiteBoldToast = new TextStyle(16777215, 11, true),
		WhiteDialogLayout = new TextStyle(16777215), SmallBlack = new TextStyle(0, 9), WhiteMenuLabel = new TextStyle(16777215);

	public Color Color;

	public int Size;

	public bool Bold;

	/// <summary>
	/// Null until first use and again after Reload.
	/// </summary>
	private GUIStyle style;

	public Font UiFont => FontManager.GetUiFont(false);

	public TextStyle(int rgb, int size = 11, bool bold = false)
	{
		// Texture2.ColorFromInt turns rgb into the Color.
		this.Color = Texture2.ColorFromInt(rgb);
		this.Size = size;
		this.Bold = bold;
		TextStyle.all.Add(this);
	}

	/// <summary>
	/// Drops the built GUI styles, so the next use builds them again for the current uiScale and
	/// font.
	/// </summary>
	public static void Reload()
	{
		foreach (TextStyle textStyle in TextStyle.all)
		{
			textStyle.style = null;
		}
	}

	private GUIStyle Style
	{
		get
		{
			if (this.style == null)
			{
				this.style = new GUIStyle();
				// The pixel size is fixed when the style is built (size 11 at uiScale 2 gives 22).
				// After uiScale changes, only Reload makes the size follow.
				this.style.fontSize = this.Size * GuiPainter.uiScale;
				this.style.fontStyle = this.Bold ? FontStyle.Bold : FontStyle.Normal;
				this.style.normal.textColor = this.Color;
				this.style.alignment = TextAnchor.UpperLeft;
			}
			// The font is set again on every access, so a font change takes effect without Reload,
			// unlike the size.
			this.style.font = FontManager.GetUiFont(false);
			return this.style;
		}
	}

	public int MeasureWidth(string text)
	{
		// Null text measures as empty. For example, 45 pixels at uiScale 2 gives 22.5, which
		// rounds up to 23.
		return Mathf.CeilToInt(this.Style.CalcSize(new GUIContent(text ?? string.Empty)).x / (float)GuiPainter.uiScale);
	}

	public int GetWidth(string text) => this.MeasureWidth(text);

	public int GetHeight()
	{
		return Mathf.CeilToInt(this.Style.lineHeight / (float)GuiPainter.uiScale);
	}

	/// <summary>
	/// Breaks at "\n" and between words so each line fits width; a word longer than width gets a
	/// line of its own.
	/// </summary>
	public string[] SplitLines(string text, int width)
	{
		List<string> lines = new List<string>();
		foreach (string paragraph in (text ?? string.Empty).Replace("\r", string.Empty).Split('\n'))
		{
			string line = string.Empty;
			foreach (string word in paragraph.Split(' '))
			{
				// An empty line takes the next word without measuring it, so a word wider than
				// width still gets a line of its own.
				string joined = (line.Length == 0) ? word : (line + " " + word);
				// With width 50, if "aa bb" measures 55, "aa" is stored and "bb" starts the next
				// line.
				if (line.Length > 0 && this.MeasureWidth(joined) > width)
				{
					lines.Add(line);
					joined = word;
				}
				line = joined;
			}
			// Each paragraph adds at least one line, so empty text gives one empty line. Repeated
			// spaces give empty words, which are kept as extra spaces.
			lines.Add(line);
		}
		return lines.ToArray();
	}

	public ObjectList SplitLinesToList(string text, int width)
	{
		ObjectList lines = new ObjectList();
		foreach (string line in this.SplitLines(text, width))
		{
			lines.Add(line);
		}
		return lines;
	}

	public void DrawString(GuiPainter painter, string text, int x, int y, int align = 0, TextStyle outline = null)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		if (align == TextStyle.AlignCenter)
		{
			// Integer division: a width of 31 moves x left by 15.
			x -= this.MeasureWidth(text) / 2;
		}
		else if (align == TextStyle.AlignRight)
		{
			x -= this.MeasureWidth(text);
		}
		if (outline != null)
		{
			// The outline is drawn first, one unit right and down, so the main text covers it.
			painter.DrawLabel(text, x + 1, y + 1, outline.Style);
		}
		painter.DrawLabel(text, x, y, this.Style);
	}

	public void Draw(GuiPainter painter, string text, int x, int y, int align = 0, TextStyle outline = null) => this.DrawString(painter, text, x, y, align, outline);

	/// <summary>
	/// The outline is always the Outline preset.
	/// </summary>
	public void DrawStringBordered(GuiPainter painter, string text, int x, int y, int align) => this.DrawString(painter, text, x, y, align, TextStyle.Outline);
}
