/*
 * Opens the platform on-screen keyboard only on iPhone and Android, setting the static
 * IsKeyboardOpen flag, and returns null elsewhere. IsPending is a shared static flag that
 * ResetPending clears.
 */
using UnityEngine;

public class TouchKeyboard
{
	public static TouchScreenKeyboard OpenKeyboard(string text, KeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string placeholder)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			TouchKeyboard.IsKeyboardOpen = true;
			return TouchScreenKeyboard.Open(text, (TouchScreenKeyboardType)keyboardType, autocorrection, multiline, secure, alert, placeholder);
		}
		return null;
	}

	public static void ResetPending()
	{
		TouchKeyboard.IsPending = false;
	}

	public static bool IsKeyboardOpen;

	public static bool IsPending;

	public bool IsMultiline;

	public bool IsSecure;

	public string Text;
}
