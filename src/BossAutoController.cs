using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the local fighter's turns in boss matches while the paid rental (BossAutoRental) is
/// authorised for this fight. Fighter role: heal when low, pick a target by the profile's
/// priorities, search angle and force with ShotPlanner over several frames, then fire. Rescue
/// role: walk towards a fallen ally found by NeighborSearch and pass the turn.
/// </summary>
public static class BossAutoController
{
	private const int EvaluationsPerFrame = 60;

	private static IEnumerator<bool> search;

	private static ShotPlanner.BestShot best;

	private static ShotPlanner.ShotScene scene;

	private static float turnStart = -1f;

	private static bool turnDone;

	private static bool healTried;

	public static string Status = string.Empty;

	public static bool IsBossMode
	{
		get
		{
			return BossRoomScreen.BossType == 5;
		}
	}

	public static bool IsAutoEnabled
	{
		get
		{
			return IsBossMode && BossAutoRental.CanFight;
		}
	}

	/// <summary>
	/// Drops the shot being planned. Full also clears the status line.
	/// </summary>
	public static void ClearState(bool full)
	{
		search = null;
		best = null;
		scene = null;
		turnStart = -1f;
		turnDone = false;
		healTried = false;
		if (full)
		{
			Status = string.Empty;
		}
	}

	public static void ResetAll()
	{
		ClearState(true);
		NeighborSearch.ClearAll();
	}

	/// <summary>
	/// "/auto" typed in any chat opens the rental panel in a boss room or match instead of being
	/// sent.
	/// </summary>
	public static bool TryHandleCommand(string text)
	{
		if (text == null || !string.Equals(text.Trim(), "/auto", System.StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		if (IsBossMode)
		{
			BossAutoRental.Open();
		}
		else
		{
			GameMain.ShowMessage("Auto chỉ dùng trong phòng Săn Boss.");
		}
		return true;
	}

	private static bool OurTurn(Player self)
	{
		return self != null && BattleScene.MatchModel != null && BattleScene.MatchModel.IsActivePlayerLocal() && self.CanAct && self.Hp > 0 && !ShootingController.IsActive && !Player.IsShotPending && string.IsNullOrEmpty(BattleScene.ResultText);
	}

	private static int SecondsLeft
	{
		get
		{
			return BattleScene.CameraTarget == null ? 99 : BattleScene.CameraTarget.Seconds;
		}
	}

	public static void PlayTurn(Player self)
	{
		if (!IsAutoEnabled)
		{
			return;
		}
		if (!OurTurn(self))
		{
			if (turnDone && !ShootingController.IsActive && !Player.IsShotPending)
			{
				ClearState(false);
			}
			return;
		}
		if (turnDone)
		{
			return;
		}
		BossAutoRental.Profile profile = BossAutoRental.For(self);
		if (turnStart < 0f)
		{
			turnStart = Time.unscaledTime;
		}
		if (Time.unscaledTime - turnStart < profile.turnDelay && SecondsLeft > 2)
		{
			Status = "Auto: chờ đầu lượt…";
			return;
		}
		if (!profile.noHeal && !healTried)
		{
			healTried = true;
			int index = NeighborSearch.ChooseSeedIndex(self.Hp, self.MaxHp, Player.Items);
			if (index >= 0 && ServerMessenger.GetInstance().TryUseItem((sbyte)index))
			{
				Status = "Auto: hồi HP";
				return;
			}
		}
		if (profile.role == 1)
		{
			Rescue(self, profile);
			return;
		}
		if (search == null)
		{
			Player target = PickTarget(self, profile);
			if (target == null)
			{
				Status = "Auto: không có mục tiêu, bỏ lượt";
				EndTurn(true);
				return;
			}
			scene = BuildScene(self, target);
			best = new ShotPlanner.BestShot();
			search = ShotPlanner.EnumerateCandidates(scene, 0, 180, profile.force, best, () => SecondsLeft <= 2).GetEnumerator();
			Status = "Auto: đang tính góc bắn…";
		}
		for (int i = 0; i < EvaluationsPerFrame; i++)
		{
			if (!search.MoveNext())
			{
				Fire(self);
				return;
			}
		}
		if (SecondsLeft <= 2)
		{
			Fire(self);
		}
	}

	private static void Fire(Player self)
	{
		if (best == null || best.BestScore == long.MaxValue || !best.HasCleanScore)
		{
			Status = "Auto: không có đường bắn an toàn, bỏ lượt";
			EndTurn(true);
			return;
		}
		self.Angle = best.Angle;
		sbyte type = (sbyte)scene.Shape;
		ServerMessenger.GetInstance().SendFireShot(type, (short)self.PosX, (short)self.PosY, (short)best.Angle, (sbyte)best.Force, (sbyte)best.Spin, 1);
		Player.IsShotPending = true;
		Status = "Auto: bắn góc " + best.Angle + ", lực " + best.Force;
		EndTurn(false);
	}

	private static void EndTurn(bool skip)
	{
		search = null;
		turnDone = true;
		if (skip)
		{
			ServerMessenger.GetInstance().SendSkipTurn();
		}
	}

	/// <summary>
	/// Moves to within reach of the nearest fallen ally, then passes so the server can revive.
	/// </summary>
	private static void Rescue(Player self, BossAutoRental.Profile profile)
	{
		int targetX;
		Player fallen = NeighborSearch.FindNearestCandidate(self, PlayerManager.Players, profile.move, MapManager.MapWidth, MapManager.MapHeight, GroundAt, out targetX);
		if (fallen == null)
		{
			Status = "Auto: không có đồng đội cần cứu";
		}
		else
		{
			int y;
			if (targetX != self.PosX && GroundAt(targetX, out y))
			{
				ServerMessenger.GetInstance().SendMove((short)targetX, (short)y);
			}
			Status = "Auto: đi cứu " + fallen.NameText;
		}
		EndTurn(true);
	}

	/// <summary>
	/// The first free cell above solid ground in column x.
	/// </summary>
	private static bool GroundAt(int x, out int y)
	{
		for (y = 1; BattleScene.Map != null && y < MapManager.MapHeight; y++)
		{
			if (BattleScene.Map.HitTest(x, y))
			{
				y--;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Priority 1 beats 2 beats 3; 0 skips the group. Ties follow the profile's rule, then distance.
	/// </summary>
	private static Player PickTarget(Player self, BossAutoRental.Profile profile)
	{
		Player pick = null;
		long pickKey = long.MaxValue;
		foreach (Player p in PlayerManager.Players)
		{
			if (p == null || p.Hp <= 0 || !PortraitRenderer.IsSpecialUnit(p))
			{
				continue;
			}
			int priority = p.IsSpecialSkinA ? profile.suicide : PortraitRenderer.IsBoss(p) ? profile.boss : profile.rebel;
			if (priority == 0)
			{
				continue;
			}
			long distance = NeighborSearch.SquaredDistance(self.PosX, self.PosY, p);
			long tie = profile.tie == 0 ? p.Hp : profile.tie == 2 ? -p.Hp : distance;
			long key = (priority * 4000000000L + tie) * 4096L + Mathf.Min(4095, (int)Mathf.Sqrt(distance));
			if (key < pickKey)
			{
				pick = p;
				pickKey = key;
			}
		}
		return pick;
	}

	private static ShotPlanner.ShotScene BuildScene(Player self, Player target)
	{
		Gun gun = Gun.FindById(self.GunSlot);
		List<ShotPlanner.Obstacle> obstacles = new List<ShotPlanner.Obstacle>();
		foreach (Player p in PlayerManager.Players)
		{
			if (p == null || p == self || p.Hp <= 0)
			{
				continue;
			}
			bool enemy = PortraitRenderer.IsSpecialUnit(p);
			obstacles.Add(new ShotPlanner.Obstacle { CenterX = p.PosX, Top = p.PosY, HalfWidth = 12, Thickness = 28, Target = p == target, Alarm = !enemy });
		}
		return new ShotPlanner.ShotScene
		{
			TargetX = self.PosX,
			TargetY = self.PosY,
			Width = MapManager.MapWidth,
			Height = MapManager.MapHeight,
			PushX = BattleScene.WindX,
			PushY = BattleScene.WindY,
			Mode = self.Mode,
			Shape = gun == null ? self.GunId : gun.Level,
			Blocker = BattleScene.Map,
			Obstacles = obstacles.ToArray()
		};
	}

	/// <summary>
	/// The planned flight of the chosen shot, as a dotted line over the map.
	/// </summary>
	public static void DrawPathOverlay(GuiPainter g)
	{
		if (!IsAutoEnabled || scene == null || best == null || best.BestScore == long.MaxValue)
		{
			return;
		}
		List<int[]> path = ShotPlanner.Evaluate(scene, best.Angle, best.Force, best.Spin, true).Path;
		g.SetColor(16776960);
		for (int i = 0; path != null && i < path.Count; i++)
		{
			g.FillRect(path[i][0] - 1, path[i][1] - 1, 3, 3, false);
		}
	}
}
