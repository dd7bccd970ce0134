/*
 * Scales immediate-mode GUI drawing from the base resolution captured by InitScale to the current
 * screen with one uniform factor, and maps screen values back. ApplyScale pushes GUI.matrix on a
 * private stack and RestoreMatrix pops it, so calls must pair and nest; with IsScaling false all
 * of them do nothing or pass values through.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScaleGui
{
	public static bool IsScaling;

	public static float BaseWidth;

	public static float BaseHeight;

	private static List<Matrix4x4> matrixStack = new List<Matrix4x4>();

	public static void InitScale()
	{
		GameUtil.Log("Init Scale GUI: Screen.w=" + UnityEngine.Device.Screen.width + " Screen.h=" + UnityEngine.Device.Screen.height);
		BaseWidth = UnityEngine.Device.Screen.width;
		BaseHeight = UnityEngine.Device.Screen.height;
		IsScaling = false;
	}

	public static void ApplyScale()
	{
		if (IsScaling)
		{
			matrixStack.Add(GUI.matrix);
			Matrix4x4 identity = default(Matrix4x4);
			float aspect = (float)UnityEngine.Device.Screen.width / (float)UnityEngine.Device.Screen.height;
			// Fits the base area inside the screen: base 800x480 on a 1600x1200 screen is narrower
			// in aspect, so the width ratio 2 is used; wider screens use the height ratio.
			identity.SetTRS(Vector3.zero, Quaternion.identity, Vector3.one * ((!(aspect < BaseWidth / BaseHeight)) ? ((float)UnityEngine.Device.Screen.height / BaseHeight) : ((float)UnityEngine.Device.Screen.width / BaseWidth)));
			GUI.matrix *= identity;
		}
	}

	public static void RestoreMatrix()
	{
		if (IsScaling)
		{
			// Throws if no ApplyScale pushed a matrix.
			GUI.matrix = matrixStack[matrixStack.Count - 1];
			matrixStack.RemoveAt(matrixStack.Count - 1);
		}
	}

	/// <summary>
	/// Divides by the same factor, mapping screen units to base units; ScaleY is identical.
	/// </summary>
	public static float ScaleX(float value)
	{
		if (!IsScaling)
		{
			return value;
		}
		float aspect = (float)UnityEngine.Device.Screen.width / (float)UnityEngine.Device.Screen.height;
		return value / ((!(aspect < BaseWidth / BaseHeight)) ? ((float)UnityEngine.Device.Screen.height / BaseHeight) : ((float)UnityEngine.Device.Screen.width / BaseWidth));
	}

	public static float ScaleY(float value)
	{
		if (!IsScaling)
		{
			return value;
		}
		float aspect = (float)UnityEngine.Device.Screen.width / (float)UnityEngine.Device.Screen.height;
		return value / ((!(aspect < BaseWidth / BaseHeight)) ? ((float)UnityEngine.Device.Screen.height / BaseHeight) : ((float)UnityEngine.Device.Screen.width / BaseWidth));
	}
}
