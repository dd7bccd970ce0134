/// <summary>
/// Loading screen that shows a random gameplay tip. SwitchToMe, when this screen is not already
/// current, clears both chat logs and picks a tip before switching, and Draw leaves all painting to
/// LoadingScreen.
/// </summary>
internal class TipScreen : Screen2
{
	public static TipScreen Instance;

	public static string[] CurrentTipText;

	public static int CurrentTipIndex;

	public static string[] Tips = new string[]
	{
		"Level 2 đến Đội trưởng để nạp tiền",
		"Sử dụng balo để mang được nhiều vật phẩm",
		"Cần quan sát tốc độ gió trước khi bắn",
		"Thời gian nạp đạn của súng là chìa khoá chiến thắng",
		"Khảm nạm trang bị để tăng tấn công",
		"Level 5 mới có thể đấu boss",
		"Đăng nhập mỗi ngày để nhận thưởng",
		"Không cung cấp thông tin tài khoản cho bất kỳ ai"
	};

	public static TipScreen GetInstance()
	{
		if (TipScreen.Instance == null)
		{
			TipScreen.Instance = new TipScreen();
		}
		return TipScreen.Instance;
	}

	public override void Draw(GuiPainter a)
	{
		LoadingScreen.Draw(a);
	}

	public static void PickRandomTip()
	{
		TipScreen.CurrentTipIndex = GameUtil.RandomRange(0, TipScreen.Tips.Length - 1);
		TipScreen.CurrentTipText = TextStyle.BlackText.SplitLines(TipScreen.Tips[TipScreen.CurrentTipIndex], Screen2.ScreenWidth - 30);
	}

	public override void SwitchToMe()
	{
		if (GameMain.CurrentScreen != this)
		{
			BattleScene.ChatLog.ClearAll();
			MainScene.ChatList.ClearAll();
			TipScreen.PickRandomTip();
			base.SwitchToMe();
		}
	}
}
