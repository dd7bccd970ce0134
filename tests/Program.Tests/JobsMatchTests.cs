using System;
using Xunit;

public class JobsMatchTests
{
	/// <summary>R-38 payload: one map, id 0 "Boss1", 600×600, no lands.</summary>
	private static byte[] MapList()
	{
		byte[] b = { 0, 0, 0, 18, 1, 0, 0, 5, 2, 0x58, 2, 0x58, 0, 0, 5, 0x42, 0x6F, 0x73, 0x73, 0x31, 0, 1, 0 };
		b[3] = (byte)(b.Length - 4);
		return b;
	}

	/// <summary>Logged in, one map known, no broken gear, seated in the hub (R-98/0) with the given avenger mode.</summary>
	private static void InHub(sbyte mode = 0)
	{
		Game.LogIn();
		if (GameMain.GameScreenView != null && !(GameMain.CurrentScreen is TipScreen))
		{
			Game.Receive(83);
		}
		GameMain.ClearDialog();
		Game.Receive(-38, (sbyte)1, MapList());
		Game.Receive(-34, (sbyte)0, (byte)0);
		Game.Receive(-98, (sbyte)0, (sbyte)0, 1001, "tester", (short)0, 20, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, mode, (sbyte)0, (sbyte)0, -1, (sbyte)0, (short)100, (short)100);
		GameMain.ClearDialog();
		GameMain.Scene.Close();
		GameMain.Menu.CloseMenu();
		GameMain.Menu.isActive = false;
		Game.ClearSent();
	}

	private static void Seat(sbyte slot, int id, string name)
	{
		Game.Receive(8, slot, id, name, (short)0, 20, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)0, 1001, (sbyte)1, (sbyte)3, -1, (sbyte)0);
	}

	/// <summary>Talks to the battle NPC (3) and clicks "Chiến đấu", then the mode's tile.</summary>
	private static void PlayMode(int mode)
	{
		Game.Talk(3);
		Game.Choose("Chiến đấu");
		Game.Choose(mode == 0 ? "Ngẫu nhiên" : mode == 5 ? "Săn Boss" : mode + " VS " + mode);
	}

	/// <summary>Quick match of the given mode from the hub menu, answered with room 1-3 (owner tester, guest "ban" in slot 1).</summary>
	private static void InRoom(sbyte mode)
	{
		InHub();
		PlayMode(mode);
		Assert.Equal(mode, Game.Expect(28).ReadSByte());
		Game.Receive(76, (sbyte)2, (sbyte)3, "Phòng vui", mode == 5 ? (sbyte)5 : (sbyte)0);
		Seat(0, 1001, "tester");
		Seat(1, 2002, "ban");
		Game.Server.Push(75, (sbyte)0);
	}

	private static void Yes()
	{
		Game.Press(GameMain.MessageBox.LeftButton);
		GameMain.ClearDialog();
	}

	[Fact]
	public void Job15QuickMatchSendsTheTeamSizeAndEntersTheWaitingRoom()
	{
		InRoom(2);
		Game.Until(() => GameMain.CurrentScreen == GameMain.BossRoom, 100);
		Assert.Contains("Phòng 1-3", Game.Screen);
		Assert.Contains("Phòng vui", ActionMenu.ScreenTitle);
		Assert.Equal(2, BossRoomScreen.ModeIndex);
	}

	[Fact]
	public void Job15PlayIsRefusedWithBrokenGearOrNoEnergyAndLowLevelIsForcedToOneVsOne()
	{
		InHub();
		Game.Receive(-34, (sbyte)0, (byte)1, (short)7, 0, (sbyte)0, "Mũ", "", (sbyte)0);
		PlayMode(3);
		Game.Frames(2);
		Assert.Contains("Cần sửa trang bị trước khi chơi.", Game.Screen);
		InHub(1);
		PlayMode(3);
		Game.Frames(2);
		Assert.Contains("Năng lượng avenger đã cạn", Game.Screen);
		Assert.DoesNotContain(Game.Server.Received, m => m.Key == 28);
		Assert.True(GameBootstrap2.Navigator.Level < 2);
		MainMenu.GetInstance().StartMap();
		Assert.Equal(1, Game.Expect(28).ReadSByte());
	}

	[Fact]
	public void Job16RoomListJoinsARoomCreatesInAnAreaAndAsksThePassword()
	{
		InHub();
		PlayMode(0);
		Assert.Equal(0, Game.Expect(-28).ReadSByte());
		Game.Receive(-28, (sbyte)0, (sbyte)-1, "Khu 1", (sbyte)1, (sbyte)7, (sbyte)0, (sbyte)2, (sbyte)4, 1000);
		Assert.Equal(8, GameMain.Menu.Mode);
		Assert.Equal("P1-7 (Boss1)", ((ItemState)GameMain.Menu.RoomList.GetAt(3)).Title);
		Game.Row(3);
		ByteReader join = Game.Expect(8);
		Assert.Equal(1, join.ReadSByte());
		Assert.Equal(7, join.ReadSByte());
		Game.Receive(10, "Phòng đã đầy");
		Game.Press(GameMain.MessageBox.CenterButton);
		// The first tap closes the chosen row's buttons, the second picks.
		Game.Row(2);
		Game.Row(2);
		ByteReader create = Game.Expect(-28);
		Assert.Equal(1, create.ReadSByte());
		Assert.Equal(0, create.ReadSByte());
		Game.Receive(-28, (sbyte)1);
		Assert.Contains("Nhập mật khẩu của phòng", Game.Screen);
		Game.Type("abc");
		Game.Press(GameMain.CardEntry.CenterButton);
		ByteReader pwd = Game.Expect(-28);
		Assert.Equal(3, pwd.ReadSByte());
		Assert.Equal("abc", pwd.ReadText());
	}

	[Fact]
	public void Job16MapAndBetFiltersToggleThroughTheServer()
	{
		InHub();
		Game.Receive(-98, (sbyte)14, (sbyte)0, (sbyte)1, (sbyte)0);
		Assert.Equal(26, GameMain.Menu.Mode);
		Game.Row(0);
		ByteReader map = Game.Expect(-98);
		Assert.Equal(new[] { 14, 2, 0 }, new int[] { map.ReadSByte(), map.ReadSByte(), map.ReadSByte() });
		Game.Receive(-98, (sbyte)14, (sbyte)3, (sbyte)0);
		Assert.Equal(27, GameMain.Menu.Mode);
		Game.Row(1);
		ByteReader bet = Game.Expect(-98);
		Assert.Equal(new[] { 14, 4, 1 }, new int[] { bet.ReadSByte(), bet.ReadSByte(), bet.ReadSByte() });
	}

	[Fact]
	public void Job17WaitingRoomStartsShowsReadyBetChatAndLeaves()
	{
		InRoom(1);
		Game.Until(() => GameMain.CurrentScreen == GameMain.BossRoom, 100);
		Game.ClearSent();
		// The menu's third row "Kết bạn" loads the friend list (S29/0); a roommate not in it is asked (S29/1).
		Game.Click(90, 38);
		Game.Click(128, 179);
		Assert.Equal(0, Game.Expect(29).ReadSByte());
		Game.Receive(29, (sbyte)0);
		Game.Choose("ban");
		Assert.Contains("Gửi yêu cầu kết bạn với ban?", Game.Screen);
		Yes();
		ByteReader friend = Game.Expect(29);
		Assert.Equal(1, friend.ReadSByte());
		Assert.Equal(2002, friend.ReadInt());
		Game.Receive(29, (sbyte)0);
		// The room's menu button, its second row "Mời thế giới", then the panel's send button.
		Game.Click(90, 38);
		Game.Click(128, 135);
		ByteReader open = Game.Expect(-128);
		while (open.ReadSByte() != 12)
		{
			open = Game.Expect(-128);
		}
		Game.Frames(2);
		Assert.Contains("MỜI THẾ GIỚI", Game.Screen);
		Game.Click(559, 660);
		ByteReader invite = Game.Expect(-128);
		Assert.Equal(14, invite.ReadSByte());
		Game.Receive(-128, (byte)14, invite.ReadInt(), 1, 3, (byte)1, "Đã gửi lời mời");
		Assert.DoesNotContain("MỜI THẾ GIỚI", Game.Screen);
		Game.Click(1153, 675);
		Game.Expect(20);
		Game.Receive(10, "Chưa đủ người sẵn sàng");
		Assert.Contains("Chưa đủ người sẵn sàng", Game.Screen);
		GameMain.ClearDialog();
		Game.Receive(16, 2002, true);
		Assert.True(PlayerManager.Players[1].IsRoomReady);
		Game.Receive(19, (short)0, 500, (sbyte)0);
		Assert.Contains("500", Game.Screen);
		Game.Receive(9, 2002, "xin chào");
		Assert.Contains("xin chào", Game.Screen);
		Game.Receive(14, 2002, 1001);
		Assert.Null(PlayerManager.Players[1]);
		Game.Click(1196, 38);
		Game.Expect(15);
	}

	[Fact]
	public void Job18InvitationsJoinTheRoomOrTheWorldInvite()
	{
		InHub();
		Game.Receive(-128, (byte)6, "ban", 1, 3);
		Assert.Contains("ban mời bạn vào Phòng 1-3.", Game.Screen);
		Yes();
		ByteReader join = Game.Expect(8);
		Assert.Equal(new[] { 1, 3 }, new int[] { join.ReadSByte(), join.ReadSByte() });
		Game.Receive(78, false, "ban mời bạn", (sbyte)2, (sbyte)5, "Phòng 2");
		Yes();
		join = Game.Expect(8);
		Assert.Equal(new[] { 2, 5 }, new int[] { join.ReadSByte(), join.ReadSByte() });
		Game.Receive(-25, 77, "Biệt đội mời bạn");
		Yes();
		ByteReader clan = Game.Expect(-25);
		Assert.Equal(1, clan.ReadSByte());
		Game.Receive(-128, (byte)8, 55, 1, "MỜI THẾ GIỚI", "ban", 0, "", 0, 0, 20000, 1, 99, 0, 0, "vào nhanh");
		Assert.True(BellOverlay.HasActiveBell);
		UnityEngine.Rect r = InterfaceRenderer.ToScreenRect(BellOverlay.JoinButtonRect);
		Game.Click(r.center.x, r.center.y);
		ByteReader bell = Game.Expect(-128);
		Assert.Equal(new[] { 9, 55 }, new int[] { bell.ReadSByte(), bell.ReadInt() });
	}

	[Fact]
	public void Job24BossHuntStartsByItselfSpawnsTheBossAndAnswersThePrompt()
	{
		InRoom(5);
		Game.Expect(20);
		Game.Receive(20, (sbyte)0, (sbyte)30, (short)100, (short)100, 1000, 1000, (short)0, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (sbyte)0, (sbyte)0);
		Game.Receive(-63, (sbyte)0, (sbyte)2, -55, "Boss Rồng", (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (short)300, (short)100, 50000, (sbyte)1);
		Assert.IsType<SkillMonster>(PlayerManager.Players[2]);
		Game.Receive(-111, "Cứu đồng đội?", 4, 6);
		Yes();
		ByteReader answer = Game.Expect(-111);
		Assert.Equal(1, answer.ReadSByte());
	}

	[Fact]
	public void Job25AutoBossLauncherInBattleAsksTheServerAndStaysOff()
	{
		JobsBattleTests.StartBattle(boss: true);
		// The turn passes to doithu: during tester's turn the client holds back the server's messages.
		Game.Receive(24, (sbyte)1, (short)400, (short)349, (sbyte)0, (sbyte)30);
		// The launcher's first place: top right of the battle.
		Game.Click(1178, 161);
		ByteReader ask = Game.Expect(118);
		string json = ask.ReadText();
		Assert.Contains("\"operation\":\"status\"", json);
		string id = System.Text.RegularExpressions.Regex.Match(json, "\"request\":(\\d+)").Groups[1].Value;
		Game.Receive(127, "{\"kind\":\"bossAutoRental\",\"version\":1,\"request\":" + id + ",\"price\":2000,\"balance\":0,\"walletReady\":false}");
		Assert.Contains("Auto đang tắt.", Game.Screen);
		Game.Click(640, 184);
		Game.Click(640, 596);
		Game.Frames(2);
		Assert.Contains("Về phòng chờ để bật thuê cho ván tiếp theo.", Game.Screen);
		Assert.False(BossAutoRental.Enabled);
		Assert.False(BossAutoController.IsAutoEnabled);
		Game.Click(999, 88);
		Assert.False(BossAutoRental.Visible);
	}

	[Fact]
	public void Job26TrainingStartsFromTheHubAndRetries()
	{
		InHub();
		Game.Receive(3, 1001, "tester", 5000, 20, 0, 0, (short)0, 0, 0, 0, (sbyte)1, (sbyte)0, (sbyte)0);
		Game.HubMenu(Strings.LabelTraining());
		Game.Expect(83);
		Assert.True(BattleScene.IsTrainingMode);
		Game.Receive(76, (sbyte)1, (sbyte)0, "", (sbyte)0);
		Game.Receive(20, (sbyte)0, (sbyte)30, (short)100, (short)100, 1000, (short)0, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (sbyte)0, (sbyte)0);
		Game.Expect(-67);
		Game.Receive(-67);
		Game.Receive(50, (sbyte)0, (short)120, 500, (short)3, (sbyte)0);
		Game.Press(GameMain.MessageBox.CenterButton);
		Game.Expect(83);
		Game.Receive(83);
		Game.Expect(-98);
		Assert.NotSame(GameMain.GameScreenView, GameMain.CurrentScreen);
	}

	// Job 27: a resumed match (R-127, its seat, then R20 with no room map before it) stays in
	// battle once its map has loaded, plays its turn and sends the R24 key (S-127).
	[Fact]
	public void Job27ResumedMatchStaysInBattleAndSendsTheTurnKey()
	{
		InHub();
		Game.Receive(3, 1001, "tester", 5000, 20, 0, 0, (short)0, 0, 0, 0, (sbyte)0, (sbyte)0, (sbyte)0);
		byte[] maps = { 2, 0, 0, 5, 2, 0x58, 2, 0x58, 0, 0, 5, 0x42, 0x6F, 0x73, 0x73, 0x31, 0, 1, 0, 9, 0, 10, 3, 32, 1, 244, 1, 7, 0, 150, 1, 94, 0, 3, 0x44, 0x6F, 0x69, 0, 0, 0 };
		Game.Receive(-38, (sbyte)1, maps.Length, maps);
		Game.Receive(-127, (sbyte)1);
		Assert.True(AppState.GetInstance().pvr);
		Seat(0, 1001, "tester");
		Game.ClearSent();
		Game.Receive(20, (sbyte)9, (sbyte)30, (short)200, (short)349, 1000, (short)0, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (sbyte)0, (sbyte)0);
		Assert.True(MatchReconnectHandler.IsInMatchScene);
		Assert.Equal(7, Game.Expect(126).ReadShort());
		byte[] land = JobsBattleTests.Png(300, 30);
		Game.Receive(126, (short)7, (short)land.Length, land);
		Game.Expect(-67);
		Game.Receive(-67);
		Assert.Same(GameMain.GameScreenView, GameMain.CurrentScreen);
		Game.Server.Push(24, (sbyte)0, (short)0, (short)0, (sbyte)0, (sbyte)0, (short)21068, (byte)1, (byte)0, (short)21586, 4242);
		Assert.Equal(4242, Game.Expect(-127).ReadInt());
		Game.Frames(60);
		Assert.Same(GameMain.GameScreenView, GameMain.CurrentScreen);
		Assert.Contains("Lượt: tester", Game.Screen);
		Game.Receive(83);
		Game.Receive(-127, (sbyte)0);
		Assert.False(AppState.GetInstance().pvr);
	}
}
