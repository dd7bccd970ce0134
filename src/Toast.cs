/*
 * Holds a single on-screen notice in static state. Show stores the text and a tick count, and
 * ShowStatus and ShowMessage then mark it persistent. Tick counts down once per call and clears
 * everything at zero. Draw paints the notice in a 150 by 55 panel near the top.
 */
using UnityEngine;

public class Toast
{
	public static void Show(string text, string subText, int duration)
	{
		// Null text is ignored and leaves any current toast in place. A duration of 0 never
		// triggers Tick's clear, so the toast stays until Clear is called.
		if (text != null)
		{
			Toast.IsActive = true;
			Toast.IsPersistent = false;
			Toast.message = text;
			Toast.detail = subText;
			Toast.RemainingTime = duration;
		}
	}

	public static void ShowStatus()
	{
		// Draw shows no toast of any kind until 20 frames after the most recent ShowStatus call.
		Toast.shownAtFrame = GameMain.FrameCount;
		Toast.Show(Strings.PleaseWait(), null, 1000);
		Toast.IsPersistent = true;
	}

	public static void ShowMessage(string text)
	{
		Toast.Show(text, null, 700);
		Toast.IsPersistent = true;
	}

	public static void Draw(GuiPainter painter)
	{
		// Nothing is drawn while GameMain.ActiveDialog is set, as the card entry dialog does when it opens.
		if (GameMain.FrameCount - Toast.shownAtFrame >= 20 && Toast.IsActive && (!Toast.IsPersistent || Toast.RemainingTime <= 4990) && GameMain.ActiveDialog == null)
		{
			int num = 10;
			Screen2.DrawFramedPanel(painter, GameMain.HalfWidth - 75, num, 150, 55);
			// Persistent toasts show a cursor left of the message, and their detail line is not
			// drawn.
			if (Toast.IsPersistent)
			{
				GameMain.DrawCursor(GameMain.HalfWidth - TextStyle.WhiteBoldToast.MeasureWidth(Toast.message) / 2 - 10, num + 28, painter);
				(InterfaceRenderer.GuiEnabled ? TextStyle.BlackText : TextStyle.YellowBold11).DrawString(painter, Toast.message, GameMain.HalfWidth + 5, num + 21, 2);
				return;
			}
			if (Toast.detail != null)
			{
				TextStyle.WhiteBoldToast.DrawString(painter, Toast.message, GameMain.HalfWidth, num + 13, 2);
				TextStyle.SmallSilver.DrawString(painter, Toast.detail, GameMain.HalfWidth, num + 30, 2);
				return;
			}
			TextStyle.WhiteBoldToast.DrawString(painter, Toast.message, GameMain.HalfWidth, num + 21, 2);
		}
	}

	public static void Tick()
	{
		if (Toast.RemainingTime > 0)
		{
			Toast.RemainingTime--;
			// Reaching zero clears all state, which deactivates the toast.
			if (Toast.RemainingTime == 0)
			{
				Toast.Clear();
			}
		}
	}

	public static void Clear()
	{
		Toast.message = string.Empty;
		Toast.detail = null;
		Toast.IsPersistent = false;
		Toast.RemainingTime = 0;
		Toast.IsActive = false;
	}

	public static bool IsActive = false;

	private static string message;

	private static string detail;

	public static int RemainingTime;

	public static bool IsPersistent = false;

	private static int shownAtFrame;
}
