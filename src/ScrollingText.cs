/*
 * Draws a line of text clipped to a box. Text that fits is centred. Longer text waits 50 calls,
 * then scrolls left one pixel per call until fully gone, re-enters from near the right edge, and
 * waits again at offset 0. The state is static, so only one scrolling text is tracked at a time,
 * and a new string or width restarts it.
 */
using System;

internal class ScrollingText
{
	public static void Reset()
	{
		ScrollingText.scrollOffset = 0;
		ScrollingText.pauseTimer = 0;
		ScrollingText.isPaused = false;
	}

	public static void DrawScrollingText(GuiPainter painter, string text, int x, int y, int width, int height, TextStyle style)
	{
		if (ScrollingText.textWidth != style.GetWidth(text) || !ScrollingText.currentText.Equals(text))
		{
			ScrollingText.currentText = text;
			ScrollingText.scrollOffset = 0;
			ScrollingText.textWidth = style.GetWidth(text);
			ScrollingText.isPaused = false;
			ScrollingText.pauseTimer = 0;
		}
		painter.SetClip(x, y, width, height);
		if (ScrollingText.textWidth > width)
		{
			style.DrawString(painter, text, x - ScrollingText.scrollOffset, y, 0);
		}
		else
		{
			style.DrawString(painter, text, x + width / 2, y, 2);
		}
		GameMain.ResetTranslation(painter);
		if (ScrollingText.textWidth <= width)
		{
			return;
		}
		if (!ScrollingText.isPaused)
		{
			ScrollingText.pauseTimer++;
			if (ScrollingText.pauseTimer > 50)
			{
				ScrollingText.scrollOffset++;
				if (ScrollingText.scrollOffset >= ScrollingText.textWidth)
				{
					ScrollingText.pauseTimer = 0;
					// The text restarts 30 px inside the box's right edge, for example at x + 70
					// in a 100-px box.
					ScrollingText.scrollOffset = -width + 30;
					ScrollingText.isPaused = true;
				}
			}
		}
		else
		{
			if (ScrollingText.scrollOffset < 0)
			{
				// Adds half of width + offset each call, so a 100-px box goes -70, -55, -33, 0.
				int offsetX = width + ScrollingText.scrollOffset >> 1;
				ScrollingText.scrollOffset += offsetX;
			}
			if (ScrollingText.scrollOffset > 0)
			{
				ScrollingText.scrollOffset = 0;
			}
			// Once the offset is back at 0, 50 calls pass before scrolling resumes.
			if (ScrollingText.scrollOffset == 0)
			{
				ScrollingText.pauseTimer++;
				if (ScrollingText.pauseTimer == 50)
				{
					ScrollingText.pauseTimer = 0;
					ScrollingText.isPaused = false;
				}
			}
		}
	}

	public static string currentText = string.Empty;

	public static int scrollOffset;

	public static int pauseTimer;

	public static int textWidth;

	public static bool isPaused;
}
