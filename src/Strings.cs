/// <summary>
/// The screen texts, each named by what it says.
/// </summary>
public static class Strings
{
	// Buttons and common words.
	public static string Ok() => "OK";
	/// <summary>
	/// Every text here is a fixed literal taking no arguments, so callers add any numbers or names
	/// themselves.
	/// </summary>
	public static string Yes() => "Đồng ý";
	public static string No() => "Không";
	public static string Close() => "Đóng";
	public static string Cancel() => "Hủy";
	public static string Back() => "Quay lại";
	public static string Next() => "Tiếp";
	public static string Finish() => "Hoàn thành";
	public static string LabelSelect() => "Chọn";
	public static string LabelExit() => "Thoát";
	public static string UseLabel() => "Sử dụng";
	public static string PleaseWait() => "Vui lòng chờ...";
	public static string ExitConfirm() => "Bạn có muốn thoát game không?";
	public static string ConfirmQuestion() => "Bạn có chắc chắn không?";
	public static string CurrencyLabel() => "vàng";
	public static string DiamondLabel() => "kim cương";
	public static string Buy() => "Mua";
	/// <summary>
	/// HpUnit begins with a space so it can follow a number directly: 500 + HpUnit() gives "500
	/// HP".
	/// </summary>
	public static string HpUnit() => " HP";
	/// <summary>
	/// BillionSuffix and MillionSuffix also carry their leading space; the caller picks which one
	/// fits an amount.
	/// </summary>
	public static string BillionSuffix() => " tỷ";
	public static string MillionSuffix() => " tr";
	public static string TimeAgo() => "trước";
	public static string NoneLabel() => "Chưa có";
	public static string EmptyListText() => "Danh sách trống";
	public static string PreviousPageHint() => "Trang trước";
	public static string NextPageHint() => "Trang sau";
	public static string GetDetailLabel() => "Chi tiết";
	public static string GetBodyLabel() => "Nội dung";
	/// <summary>
	/// LevelLabel ends with a space so a number can follow it ("Cấp " + 5 gives "Cấp 5"). Level has
	/// no space and stands alone.
	/// </summary>
	public static string LevelLabel() => "Cấp ";
	public static string Level() => "Cấp";
	public static string Description() => "Mô tả";
	public static string Date() => "Ngày";
	public static string Price() => "Giá";
	public static string Note() => "Ghi chú";
	public static string Page() => "Trang";
	public static string Area() => "Khu vực";
	public static string Room() => "Phòng";
	public static string Open() => "Mở";
	public static string Accept() => "Chấp nhận";
	public static string Decline() => "Từ chối";
	public static string Account() => "Tài khoản";
	public static string Password() => "Mật khẩu";
	public static string TeammateTag() => "(đồng đội)";
	public static string Random() => "Ngẫu nhiên";
	public static string LoadingData() => "Đang tải dữ liệu";
	/// <summary>
	/// GetMessage1000 and GetMessage1001 are named by number. Their texts say a feature is still
	/// being developed and ask the player to try again later.
	/// </summary>
	public static string GetMessage1000() => "Chức năng đang được phát triển.";
	public static string GetMessage1001() => "Vui lòng thử lại sau.";
	public static string GetPlayerInfoText() => "Thông tin người chơi đang được cập nhật.";
	public static string FeatureTemporarilyClosed() => "Chức năng này đang tạm đóng.";
	/// <summary>
	/// Returns a new two-entry array on each call: index 0 "Cao" (high), index 1 "Thấp" (low). A
	/// caller may change its copy without affecting anyone else.
	/// </summary>
	public static string[] GraphicsLevels() => new string[] { "Cao", "Thấp" };

	// Main menu.
	public static string MenuPlay() => "Chơi";
	public static string MenuShop() => "Cửa hàng";
	public static string MenuSocial() => "Cộng đồng";
	public static string MenuMore() => "Khác";
	public static string MenuAccount() => "Tài khoản";
	/// <summary>
	/// The text of LabelResetAll is "Nhân vật" (character); choose it by its text, not its name.
	/// </summary>
	public static string LabelResetAll() => "Nhân vật";
	public static string LabelMail() => "Hộp thư";
	public static string LabelTraining() => "Luyện tập";
	public static string LabelFriends() => "Bạn bè";
	/// <summary>
	/// LabelClan returns "Tin nhắn", the same text as Messages().
	/// </summary>
	public static string LabelClan() => "Tin nhắn";
	public static string LabelRanking() => "Xếp hạng";
	public static string LabelSettings() => "Cài đặt";
	/// <summary>
	/// LabelShop returns "Vật phẩm" (items), while MenuShop holds the word for shop.
	/// </summary>
	public static string LabelShop() => "Vật phẩm";
	public static string LabelEquipShop() => "Trang bị";
	public static string LabelFindRoom() => "Tìm phòng";
	public static string PromptOldPassword() => "Mật khẩu cũ:";
	public static string PromptNewPassword() => "Mật khẩu mới:";
	public static string PromptConfirmPassword() => "Nhập lại mật khẩu mới:";
	/// <summary>
	/// The three empty-field errors each match one of the three password prompts above. The
	/// mismatch error covers the new password and its repeat.
	/// </summary>
	public static string ErrorEmptyOldPassword() => "Bạn chưa nhập mật khẩu cũ.";
	public static string ErrorEmptyNewPassword() => "Bạn chưa nhập mật khẩu mới.";
	public static string ErrorEmptyConfirmPassword() => "Bạn chưa nhập lại mật khẩu mới.";
	public static string ErrorPasswordMismatch() => "Mật khẩu nhập lại không khớp.";

	// Battle and training.
	public static string Win() => "Thắng";
	public static string Lose() => "Thua";
	public static string DrawText() => "Hòa";
	public static string SkipTurn() => "Bỏ lượt";
	public static string UseSkill() => "Kỹ năng";
	public static string YourTurn() => "Lượt của bạn";
	public static string ExtraTurn() => "Thêm một lượt";
	public static string ConfirmLeave() => "Bạn có muốn rời trận đấu không?";
	public static string ZoomHint() => "Đang xem bản đồ";
	public static string TrainingRetry() => "Đang chơi lại phần luyện tập...";
	/// <summary>
	/// The tutorial hints run 1 to 7 in the order of their texts: moving, stamina, angle, power,
	/// hitting, another weapon, finished.
	/// </summary>
	public static string TutorialHint1() => "Dùng phím trái, phải để di chuyển.";
	public static string TutorialHint2() => "Di chuyển sẽ tốn thể lực.";
	public static string TutorialHint3() => "Dùng phím lên, xuống để chỉnh góc bắn.";
	public static string TutorialHint4() => "Giữ phím bắn để lấy lực, thả ra để bắn.";
	public static string TutorialHint5() => "Hãy bắn trúng đối thủ!";
	public static string TutorialHint6() => "Giỏi lắm! Giờ hãy thử một loại súng khác.";
	public static string TutorialHint7() => "Bạn đã hoàn thành phần luyện tập.";

	// Waiting room.
	public static string WaitingRoom() => "Phòng chờ";
	public static string RoomOwner() => "Chủ phòng";
	public static string Start() => "Bắt đầu";
	public static string Ready() => "Sẵn sàng";
	public static string CancelReady() => "Hủy sẵn sàng";
	public static string LeaveRoom() => "Rời phòng";
	public static string PlantFlag() => "Cắm cờ";
	public static string Invite() => "Mời";
	public static string Bet() => "Tiền cược";
	public static string RoomPassword() => "Mật khẩu phòng";
	public static string RoomName() => "Tên phòng";
	public static string PlayerCount() => "Số người chơi";
	public static string RoomPasswordSet() => "Đã đặt mật khẩu phòng.";
	public static string RoomRenamed() => "Đã đổi tên phòng.";
	/// <summary>
	/// Ends with ": " so the player's gold amount can be appended directly.
	/// </summary>
	public static string NotEnoughGoldYouHave() => "Không đủ vàng. Bạn có: ";
	public static string NotEnoughGoldToJoin() => "Bạn không đủ vàng để tham gia.";
	public static string CannotKickReadyPlayer() => "Không thể mời người chơi đã sẵn sàng ra khỏi phòng.";
	public static string ReadyWaitForOwner() => "Bạn đã sẵn sàng, hãy chờ chủ phòng bắt đầu.";

	// Friends and messages.
	public static string Added() => "Đã thêm";
	/// <summary>
	/// Added and ToFriendListSuffix have no spaces at their ends. A caller that puts a name between
	/// them must add the spaces itself.
	/// </summary>
	public static string ToFriendListSuffix() => "vào danh sách bạn bè.";
	public static string PlayerNotFound() => "Không tìm thấy người chơi này.";
	public static string RemovedFromFriendList() => "Đã xóa khỏi danh sách bạn bè.";
	public static string RemoveFriend() => "Xóa bạn";
	public static string Delete() => "Xóa";
	public static string DeleteAll() => "Xóa tất cả";
	public static string Reply() => "Trả lời";
	public static string AddFriend() => "Kết bạn";
	public static string InviteLabel() => "mời bạn vào phòng";
	/// <summary>
	/// A public static field, not a method, and not readonly, so any code can reassign it. The
	/// leading space lets it follow a player name.
	/// </summary>
	public static string WantsToTradeSuffix = " muốn giao dịch với bạn.";
	public static string ClaimReward() => "Nhận thưởng";
	/// <summary>
	/// Two lines shown together; each call returns a new array.
	/// </summary>
	public static string[] GetEmptyHintLines() => new string[] { "Chưa có tin nhắn nào.", "Hãy gửi tin đầu tiên." };

	// Clan and partner.
	public static string ClanListTitle() => "Danh sách biệt đội";
	public static string MarkUnit() => "điểm";
	public static string RankUnit() => "hạng";
	/// <summary>
	/// The three class names rank clan members from first to third. LeaderRole is a separate text.
	/// </summary>
	public static string FirstClassName() => "Đội trưởng";
	public static string SecondClassName() => "Đội phó";
	public static string ThirdClassName() => "Thành viên";
	public static string LeaderRole() => "Phó đội trưởng";
	public static string Partner() => "Cộng sự";
	public static string ChoosePartner() => "Chọn cộng sự";
	public static string Messages() => "Tin nhắn";
	public static string Searching() => "Đang tìm kiếm...";
	public static string NoResultsFound() => "Không tìm thấy kết quả.";
	public static string NoPartnerYetForInfo() => "Bạn chưa có cộng sự.";
	/// <summary>
	/// Same text as NoPartnerYetForInfo, but a separate method, so either can change without the
	/// other.
	/// </summary>
	public static string NoPartnerYetForPanel() => "Bạn chưa có cộng sự.";
	public static string Details() => "Chi tiết";
	public static string Select() => "Chọn";
	public static string AlreadyRead() => "Đã đọc";
	public static string ReadMore() => "Đọc tiếp";
	public static string PromoteToViceLeader() => "Phong phó đội";
	public static string RemoveViceLeader() => "Hủy phó đội";
	public static string HandOverLeader() => "Nhường đội trưởng";
	public static string KickFromClan() => "Mời ra khỏi đội";
	public static string PromptClanSearchName() => "Nhập tên biệt đội cần tìm:";
	public static string ConfirmLeaveClan() => "Bạn có chắc muốn rời biệt đội?";
	public static string PromptMessage() => "Nhập tin nhắn:";
	public static string PromptClanName() => "Nhập tên biệt đội:";
	/// <summary>
	/// Each of these methods splits a two-word label into two entries, one per row, and returns a
	/// new array on every call.
	/// </summary>
	public static string[] SearchLines() => new string[] { "Tìm", "kiếm" };
	public static string[] CreateNewLines() => new string[] { "Tạo", "mới" };
	public static string[] ListLines() => new string[] { "Danh", "sách" };
	public static string[] MembersLines() => new string[] { "Thành", "viên" };
	public static string[] MessagesLines() => new string[] { "Tin", "nhắn" };
	public static string[] InfoLines() => new string[] { "Thông", "tin" };
	public static string[] LeaveClanLines() => new string[] { "Rời", "đội" };
	public static string[] RenameLines() => new string[] { "Đổi", "tên" };
	public static string[] DisbandLines() => new string[] { "Giải", "tán" };

	// Trade window: you and the other side lock, then trade.
	public static string[] BagLines = { "Túi", "đồ" };
	/// <summary>
	/// The trade texts are public static fields, not methods. The arrays are shared, so changing an
	/// element of one changes it for every reader.
	/// </summary>
	public static string[] ExchangeLines = { "Trao", "đổi" };
	public static string[] OpponentLines = { "Đối", "phương" };
	public static string Opponent = "Đối phương";
	public static string You = "Bạn";
	/// <summary>
	/// Both suffixes begin with a space so they can follow You or Opponent: You + LockedSuffix
	/// gives "Bạn đã khóa".
	/// </summary>
	public static string NotLockedSuffix = " chưa khóa";
	public static string LockedSuffix = " đã khóa";
	public static string Lock = "Khóa";
	public static string Trade = "Giao dịch";
	public static string WaitingForOpponentLock = "Chờ đối phương khóa";
	public static string OpponentHasLocked = "Đối phương đã khóa";
	public static string TradeMoney = "Tiền giao dịch";
	public static string AddToTrade = "Thêm vào giao dịch";
	public static string ConfirmTrade = "Bạn có chắc muốn giao dịch?";
	public static string PromptTradeGold = "Nhập số vàng muốn giao dịch:";
	public static string ChooseItems = "Chọn đồ";
	/// <summary>
	/// PressLock, OpponentLocks and PressTrade begin in lower case and are read in that order as
	/// the lock-then-trade steps.
	/// </summary>
	public static string PressLock = "bấm Khóa";
	public static string OpponentLocks = "Đối phương khóa";
	public static string PressTrade = "bấm Giao dịch";

	/// <summary>Names of the 39 item kinds (Item.ItemNames, indexed by kind).</summary>
	public static string[] ItemKindNames()
	{
		// Always 39 entries. Index i holds "Vật phẩm " plus i + 1, so index 0 is "Vật phẩm 1" and
		// index 38 is "Vật phẩm 39". A new array is built on every call.
		string[] names = new string[39];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = "Vật phẩm " + (i + 1);
		}
		return names;
	}
}
