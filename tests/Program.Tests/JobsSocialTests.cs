using System;
using UnityEngine;
using Xunit;

/// <summary>Jobs 41–48: chat, friends, clan, ranking, settings, server forms, notifications, web links.</summary>
public class JobsSocialTests
{
	private static void Shows(string text)
	{
		Assert.True(Game.Screen.Contains(text), text + " not in: " + Game.Screen.Replace("\n", "|"));
	}

	/// <summary>Clicks a point of a 960×540 panel drawn at f of the screen (MainMenuUi, LobbyMenuView 0.8; ClanPanel 0.91) and centred.</summary>
	private static void Tap(float x, float y, float f = 0.8f)
	{
		float w = GameMain.ScreenWidth, h = GameMain.ScreenHeight, s = System.Math.Min(w / 960f, h / 540f) * f;
		Game.Click(((w - 960f * s) / 2f + x * s) * GuiPainter.uiScale, ((h - 540f * s) / 2f + y * s) * GuiPainter.uiScale);
	}

	/// <summary>Types into the open text prompt and clicks its first button.</summary>
	private static void Answer(string text)
	{
		Game.Type(text);
		Game.Press(GameMain.CardEntry.CenterButton);
		Game.Frames(2);
	}

	[Fact]
	public void Job41_ChatTabSendsEachChannelAndShowsWhatArrives()
	{
		Game.InHub();
		MainMenuUi.OpenMailTab();
		Game.Frames(2);
		Shows("Công cộng");
		Game.ClearSent();
		Tap(789, 462);
		Answer("chào cả nhà");
		ByteReader local = Game.Expect(-98);
		while (local.ReadSByte() != 3)
		{
			local = Game.Expect(-98);
		}
		Assert.Equal("chào cả nhà", local.ReadText());
		Game.Receive(-98, (sbyte)3, (sbyte)0, "chào cả nhà");
		Shows("chào cả nhà");
		Tap(340, 92);
		Tap(789, 462);
		Answer("bán súng");
		ByteReader world = Game.Expect(5);
		Assert.Equal(-1, world.ReadInt());
		Assert.Equal("bán súng", world.ReadText());
		Tap(560, 92);
		Tap(782, 133);
		Answer("banA");
		Tap(789, 462);
		Answer("đi săn boss không");
		ByteReader whisper = Game.Expect(5);
		Assert.Equal(-2, whisper.ReadInt());
		Assert.Equal("banA", whisper.ReadText());
		Assert.Equal("đi săn boss không", whisper.ReadText());
		Game.Receive(5, 1005, "banA", "đi luôn");
		Shows("đi luôn");
		Assert.Equal("đi luôn", ((ChatMessage)GameMain.Menu.ActionMenu2.GetAt(1)).Text);
		Tap(780, 92);
		Tap(789, 462);
		Answer("alo đội");
		Shows("Bạn cần tham gia biệt đội");
		GameMain.ClearDialog();
		Game.Receive(5, -1, "HỆ THỐNG", "Bảo trì lúc 23h");
		Shows("HỆ THỐNG: Bảo trì lúc 23h");
		Game.Until(() => GameMain.Banner.messages.GetCount() == 0, 3000);
		GameMain.Menu.CloseMenu();
	}

	private static object[] Friend(int id, string name, sbyte online)
	{
		return new object[] { id, name, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, 0, online, (short)-1 };
	}

	[Fact]
	public void Job42_FriendListChatAndRemove()
	{
		Game.InHub();
		Game.HubMenu(Strings.LabelFriends());
		Assert.Equal(0, Game.Expect(29).ReadSByte());
		object[] rows = new object[] { (sbyte)2 };
		Game.Receive(29, Concat(rows, Friend(2001, "banA", 1), Friend(2002, "banB", 0)));
		Assert.Equal(9, GameMain.Menu.Mode);
		Shows("2 bạn bè");
		Shows("banB");
		Tap(300, 140);
		Shows("Nhắn tin");
		Tap(696, 396);
		Answer("tối đánh boss");
		ByteReader whisper = Game.Expect(5);
		Assert.Equal(-2, whisper.ReadInt());
		Assert.Equal("banA", whisper.ReadText());
		Tap(837, 396);
		ByteReader remove = Game.Expect(29);
		Assert.Equal(2, remove.ReadSByte());
		Assert.Equal(2001, remove.ReadInt());
		Game.Receive(32, (sbyte)1);
		Shows("Thêm bạn");
		GameMain.ClearDialog();
		GameMain.Menu.CloseMenu();
	}

	[Fact]
	public void Job43_ClanSearchCreateAndMessages()
	{
		Game.InHub();
		Game.HubMenu("Biệt đội");
		Game.Expect(-117);
		Assert.Equal("", Game.Expect(-113).ReadText());
		Game.Receive(-113, (sbyte)1, 77, "Rồng Lửa", "Đoàn kết", (short)1, "chiensi", "Đội mạnh", (byte)3, (byte)20, 1500);
		Shows("Rồng Lửa");
		Tap(171, 203, 0.91f);
		Shows("Nhập tên biệt đội cần tìm:");
		Answer("Rồng");
		Assert.Equal("Rồng", Game.Expect(-113).ReadText());
		Game.Receive(-113, (sbyte)1, 77, "Rồng Lửa", "Đoàn kết", (short)1, "chiensi", "Đội mạnh", (byte)3, (byte)20, 1500);
		Tap(290, 203, 0.91f);
		Shows("Nhập tên biệt đội:");
		Answer("Đội Mới");
		ByteReader page = Game.Expect(-103);
		Assert.Equal(1, page.ReadSByte());
		Assert.Equal(0, page.ReadSByte());
		Game.Receive(-103, (sbyte)1, (sbyte)0, (sbyte)1, (byte)2, (short)5, "Đại bàng", 0, 0, (short)6, "Sói", 0, 0);
		Shows("Sói");
		Tap(395, 150, 0.91f);
		Tap(700, 458, 0.91f);
		ByteReader create = Game.Expect(-103);
		Assert.Equal(2, create.ReadSByte());
		Assert.Equal(6, create.ReadShort());
		Assert.Equal("Đội Mới", create.ReadText());
		Game.Receive(-108, 88, "Đội Mới", "Cùng thắng", (short)6, "tester", "", (byte)2, (byte)20, (sbyte)1, 1001, (short)1, (short)0, (short)0, "tester", (sbyte)0, "", 0, 0, 0, 0, 1002, (short)1, (short)0, (short)0, "banA", (sbyte)1, "", 0, 0, 0, 0, (byte)0, (sbyte)0);
		Assert.Equal("Đội Mới", Player.Current.Clan.Name);
		Shows("Soạn tin");
		Tap(171, 203, 0.91f);
		Shows("Nhập tin nhắn:");
		Answer("họp đội 20h");
		ByteReader note = Game.Expect(-106);
		Assert.Equal(0, note.ReadSByte());
		Assert.Equal("họp đội 20h", note.ReadText());
		GameMain.Menu.CloseMenu();
		if (ChatPanel.IsChatEnabled)
		{
			ChatPanel.Close();
		}
		MainMenuUi.OpenMailTab();
		Game.Frames(2);
		Tap(780, 92);
		Shows("Biệt đội: Đội Mới");
		Tap(789, 462);
		Game.Type("alo đội");
		Game.Click(556, 680);
		ByteReader chat = Game.Expect(-106);
		Assert.Equal(0, chat.ReadSByte());
		Assert.Equal("alo đội", chat.ReadText());
		GameMain.Menu.CloseMenu();
	}

	[Fact]
	public void Job44_RankingWindowShowsTheTopList()
	{
		Game.InHub();
		Game.HubMenu(Strings.LabelRanking());
		Assert.Equal(0, Game.Expect(-57).Remaining());
		Game.Receive(-57, (sbyte)1, "Cao thủ", (sbyte)1, 1, 2001, "vôđịch", (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, 90000, (sbyte)1, "99 trận", (short)-1);
		Assert.Equal(18, GameMain.Menu.Mode);
		Shows("BẢNG XẾP HẠNG");
		Shows("vôđịch");
		GameMain.Menu.CloseMenu();
	}

	[Fact]
	public void Job45_SettingsTogglesAreSavedInThePrefs()
	{
		Game.InHub();
		MainMenuUi.OpenSettingsTab();
		Game.Frames(2);
		Shows("Cài đặt");
		int sound = Storage.LoadInt("dissound");
		Tap(190, 216);
		Assert.NotEqual(sound, Storage.LoadInt("dissound"));
		Assert.Equal(Storage.LoadInt("dissound") == 1, Clock.SoundDisabled);
		float zoom = CameraZoom.Scale;
		Tap(570, 355);
		Assert.Equal(System.Math.Round(zoom + 0.05f, 2), System.Math.Round(PlayerPrefs.GetFloat("lobby-camera-zoom"), 2));
		Game.ClearSent();
		Tap(750, 216);
		Assert.Equal(3, Game.Expect(-46).ReadSByte());
		GameMain.Menu.CloseMenu();
	}

	/// <summary>Waits for the client's next S127 request and returns its serial.</summary>
	private static int FormRequest(string operation)
	{
		string json = Game.Expect(127).ReadText();
		Assert.Contains("\"operation\":\"" + operation + "\"", json);
		return int.Parse(System.Text.RegularExpressions.Regex.Match(json, "\"request\":(\\d+)").Groups[1].Value);
	}

	[Fact]
	public void Job46_ServerFormsToolbarFormAndBuiltin()
	{
		Game.InHub();
		ServerFormsClient.Reset();
		Game.ClearSent();
		int hello = FormRequest("hello");
		Game.Receive(127, "{\"version\":1,\"request\":" + hello + ",\"kind\":\"ready\",\"toolbar\":[{\"id\":\"top\",\"label\":\"Xếp hạng\",\"icon\":\"rank\",\"form\":\"ranking\",\"enabled\":true}]}");
		Assert.Equal("ranking", ServerFormsClient.Toolbar[0].form);
		Game.Click((ActionHud.ToolbarSlotRect(0).center.x * InterfaceRenderer.GuiScale + InterfaceRenderer.GuiOffsetX) * GuiPainter.uiScale, (ActionHud.ToolbarSlotRect(0).center.y * InterfaceRenderer.GuiScale + InterfaceRenderer.GuiOffsetY) * GuiPainter.uiScale);
		int open = FormRequest("open");
		Game.Receive(127, "{\"version\":1,\"request\":" + open + ",\"kind\":\"form\",\"token\":\"t1\",\"form\":{\"id\":\"ranking\",\"title\":\"Tra cứu\",\"fields\":[{\"id\":\"name\",\"type\":\"text\",\"label\":\"Tên\",\"value\":\"vôđịch\"}],\"actions\":[{\"id\":\"go\",\"label\":\"Xem\"}]}}");
		Shows("Tra cứu");
		Shows("Xem");
		Game.ClearSent();
		Game.Receive(127, "{\"version\":1,\"request\":0,\"kind\":\"builtin\",\"builtin\":\"ranking.details\",\"arguments\":[{\"id\":\"playerId\",\"value\":\"2001\"}]}");
		Assert.Equal(2001, Game.Expect(-57).ReadInt());
		Assert.False(ServerFormsClient.Visible);
		ServerFormsClient.Reset();
	}

	[Fact]
	public void Job47_ToastsMessagesAndTheBigNotice()
	{
		Game.InHub();
		Game.Receive(104, "Ghép ngọc thành công", (byte)1);
		Shows("Ghép ngọc thành công");
		Game.Receive(45, "Bạn mua thành công");
		Shows("Bạn mua thành công");
		GameMain.ClearDialog();
		Game.Receive(10, "Không đủ tiền");
		Shows("Không đủ tiền");
		GameMain.ClearDialog();
		Game.Receive(-70, "Sự kiện mới đã mở", (sbyte)0);
		Shows("Sự kiện mới đã mở");
		GameMain.Scene.Close();
		ChatPopup.Current = null;
		// R-124's flare runs out, and a classic list (the hub menu's "Nhân vật") draws again.
		Game.Receive(-124, (short)5);
		Game.HubMenu("Nhân vật");
		Game.Receive(-46, (sbyte)0, 7, (sbyte)1, (sbyte)0, (sbyte)2, (sbyte)0, (sbyte)0, (sbyte)0, 100, 20, 30, 40, 50, 60);
		Game.Until(() => Game.Screen.Contains("Hiệu quả nạp"), 300);
		GameMain.Menu.CloseMenu();
	}

	[Fact]
	public void Job48_ForumOpensTheForumPage()
	{
		Game.InHub();
		System.IO.TextWriter old = Console.Out;
		System.IO.StringWriter output = new System.IO.StringWriter();
		Console.SetOut(output);
		try
		{
			Game.HubMenu("Diễn đàn");
		}
		finally
		{
			Console.SetOut(old);
		}
		Assert.Contains("OpenURL: https://forum.example/", output.ToString());
	}

	private static object[] Concat(params object[][] parts)
	{
		System.Collections.Generic.List<object> all = new System.Collections.Generic.List<object>();
		foreach (object[] p in parts)
		{
			all.AddRange(p);
		}
		return all.ToArray();
	}
}
