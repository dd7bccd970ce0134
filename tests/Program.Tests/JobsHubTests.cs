/*
 * Drives the client with scripted server messages and simulated input to check the hub: entry from
 * the main menu, walking and chat, NPC talk, quests, server menus, zone lists and duels.
 * Game.Receive feeds the client a message as a code plus arguments. Game.Expect returns a reader
 * over a message the client sent with that code. ClearSent empties the sent queue, so each Expect
 * sees only what the step under test sends.
 */
using Xunit;

/// <summary>Jobs 10–14: lobby, base hub, NPCs and quests, zones, duels.</summary>
public class JobsHubTests
{
	/// <summary>
	/// Argument list of a -98 join with subcommand 0; only slot, id, name and x vary, and the last
	/// value fixes y at 300.
	/// </summary>
	private static object[] Join(sbyte slot, int id, string name, short x)
	{
		return new object[] { (sbyte)0, slot, id, name, (short)0, 0, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)0, (sbyte)0, (sbyte)3, -1, (sbyte)0, x, (short)300 };
	}

	private static void Shows(string text)
	{
		Assert.True(Game.Screen.Contains(text), text + " not in: " + Game.Screen.Replace("\n", "|"));
	}

	/// <summary>Logs in, leaves for the hub through MainMenu (S-98/0) and joins it with an NPC and a second player.</summary>
	private static void EnterHub()
	{
		Game.LogIn();
		GameMain.ClearDialog();
		GameMain.Scene.Close();
		Game.Receive(-42, (sbyte)0, (byte)0);
		Game.Receive(-35, (sbyte)0, (byte)2, (short)-1, (short)-1);
		Game.ClearSent();
		MainMenu.GetInstance().SwitchToMe();
		Assert.IsType<TipScreen>(GameMain.CurrentScreen);
		// Leaving shows a TipScreen and sends -98 with subcommand 0; MainScene is checked only
		// after the NPC and both joins have arrived.
		Assert.Equal(0, Game.Expect(-98).ReadSByte());
		// Subcommand 10 adds the NPC whose id 2 later comes back in the talk request, placed at
		// 380,300.
		Game.Receive(-98, (sbyte)10, (sbyte)1, (sbyte)2, "Chỉ huy", (short)380, (short)300, (sbyte)2, (short)0, (short)0, (short)0, (short)0, (short)0);
		Game.Receive(-98, Join(0, 1001, "tester", 300));
		Game.Receive(-98, Join(1, 1002, "đối thủ", 340));
		Assert.IsType<MainScene>(GameMain.CurrentScreen);
	}

	/// <summary>Enters the hub, talks to NPC 2 (the interact button) and waits for its menu to settle.</summary>
	private static void OpenHubMenu()
	{
		EnterHub();
		Game.ClearSent();
		// The click at 1205,643 hits the interact button, which sends -98 subcommand 11 followed
		// by the NPC's short id.
		Game.Click(1205, 643);
		ByteReader talk = Game.Expect(-98);
		Assert.Equal(11, talk.ReadSByte());
		Assert.Equal(2, talk.ReadShort());
		Game.Receive(-98, (sbyte)12, (sbyte)2, "Chào tân binh", (sbyte)1, "Nhận nhiệm vụ");
		Game.Frames(30);
		Shows("Nạp vàng");
		Shows("Đăng xuất");
	}

	[Fact]
	public void Job10_MainMenuLeadsToTheHubAndR121OpensTheMenu()
	{
		EnterHub();
		Shows("đối thủ");
		// A bare -121 opens the game menu; it is closed again so that it does not stay active.
		Game.Receive(-121);
		Assert.True(GameMain.Menu.isActive);
		GameMain.Menu.CloseMenu();
	}

	[Fact]
	public void Job10_ClassicBaseEntryWaitsForTheGameData()
	{
		Game.LogIn();
		GameMain.ClearDialog();
		Game.ClearSent();
		MainMenu menu = MainMenu.GetInstance();
		menu.SetMenu(1, MainMenu.BattleMenuIndex);
		menu.SelectedIndex = 1;
		menu.perform(1002, null);
		Game.Frames(5);
		// Whether the entry sends -98 depends on BattleScene.AllPlayersReady(). When it does not,
		// the "Chưa tải dữ liệu xong!" notice appears instead, so the test holds either way.
		bool sent = Game.Server.Received.TryPeek(out var m) && m.Key == -98;
		Assert.Equal(BattleScene.AllPlayersReady(), sent);
		Assert.Equal(!sent, Game.Screen.Contains("Chưa tải dữ liệu xong!"));
		GameMain.ClearDialog();
	}

	[Fact]
	public void Job11_WalkingSendsThePositionAndOthersMoveTalkAndLeave()
	{
		EnterHub();
		Player me = PlayerManager.GetSelectedObject();
		Game.ClearSent();
		Game.Click(200, 604);
		ByteReader move = Game.Expect(-98);
		Assert.Equal(2, move.ReadSByte());
		Assert.Equal(me.PosX, move.ReadShort());
		Assert.True(me.PosX > 300);
		// Subcommand 2 sets the target x of slot 1 to 420 instead of moving that player at once.
		Game.Receive(-98, (sbyte)2, (sbyte)1, (short)420, (short)300);
		Assert.Equal(420, PlayerManager.Minions[1].TargetX);
		Game.Receive(-98, (sbyte)3, (sbyte)1, "xin chào cả nhà");
		Shows("xin chào cả nhà");
		Game.Receive(-125, (sbyte)0, "Tập hợp!");
		Shows("Tập hợp!");
		Game.Receive(-98, (sbyte)1, (sbyte)1);
		Assert.Null(PlayerManager.Minions[1]);
	}

	[Fact]
	public void Job11_ChatPanelOpensOnAClickOnlyWhereNothingIsOverIt()
	{
		EnterHub();
		InterfaceRenderer.UpdateScale(1f);
		UnityEngine.Rect chat = InterfaceRenderer.ToScreenRect(new UnityEngine.Rect(480f, 500f, 0f, 0f));
		// The server menu opened first lies over the chat spot, so the click must not enable chat
		// until the scene is closed.
		Game.Receive(-47, "Chọn phần thưởng", (sbyte)1, "Vàng");
		Game.Click(chat.x, chat.y);
		Assert.False(ChatPanel.IsChatEnabled);
		GameMain.Scene.Close();
		Game.Click(chat.x, chat.y);
		Assert.True(ChatPanel.IsChatEnabled);
		Game.Receive(45, "Đã lưu");
		Assert.Contains("Đã lưu", Game.Screen);
		GameMain.ClearDialog();
		// A line sent with Return: the box that comes after it stays too.
		Game.Type("xin chào");
		Game.Key(UnityEngine.KeyCode.Return);
		ByteReader said = Game.Expect(-98);
		// Other -98 messages can be sent before the chat line, so readers are skipped until one
		// starts with subcommand 3.
		while (said.ReadSByte() != 3)
		{
			said = Game.Expect(-98);
		}
		Game.Receive(45, "Đã gửi");
		Assert.Contains("Đã gửi", Game.Screen);
		GameMain.ClearDialog();
		// The drawn "×" closes it, and its release does not walk the character.
		UnityEngine.Rect panel = (UnityEngine.Rect)typeof(ChatPanel).GetProperty("PanelRect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		UnityEngine.Rect close = InterfaceRenderer.ToScreenRect(new UnityEngine.Rect(panel.xMax - 27f, panel.y + 21f, 0f, 0f));
		Game.ClearSent();
		Game.Click(close.x, close.y);
		Assert.False(ChatPanel.IsChatEnabled);
		Assert.Throws<Xunit.Sdk.XunitException>(() => Game.Expect(-98, 200));
	}

	[Fact]
	public void Job12_InteractTalksToTheNpcAndSendsTheChoice()
	{
		OpenHubMenu();
		Shows("Chào tân binh");
		Game.Choose("Nhận nhiệm vụ");
		ByteReader choice = Game.Expect(-98);
		Assert.Equal(12, choice.ReadSByte());
		Assert.Equal(0, choice.ReadSByte());
	}

	[Fact]
	public void Job12_QuestMessagesFillTheTasksTab()
	{
		EnterHub();
		// Quest 7 has two steps; the step shown as "(2/3)" takes its 3 from this data and its 2
		// from the later subcommand 2 message.
		Game.Receive(118, (sbyte)0, (short)7, (sbyte)0, "Làm quen", "Mô tả", (sbyte)2, "Gặp Chỉ huy", "", (sbyte)0, "Bắn 3 phát", "", (sbyte)0, (short)0, (short)1, (short)3);
		Game.Receive(118, (sbyte)1);
		Game.Receive(118, (sbyte)2, (short)2);
		MainMenuUi.OpenTabByCode(0);
		Game.Frames(3);
		Shows("NHIỆM VỤ HIỆN TẠI");
		Shows("> Bắn 3 phát  (2/3)");
		GameMain.Menu.CloseMenu();
	}

	[Fact]
	public void Job12_ServerMenuSendsTheChosenRow()
	{
		EnterHub();
		Game.ClearSent();
		Game.Receive(-47, "Chọn phần thưởng", (sbyte)2, "Vàng", "Kim cương");
		Shows("Chọn phần thưởng");
		Game.Choose("Kim cương");
		Assert.Equal(1, Game.Expect(-47).ReadSByte());
	}

	[Fact]
	public void Job13_ZoneListSendsTheChosenZoneButNotTheCurrentOne()
	{
		EnterHub();
		// Subcommand 7 lists zones and puts the menu in mode 25. Row 0 is the current zone, so
		// choosing it sends nothing. The list must arrive again before Row(1) sends subcommand 8
		// with zone 1.
		Game.Receive(-98, (sbyte)7, (sbyte)2, (sbyte)3, (sbyte)0, (sbyte)5, (sbyte)20, (sbyte)4, (sbyte)1, (sbyte)20, (sbyte)20);
		Assert.Equal(25, GameMain.Menu.Mode);
		Shows("5/20");
		Shows("20/20");
		Game.ClearSent();
		Game.Row(0);
		Game.Frames(5);
		Assert.True(Game.Server.Received.IsEmpty);
		Game.Receive(-98, (sbyte)7, (sbyte)2, (sbyte)3, (sbyte)0, (sbyte)5, (sbyte)20, (sbyte)4, (sbyte)1, (sbyte)20, (sbyte)20);
		Game.Row(1);
		ByteReader zone = Game.Expect(-98);
		Assert.Equal(8, zone.ReadSByte());
		Assert.Equal(1, zone.ReadSByte());
		GameMain.ClearDialog();
		Game.Until(() => !GameMain.Menu.isActive, 100);
	}

	[Fact]
	public void Job14_DuelChallengeGoesOutAndIncomingOneIsAccepted()
	{
		EnterHub();
		Player other = PlayerManager.Minions[1];
		// With a player targeted instead of an NPC, the interact button offers "Thách đấu".
		PlayerManager.GetSelectedObject().TargetPlayer = other;
		PlayerManager.GetSelectedObject().TargetNpc = null;
		Game.ClearSent();
		Game.Click(1205, 643);
		Game.Choose("Thách đấu");
		ByteReader duel = Game.Expect(-98);
		Assert.Equal(4, duel.ReadSByte());
		Assert.Equal(1, duel.ReadSByte());
		Game.Receive(-98, (sbyte)4, (sbyte)1);
		Shows("Người chơi đối thủ muốn thách đấu với bạn");
		Game.ClearSent();
		Game.Press(GameMain.MessageBox.LeftButton);
		Assert.Equal(5, Game.Expect(-98).ReadSByte());
	}
}
