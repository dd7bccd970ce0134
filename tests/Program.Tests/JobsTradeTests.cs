/*
 * Drives the client through trade, top-up, gift-code, mailbox, achievement and partner flows. Each
 * test feeds it server messages with Game.Receive, clicks or types, then checks the screen text
 * and the bytes the client sends back. Ready builds the same starting state for every test and
 * clears the sent queue, so Expect only sees messages the test itself causes. Each Expect call
 * takes the next message of its kind, so the asserts must follow the order in which the client
 * sends.
 */
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test and calls Dispose after it, so this cleanup runs
/// between every pair of tests.
/// </summary>
public class JobsTradeTests : System.IDisposable
{
	/// <summary>
	/// Leaves no dialog, menu or carousel open for the tests that follow.
	/// </summary>
	public void Dispose()
	{
		GameMain.ClearDialog();
		GameMain.Menu.isActive = false;
		GameMain.Scene.Close();
	}

	/// <summary>
	/// Logged in, no dialog or menu, one item template, a bag of a stack of 5 and a single item,
	/// and the player "banbe" (id 2002) in the hub, joined by "tester".
	/// </summary>
	private static Player Ready()
	{
		Game.LogIn();
		GameMain.ClearDialog();
		GameMain.Menu.isActive = false;
		Toast.Clear();
		Game.Receive(-32, (sbyte)1, (sbyte)1, "Đá", (sbyte)0, (short)1, (sbyte)0, (sbyte)0, "Đá quý", "mô tả", (sbyte)0, (sbyte)0, (short)0, (short)0);
		Game.Receive(-42, (sbyte)0, (byte)0);
		Game.Receive(-35, (sbyte)0, (byte)2, (short)0, 5, (sbyte)0, "", "", (sbyte)0, (short)0, 1, (sbyte)0, "", "", (sbyte)0);
		Game.Receive(-98, (sbyte)0, (sbyte)1, 2002, "banbe", (short)0, 0, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)0, (sbyte)0, (sbyte)0, -1, (sbyte)0, (short)100, (short)100);
		Game.Receive(-98, (sbyte)0, (sbyte)0, 1001, "tester", (short)0, 0, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)0, (sbyte)0, (sbyte)0, -1, (sbyte)0, (short)100, (short)100);
		// Drops the messages the setup provoked, so later Expect calls start at the test's own
		// traffic.
		Game.ClearSent();
		// Returns the partner built from the -98/1 message above; the trade test makes it the
		// selected target.
		return PlayerManager.FindObjectById(2002);
	}

	/// <summary>
	/// The client's next message of the kind begins with the bytes. A click on a panel also reaches the hub
	/// under it, which may walk the player and send its position (S-98/2) first: that is passed over.
	/// </summary>
	private static void AssertSent(int kind, params int[] bytes)
	{
		ByteReader r = Game.Expect(kind);
		int first = r.ReadSByte();
		// Position messages are skipped only for kind -98 and only when the expected first byte is
		// not 2, so asserting a 2 still matches the first such message. Bytes past the given ones
		// are never read, so trailing fields go unchecked.
		while (kind == -98 && first == 2 && bytes[0] != 2)
		{
			r = Game.Expect(kind);
			first = r.ReadSByte();
		}
		Assert.Equal(bytes[0], first);
		for (int i = 1; i < bytes.Length; i++)
		{
			Assert.Equal(bytes[i], r.ReadSByte());
		}
	}

	/// <summary>
	/// Clicks at GUI units (960×540) of a panel drawn at the given scale around the centre; the
	/// screen is 4/3 of the GUI.
	/// </summary>
	private static void Tap(float x, float y, float scale = 1f)
	{
		// For Tap(696, 434, 0.8f), x = (480 - 384 + 556.8) * 4/3 = 870.4 and y = (270 - 216 +
		// 347.2) * 4/3 ≈ 534.9. At scale 1 this is just (x * 4/3, y * 4/3).
		Game.Click((480f - 480f * scale + x * scale) * 4f / 3f, (270f - 270f * scale + y * scale) * 4f / 3f);
	}

	[Fact]
	public void TradeFromRequestToConfirmEndsWithTheSuccessBanner()
	{
		Player partner = Ready();
		PlayerManager.GetSelectedObject().TargetPlayer = partner;
		PlayerManager.GetSelectedObject().TargetNpc = null;
		// Screen pixels, not GUI units, so no Tap conversion applies.
		Game.Click(1205, 643);
		Game.Choose("Giao dịch");
		// The four bytes after the 0 are the partner id 2002 in big-endian order: 7 * 256 + 210 =
		// 2002, and 210 read as a signed byte is -46.
		AssertSent(-98, 9, 0, 0, 0, 7, -46);
		Game.Receive(-98, (sbyte)9, (sbyte)0, 2002);
		Assert.Contains("banbe muốn giao dịch với bạn.", Game.Screen);
		Game.Press(GameMain.MessageBox.LeftButton);
		AssertSent(-98, 9, 1, 0, 0, 7, -46);
		Game.Receive(-98, (sbyte)9, (sbyte)1, 2002);
		Assert.Contains("Hành trang của bạn", Game.Screen);
		// Picks bag slot 0, the stack of 5, then the button that leads to the offer prompt checked
		// below.
		Tap(71, 177);
		Tap(780, 409);
		Assert.Contains("Đưa vật phẩm trao đổi", Game.Screen);
		Tap(553, 284);
		Tap(578, 385);
		// After action 2 come the slot byte 0 and four bytes ending in 2; the take-back test
		// offers slot 1 with a trailing 1.
		AssertSent(-98, 9, 2, 0, 0, 0, 0, 2);
		Tap(709, 43);
		Tap(616, 496);
		AssertSent(-98, 9, 5);
		// The partner's lock arrives as action 6 with its offered items, and the panel then marks
		// the partner as locked.
		Game.Receive(-98, (sbyte)9, (sbyte)6, 0, (byte)1, (short)0, 7, (sbyte)0, "", "", (sbyte)0);
		Assert.Contains("banbe · Đã khóa", Game.Screen);
		Tap(823, 496);
		AssertSent(-98, 9, 7);
		// Result byte 0 gives the success banner and closes the menu; the cancel test sends 1
		// instead.
		Game.Receive(-98, (sbyte)9, (sbyte)7, (byte)0);
		Assert.Contains("✓ Trao đổi thành công", Game.Screen);
		Assert.False(GameMain.Menu.isActive);
	}

	[Fact]
	public void TradeOfferCanBeTakenBackAndClosingSendsCloseThenCancelIsShown()
	{
		Ready();
		// Opens the trade panel directly, as if the partner had already accepted.
		Game.Receive(-98, (sbyte)9, (sbyte)1, 2002);
		Tap(141, 177);
		Tap(780, 409);
		AssertSent(-98, 9, 2, 1, 0, 0, 0, 1);
		Tap(709, 43);
		Tap(71, 177);
		Tap(480, 409);
		// Taking back sends action 4 with the slot byte 1 of the item offered above.
		AssertSent(-98, 9, 4, 1);
		Assert.Equal(0, GameMain.Menu.BackpackItems.GetCount());
		Tap(126, 496);
		// Closing sends action 3 and shuts the menu before any answer; the cancel banner appears
		// only once result 1 arrives.
		AssertSent(-98, 9, 3);
		Assert.False(GameMain.Menu.isActive);
		Game.Receive(-98, (sbyte)9, (sbyte)7, (byte)1);
		Assert.Contains("✕ Trao đổi đã bị hủy", Game.Screen);
	}

	[Fact]
	public void TopUpSendsSerialCodeAndTypeOnlyWhenBothFieldsAreFilled()
	{
		Ready();
		// The newline splits the first help text into two pages, which the centre button walks
		// through below before closing the dialog.
		Game.Receive(-62, "KC trang 1\nKC trang 2", "Nhập thẻ kim cương", "Vàng trang 1", "Nhập thẻ vàng");
		Game.HubMenu("Nạp kim cương");
		Assert.Contains("Nạp kim cương từ thẻ cào", Game.Screen);
		Game.Choose("Hướng dẫn");
		Assert.Contains("KC trang 1", Game.Screen);
		Game.Press(GameMain.MessageBox.CenterButton);
		Assert.Contains("KC trang 2", Game.Screen);
		Game.Press(GameMain.MessageBox.CenterButton);
		Assert.Null(GameMain.ActiveDialog);
		Game.HubMenu("Nạp kim cương");
		Game.Choose("Nạp thẻ");
		Game.Type("SERI123");
		Game.Press(GameMain.CardEntry.CenterButton);
		// Frames pass so a delayed send would show up; none does, and focus moves to the empty
		// primary field instead.
		Game.Frames(5);
		Assert.DoesNotContain(Game.Server.Received, m => m.Key == -62);
		Assert.True(GameMain.CardEntry.PrimaryField.IsFocused);
		Game.Type("98765");
		Game.Press(GameMain.CardEntry.CenterButton);
		ByteReader r = Game.Expect(-62);
		Assert.Equal("SERI123", r.ReadText());
		Assert.Equal("98765", r.ReadText());
		Assert.Equal(1, r.ReadSByte());
	}

	[Fact]
	public void GiftCodeIsSentAndEachReplyKindIsShown()
	{
		Ready();
		Game.HubMenu("GiftCode");
		Game.Type("QUA2024");
		Game.Press(GameMain.CardEntry.CenterButton);
		Assert.Equal("QUA2024", Game.Expect(-100).ReadText());
		// Reply 1 opens a RewardDialog, reply 2 shows the entry form again, and reply 0 shows its
		// text as an error.
		Game.Receive(-100, (sbyte)1, "Nhận quà", (short)1, (short)3, "Vàng", 500);
		Assert.IsType<RewardDialog>(GameMain.ActiveDialog);
		Game.Receive(-100, (sbyte)2, "", (short)0);
		Assert.Contains("Nhập GiftCode:", Game.Screen);
		Game.Receive(-100, (sbyte)0, "Mã không hợp lệ", (short)0);
		Assert.Contains("Mã không hợp lệ", Game.Screen);
		Game.Press(GameMain.ActiveDialog.CenterButton);
		Game.ClearSent();
		// With the error closed, a hub click walks the player, so the next -98 starts with 2,
		// showing no dialog kept the click.
		Game.Click(300, 400);
		Assert.Equal(2, Game.Expect(-98).ReadSByte());
	}

	[Fact]
	public void MailboxListsFiltersReadsAndClaimsALetter()
	{
		Ready();
		MailboxPanel.Open();
		AssertSent(-95, 9);
		// Two letters, ids 12 and 11, each followed by its flags; the header then counts 2 letters
		// and 1 unread.
		Game.Receive(-95, (sbyte)9, 1, (short)2, 12L, "Thư chào", "GM", true, true, 11L, "Quà tân thủ", "Hệ thống", false, false, false, true);
		Assert.Contains("2 thư • 1 chưa đọc", Game.Screen);
		// The action-4 notice covers the panel until the tap below dismisses it.
		Game.Receive(-95, (sbyte)4, "Thư này không có quà.");
		Assert.IsNotType<MailboxPanel>(GameMain.ActiveDialog);
		Tap(480, 390);
		Assert.IsType<MailboxPanel>(GameMain.ActiveDialog);
		// The filter tap hides letter 12; the next tap opens letter 11, which sends -95/1 with its
		// id.
		Tap(228, 115);
		Assert.DoesNotContain("Thư chào", Game.Screen);
		Tap(230, 169);
		ByteReader read = Game.Expect(-95);
		Assert.Equal(1, read.ReadSByte());
		Assert.Equal(11L, read.ReadLong());
		Game.Receive(-95, (sbyte)1, 11L, "Quà tân thủ", "Hệ thống", false, (short)1, (sbyte)1, (short)0, "Vàng", 100);
		// Once the letter's contents arrive, the client sends a -95 message with first byte 10 on
		// its own.
		Assert.Equal(10, Game.Expect(-95).ReadSByte());
		Tap(620, 415);
		ByteReader claim = Game.Expect(-95);
		Assert.Equal(2, claim.ReadSByte());
		Assert.Equal(11L, claim.ReadLong());
		Game.Receive(-95, (sbyte)2, 11L, "Nhận quà thành công");
		Assert.IsType<RewardDialog>(GameMain.ActiveDialog);
		// Action 3 sets the count kept as unclaimed mail.
		Game.Receive(-95, (sbyte)3, 4);
		Assert.Equal(4, MailboxPanel.UnclaimedMailCount);
	}

	[Fact]
	public void AchievementClaimSendsTheRowOnceAndWaitsForTheServer()
	{
		Ready();
		Game.HubMenu("Thành tích");
		AssertSent(88, 0);
		Game.Receive(88, (sbyte)0, (sbyte)2, (sbyte)0, "Thắng 1 trận", "", (sbyte)0, 0, 1, 10, (sbyte)0, (sbyte)0, "Bắn 10 phát", "Bắn trúng", (sbyte)1, 10, 10, 50, (sbyte)0);
		Assert.Equal(22, GameMain.Menu.Mode);
		Assert.Contains("Thành tích", Game.Screen);
		// The panel is drawn at scale 0.8; this hits the claim on the second row, sent as row
		// index 1.
		Tap(696, 434, 0.8f);
		AssertSent(88, 1, 1);
		// No reply is given, so after three frames the row shows the waiting text.
		Game.Frames(3);
		Assert.Contains("Đang chờ máy chủ xác nhận", Game.Screen);
	}

	[Fact]
	public void PartnerReplyOpensThePartnerPanel()
	{
		Ready();
		// Message -123/0 only stores the partner; -123/1 opens the panel in mode 30.
		Game.Receive(-123, (sbyte)0, 3003, "Xcongsu", (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, 100);
		Game.Receive(-123, (sbyte)1);
		Assert.Equal(30, GameMain.Menu.Mode);
		Assert.Contains("Cộng sự", Game.Screen);
		// A part of the received name "Xcongsu", so this checks that the name is drawn.
		Assert.Contains("congsu", Game.Screen);
	}
}
