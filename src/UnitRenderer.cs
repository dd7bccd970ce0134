/*
 * Draws battle HUD pieces placed through BattleHud slots: the unit strip with the wind badge, and
 * the recent chat lines with a chat button. Each piece is skipped when its slot is hidden and
 * tinted through TintButton while drawn. GUI.color is then set back to the value TintButton
 * returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public static class UnitRenderer
{


	public static void DrawUnitsFiltered(Func<Rect, Rect> func, Player player)
	{
		// func maps each slot's placed rect to the rect that is actually drawn.
		if (!BattleHud.IsButtonHidden(24))
		{
			Color color = BattleHud.TintButton(24);
			UnitRenderer.DrawUnits(func(BattleHud.GetPlacedRect(24)), player);
			GUI.color = color;
		}
		if (!BattleHud.IsButtonHidden(25))
		{
			Color color2 = BattleHud.TintButton(25);
			FrameArrowRenderer.DrawWindBadge(func(BattleHud.GetPlacedRect(25)), BattleScene.WindX, BattleScene.WindY, BattleScene.WindSpeed);
			GUI.color = color2;
		}
	}


	internal static void DrawUnits(Rect rect, Player player)
	{
		if (player == null)
		{
			return;
		}
		TurnOrderHud.DrawTurnHud(rect, player);
		if (PlayerManager.Players == null)
		{
			return;
		}
		// A unit is kept only when it is non-null, alive (Hp above 0) and not in State 5, and its
		// Id is not -1 unless eph is set. list holds units drawn first; list2 holds deferred
		// units, drawn afterwards and so on top.
		List<Player> list = new List<Player>();
		List<Player> list2 = new List<Player>();
		foreach (Player player2 in PlayerManager.Players)
		{
			if (player2 != null)
			{
				if (player2.Hp > 0)
				{
					if (player2.State != 5)
					{
						if (player2.Id != -1 || player2.eph)
						{
							((UnitRenderer.ShouldDeferUnit(player2, player, BossRoomScreen.BossType == 4)) ? list2 : list).Add(player2);
						}
					}
				}
			}
		}
		// Each list is sorted and trimmed on its own, so deferred units never interleave with the
		// others.
		TurnOrderHud.SortAndTrimList(list, false);
		TurnOrderHud.SortAndTrimList(list2, true);
		foreach (Player player3 in list)
		{
			Rect rect2 = TurnOrderHud.GetSlotRect(player3, rect);
			PortraitRenderer.DrawPortrait(player3, rect2);
			TurnOrderHud.DrawUnitMarker(player3, rect2);
			if (!PortraitRenderer.IsSpecialUnit(player3))
			{
				AvatarManager.DrawLevelBadge(rect2, player3.Level);
			}
		}
		foreach (Player player4 in list2)
		{
			Rect rect3 = TurnOrderHud.GetSlotRect(player4, rect);
			PortraitRenderer.DrawPortrait(player4, rect3);
			TurnOrderHud.DrawUnitMarker(player4, rect3);
			if (!PortraitRenderer.IsSpecialUnit(player4))
			{
				AvatarManager.DrawLevelBadge(rect3, player4.Level);
			}
		}
	}


	internal static bool ShouldDeferUnit(Player unit, Player player, bool flag)
	{
		// Special units are always deferred. Other units are deferred when their team differs from
		// player's, unless flag is set (BossType 4), in which case team is ignored.
		return PortraitRenderer.IsSpecialUnit(unit) || (!flag && unit.Team != player.Team);
	}


	public static void DrawChatPanel(Func<Rect, Rect> func)
	{
		// Runs before the hidden checks, so the input driver is set up even when the chat panel is
		// hidden.
		BattleChatPanel.EnsureInputDriver();
		if (!BattleHud.IsButtonHidden(26))
		{
			Color color = BattleHud.TintButton(26);
			BattleChatPanel.DrawRecentLines(func(BattleHud.GetPlacedRect(26)));
			GUI.color = color;
		}
		// The chat button appears only when the theme is not the default one.
		if (!BattleHud.IsDefaultTheme && !BattleHud.IsButtonHidden(1))
		{
			Color color2 = BattleHud.TintButton(1);
			ButtonSkin.DrawButton("chat", func(BattleOverlay.GetButtonRect(1)), false);
			GUI.color = color2;
		}
	}
}
