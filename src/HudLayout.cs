/*
 * Draws up to three bottom-row buttons. A button that has its own position draws itself; otherwise
 * a 76-by-24 skinned button is placed for it.
 */
using UnityEngine;

public class HudLayout
{
	public static int ButtonSpacing = 24;

	public void DrawButtons(GuiPainter g, MenuButton arrow_chat, MenuButton arrow_down, MenuButton arrow_up)
	{
		HudLayout.DrawArrow(g, arrow_chat, 1, 0);
		// HalfWidth - 38 centers the 76-wide button, and ScreenWidth - 77 leaves a 1-pixel right
		// margin.
		HudLayout.DrawArrow(g, arrow_down, GameMain.HalfWidth - 38, 1);
		HudLayout.DrawArrow(g, arrow_up, GameMain.ScreenWidth - 77, 2);
	}

	private static void DrawArrow(GuiPainter g, MenuButton a, int index, int kind)
	{
		if (a == null || string.IsNullOrEmpty(a.Label))
		{
			return;
		}
		if (a.PosX > 0 && a.PosY > 0)
		{
			a.Draw(g);
			return;
		}
		int num = GameMain.ScreenHeight - Screen2.ButtonHeight - 1;
		// Each kind, 0, 1 or 2, is highlighted when it matches Screen2.HoveredButton.
		bool hovered = Screen2.HoveredButton == kind;
		Rect rect = ButtonSkin.ScaledRect(g, index, num, 76f, 24f);
		ButtonSkin.DrawButton("primary", rect, hovered);
		ButtonSkin.DrawCaption(rect, a.Label);
	}
}
