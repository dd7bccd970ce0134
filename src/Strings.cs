/// <summary>
/// The screen texts. Members keep the names their callers use; short names are texts that have no
/// readable twin here.
/// </summary>
public static class Strings
{
	// Buttons and common words.
	public static string Ok() => "OK";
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
	public static string ifm() => "kim cương";
	public static string ill() => "Mua";
	public static string HpUnit() => " HP";
	public static string BillionSuffix() => " tỷ";
	public static string MillionSuffix() => " tr";
	public static string TimeAgo() => "trước";
	public static string NoneLabel() => "Chưa có";
	public static string EmptyListText() => "Danh sách trống";
	public static string PreviousPageHint() => "Trang trước";
	public static string NextPageHint() => "Trang sau";
	public static string GetDetailLabel() => "Chi tiết";
	public static string GetBodyLabel() => "Nội dung";
	public static string LevelLabel() => "Cấp ";
	public static string iqe() => "Cấp";
	public static string ipx() => "Mô tả";
	public static string iqd() => "Ngày";
	public static string iqg() => "Giá";
	public static string iqh() => "Ghi chú";
	public static string irc() => "Trang";
	public static string ins() => "Khu vực";
	public static string inq() => "Phòng";
	public static string inl() => "Mở";
	public static string ioc() => "Chấp nhận";
	public static string ipw() => "Từ chối";
	public static string ioe() => "Tài khoản";
	public static string imq() => "Mật khẩu";
	public static string iez() => "(đồng đội)";
	public static string iga() => "Ngẫu nhiên";
	public static string ify() => "Đang tải dữ liệu";
	public static string GetMessage1000() => "Chức năng đang được phát triển.";
	public static string GetMessage1001() => "Vui lòng thử lại sau.";
	public static string GetPlayerInfoText() => "Thông tin người chơi đang được cập nhật.";
	public static string iic() => "Chức năng này đang tạm đóng.";
	public static string[] GraphicsLevels() => new string[] { "Cao", "Thấp" };

	// Main menu.
	public static string MenuPlay() => "Chơi";
	public static string MenuShop() => "Cửa hàng";
	public static string MenuSocial() => "Cộng đồng";
	public static string MenuMore() => "Khác";
	public static string MenuAccount() => "Tài khoản";
	public static string LabelResetAll() => "Nhân vật";
	public static string LabelMail() => "Hộp thư";
	public static string LabelTraining() => "Luyện tập";
	public static string LabelFriends() => "Bạn bè";
	public static string LabelClan() => "Tin nhắn";
	public static string LabelRanking() => "Xếp hạng";
	public static string LabelSettings() => "Cài đặt";
	public static string LabelShop() => "Vật phẩm";
	public static string LabelEquipShop() => "Trang bị";
	public static string LabelFindRoom() => "Tìm phòng";
	public static string PromptOldPassword() => "Mật khẩu cũ:";
	public static string PromptNewPassword() => "Mật khẩu mới:";
	public static string PromptConfirmPassword() => "Nhập lại mật khẩu mới:";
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
	public static string ica() => "Lượt của bạn";
	public static string icb() => "Thêm một lượt";
	public static string ConfirmLeave() => "Bạn có muốn rời trận đấu không?";
	public static string ZoomHint() => "Đang xem bản đồ";
	public static string TrainingRetry() => "Đang chơi lại phần luyện tập...";
	public static string TutorialHint1() => "Dùng phím trái, phải để di chuyển.";
	public static string TutorialHint2() => "Di chuyển sẽ tốn thể lực.";
	public static string TutorialHint3() => "Dùng phím lên, xuống để chỉnh góc bắn.";
	public static string TutorialHint4() => "Giữ phím bắn để lấy lực, thả ra để bắn.";
	public static string TutorialHint5() => "Hãy bắn trúng đối thủ!";
	public static string TutorialHint6() => "Giỏi lắm! Giờ hãy thử một loại súng khác.";
	public static string TutorialHint7() => "Bạn đã hoàn thành phần luyện tập.";

	// Waiting room.
	public static string idd() => "Phòng chờ";
	public static string iku() => "Chủ phòng";
	public static string igy() => "Bắt đầu";
	public static string iiu() => "Sẵn sàng";
	public static string igm() => "Hủy sẵn sàng";
	public static string inx() => "Rời phòng";
	public static string inw() => "Cắm cờ";
	public static string ioa() => "Mời";
	public static string imh() => "Tiền cược";
	public static string imi() => "Mật khẩu phòng";
	public static string imf() => "Tên phòng";
	public static string img() => "Số người chơi";
	public static string iir() => "Đã đặt mật khẩu phòng.";
	public static string iiq() => "Đã đổi tên phòng.";
	public static string iis() => "Không đủ vàng. Bạn có: ";
	public static string iiw() => "Bạn không đủ vàng để tham gia.";
	public static string iix() => "Không thể mời người chơi đã sẵn sàng ra khỏi phòng.";
	public static string igx() => "Bạn đã sẵn sàng, hãy chờ chủ phòng bắt đầu.";

	// Friends and messages.
	public static string ihx() => "Đã thêm";
	public static string ihy() => "vào danh sách bạn bè.";
	public static string ihz() => "Không tìm thấy người chơi này.";
	public static string iif() => "Đã xóa khỏi danh sách bạn bè.";
	public static string ikd() => "Xóa bạn";
	public static string imo() => "Xóa";
	public static string ija() => "Xóa tất cả";
	public static string iiz() => "Trả lời";
	public static string ikb() => "Kết bạn";
	public static string InviteLabel() => "mời bạn vào phòng";
	public static string hmh = " muốn giao dịch với bạn.";
	public static string ilm() => "Nhận thưởng";
	public static string[] GetEmptyHintLines() => new string[] { "Chưa có tin nhắn nào.", "Hãy gửi tin đầu tiên." };

	// Clan and partner.
	public static string ClanListTitle() => "Danh sách biệt đội";
	public static string MarkUnit() => "điểm";
	public static string RankUnit() => "hạng";
	public static string FirstClassName() => "Đội trưởng";
	public static string SecondClassName() => "Đội phó";
	public static string ThirdClassName() => "Thành viên";
	public static string LeaderRole() => "Phó đội trưởng";
	public static string ipj() => "Cộng sự";
	public static string ipi() => "Chọn cộng sự";
	public static string ipk() => "Tin nhắn";
	public static string iph() => "Đang tìm kiếm...";
	public static string iqs() => "Không tìm thấy kết quả.";
	public static string iep() => "Bạn chưa có cộng sự.";
	public static string iqv() => "Bạn chưa có cộng sự.";
	public static string iqb() => "Chi tiết";
	public static string ipf() => "Chọn";
	public static string iqm() => "Đã đọc";
	public static string iqr() => "Đọc tiếp";
	public static string iqi() => "Phong phó đội";
	public static string iqj() => "Hủy phó đội";
	public static string iqz() => "Nhường đội trưởng";
	public static string iqk() => "Mời ra khỏi đội";
	public static string iqx() => "Nhập tên biệt đội cần tìm:";
	public static string iqt() => "Bạn có chắc muốn rời biệt đội?";
	public static string iqy() => "Nhập tin nhắn:";
	public static string iqn() => "Nhập tên biệt đội:";
	public static string[] ipl() => new string[] { "Tìm", "kiếm" };
	public static string[] ipm() => new string[] { "Tạo", "mới" };
	public static string[] ipg() => new string[] { "Danh", "sách" };
	public static string[] ipn() => new string[] { "Thành", "viên" };
	public static string[] ipo() => new string[] { "Tin", "nhắn" };
	public static string[] ipp() => new string[] { "Thông", "tin" };
	public static string[] ipq() => new string[] { "Rời", "đội" };
	public static string[] ipr() => new string[] { "Đổi", "tên" };
	public static string[] ips() => new string[] { "Giải", "tán" };

	// Trade window: you and the other side lock, then trade.
	public static string[] hmb = { "Túi", "đồ" };
	public static string[] hmc = { "Trao", "đổi" };
	public static string[] hma = { "Đối", "phương" };
	public static string hmd = "Đối phương";
	public static string hmf = "Bạn";
	public static string hls = " chưa khóa";
	public static string hlu = " đã khóa";
	public static string hme = "Khóa";
	public static string hlz = "Giao dịch";
	public static string hlt = "Chờ đối phương khóa";
	public static string hlv = "Đối phương đã khóa";
	public static string hmg = "Tiền giao dịch";
	public static string hmu = "Thêm vào giao dịch";
	public static string hmi = "Bạn có chắc muốn giao dịch?";
	public static string hmn = "Nhập số vàng muốn giao dịch:";
	public static string hms = "Chọn đồ";
	public static string hlw = "bấm Khóa";
	public static string hlx = "Đối phương khóa";
	public static string hly = "bấm Giao dịch";

	/// <summary>Names of the 39 item kinds (Item.ItemNames, indexed by kind).</summary>
	public static string[] ilt()
	{
		string[] names = new string[39];
		for (int i = 0; i < names.Length; i++)
		{
			names[i] = "Vật phẩm " + (i + 1);
		}
		return names;
	}
}
