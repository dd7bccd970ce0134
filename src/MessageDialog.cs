/// <summary>
/// The message box: wrapped text over the soft-key bar, with up to three buttons. While IsWaiting
/// it is a please-wait box with the busy spinner and no buttons.
/// </summary>
public class MessageDialog : ButtonScreen
{
	public bool IsWaiting;

	public string[] Lines = new string[0];

	/// <summary>
	/// Each call replaces the text and all three buttons and clears IsWaiting.
	/// </summary>
	public void Setup(string message, MenuButton left, MenuButton center, MenuButton right)
	{
		this.Lines = TextStyle.WhiteDialogLayout.SplitLines(message ?? string.Empty, GameMain.ScreenWidth - 40);
		this.LeftButton = left;
		this.CenterButton = center;
		this.RightButton = right;
		this.IsWaiting = false;
	}

	public override void SwitchToMe()
	{
		GameMain.ActiveDialog = this;
	}

	public override void Draw(GuiPainter painter)
	{
		int lineHeight = TextStyle.WhiteDialogLayout.GetHeight();
		int height = this.Lines.Length * lineHeight + 20 + (this.IsWaiting ? 30 : 0);
		int y = GameMain.ScreenHeight - 45 - height;
		Screen2.DrawAltFramedPanel(painter, 10, y, GameMain.ScreenWidth - 20, height);
		for (int i = 0; i < this.Lines.Length; i++)
		{
			TextStyle.BlackText.DrawString(painter, this.Lines[i], GameMain.HalfWidth, y + 10 + i * lineHeight, 2);
		}
		if (this.IsWaiting && GameMain.BusyIcons != null)
		{
			painter.DrawIconAt(GameMain.BusyIcons[GameMain.FrameCount / 2 % GameMain.BusyIcons.Length], GameMain.HalfWidth, y + height - 20, 3, false);
		}
		base.Draw(painter);
	}
}
