/*
 * Supplies the upgrade floor textures, one per level band, and the rounded-rectangle path that the
 * sparkles follow. The glow ring is a light PanelFrame panel drawn with the level's floor texture.
 */
using UnityEngine;

public static class UpgradeFloorPainter {
	private static readonly Texture2D[] FloorTextures = new Texture2D[4];
	private static readonly string[] FloorTexturePaths = { "res/gui/upgrades/upgrade-floor-cyan", "res/gui/upgrades/upgrade-floor-gold", "res/gui/upgrades/upgrade-floor-red", "res/gui/upgrades/upgrade-floor-purple" };

	/// <summary>
	/// Bands are levels up to 4, 5–8, 9–12 and 13 and up, with 0 and below sharing the first. A
	/// failed load leaves null, so it is tried again on the next call.
	/// </summary>
	internal static Texture2D GetFloorTexture(int level) {
		int index = level <= 4 ? 0 : (level <= 8 ? 1 : (level <= 12 ? 2 : 3));
		if (FloorTextures[index] == null) {
			FloorTextures[index] = AssetLoader.Load<Texture2D>(FloorTexturePaths[index]);
		}
		return FloorTextures[index];
	}

	internal static void DrawGlowRing(Rect rect, int level) {
		// The scale makes a 70-pixel square draw at about scale 1.
		PanelFrame.DrawPanel(rect, Mathf.Min(rect.width, rect.height) / 69.833336f, true, false, default(Color?), level);
	}

	/// <summary>
	/// Maps t to a point on a rounded rectangle inset by 2.7% of the shorter side, with corner
	/// radius 7.8%. Only the fraction of t counts; 0 is on the top edge just past the top-left
	/// corner, and the path runs right, down, left and back up in GUI coordinates.
	/// </summary>
	public static Vector2 PointOnRoundedPath(Rect rect, float t) {
		float inset = Mathf.Min(rect.width, rect.height) * 0.027f;
		rect = new Rect(rect.x + inset, rect.y + inset, rect.width - 2f * inset, rect.height - 2f * inset);
		float radius = Mathf.Min(rect.width, rect.height) * 0.078f;
		float straightX = rect.width - 2f * radius, straightY = rect.height - 2f * radius, arc = Mathf.PI * radius * 0.5f;
		// Example: a 100×100 rect gives a 94.6 square, radius about 7.38, straights about 79.8 and
		// arcs about 11.6, for a total length near 365.7.
		float distance = Mathf.Repeat(t, 1f) * (2f * straightX + 2f * straightY + 4f * arc);
		if (distance < straightX) {
			return new Vector2(rect.x + radius + distance, rect.y);
		}
		distance -= straightX;
		if (distance < arc) {
			return PointOnArc(new Vector2(rect.xMax - radius, rect.y + radius), radius, -90f + (distance / arc) * 90f);
		}
		distance -= arc;
		if (distance < straightY) {
			return new Vector2(rect.xMax, rect.y + radius + distance);
		}
		distance -= straightY;
		if (distance < arc) {
			return PointOnArc(new Vector2(rect.xMax - radius, rect.yMax - radius), radius, (distance / arc) * 90f);
		}
		distance -= arc;
		if (distance < straightX) {
			return new Vector2(rect.xMax - radius - distance, rect.yMax);
		}
		distance -= straightX;
		if (distance < arc) {
			return PointOnArc(new Vector2(rect.x + radius, rect.yMax - radius), radius, 90f + (distance / arc) * 90f);
		}
		distance -= arc;
		if (distance < straightY) {
			return new Vector2(rect.x, rect.yMax - radius - distance);
		}
		distance -= straightY;
		return PointOnArc(new Vector2(rect.x + radius, rect.y + radius), radius, 180f + (distance / arc) * 90f);
	}

	/// <summary>
	/// With y growing downward, -90 degrees points up and 90 points down.
	/// </summary>
	private static Vector2 PointOnArc(Vector2 center, float radius, float degrees) {
		float radians = degrees * Mathf.Deg2Rad;
		return center + new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)) * radius;
	}
}
