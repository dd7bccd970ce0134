using UnityEngine;

public static class SpeechBubble
{
	/// <summary>
	/// A tooltip bubble whose tail points at x, y (game units, plus the painter offset in screen
	/// pixels), 84 to 210 units wide as the text needs.
	/// </summary>
	public static void DrawSpeechBubble(string text, int x, int y, int offsetX, int offsetY, int scale)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		float savedScale = InterfaceRenderer.GuiScale;
		float savedOffsetX = InterfaceRenderer.GuiOffsetX;
		float savedOffsetY = InterfaceRenderer.GuiOffsetY;
		try
		{
			InterfaceRenderer.GuiScale = 1f;
			InterfaceRenderer.GuiOffsetX = (InterfaceRenderer.GuiOffsetY = 0f);
			GUIStyle style = LobbyHud.GetLabelStyle(13, false, null, TextAnchor.MiddleCenter);
			float width = Mathf.Clamp(style.CalcSize(new GUIContent(text)).x / (float)scale + 18f, 84f, 210f);
			float height = LobbyHud.MeasureTextHeight(text, width);
			LobbyHud.DrawTooltipBubble(new Rect((float)x + (float)offsetX / (float)scale - width / 2f, (float)y + (float)offsetY / (float)scale - height, width, height), text);
		}
		finally
		{
			InterfaceRenderer.GuiScale = savedScale;
			InterfaceRenderer.GuiOffsetX = savedOffsetX;
			InterfaceRenderer.GuiOffsetY = savedOffsetY;
		}
	}
}
