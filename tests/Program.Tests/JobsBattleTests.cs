using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;

public class JobsBattleTests
{
	/// <summary>
	/// An opaque PNG of w×h (CRCs left 0; the decoder does not check them).
	/// </summary>
	internal static byte[] Png(int w, int h)
	{
		MemoryStream raw = new MemoryStream();
		using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
		{
			for (int y = 0; y < h; y++)
			{
				z.WriteByte(0);
				for (int x = 0; x < w; x++)
				{
					z.Write(new byte[] { 64, 128, 32, 255 });
				}
			}
		}
		MemoryStream png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		Chunk(png, "IHDR", Join(Be(w, h, 0x08060000), 0));
		Chunk(png, "IDAT", raw.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	private static void Chunk(MemoryStream s, string type, byte[] data)
	{
		s.Write(Be(data.Length));
		s.Write(System.Text.Encoding.ASCII.GetBytes(type));
		s.Write(data);
		s.Write(Be(0));
	}

	private static byte[] Be(params int[] v)
	{
		byte[] b = new byte[v.Length * 4];
		for (int i = 0; i < b.Length; i++)
		{
			b[i] = (byte)(v[i / 4] >> (24 - 8 * (i % 4)));
		}
		return b;
	}

	private static byte[] Join(params object[] parts)
	{
		MemoryStream s = new MemoryStream();
		foreach (object p in parts)
		{
			byte[] b = p is byte[] a ? a : p is short v ? new[] { (byte)(v >> 8), (byte)v } : new[] { Convert.ToByte(p) };
			s.Write(b);
		}
		return s.ToArray();
	}

	/// <summary>
	/// Logs in (training done), seats "tester" (slot 0, x 200, y y0) and "doithu" (slot 1, x x1) in a
	/// room on map 0 (800×500, one 300×30 land at (150, 350)), then starts the battle as the server
	/// does: R20, the map and bullet images on request, R-67, and R24 giving slot 0 the turn. A
	/// running battle is left first (skip, then R83). A boss room (R76 type 5) sends each fighter's
	/// max HP in R20 too.
	/// </summary>
	internal static void StartBattle(short y0 = 349, short x1 = 400, bool boss = false)
	{
		Game.LogIn();
		GameMain.ClearDialog();
		GameMain.Scene.Close();
		BattleChatPanel.IsOpen = false;
		if (GameMain.CurrentScreen is BattleScene)
		{
			GameMain.GameScreenView.perform(1004, null);
			Game.Receive(83);
		}
		Game.Receive(3, 1001, "tester", 5000, 20, 0, 0, (short)0, 0, 0, 0, (sbyte)0, (sbyte)0, (sbyte)0);
		Game.Server.Push(-42, (sbyte)0, (byte)0);
		Game.Server.Push(-35, (sbyte)0, (byte)0);
		Game.Server.Push(-42, (sbyte)0, (byte)0);
		byte[] map = Join((short)800, (short)500, 1, 1, (short)150, (short)350);
		byte[] maps = Join(1, 0, (short)map.Length, map, (short)3, (byte)'D', (byte)'o', (byte)'i', (short)0, 0);
		Game.Server.Push(-38, (sbyte)1, maps.Length, maps);
		Game.Server.Push(76, (sbyte)0, (sbyte)1, "", (sbyte)(boss ? 5 : 0));
		Seat(0, 1001, "tester");
		Seat(1, 2002, "doithu");
		Game.ClearSent();
		Game.Server.Push(75, (sbyte)0);
		Answer(126, (short)1, Png(300, 30));
		byte[] maxHp = boss ? Be(1000) : new byte[0];
		Game.Server.Push(20, (sbyte)0, (sbyte)30, (short)200, y0, 1000, maxHp, (short)0, x1, (short)349, 1000, maxHp, (short)0, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (sbyte)0, (sbyte)1, (short)0);
		Answer(-40, (short)0, (sbyte)0, Png(8, 8));
		Game.Expect(-67);
		Game.Server.Push(-67);
		Game.Until(() => GameMain.CurrentScreen is BattleScene && !BattleScene.Instance.IsIntroPlaying, 2000);
		Game.Frames(60);
		Turn(0, 30);
		Game.ClearSent();
	}

	/// <summary>
	/// Runs frames; if the client asked for kind `ask` meanwhile (nothing cached), answers with
	/// the fields and the image, short length first.
	/// </summary>
	private static void Answer(int ask, params object[] fields)
	{
		Game.Frames(60);
		List<KeyValuePair<sbyte, byte[]>> rest = new List<KeyValuePair<sbyte, byte[]>>();
		while (Game.Server.Received.TryDequeue(out KeyValuePair<sbyte, byte[]> m))
		{
			rest.Add(m);
		}
		rest.ForEach(Game.Server.Received.Enqueue);
		if (rest.Exists(m => m.Key == ask))
		{
			byte[] png = (byte[])fields[fields.Length - 1];
			List<object> all = new List<object>(fields[..^1]);
			all.Add((short)png.Length);
			all.Add(png);
			Game.Server.Push(ask, all.ToArray());
			Game.Frames(5);
		}
	}

	/// <summary>
	/// R24: the turn goes to the slot, with the given seconds. Waits until the client has handled it (R24 sets a new
	/// score list): one handled late, as on a loaded machine, would drop the keys held next.
	/// </summary>
	private static void Turn(int slot, int seconds)
	{
		int[] scores = BattleScene.ScoreIds;
		Game.Receive(24, (sbyte)slot, (short)(200 * slot + 200), (short)PlayerManager.Players[slot].PosY, (sbyte)0, (sbyte)seconds);
		Game.Until(() => BattleScene.ScoreIds != scores, 300);
	}

	/// <summary>
	/// Clicks the HUD's menu button ⚙ (top left) and the menu's second tab, "Chức Năng"; returns the button's place.
	/// </summary>
	private static UnityEngine.Vector2 OpenFunctionsTab()
	{
		UnityEngine.Vector2 button = BattleOverlay.ToScreenRect(BattleOverlay.GetButtonRect(0)).center;
		Game.Click(button.x, button.y);
		ActionMenu menu = GameMain.Menu;
		Game.Click((menu.TabGap * 2 + menu.ItemSpacing * 3 / 2) * GuiPainter.uiScale, 14 * GuiPainter.uiScale);
		return button;
	}

	private static void Seat(int slot, int id, string name)
	{
		Game.Server.Push(8, (sbyte)slot, id, name, (short)-1, 0, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)0, 1001, (sbyte)0, (sbyte)0, -1, (sbyte)0);
	}

	private static void Hold(UnityEngine.KeyCode key, int frames)
	{
		UnityEngine.Input.SetKey(key, true);
		Game.Frames(frames);
		UnityEngine.Input.SetKey(key, false);
		Game.Frames(1);
	}

	private static Player Me
	{
		get { return PlayerManager.Players[0]; }
	}

	// Job 19: start, move, aim, fire; the server's path, hole and damage.
	[Fact]
	public void BattleStartMoveAimFireThenServerHoleAndDamageShow()
	{
		StartBattle();
		Assert.Contains("Lượt: tester", Game.Screen);
		Hold(UnityEngine.KeyCode.LeftArrow, 10);
		Assert.True(Me.PosX < 200 && Me.HasMoved && Me.State == 0);
		Assert.Equal(Me.PosX, Game.Expect(21).ReadShort());
		Hold(UnityEngine.KeyCode.UpArrow, 10);
		Hold(UnityEngine.KeyCode.Return, 20);
		ByteReader shot = Game.Expect(22);
		Assert.Equal(0, shot.ReadSByte());
		Assert.Equal(Me.PosX, shot.ReadShort());
		Assert.Equal(349, shot.ReadShort());
		Assert.Equal(125, shot.ReadShort());
		Assert.Equal(10, shot.ReadSByte());
		Assert.Equal(1, shot.ReadSByte());
		List<object> path = new List<object> { (sbyte)1, (sbyte)0, (sbyte)0, (sbyte)0, (short)176, (short)340, (short)10, (sbyte)0, (sbyte)1, (short)11 };
		for (int i = 0; i <= 10; i++)
		{
			path.Add((short)(176 + i * 12));
			path.Add((short)(340 - 8 * i + i * i));
		}
		path.Add((sbyte)0);
		Game.Server.Push(84, path.ToArray());
		Game.Expect(23);
		Game.Expect(-92);
		List<object> hole = new List<object> { (sbyte)0, (sbyte)1, (short)0, 9000 };
		for (int i = 0; i < 9000; i++)
		{
			hole.Add(i % 300 >= 130 && i % 300 < 170 ? 16777215 : -12615648);
		}
		Game.Receive(-92, hole.ToArray());
		Assert.False(BattleScene.Map.HitTest(300, 360));
		Assert.True(BattleScene.Map.HitTest(200, 360));
		Game.Receive(51, (sbyte)1, 700, (sbyte)0, (sbyte)0);
		Game.Frames(30);
		Assert.Equal(700, PlayerManager.Players[1].Hp);
		Assert.Equal("-300", PlayerManager.Players[1].DamageText);
	}

	// The shot's rules: the guide bends with angle, force and wind, stops on ground; bodies fall.
	[Fact]
	public void TrajectoryFollowsAngleForceAndWindAndStopsOnGround()
	{
		StartBattle();
		Game.Receive(25, (sbyte)-7, (sbyte)2);
		Assert.Equal(-7, BattleScene.WindX);
		Game.Receive(25, (sbyte)0, (sbyte)4);
		Assert.Equal(4, BattleScene.WindSpeed);
		List<GuideRenderer.GuidePoint> right = GuideRenderer.BuildGuideSet(0, 200, 349, 60, 20, 20, 0, 0, false)[0].Points;
		List<GuideRenderer.GuidePoint> left = GuideRenderer.BuildGuideSet(0, 200, 349, 120, 20, 20, 0, 0, false)[0].Points;
		List<GuideRenderer.GuidePoint> strong = GuideRenderer.BuildGuideSet(0, 200, 349, 60, 30, 30, 0, 0, false)[0].Points;
		List<GuideRenderer.GuidePoint> windy = GuideRenderer.BuildGuideSet(0, 200, 349, 60, 20, 20, 80, 0, false)[0].Points;
		Assert.True(right[20].X > 200 && left[20].X < 200 && right[20].X - 200 == 200 - left[20].X);
		Assert.True(strong[20].X > right[20].X && strong[20].Y < right[20].Y);
		Assert.True(windy[40].X > right[40].X);
		Assert.True(right[60].Y > right[20].Y);
		List<GuideRenderer.GuidePoint> near = GuideRenderer.BuildGuideSet(0, 200, 349, 60, 10, 10, 0, 0, false)[0].Points;
		List<GuideRenderer.GuidePoint> traced = GuideRenderer.TracePath(near, (x, y) => BattleScene.Map.HitTest(x, y), null, out bool unit);
		GuideRenderer.GuidePoint end = traced[traced.Count - 1];
		Assert.True(traced.Count < near.Count && end.Y == 350 && end.X > 300 && end.X < 350);
	}

	[Fact]
	public void BodiesFallOntoGroundOrOffTheMap()
	{
		StartBattle(300, 600);
		Assert.Equal(349, Me.PosY);
		Game.Until(() => PlayerManager.Players[1] == null || PlayerManager.Players[1].State == 5, 200);
	}

	[Fact]
	public void ShotFromTheStartIsKind84AndOnlyOnePerTurn()
	{
		StartBattle();
		Hold(UnityEngine.KeyCode.DownArrow, 5);
		Hold(UnityEngine.KeyCode.Return, 30);
		ByteReader shot = Game.Expect(84);
		Assert.Equal(0, shot.ReadSByte());
		Assert.Equal(200, shot.ReadShort());
		Assert.Equal(349, shot.ReadShort());
		Assert.Equal(Me.Angle, shot.ReadShort());
		Assert.Equal(15, shot.ReadSByte());
		Hold(UnityEngine.KeyCode.Return, 10);
		Game.Frames(5);
		Assert.DoesNotContain(Game.Server.Received, m => m.Key == 84 || m.Key == 22);
	}

	[Fact]
	public void TurnTimerRunningOutSkipsAndSkillAndLeaveAreSent()
	{
		StartBattle();
		// R24's skill status (slot 0, kind 2, shots) is read with no turn key before it, with or without the level block.
		Turn(1, 30);
		Game.Server.Push(24, (sbyte)0, (short)200, (short)349, (sbyte)0, (sbyte)30, (short)21068, (byte)1, (byte)0, (short)21323, (byte)1, (byte)1, (byte)0, (sbyte)2, (byte)0, (byte)0, 1);
		Game.Until(() => Game.Screen.Contains("Còn 1 phát"), 300);
		Turn(1, 30);
		Game.Server.Push(24, (sbyte)0, (short)200, (short)349, (sbyte)0, (sbyte)30, (short)21323, (byte)1, (byte)1, (byte)0, (sbyte)2, (byte)0, (byte)0, 2);
		Game.Until(() => Game.Screen.Contains("Còn 2 phát"), 300);
		Turn(1, 30);
		Game.Receive(113, (sbyte)0, (sbyte)100);
		Turn(0, 1);
		Game.Key(UnityEngine.KeyCode.F2);
		Game.Choose(Strings.UseSkill());
		ByteReader skill = Game.Expect(26);
		Assert.Equal(100, skill.ReadSByte());
		Game.Expect(49, 2000);
		Assert.False(Me.CanAct);
		// The menu's last row on its tab "Chức Năng", "Thoát".
		OpenFunctionsTab();
		Game.Row(8);
		Game.Press(GameMain.MessageBox.LeftButton);
		Game.Expect(15);
	}

	// Job 20: a granted gun power: a click on the skill icon lists the targets, a click on one sends it.
	[Fact]
	public void GunPowerListsTargetsAndSendsTheChoice()
	{
		StartBattle();
		Turn(1, 30);
		Game.Receive(-91, (sbyte)1);
		Turn(0, 30);
		UnityEngine.Rect r = (UnityEngine.Rect)typeof(BattleHud).GetMethod("ToScreen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { BattleHud.WeaponPreviewRect });
		Game.Click(r.center.x, r.center.y);
		Game.Frames(30);
		Assert.Equal(200, Me.PosX);
		Assert.Contains("doithu", Game.Screen);
		Game.Choose("doithu");
		ByteReader power = Game.Expect(-91);
		Assert.Equal(1, power.ReadSByte());
		Assert.Equal(1, power.ReadSByte());
	}

	// Job 21: the result, then the lucky chest opens in the base, once joined (job 11), and closes on a click.
	[Fact]
	public void MatchResultThenLuckyChestOpensInTheBase()
	{
		StartBattle();
		Turn(1, 30);
		Game.Receive(50, (sbyte)0, (short)120, 500, (short)3, (sbyte)0);
		Assert.NotEqual(string.Empty, BattleScene.ResultText);
		Game.Receive(83);
		GameMain.SplashScreen.SwitchToMe();
		Game.Receive(-98, (sbyte)0, (sbyte)0, 1001, "tester", (short)0, 20, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)0, (sbyte)0, (sbyte)0, -1, (sbyte)0, (short)100, (short)100);
		Game.Receive(119, (sbyte)0);
		Assert.True(GameMain.SplashScreen.IsInMenu);
		Game.Press(GameMain.SplashScreen.CenterButton);
		Assert.False(GameMain.SplashScreen.IsInMenu);
	}

	// Job 22: chat bubbles come in; the battle chat window sends to the room.
	[Fact]
	public void BattleChatShowsIncomingAndSendsToTheRoom()
	{
		StartBattle();
		Turn(1, 30);
		Game.Receive(9, 2002, "xin chào");
		Assert.Contains(BattleChatPanel.GetRecentLines(), l => l.Contains("xin chào"));
		Turn(0, 30);
		// The chat button "…" of the HUD opens the chat window; "Gửi" sends to the room and closes it, "×" closes it, and
		// neither click moves the unit.
		UnityEngine.Vector2 button = BattleOverlay.ToScreenRect(BattleOverlay.GetButtonRect(1)).center;
		UnityEngine.Rect r = (UnityEngine.Rect)typeof(BattleHud).GetMethod("GetScreenRect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { 32 });
		Game.Click(button.x, button.y);
		Game.Type("chào bạn");
		Game.Click(r.x + r.width * 0.85f, r.y + r.height * 0.88f);
		ByteReader chat = Game.Expect(9);
		Assert.Equal("chào bạn", chat.ReadText());
		Assert.Throws<Xunit.Sdk.XunitException>(() => Game.Expect(21, 200));
		Game.Click(button.x, button.y);
		Game.Click(r.x + r.width * 0.92f, r.y + r.height * 0.09f);
		Assert.False(BattleChatPanel.IsOpen);
		Assert.Throws<Xunit.Sdk.XunitException>(() => Game.Expect(21, 200));
		// Opened again, it takes typed text at once.
		Game.Click(button.x, button.y);
		Game.Type("hai");
		Game.Click(r.x + r.width * 0.85f, r.y + r.height * 0.88f);
		Assert.Equal("hai", Game.Expect(9).ReadText());
	}

	// Job 23: in-battle options: the menu, speed and the aim line.
	[Fact]
	public void BattleOptionsSetSpeedAndAimLine()
	{
		StartBattle();
		Turn(1, 30);
		Game.Receive(-32, (sbyte)9, (sbyte)0, (short)1, (sbyte)0, (sbyte)0, "Bình máu", "Hồi 100 máu", (sbyte)0, (sbyte)1, (short)0, (short)0);
		Game.Receive(-42, (sbyte)0, (byte)1, (short)0, 0, (sbyte)0, "Bình máu", "", (sbyte)0, (sbyte)-1);
		// The row "Speed game: x…" on the menu's tab "Chức Năng".
		UnityEngine.Vector2 button = OpenFunctionsTab();
		Assert.Contains("Speed game: x", Game.Screen);
		Game.Row(1);
		Game.Key(UnityEngine.KeyCode.Backspace);
		Game.Key(UnityEngine.KeyCode.Backspace);
		Game.Type("5");
		Assert.Contains(UnityEngine.PlayerLoop.DrawnTexts, t => t.TrimEnd('|') == "5");
		Game.Press(GameMain.CardEntry.CenterButton);
		Assert.Equal(5, BattleSpeed.Speed);
		Assert.Equal(5, Storage.LoadInt("battleSpeed"));
		bool line = AimGuide.LineGuideEnabled;
		// The menu opens again on its tab "Chức Năng": the row "Menu kẻ góc".
		Game.Click(button.x, button.y);
		Game.Row(0);
		Game.Choose(line ? "Tắt kẻ góc" : "Bật kẻ góc");
		Assert.Equal(!line, AimGuide.LineGuideEnabled);
		AimGuide.LineGuideEnabled = line;
		// The menu's tab "Ba lô": a row of the bag shows the item's text in whole lines of the menu's width.
		Game.Click(button.x, button.y);
		ActionMenu menu = GameMain.Menu;
		Game.Until(() => menu.CurrentIndex == menu.TargetIndex, 100);
		Game.Click((menu.TabGap + menu.ItemSpacing / 2) * GuiPainter.uiScale, 14 * GuiPainter.uiScale);
		Game.Row(0);
		Assert.Contains("Cấp độ yêu cầu: 1", Game.Screen);
		Assert.Contains("Hồi 100 máu", Game.Screen);
		GameMain.Menu.CloseMenu();
	}
}
