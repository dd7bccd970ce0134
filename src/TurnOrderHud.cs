using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Top battle strip: the turn clock and the fighter in turn in the middle, allies from the left
/// edge and the other side from the right edge, each side ordered by how soon its turn comes.
/// </summary>
public static class TurnOrderHud
{
	private const int MaxPerSide = 4;

	private static List<Player> leftUnits = new List<Player>();

	private static List<Player> rightUnits = new List<Player>();

	private static GUIStyle labelStyle;

	/// <summary>
	/// Slots still to wait before the unit's turn, counted cyclically from the active slot.
	/// </summary>
	private static int TurnDistance(Player unit)
	{
		int count = PlayerManager.Players == null ? 1 : Mathf.Max(1, PlayerManager.Players.Length);
		return ((unit.OwnerSlot - PlayerManager.ActiveSlot) % count + count) % count;
	}

	public static void SortAndTrimList(List<Player> list, bool right)
	{
		list.Sort((a, b) => TurnDistance(a) - TurnDistance(b));
		if (list.Count > MaxPerSide)
		{
			list.RemoveRange(MaxPerSide, list.Count - MaxPerSide);
		}
		if (right)
		{
			rightUnits = new List<Player>(list);
		}
		else
		{
			leftUnits = new List<Player>(list);
		}
	}

	public static Rect GetSlotRect(Player unit, Rect rect)
	{
		float size = rect.height;
		int index = rightUnits.IndexOf(unit);
		if (index >= 0)
		{
			return new Rect(rect.xMax - (index + 1) * (size + 2f) + 2f, rect.y, size, size);
		}
		index = Mathf.Max(0, leftUnits.IndexOf(unit));
		return new Rect(rect.x + index * (size + 2f), rect.y, size, size);
	}

	/// <summary>
	/// A yellow frame around the fighter in turn, green around the local one.
	/// </summary>
	public static void DrawUnitMarker(Player unit, Rect rect)
	{
		bool active = unit.OwnerSlot == PlayerManager.ActiveSlot;
		if (!active && unit != PlayerManager.GetCurrentPlayer())
		{
			return;
		}
		Color old = GUI.color;
		GUI.color = active ? new Color(1f, 0.85f, 0.2f) : new Color(0.3f, 0.9f, 0.4f);
		float b = Mathf.Max(1f, rect.height / 25f);
		GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, b), Texture2D.whiteTexture);
		GUI.DrawTexture(new Rect(rect.x, rect.yMax - b, rect.width, b), Texture2D.whiteTexture);
		GUI.DrawTexture(new Rect(rect.x, rect.y, b, rect.height), Texture2D.whiteTexture);
		GUI.DrawTexture(new Rect(rect.xMax - b, rect.y, b, rect.height), Texture2D.whiteTexture);
		GUI.color = old;
	}

	/// <summary>
	/// The seconds left in the turn and the name of the fighter in turn, centred on the strip.
	/// </summary>
	public static void DrawTurnHud(Rect rect, Player player)
	{
		if (labelStyle == null)
		{
			labelStyle = new GUIStyle { font = FontManager.GetUiFont(true), alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
			labelStyle.normal.textColor = Color.white;
		}
		Player active = PlayerManager.GetActivePlayer();
		int seconds = BattleScene.CameraTarget == null ? 0 : Mathf.Max(0, BattleScene.CameraTarget.Seconds);
		float width = rect.width * 0.22f;
		Rect box = new Rect(rect.center.x - width / 2f, rect.y, width, rect.height);
		labelStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(rect.height * 0.42f));
		GUI.Label(new Rect(box.x, box.y, box.width, box.height * 0.6f), seconds.ToString(), labelStyle);
		labelStyle.fontSize = Mathf.Max(7, Mathf.RoundToInt(rect.height * 0.22f));
		GUI.Label(new Rect(box.x, box.y + box.height * 0.6f, box.width, box.height * 0.4f), active == null ? string.Empty : "Lượt: " + active.NameText, labelStyle);
	}
}
