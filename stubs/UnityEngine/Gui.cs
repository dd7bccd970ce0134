// Stands in for the Unity engine: immediate-mode GUI (GUI, GUILayout, styles, skin, Event). Nothing is drawn; the texts
// given to Label/Button/TextField/TextArea in a Repaint pass are kept in PlayerLoop.DrawnTexts, and Button, TextField and
// TextArea answer the mouse and key events that the host feeds through Event.current.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum TextClipping { Overflow, Clip }
	public enum FocusType { Passive = 2 }

	public sealed class Event
	{
		EventType t;
		Vector2 screenPos;
		public static Event current { get; set; }
		public EventType type { get => t; set { t = value; if (value != EventType.Used) rawType = value; } }
		public EventType rawType { get; private set; }
		/// <summary>In GUI space, as in Unity: the screen position taken back through GUI.matrix and the open groups.</summary>
		public Vector2 mousePosition { get => GUI.ScreenToGUI(screenPos); set => screenPos = GUI.GUIToScreen(value); }
		public Vector2 delta { get; set; }
		public int button { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public bool isMouse => t == EventType.MouseDown || t == EventType.MouseUp || t == EventType.MouseDrag;
		public void Use() { t = EventType.Used; }
		/// <summary>Host side: a mouse event at screen pixel (x, y), origin top left; delta is the scroll for ScrollWheel.</summary>
		public static Event Mouse(EventType type, float x, float y, Vector2 delta = default) => new Event { type = type, screenPos = new Vector2(x, y), delta = delta };
		/// <summary>Host side: a key press; a typed character comes as KeyDown with keyCode None and the character.</summary>
		public static Event Key(KeyCode key, char c = '\0') => new Event { type = EventType.KeyDown, keyCode = key, character = c };
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background { get; set; }
	}

	public sealed class GUIContent
	{
		internal string text = "";
		internal Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text ?? ""; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
		/// <summary>
		/// The tooltip is dropped here; Unity keeps it in GUIContent.tooltip.
		/// </summary>
		public GUIContent(string text, string tooltip) { this.text = text ?? ""; }
		public GUIContent(GUIContent src) { text = src.text; image = src.image; }
		public static GUIContent none => new GUIContent("");
	}

	public sealed class GUIStyle
	{
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; } = true;
		public TextClipping clipping { get; set; }
		public Vector2 contentOffset { get; set; }
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset margin { get; set; } = new RectOffset();
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public GUIStyleState focused { get; set; } = new GUIStyleState();
		public GUIStyle() { }
		public GUIStyle(GUIStyle o)
		{
			font = o.font; fontSize = o.fontSize; fontStyle = o.fontStyle; alignment = o.alignment; wordWrap = o.wordWrap; richText = o.richText; clipping = o.clipping; contentOffset = o.contentOffset;
			padding = Copy(o.padding); margin = Copy(o.margin); normal = Copy(o.normal); hover = Copy(o.hover); active = Copy(o.active); focused = Copy(o.focused);
		}
		static RectOffset Copy(RectOffset r) => new RectOffset(r.left, r.right, r.top, r.bottom);
		static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };
		public static GUIStyle none => new GUIStyle();

		// Measurement: a fixed character width of half the font size (a little more when bold), lines 1.2 font sizes high.
		float Size => fontSize > 0 ? fontSize : 13f;
		public float lineHeight => Mathf.Round(Size * 1.2f);
		float CharWidth => Size * (fontStyle == FontStyle.Bold ? 0.55f : 0.5f);
		List<string> Lines(string text, float width)
		{
			List<string> lines = new List<string>();
			if (richText) text = Regex.Replace(text ?? "", "</?(b|i|size|color)(=[^>]*)?>", "");
			foreach (string para in (text ?? "").Split('\n'))
			{
				if (!wordWrap || width <= 0f) { lines.Add(para); continue; }
				int max = Math.Max(1, (int)(width / CharWidth));
				StringBuilder line = new StringBuilder();
				foreach (string w in para.Split(' '))
				{
					string word = w;
					if (line.Length > 0 && line.Length + 1 + word.Length > max) { lines.Add(line.ToString()); line.Clear(); }
					for (; word.Length > max; word = word.Substring(max)) lines.Add(word.Substring(0, max));
					if (line.Length > 0) line.Append(' ');
					line.Append(word);
				}
				lines.Add(line.ToString());
			}
			return lines;
		}
		public Vector2 CalcSize(GUIContent content)
		{
			float w = 0f, h = lineHeight;
			List<string> lines = Lines(content?.text, 0f);
			foreach (string l in lines) w = Math.Max(w, l.Length * CharWidth);
			h = Math.Max(h, lines.Count * lineHeight);
			if (content?.image != null) { w += content.image.width; h = Math.Max(h, content.image.height); }
			return new Vector2(Mathf.Ceil(w) + padding.horizontal, Mathf.Ceil(h) + padding.vertical);
		}
		public float CalcHeight(GUIContent content, float width) => Lines(content?.text, width - padding.horizontal).Count * lineHeight + padding.vertical;
	}

	public sealed class GUISkin : Object
	{
		public Font font { get; set; }
		public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true, normal = new GUIStyleState { textColor = new Color(0.8f, 0.8f, 0.8f) } };
		public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter, padding = new RectOffset(6, 6, 3, 3), normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f) } };
		public GUIStyle textField { get; set; } = new GUIStyle { padding = new RectOffset(3, 3, 3, 3), clipping = TextClipping.Clip, normal = new GUIStyleState { textColor = new Color(0.8f, 0.8f, 0.8f) } };
	}

	public static class GUIUtility
	{
		internal static int nextControlId;
		public static int hotControl { get; set; }
		/// <summary>Not 0 while a text field has the keyboard focus; setting 0 takes the focus away.</summary>
		public static int keyboardControl { get => GUI.focusedKey == null ? 0 : GUI.focusedKey.GetHashCode() | 1; set { if (value == 0) GUI.focusedKey = null; } }
		public static int GetControlID(int hint, FocusType focus) => ++nextControlId;
		public static void RotateAroundPivot(float angle, Vector2 pivot) => GUI.matrix = Matrix4x4.TRS(pivot + GUI.offset, Quaternion.AroundZ(angle), Vector3.one) * Matrix4x4.Translate(-(pivot + GUI.offset)) * GUI.matrix;
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivot) => GUI.matrix = Matrix4x4.TRS(pivot + GUI.offset, Quaternion.identity, new Vector3(scale.x, scale.y, 1f)) * Matrix4x4.Translate(-(pivot + GUI.offset)) * GUI.matrix;
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		static readonly Stack<Vector2> groups = new Stack<Vector2>();
		internal static Vector2 offset;
		static string nextName;
		static int fieldIndex;
		internal static string focusedKey;
		static GUISkin skinValue;
		public static GUISkin skin { get => skinValue ?? (skinValue = new GUISkin()); set => skinValue = value; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }

		/// <summary>Called by the player loop before each behaviour's OnGUI.</summary>
		internal static void BeginPass()
		{
			groups.Clear(); offset = Vector2.zero; matrix = Matrix4x4.identity; color = backgroundColor = contentColor = Color.white; enabled = true; depth = 0;
			nextName = null; fieldIndex = 0; GUIUtility.nextControlId = 0; GUILayout.Reset();
		}
		internal static Vector2 ScreenToGUI(Vector2 p) => (Vector2)matrix.inverse.MultiplyPoint3x4(p) - offset;
		internal static Vector2 GUIToScreen(Vector2 p) => matrix.MultiplyPoint3x4(p + offset);
		static void Record(string text)
		{
			if (!string.IsNullOrEmpty(text) && Event.current != null && Event.current.type == EventType.Repaint) PlayerLoop.DrawnTexts.Add(text);
		}
		static bool Inside(Rect r) => Event.current != null && r.Contains(Event.current.mousePosition);

		public static void Label(Rect position, string text, GUIStyle style) => Record(text);
		public static void Label(Rect position, GUIContent content, GUIStyle style) => Record(content?.text);
		public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
		/// <summary>Takes a mouse-down inside it (it becomes the hot control) and answers true to the mouse-up inside it that ends that press.</summary>
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			Record(content?.text);
			int id = GUIUtility.GetControlID(0, FocusType.Passive);
			Event e = Event.current;
			if (!enabled || e == null || (e.type == EventType.MouseDown && !Inside(position)) || (e.type != EventType.MouseDown && (e.type != EventType.MouseUp || GUIUtility.hotControl != id))) return false;
			GUIUtility.hotControl = e.type == EventType.MouseDown ? id : 0;
			bool up = e.type == EventType.MouseUp && Inside(position);
			e.Use();
			return up;
		}
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => Field(position, text, maxLength, false);
		public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) => Field(position, text, maxLength, true);
		/// <summary>A click inside gives the field the keyboard focus; while focused it takes typed characters, Backspace and (multiline) Return.</summary>
		internal static string Field(Rect position, string text, int maxLength, bool multiline)
		{
			text = text ?? "";
			string key = nextName ?? "#field" + fieldIndex;
			nextName = null; fieldIndex++;
			Record(text);
			Event e = Event.current;
			if (e == null || !enabled) return text;
			if (e.type == EventType.MouseDown && Inside(position)) { focusedKey = key; e.Use(); return text; }
			if (focusedKey != key || e.type != EventType.KeyDown) return text;
			// Edits only ever happen at the end of the text: there is no cursor, selection or
			// arrow-key handling, unlike Unity's text fields.
			if (e.keyCode == KeyCode.Backspace) { if (text.Length > 0) text = text.Substring(0, text.Length - 1); }
			else if (e.character == '\n' || e.character == '\r') { if (!multiline) return text; text += "\n"; }
			else if (e.character >= ' ' && e.character != '\u007f') text += e.character;
			else return text;
			e.Use();
			return maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
		}
		public static void SetNextControlName(string name) { nextName = name; }
		public static string GetNameOfFocusedControl() => focusedKey == null || focusedKey.StartsWith("#field", StringComparison.Ordinal) ? "" : focusedKey;
		public static void FocusControl(string name) { focusedKey = string.IsNullOrEmpty(name) ? null : name; }

		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, Vector4 borderWidths, Vector4 borderRadiuses) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, Vector4 borderWidths, float borderRadius) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { }

		/// <summary>
		/// Only the offset is kept here; Unity also clips a group's contents to its rect.
		/// </summary>
		public static void BeginGroup(Rect position) { groups.Push(offset); offset += position.position; }
		public static void EndGroup() { if (groups.Count > 0) offset = groups.Pop(); }
		public static void BeginClip(Rect position, Vector2 scrollOffset, Vector2 renderOffset, bool resetOffset) => BeginGroup(new Rect(position.position + scrollOffset, position.size));
		public static void EndClip() => EndGroup();
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => BeginScrollView(position, scrollPosition, viewRect, false, false, GUIStyle.none, GUIStyle.none);
		/// <summary>The wheel over the view scrolls it, within the view rect; the content is offset by the scroll position.</summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
		{
			// The show-scrollbar flags and both scrollbar styles are ignored and no scrollbars
			// exist, so only the wheel moves the view; Unity also draws scrollbars that can be
			// dragged.
			Event e = Event.current;
			if (e != null && e.type == EventType.ScrollWheel && Inside(position)) { scrollPosition += e.delta * 20f; e.Use(); }
			scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, Math.Max(0f, viewRect.width - position.width));
			scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, Math.Max(0f, viewRect.height - position.height));
			BeginGroup(new Rect(position.position - scrollPosition - viewRect.position, position.size));
			return scrollPosition;
		}
		public static void EndScrollView() => EndGroup();
		/// <summary>Runs the window function at once, inside the window's rect.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			Record(text);
			BeginGroup(clientRect);
			try { func(id); } finally { EndGroup(); }
			return clientRect;
		}
		/// <summary>
		/// Empty here; Unity raises the window above the others.
		/// </summary>
		public static void BringWindowToFront(int windowID) { }
	}

	public sealed class GUILayoutOption { internal readonly int kind; internal readonly float value; internal GUILayoutOption(int kind, float value) { this.kind = kind; this.value = value; } }

	/// <summary>Automatic layout, plain: elements go down the area (across inside BeginHorizontal), each as large as its content or options.</summary>
	public static class GUILayout
	{
		sealed class Box { public Rect area; public Vector2 pos; public bool horizontal; public float extent; }
		static readonly Stack<Box> boxes = new Stack<Box>();
		internal static void Reset() { boxes.Clear(); }
		static Box Top { get { if (boxes.Count == 0) boxes.Push(new Box { area = new Rect(0f, 0f, Screen.width, Screen.height) }); return boxes.Peek(); } }
		public static GUILayoutOption Width(float w) => new GUILayoutOption(0, w);
		public static GUILayoutOption Height(float h) => new GUILayoutOption(1, h);
		public static GUILayoutOption MinHeight(float h) => new GUILayoutOption(2, h);
		static Rect Next(string text, GUIStyle style, GUILayoutOption[] options)
		{
			Box b = Top;
			GUIContent content = new GUIContent(text);
			Vector2 size = style.CalcSize(content);
			float w = b.horizontal ? size.x : b.area.width, h = size.y;
			foreach (GUILayoutOption o in options) if (o.kind == 0) w = o.value;
			h = style.wordWrap ? style.CalcHeight(content, w) : h;
			foreach (GUILayoutOption o in options) if (o.kind == 1) h = o.value; else if (o.kind == 2) h = Math.Max(h, o.value);
			Rect r = new Rect(b.area.x + b.pos.x, b.area.y + b.pos.y, w, h);
			if (b.horizontal) { b.pos.x += w + 4f; b.extent = Math.Max(b.extent, h); }
			else b.pos.y += h + 4f;
			return r;
		}
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Label(Next(text, style, options), text, style);
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Button(Next(text, style, options), text, style);
		/// <summary>
		/// A plain skin.button press flips the value here, while Unity draws a toggle with
		/// GUI.skin.toggle.
		/// </summary>
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.Button(Next(text, GUI.skin.button, options), text, GUI.skin.button) ? !value : value;
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => GUI.Field(Next(text, GUI.skin.textField, options), text, maxLength, false);
		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
		{
			xCount = Math.Max(1, xCount);
			for (int i = 0; i < texts.Length; i += xCount)
			{
				BeginHorizontal();
				float w = (Top.area.width - 4f * xCount) / xCount;
				for (int j = i; j < Math.Min(texts.Length, i + xCount); j++) if (GUI.Button(Next(texts[j], style, new[] { Width(w) }), texts[j], style)) selected = j;
				EndHorizontal();
			}
			return selected;
		}
		public static void Space(float pixels) { Box b = Top; if (b.horizontal) b.pos.x += pixels; else b.pos.y += pixels; }
		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
			Box b = Top;
			// The options are ignored here; Unity applies them to the horizontal group.
			boxes.Push(new Box { area = new Rect(b.area.x + b.pos.x, b.area.y + b.pos.y, b.area.width - (b.horizontal ? b.pos.x : 0f), b.area.height - b.pos.y), horizontal = true });
		}
		public static void EndHorizontal() { Box h = boxes.Pop(), b = Top; if (b.horizontal) b.pos.x += h.pos.x; else b.pos.y += h.extent + 4f; }
		public static void BeginArea(Rect screenRect) { GUI.BeginGroup(screenRect); boxes.Push(new Box { area = new Rect(0f, 0f, screenRect.width, screenRect.height) }); }
		public static void EndArea() { if (boxes.Count > 0) boxes.Pop(); GUI.EndGroup(); }
		/// <summary>A view over the rest of the area; the wheel scrolls it.</summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			Box b = Top; Rect view = new Rect(b.area.x + b.pos.x, b.area.y + b.pos.y, b.area.width, b.area.height - b.pos.y);
			// The content height is fixed at 1e6, so scrolling is clamped against that and not
			// against the laid-out content as in Unity, and it can run past the last element.
			scrollPosition = GUI.BeginScrollView(view, scrollPosition, new Rect(0f, 0f, view.width, 1e6f));
			boxes.Push(new Box { area = new Rect(0f, 0f, view.width, 1e6f) });
			return scrollPosition;
		}
		public static void EndScrollView() { if (boxes.Count > 0) boxes.Pop(); GUI.EndScrollView(); }
	}
}
