/*
 * Checks item features reached from the hub: the shop, bulk buying, bag use and sale, character
 * points, avatar, gem workshop and upgrade recipes. InHub loads templates, a bag and money by
 * message, so every test starts from the same state, and OpenShop adds a priced shop on top of
 * that. The helpers turn the IMGUI windows' own coordinates into screen clicks. Each test acts,
 * reads what the client sent with Game.Expect and then answers as the server would.
 */
using System;
using System.Collections.Generic;
using Xunit;

/// <summary>Jobs 28–34: shop, bulk buy, inventory, character points, avatar, gems, upgrade.</summary>
public class JobsItemsTests
{
	private static object[] Row(short id, int qty, params object[] options)
	{
		// Id, quantity, three fixed fields and a count of option pairs; Row(1, 1, (sbyte)16,
		// (short)3) has two options, so the count is 1 and that one pair follows.
		List<object> l = new List<object> { id, qty, (sbyte)0, "", "", (sbyte)(options.Length / 2) };
		l.AddRange(options);
		return l.ToArray();
	}

	private static object[] Fields(params object[] parts)
	{
		List<object> l = new List<object>();
		// Nested arrays are spliced in one level deep, so Row results and the kinds list mix with
		// loose values in one flat argument list.
		foreach (object p in parts) { if (p is object[] a) l.AddRange(a); else l.Add(p); }
		return l.ToArray();
	}

	/// <summary>Clicks a point of the IMGUI windows, given in their 960x540 units at scale 0.8.</summary>
	private static void ClickGui(float x, float y, float scale = 0.8f)
	{
		// The scale is set before converting because the conversion uses the current one; a
		// zero-size rect is used only for its corner.
		InterfaceRenderer.UpdateScale(scale);
		UnityEngine.Rect r = InterfaceRenderer.ToScreenRect(new UnityEngine.Rect(x, y, 0f, 0f));
		Game.Click(r.x, r.y);
	}

	/// <summary>Item templates, the bag (1 free slot) and money 5000 xu / 20 lượng, in the hub.</summary>
	private static void InHub()
	{
		Game.LogIn();
		GameMain.ClearDialog();
		GameMain.Scene.Close();
		GameMain.Menu.CloseMenu();
		GameMain.Menu.isActive = false;
		// Eighteen kind entries, each a name and one sbyte, come before the four item templates.
		List<object> kinds = new List<object> { (sbyte)1, (sbyte)18 };
		for (int i = 0; i < 18; i++)
		{
			kinds.Add("Loại " + i);
			kinds.Add((sbyte)0);
		}
		Game.Receive(-32, Fields(kinds.ToArray(), (short)4,
			(sbyte)7, (sbyte)0, "Bình máu", "Hồi máu", (sbyte)0, (sbyte)1, (short)0, (short)0,
			(sbyte)0, (sbyte)0, "Mũ sắt", "Mũ", (sbyte)0, (sbyte)1, (short)0, (short)0,
			(sbyte)8, (sbyte)0, "Vé quay", "Vé", (sbyte)0, (sbyte)1, (short)0, (short)0,
			(sbyte)12, (sbyte)0, "Ngọc lửa", "Ngọc", (sbyte)0, (sbyte)1, (short)0, (short)0));
		Game.Receive(-34, (sbyte)0, (byte)0);
		// Four bag entries: templates 0, 3 and 1 with quantities 5, 6 and 1, the last carrying one
		// option pair, then a -1 short. The bulk-buy refusals count this as one free slot, and a
		// bag without it has none.
		Game.Receive(-35, Fields((sbyte)0, (byte)4, Row(0, 5), Row(3, 6), Row(1, 1, (sbyte)16, (short)3), (short)-1));
		Game.Receive(-42, (sbyte)0, (byte)0);
		// The second value becomes Navigator.Gems, as Job28 shows when a later 105 with 15 drops
		// it from 20.
		Game.Receive(105, 5000, 20, (sbyte)0, (sbyte)0);
		Game.Receive(-98, (sbyte)0, (sbyte)0, 1001, "tester", (short)0, 20, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)0, (sbyte)0, (sbyte)0, -1, (sbyte)0, (short)100, (short)100);
		GameMain.ClearDialog();
	}

	/// <summary>Equip shop from the hub (S103 → R103): Bình máu 100 xu, Mũ sắt 200 xu / 5 lượng, Vé quay 10 xu.</summary>
	private static void OpenShop()
	{
		InHub();
		Game.HubMenu("Cửa hàng trang bị");
		Game.Expect(103);
		// Each shop row is an item short, an xu price, a lượng price and an sbyte, so Mũ sắt (item
		// 1) costs 200 xu or 5 lượng.
		Game.Receive(103, (sbyte)1, (byte)1, (sbyte)0, "Vật phẩm", (sbyte)1, (byte)3,
			(short)0, 100, 0, (sbyte)0, (short)1, 200, 5, (sbyte)0, (short)2, 10, 0, (sbyte)0);
	}

	/// <summary>Clicks the item's cell, then its "Mua nhiều" button of the currency (the 4th action; Mũ sắt's are the 3rd and 4th), types the quantity and clicks OK.</summary>
	private static void BulkBuy(int index, int currency, int quantity)
	{
		Game.ClearSent();
		// Cells are 76 apart starting at 78, so index 1 is clicked at 154, the same spot Job28
		// clicks by hand.
		ClickGui(78 + index * 76, 168);
		// Only Mũ sắt has both bulk buttons, so its xu one sits at 696 and every other bulk click
		// goes to 837.
		ClickGui(index == 1 && currency == 0 ? 696 : 837, 474);
		Game.Type(quantity.ToString());
		Game.Press(GameMain.CardEntry.CenterButton);
		Game.Frames(2);
	}

	[Fact]
	public void Job28ShopBuysWithTheChosenCurrencyAndShowsTheServersAnswer()
	{
		OpenShop();
		Assert.Contains("Cửa hàng", Game.Screen);
		ClickGui(154, 168);
		Assert.Contains("Mua kim cương", Game.Screen);
		Game.ClearSent();
		// The purchase goes out on 72 as currency, item id and quantity, here 1, 1 and 1.
		ClickGui(837, 437);
		ByteReader buy = Game.Expect(72);
		Assert.Equal(1, buy.ReadSByte());
		Assert.Equal(1, buy.ReadShort());
		Assert.Equal(1, buy.ReadSByte());
		Game.Receive(45, "Bạn mua thành công 1 Mũ sắt");
		Game.Receive(105, 5000, 15, (sbyte)0, (sbyte)0);
		Assert.Contains("Bạn mua thành công 1 Mũ sắt", Game.Screen);
		Assert.Equal(15, GameBootstrap2.Navigator.Gems);
		GameMain.ClearDialog();
		Game.Receive(10, "Không đủ kim cương");
		Assert.Contains("Không đủ kim cương", Game.Screen);
		GameMain.ClearDialog();
	}

	[Fact]
	public void Job29BulkBuySendsBatchesOfAtMost127EachConfirmedByTheServer()
	{
		OpenShop();
		Game.Receive(105, 100000, 20, (sbyte)0, (sbyte)0);
		BulkBuy(0, 0, 300);
		// 300 is split into chunks that fit the quantity sbyte: 127 + 127 + 46. Each chunk is sent
		// only after message 45 confirms the previous one.
		foreach (int batch in new[] { 127, 127, 46 })
		{
			ByteReader buy = Game.Expect(72);
			Assert.Equal(0, buy.ReadSByte());
			Assert.Equal(0, buy.ReadShort());
			Assert.Equal(batch, buy.ReadSByte());
			Game.Receive(45, "Bạn mua thành công " + batch + " Bình máu");
		}
		Assert.Contains("Đã mua 300 / 300 Bình máu", Game.Screen);
		GameMain.ClearDialog();
	}

	[Fact]
	public void Job29BulkBuyStopsOnARefusalWithTheCountBought()
	{
		OpenShop();
		Game.Receive(105, 100000, 20, (sbyte)0, (sbyte)0);
		BulkBuy(0, 0, 200);
		Game.Expect(72);
		Game.Receive(45, "Bạn mua thành công 127 Bình máu");
		Game.Expect(72);
		// Message 10 refuses the second chunk; the tally stops at the 127 that were confirmed, and
		// no further 72 goes out even after 20 frames.
		Game.Receive(10, "Hết hàng");
		Assert.Contains("Đã mua 127 / 200 Bình máu", Game.Screen);
		Game.ClearSent();
		Game.Frames(20);
		Assert.DoesNotContain(Game.Server.Received, m => m.Key == 72);
		GameMain.ClearDialog();
	}

	[Theory]
	[InlineData(0, 0, 60, "Không đủ vàng")]
	[InlineData(1, 1, 2, "Cần 2 ô trống, hiện có 1 ô")]
	[InlineData(1, 1, 9, "Không đủ kim cương")]
	public void Job29BulkBuyChecksMoneyAndBagSlotsBeforeSending(int index, int currency, int quantity, string refusal)
	{
		OpenShop();
		BulkBuy(index, currency, quantity);
		Assert.Contains(refusal, Game.Screen);
		Assert.DoesNotContain(Game.Server.Received, m => m.Key == 72);
		GameMain.ClearDialog();
	}

	[Fact]
	public void Job29BulkBuyOfAStackedItemNeedsNoFreeSlot()
	{
		OpenShop();
		// This bag has two stacked rows and no -1 entry, so it has no free slot. More of template
		// 0, already in the bag, still goes out, while one Vé quay, which is in neither row, is
		// refused.
		Game.Receive(-35, Fields((sbyte)0, (byte)2, Row(0, 5), Row(3, 6)));
		BulkBuy(0, 0, 10);
		ByteReader stacked = Game.Expect(72);
		stacked.ReadSByte();
		stacked.ReadShort();
		Assert.Equal(10, stacked.ReadSByte());
		Game.Receive(45, "Bạn mua thành công 10 Bình máu");
		GameMain.ClearDialog();
		BulkBuy(2, 0, 1);
		Assert.Contains("Cần 1 ô trống, hiện có 0 ô", Game.Screen);
		GameMain.ClearDialog();
	}

	[Fact]
	public void Job30BagItemIsUsedAndSoldFromTheInventoryMenu()
	{
		InHub();
		Game.Receive(-121);
		Assert.Contains("Hành trang", Game.Screen);
		Assert.True(MainMenuUi.TryUseBagItem(0));
		Assert.True(MainMenuUi.TryOpenItemActions());
		Game.Choose("Sử dụng");
		Assert.Contains("Sử dụng vật phẩm", Game.Screen);
		Game.ClearSent();
		ClickGui(632, 284, 1f);
		ClickGui(578, 385, 1f);
		ByteReader use = Game.Expect(26);
		// The last byte equals the quantity 5 held in bag slot 0.
		Assert.Equal(new sbyte[] { 0, 1, 5 }, new[] { use.ReadSByte(), use.ReadSByte(), use.ReadSByte() });
		// -35 with subcommand 2 empties slot 0 on the client.
		Game.Receive(-35, (sbyte)2, (sbyte)0, 0);
		Assert.Null(Player.Inventory[0]);
		MainMenuUi.TryUseBagItem(1);
		MainMenuUi.TryOpenItemActions();
		Game.Choose("Bán");
		Game.ClearSent();
		ClickGui(578, 385, 1f);
		ByteReader sell = Game.Expect(-48);
		Assert.Equal(1, sell.ReadSByte());
		Assert.Equal(1, sell.ReadSByte());
		// The short and the first int repeat slot 1's template 3 and quantity 6.
		Assert.Equal(3, sell.ReadShort());
		Assert.Equal(6, sell.ReadInt());
		Assert.Equal(1, sell.ReadInt());
		GameMain.ClearDialog();
	}

	[Fact]
	public void Job31CharacterPointsAreLoadedAndSpent()
	{
		InHub();
		Game.Receive(-121);
		Game.ClearSent();
		ClickGui(400, 89);
		Assert.Equal(3, Game.Expect(-46).ReadSByte());
		Assert.Equal(0, Game.Expect(-46).ReadSByte());
		// The status without its expiry trailer, then a timer block of one entry.
		Game.Receive(-46, (sbyte)3, (byte)1, 1001, 0, 0, 0, 0, 0, 0, 100, 1, 50, (short)0, (byte)10, (short)16981, (byte)1, 1001, 0L, (byte)1, (short)5, (byte)1, 3725L);
		Assert.Single(MatchStatus.PendingTimers);
		// Subcommand 0 shows 7 points left. The third sbyte, 2, is drawn beside the third int, 30,
		// as "30 (+2)".
		Game.Receive(-46, (sbyte)0, 7, (sbyte)1, (sbyte)0, (sbyte)2, (sbyte)0, (sbyte)0, (sbyte)0, 100, 20, 30, 40, 50, 60);
		Assert.Contains("Còn lại: 7", Game.Screen);
		Assert.Contains("30 (+2)", Game.Screen);
		Game.ClearSent();
		// The plus control beside the third stat, a typed 3 and OK at 556,680 send subcommand 2
		// with stat index 2 and amount 3.
		ClickGui(858, 282);
		Game.Type("3");
		Game.Click(556, 680);
		ByteReader spend = Game.Expect(-46);
		Assert.Equal(2, spend.ReadSByte());
		Assert.Equal(2, spend.ReadSByte());
		Assert.Equal(3, spend.ReadInt());
		// The hub menu's "Nhân vật" lists the same points in the menu's own list, where a row's "Tăng" spends one.
		InHub();
		Game.HubMenu("Nhân vật");
		Assert.Equal(0, Game.Expect(-46).ReadSByte());
		Game.Receive(-46, (sbyte)0, 7, (sbyte)1, (sbyte)0, (sbyte)2, (sbyte)0, (sbyte)0, (sbyte)0, 100, 20, 30, 40, 50, 60);
		Assert.Contains("Hiệu quả nạp", Game.Screen);
		// Row 1 is the stat at index 1, which is what both spends below send.
		Game.Row(1);
		// The row's buttons stand side by side under it: "Tăng" spends one, "Tăng nhiều" asks how many.
		Game.Click(102, 280);
		spend = Game.Expect(-46);
		Assert.Equal(2, spend.ReadSByte());
		Assert.Equal(1, spend.ReadSByte());
		Assert.Equal(1, spend.ReadInt());
		Game.Click(246, 280);
		Game.Type("3");
		Game.Click(556, 680);
		spend = Game.Expect(-46);
		Assert.Equal(2, spend.ReadSByte());
		Assert.Equal(1, spend.ReadSByte());
		Assert.Equal(3, spend.ReadInt());
	}

	[Fact]
	public void Job32AvatarChoiceIsQueriedSavedAndConfirmed()
	{
		InHub();
		Game.Receive(-94, (byte)1, 1001, 3, 1);
		Assert.Equal(3, AvatarManager.LocalAvatarId);
		Game.ClearSent();
		// The save goes out on -94 as 1, avatar 5 and 1; the new id and the synced status are
		// checked only after the server echoes it.
		Assert.True(AvatarManager.TrySave(5, 1));
		ByteReader save = Game.Expect(-94);
		Assert.Equal(1, save.ReadSByte());
		Assert.Equal(5, save.ReadInt());
		Assert.Equal(1, save.ReadInt());
		Game.Receive(-94, (byte)1, 1001, 5, 1);
		Assert.Equal(5, AvatarManager.LocalAvatarId);
		Assert.Equal("Đã đồng bộ với server", AvatarManager.StatusMessage);
	}

	[Fact]
	public void Job33GemMergeAndRemoveGoThroughTheWorkshop()
	{
		InHub();
		// Slot 1 now holds 11 of template 3, which is enough for the merge to repeat.
		Game.Receive(-35, Fields((sbyte)0, (byte)4, Row(0, 5), Row(3, 11), Row(1, 1, (sbyte)16, (short)3), (short)-1));
		GemWorkshop.Open(1, Player.Inventory[1]);
		Game.Frames(3);
		Game.ClearSent();
		ClickGui(327, 464);
		Assert.Equal(3, Game.Expect(-66).ReadShort());
		Game.Receive(-47, "Bạn có muốn ép 5 viên Ngọc lửa?", (sbyte)2, "Đồng ý", "Không");
		// The confirmation prompt is answered with row 0 with no click in between, so the workshop
		// answers it itself.
		Assert.Equal(0, Game.Expect(-47).ReadSByte());
		Game.Receive(-66, (sbyte)1);
		Game.Receive(45, "Thành công");
		Assert.Contains("Đã nhập 1 lần, thành công 1 lần.", Game.Screen);
		Game.Receive(-35, Fields((sbyte)0, (byte)4, Row(0, 5), Row(3, 6), Row(1, 1, (sbyte)16, (short)3), (short)-1));
		// After one success and a bag showing 6, the workshop sends -66 again by itself. The click
		// at 640,684 then ends the run, leaving the tally and no "Dừng" on screen.
		Assert.Equal(3, Game.Expect(-66).ReadShort());
		Game.Click(640, 684);
		Assert.Contains("Đã nhập 1 lần, thành công 1 lần.", Game.Screen);
		Assert.DoesNotContain("Dừng", Game.Screen);
		GameMain.ClearDialog();
		GemWorkshop.Open(2, Player.Inventory[2]);
		Game.Frames(3);
		Game.ClearSent();
		ClickGui(327, 464);
		// For slot 2, which carries an option pair, the same button sends 26 with 2 and 1 instead
		// of -66, and the choice menu's "Tháo ngọc" is again picked with no click.
		ByteReader remove = Game.Expect(26);
		Assert.Equal(2, remove.ReadSByte());
		Assert.Equal(1, remove.ReadSByte());
		Game.Receive(-47, "Bạn muốn làm gì?", (sbyte)2, "Đục lỗ", "Tháo ngọc");
		Assert.Equal(1, Game.Expect(-47).ReadSByte());
	}

	[Fact]
	public void Job34UpgradeAsksTheRecipeThenExecutesIt()
	{
		InHub();
		UpgradeState.BeginUpgrade(0);
		Game.Frames(3);
		Assert.Contains("Cường hoá trang bị", Game.Screen);
		Game.ClearSent();
		CraftingService.RequestRecipe(0, 2, -1, false);
		ByteReader ask = Game.Expect(-87);
		Assert.Equal(1, ask.ReadSByte());
		int id = ask.ReadInt();
		// The JSON answer echoes the request id read from the client's message.
		Game.Receive(-87, "{\"request\":" + id + ",\"operation\":0,\"enough\":true,\"nonce\":\"n1\",\"chance\":50}");
		Assert.Equal("Đã đủ nguyên liệu.", CraftingService.StatusMessage);
		Game.ClearSent();
		CraftingService.ExecuteCraft();
		ByteReader run = Game.Expect(-87);
		Assert.Equal(1, run.ReadSByte());
		// The execute request carries the next id, id + 1, and returns the nonce "n1" taken from
		// the answer.
		Assert.Equal(id + 1, run.ReadInt());
		Assert.Equal(1, run.ReadSByte());
		Assert.Equal("n1", run.ReadText());
		UpgradeState.ResetUpgradeState();
	}
}
