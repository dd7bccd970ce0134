/*
 * Draws small line-art icons inside a framed button with Unity's immediate-mode GUI. DrawIcon
 * draws the frame, insets a drawing area and picks a set of shapes by key. Every shape is given in
 * fractions of that area, and FillRect, DrawLine and DrawCircle map those fractions to pixels. All
 * strokes share one fixed color, so icons differ only in geometry.
 */
using UnityEngine;

public static class IconDrawer
{
	private static readonly Color lineColor = new Color(1f, 0.95f, 0.81f);

	private static void FillRect(Rect rect, float x, float num2, float num3, float num4)
	{
		// Maps fractional x, y, width and height onto rect; e.g. x 0.5 in a 100-wide rect lands 50
		// px right of rect.x. The last argument rounds the corners by 3.5% of the rect's shorter
		// side.
		GUI.DrawTexture(new Rect(rect.x + x * rect.width, rect.y + num2 * rect.height, num3 * rect.width, num4 * rect.height), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, IconDrawer.lineColor, 0f, Mathf.Min(rect.width, rect.height) * 0.035f);
	}


	private static void DrawLine(Rect rect, Vector2 vector, Vector2 vector2)
	{
		vector = new Vector2(rect.x + vector.x * rect.width, rect.y + vector.y * rect.height);
		vector2 = new Vector2(rect.x + vector2.x * rect.width, rect.y + vector2.y * rect.height);
		// Saves the GUI matrix because RotateAroundPivot changes it for all later GUI drawing; the
		// finally block restores it even if drawing throws.
		Matrix4x4 matrix = GUI.matrix;
		try
		{
			// Rotates around the start point by the segment's angle, converted from radians to
			// degrees, so the horizontal bar drawn next lies along the segment. The bar's
			// thickness is 4.5% of rect width, never under 1 px.
			GUIUtility.RotateAroundPivot(Mathf.Atan2(vector2.y - vector.y, vector2.x - vector.x) * 57.29578f, vector);
			GUI.DrawTexture(new Rect(vector.x, vector.y, (vector2 - vector).magnitude, Mathf.Max(1f, rect.width * 0.045f)), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, IconDrawer.lineColor, 0f, 1f);
		}
		finally
		{
			GUI.matrix = matrix;
		}
	}


	private static void DrawCircle(Rect rect, float x, float num2, float radius)
	{
		// 24 chords of π/12 radians each cover the full 2π. The radius is a fraction of both width
		// and height, so a non-square rect yields an ellipse.
		for (int i = 0; i < 24; i++)
		{
			float x2 = (float)i * 3.1415927f / 12f;
			float x3 = (float)(i + 1) * 3.1415927f / 12f;
			IconDrawer.DrawLine(rect, new Vector2(x + Mathf.Cos(x2) * radius, num2 + Mathf.Sin(x2) * radius), new Vector2(x + Mathf.Cos(x3) * radius, num2 + Mathf.Sin(x3) * radius));
		}
	}


	public static void DrawIcon(int key, Rect rect)
	{
		ButtonSkin.DrawFrame(rect);
		// The 13% inset on each side leaves a 74% drawing area; e.g. a 100 px button draws within
		// x 13 to 87.
		Rect rect2 = new Rect(rect.x + rect.width * 0.13f, rect.y + rect.height * 0.13f, rect.width * 0.74f, rect.height * 0.74f);
		if (key == 0)
		{
			IconDrawer.FillRect(rect2, 0.12f, 0.27f, 0.76f, 0.13f);
			IconDrawer.FillRect(rect2, 0.18f, 0.4f, 0.08f, 0.47f);
			IconDrawer.FillRect(rect2, 0.74f, 0.4f, 0.08f, 0.47f);
			IconDrawer.FillRect(rect2, 0.2f, 0.79f, 0.6f, 0.08f);
			IconDrawer.FillRect(rect2, 0.44f, 0.49f, 0.13f, 0.33f);
			for (int i = 0; i < 4; i++)
			{
				IconDrawer.FillRect(rect2, 0.15f + (float)i * 0.19f, 0.16f, 0.13f, 0.15f);
			}
			return;
		}
		if (key == 1)
		{
			IconDrawer.FillRect(rect2, 0.15f, 0.4f, 0.7f, 0.1f);
			IconDrawer.FillRect(rect2, 0.2f, 0.52f, 0.22f, 0.34f);
			IconDrawer.FillRect(rect2, 0.57f, 0.52f, 0.22f, 0.34f);
			IconDrawer.FillRect(rect2, 0.46f, 0.34f, 0.08f, 0.53f);
			IconDrawer.DrawCircle(rect2, 0.33f, 0.27f, 0.13f);
			IconDrawer.DrawCircle(rect2, 0.66f, 0.27f, 0.13f);
			return;
		}
		if (key == 2)
		{
			IconDrawer.DrawCircle(rect2, 0.5f, 0.5f, 0.34f);
			IconDrawer.DrawCircle(rect2, 0.5f, 0.5f, 0.07f);
			// Eight spokes at 45-degree steps run from radius 0.12 to 0.31, between the inner
			// circle (0.07) and the outer ring (0.34).
			for (int j = 0; j < 8; j++)
			{
				float num = (float)j * 3.1415927f / 4f;
				IconDrawer.DrawLine(rect2, new Vector2(0.5f + Mathf.Cos(num) * 0.12f, 0.5f + Mathf.Sin(num) * 0.12f), new Vector2(0.5f + Mathf.Cos(num) * 0.31f, 0.5f + Mathf.Sin(num) * 0.31f));
			}
			return;
		}
		if (key == 3)
		{
			IconDrawer.DrawCircle(rect2, 0.33f, 0.3f, 0.12f);
			IconDrawer.DrawCircle(rect2, 0.7f, 0.37f, 0.1f);
			IconDrawer.FillRect(rect2, 0.15f, 0.5f, 0.37f, 0.3f);
			IconDrawer.FillRect(rect2, 0.59f, 0.55f, 0.28f, 0.25f);
			return;
		}
		// Any key other than 0 to 3, including negatives, falls through to this shape.
		IconDrawer.DrawCircle(rect2, 0.23f, 0.33f, 0.15f);
		IconDrawer.DrawCircle(rect2, 0.77f, 0.33f, 0.15f);
		IconDrawer.FillRect(rect2, 0.28f, 0.15f, 0.44f, 0.37f);
		IconDrawer.FillRect(rect2, 0.44f, 0.48f, 0.12f, 0.25f);
		IconDrawer.FillRect(rect2, 0.3f, 0.74f, 0.4f, 0.09f);
	}
}
