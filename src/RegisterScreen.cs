/*
 * Registration form with four text fields (account name, phone, password, confirmation) plus OK
 * and exit buttons. When InterfaceRenderer.GuiEnabled is true, Draw, HandleInput, OnKeyDown and
 * the OK action hand off to LoginScreen instead. Otherwise Update polls the fields and reassigns
 * the soft buttons each frame, and Draw lays the fields out in a centred panel and paints them.
 * HandleInput and OnKeyDown move focus and route keys to whichever field holds it. The focus index
 * drives ApplyFocus, which sets at most one field's IsFocused flag, and pressing OK checks that no
 * field is empty before sending all four values through ServerMessenger.
 */
using System;
using UnityEngine;

public class RegisterScreen : Screen2, IActionHandler
{
	public ArtSprite AccountNameField;
	
	public ArtSprite PhoneField;
	
	public ArtSprite PasswordField;
	
	public ArtSprite ConfirmPasswordField;

	public string UserMessage = string.Empty;
	
	/// <summary>
	/// Index of the focused field: 0 account name, 1 phone, 2 password, 3 confirmation. The value
	/// -1 used on touch devices, and every other value HandleInput can reach, leaves no field
	/// focused once ApplyFocus runs.
	/// </summary>
	private int focusIndex;
	
	private int panelWidth;
	
	public string StatusText;
	
	public string ErrorText;
	
	/// <summary>
	/// scrollY eases toward this value in AnimateScroll2.
	/// </summary>
	private int scrollTargetY;
	
	private int scrollY;
	
	private string extraText = string.Empty;
	
	private string savedText;
	
	private string previousText;
	
	private string noticeText = string.Empty;
	
	public static bool IsPaused = false;
	
	public static bool IsDebugMode;
	
	public static bool IsTouchMode;
	
	public static bool IsFullscreen;
	
	public static bool IsSoundOn;
	
	public static bool IsNetworkReady;
	
	public static string ServerName;
	
	public static Texture2 LogoTexture;
	
	public int boxX;
	
	public int boxY;
	
	public int titleY;
	
	public int loadProgress;
	
	public int spacing;
	
	public int dialogWidth;
	
	public int dialogHeight;
	
	public static int[] DirectionKeys = new int[] {
		0,
		8,
		2,
		6,
		9
	};

	public static bool IsSessionActive = false;
	
	public static short LastKeyCode;
	
	public static long StartTicks;
	
	public static long LastTicks;
	
	private int formY;
	
	private MenuButton spareButton;
	
	private MenuButton registerButton;
	
	private int panelX;
	
	private int panelY;
	
	private int popupX;
	
	private int popupY;
	
	private int popupWidth;
	
	private int popupHeight;
	
	public bool IsConnecting;
	
	public bool IsClosing;
	
	public static bool IsBusy = false;
	
	private int tickCount;
	
	public bool isReady = false;
	
	public bool useAltButtons = false;
	
	private MenuButton menuButton1;
	
	private MenuButton menuButton2;
	
	private MenuButton exitButton;
	
	private MenuButton altCenterButton;
	
	private MenuButton altMiddleButton;
	
	private MenuButton altLeftButton;
	
	private int selectedServer = -1;
	
	private int scrollStep = 2;
	
	private int offsetY = -40;
	
	private int direction = 1;
	
	public static bool IsLoadingDone = false;

	/// <summary>
	/// When a is 1, the text of all four fields is cleared. Field positions set here are
	/// provisional, because Draw recomputes them every frame while no dialog is open.
	/// </summary>
	public RegisterScreen(sbyte a)
	{
		panelY = 130;
		// The scroll target sits 80 px above mid-screen on screens taller than 200 and 65 px above
		// it otherwise. ResetScroll then starts scrollY at -50, so AnimateScroll2 has a distance
		// to close.
		if (GameMain.ScreenHeight > 200)
		{
			this.scrollTargetY = GameMain.HalfHeight - 80;
		}
		else
		{
			this.scrollTargetY = GameMain.HalfHeight - 65;
		}
		this.ResetScroll();
		this.panelWidth = ((GameMain.ScreenWidth >= 200) ? 160 : 140);
		// Example: HalfHeight 120 and ScreenDensity 20 give 95, which becomes 130 after the +35
		// below. Screens 160 px tall or less start from 20 instead.
		this.formY = GameMain.HalfHeight - Screen2.ScreenDensity - 5;
		if (GameMain.ScreenHeight <= 160)
		{
			this.formY = 20;
		}
		this.AccountNameField = new ArtSprite();
		this.AccountNameField.SetInputType(ArtSprite.AnyText);
		this.AccountNameField.Width = 220;
		this.AccountNameField.Height = Screen2.ScreenDensity + 2;
		this.AccountNameField.Title = "Tên tài khoản";
		if (a == 1)
		{
			this.AccountNameField.SetText("");
		}
		this.PhoneField = new ArtSprite();
		this.PhoneField.SetInputType(ArtSprite.NumberInput);
		this.PhoneField.Width = 220;
		this.PhoneField.Height = Screen2.ScreenDensity + 2;
		this.PhoneField.IsFocused = true;
		this.PhoneField.Title = "Số điện thoại";
		if (a == 1)
		{
			this.PhoneField.SetText("");
		}
		this.PasswordField = new ArtSprite();
		this.PasswordField.SetInputType(ArtSprite.AnyText);
		this.PasswordField.Width = 220;
		this.PasswordField.Height = Screen2.ScreenDensity + 2;
		this.PasswordField.Title = "Mật khẩu";
		if (a == 1)
		{
			this.PasswordField.SetText("");
		}
		this.ConfirmPasswordField = new ArtSprite();
		this.ConfirmPasswordField.SetInputType(ArtSprite.AnyText);
		this.ConfirmPasswordField.Width = 220;
		this.ConfirmPasswordField.Height = Screen2.ScreenDensity + 2;
		this.ConfirmPasswordField.Title = "Nhập lại mật khẩu";
		if (a == 1)
		{
			this.ConfirmPasswordField.SetText("");
		}
		this.formY += 35;
		this.isReady = true;
		this.focusIndex = 0;
		this.popupWidth = 170;
		this.popupHeight = ((!this.useAltButtons) ? 100 : 110);
		this.popupX = GameMain.HalfWidth - this.popupWidth / 2;
		this.popupY = this.AccountNameField.Y - 15;
		// The panel width allows four 32 px columns plus 56 px of margins, which is 184 px. If
		// that does not fit the screen width, it drops to three columns, 152 px. With ScreenWidth
		// 320 the panel starts at 160 - 92 = 68.
		int num2 = 4;
		int num3 = num2 * 32 + 23 + 33;
		if (num3 >= GameMain.ScreenWidth)
		{
			num2--;
			num3 = num2 * 32 + 23 + 33;
		}
		this.panelX = GameMain.ScreenWidth / 2 - num3 / 2;
		this.panelY = 5;
		if (GameMain.ScreenWidth < 200)
		{
			this.titleY = this.AccountNameField.Y - 30;
		}
		else
		{
			this.titleY = this.panelY - 30;
		}
		this.AccountNameField.X = this.panelX + 10;
		this.AccountNameField.Y = this.panelY + 20;
		// The ids 1 and 2 given to the buttons match the two cases handled in perform.
		this.registerButton = new MenuButton(Strings.Ok(), this, 1, null);
		this.registerButton.PosX = 260;
		this.registerButton.PosY = GameMain.ScreenHeight - 60;
		this.exitButton = new MenuButton("Thoát", this, 2, null);
		this.exitButton.PosX = 260;
		this.exitButton.PosY = GameMain.ScreenHeight - 30;
		// Below 250 px of width, both buttons share one row 25 px above the bottom, 90 px apart
		// around the centre.
		if (GameMain.ScreenWidth < 250)
		{
			this.registerButton.PosX = GameMain.ScreenWidth / 2 - 80;
			this.exitButton.PosX = GameMain.ScreenWidth / 2 + 10;
			this.exitButton.PosY = (this.registerButton.PosY = GameMain.ScreenHeight - 25);
		}
		// The centre and left soft buttons default to OK and exit, and Update reassigns them each
		// frame.
		this.CenterButton = this.registerButton;
		this.LeftButton = this.exitButton;
	}

	public override void SwitchToMe()
	{
		// Touch devices get index -1 and ApplyFocus is not called, so the focus flags set in the
		// constructor stay as they are. Other devices focus the account name field.
		if (GameMain.IsTouchDevice)
		{
			this.focusIndex = -1;
		}
		else
		{
			this.focusIndex = 0;
			this.ApplyFocus();
		}
		GameMain.Loader.nzh();
		base.SwitchToMe();
		// With the GUI renderer on, LoginScreen's form is reset after the base switch.
		if (InterfaceRenderer.GuiEnabled)
		{
			LoginScreen.ResetForm(true);
			return;
		}
	}

	protected void OnOpening()
	{
	}

	protected void OnLoaded()
	{
	}

	protected void OnLoadedMessage(string a)
	{
	}

	public void CheckConnection()
	{
		if (this.UserMessage.Equals(string.Empty))
		{
			this.UserMessage.Equals(string.Empty);
		}
		// When AppState is not ready, the screen is marked as connecting and LoginScreen2 is asked
		// to connect. The wait dialog is shown in either case.
		if (!AppState.IsReady)
		{
			this.IsConnecting = true;
			LoginScreen2.EnsureConnected();
		}
		GameMain.ShowDialog(Strings.PleaseWait());
	}

	protected void SaveServerIndex(int a)
	{
		// The server index is stored under the key "indServer", the same key that LoadServerIndex
		// reads.
		Storage.SaveInt("indServer", a);
	}

	protected int LoadServerIndex()
	{
		return Storage.LoadInt("indServer");
	}

	public void OnCancelled()
	{
	}

	public void OnAccepted()
	{
	}

	public override void Update()
	{
		// The fields update every frame, even when the GUI renderer is on.
		this.AccountNameField.Update();
		this.PhoneField.Update();
		this.PasswordField.Update();
		this.ConfirmPasswordField.Update();
		if (InterfaceRenderer.GuiEnabled)
		{
			LoginScreen.UpdateCaptcha();
		}
		// The touch and non-touch branches choose the same pair: the alternate buttons when
		// useAltButtons is set, otherwise OK and exit.
		if (GameMain.IsTouchDevice)
		{
			if (this.useAltButtons)
			{
				this.CenterButton = this.altCenterButton;
				this.LeftButton = this.altLeftButton;
			}
			else
			{
				this.CenterButton = this.registerButton;
				this.LeftButton = this.exitButton;
			}
		}
		else if (this.useAltButtons)
		{
			this.CenterButton = this.altCenterButton;
			this.LeftButton = this.altLeftButton;
		}
		else
		{
			this.CenterButton = this.registerButton;
			this.LeftButton = this.exitButton;
		}
	}

	public void AnimateScroll2()
	{
		if (this.scrollTargetY != this.scrollY)
		{
			// Halves the remaining distance each call. Example: target 40 from -50 goes -5, 17,
			// 28, 34, 37, 38, 39 and stays at 39, because 1 >> 1 is 0. Approaching from above, -1
			// >> 1 stays -1, so the value reaches the target.
			this.scrollY += (this.scrollTargetY - this.scrollY) >> 1;
		}
	}

	public override void Draw(GuiPainter a)
	{
		if (InterfaceRenderer.GuiEnabled)
		{
			LoginScreen.DrawScreen(a, true);
			return;
		}
		BackgroundRenderer.DrawBackground(a);
		// The logo's y comes from AccountNameField.Y as it stands before this call repositions the
		// field, which is the previous frame's layout.
		int num = this.AccountNameField.Y - 50;
		if (GameMain.ScreenHeight <= 220)
		{
			num += 5;
		}
		// While a chat popup is current or pending, nothing after the background is drawn,
		// including base.Draw.
		if (ChatPopup.Current != null)
		{
			return;
		}
		if (ChatPopup.Pending != null)
		{
			return;
		}
		// The form is drawn only while GameMain.ActiveDialog is null. It is a 240x143 panel centred
		// vertically, and centred horizontally on screens narrower than 260.
		if (GameMain.ActiveDialog == null)
		{
			this.panelX = 5;
			int num2 = 143;
			if (GameMain.ScreenWidth < 260)
			{
				this.panelX = (GameMain.ScreenWidth - 240) / 2;
			}
			this.panelY = (GameMain.ScreenHeight - num2) / 2;
			Screen2.DrawFramedPanel(a, this.panelX, this.panelY, 240, num2);
			if (GameMain.ScreenHeight > 160 && RegisterScreen.LogoTexture != null)
			{
				a.DrawIconAt(RegisterScreen.LogoTexture, GameMain.HalfWidth, num, 3, false);
			}
			// The fields are stacked 30 px apart, starting 15 px inside the panel. With
			// ScreenHeight 243, panelY is 50 and the fields sit at 65, 95, 125 and 155.
			this.AccountNameField.X = this.panelX + 10;
			this.AccountNameField.Y = this.panelY + 15;
			this.PhoneField.X = this.AccountNameField.X;
			this.PhoneField.Y = this.AccountNameField.Y + 30;
			this.PasswordField.X = this.PhoneField.X;
			this.PasswordField.Y = this.PhoneField.Y + 30;
			this.ConfirmPasswordField.X = this.PasswordField.X;
			this.ConfirmPasswordField.Y = this.PasswordField.Y + 30;
			this.AccountNameField.Paint(a);
			this.PhoneField.Paint(a);
			this.PasswordField.Paint(a);
			this.ConfirmPasswordField.Paint(a);
			// On screens narrower than 176, labels are drawn 35 px left of the account and
			// password fields, and the server name is drawn at the screen centre below the
			// password field.
			if (GameMain.ScreenWidth < 176)
			{
				TextStyle.WhiteLabel.DrawString(a, Strings.Account() + ":", this.AccountNameField.X - 35, this.AccountNameField.Y + 7, 0);
				TextStyle.WhiteLabel.DrawString(a, Strings.Password() + ":", this.PasswordField.X - 35, this.PasswordField.Y + 7, 0);
				TextStyle.WhiteLabel.DrawString(a, "Máy chủ: " + RegisterScreen.ServerName, GameMain.ScreenWidth / 2, this.PasswordField.Y + 32, 2);
			}
		}
		// The version tag sits in a filled 36x11 box in the top-right corner and is drawn whether
		// or not a dialog is open.
		a.SetColor(8567981);
		a.FillRect(GameMain.ScreenWidth - 40, 4, 36, 11, false);
		TextStyle.BlackListText.DrawString(a, "1.0.5", GameMain.ScreenWidth - 22, 4, TextStyle.AlignCenter);
		GameMain.ResetTranslation(a);
		// Screens wider than 250 get the notice as three lines starting at x=260. Narrower screens
		// get two lines anchored at the screen centre near the top.
		if (GameMain.ScreenWidth > 250)
		{
			TextStyle.YellowBold11.DrawString(a, "Nếu bị lỗi trong quá", 260, 10, 0, TextStyle.BlackText);
			TextStyle.YellowBold11.DrawString(a, "trình đăng ký bạn có thể", 260, 25, 0, TextStyle.BlackText);
			TextStyle.YellowBold11.DrawString(a, "lên https://game-portal.example để thực hiện.", 260, 40, 0, TextStyle.BlackText);
		}
		else
		{
			TextStyle.YellowBold11.DrawString(a, "Nếu bị lỗi trong quá trình đăng ký", GameMain.ScreenWidth / 2, 5, 2, TextStyle.BlackText);
			TextStyle.YellowBold11.DrawString(a, "bạn có thể lên https://game-portal.example để thực hiện.", GameMain.ScreenWidth / 2, 15, 2, TextStyle.BlackText);
		}
		base.Draw(a);
	}

	private void ClearFocus()
	{
		this.AccountNameField.IsFocused = false;
		this.PasswordField.IsFocused = false;
		this.ConfirmPasswordField.IsFocused = false;
		this.PhoneField.IsFocused = false;
	}

	private void ApplyFocus()
	{
		// Every field is cleared first, so at most one field ends up focused; any index other than
		// 0 to 3 leaves all four unfocused.
		this.ClearFocus();
		switch (this.focusIndex)
		{
		default:
			return;
		case 0:
			this.AccountNameField.IsFocused = true;
			return;
		case 1:
			this.PhoneField.IsFocused = true;
			return;
		case 2:
			this.PasswordField.IsFocused = true;
			return;
		case 3:
			this.ConfirmPasswordField.IsFocused = true;
			return;
		}
	}

	public override void HandleInput()
	{
		if (InterfaceRenderer.GuiEnabled)
		{
			LoginScreen.HandleClick(null, true);
			return;
		}
		if (RegisterScreen.IsBusy) {
			return;
		}
		// Without touch, the right soft button follows the focused field's own action button. If
		// no field is focused, the button keeps its previous value.
		if (!GameMain.IsTouchDevice)
		{
			if (this.AccountNameField.IsFocused)
			{
				this.RightButton = this.AccountNameField.ActionButton;
			}
			else if (this.PhoneField.IsFocused)
			{
				this.RightButton = this.PhoneField.ActionButton;
			}
			else if (this.PasswordField.IsFocused)
			{
				this.RightButton = this.PasswordField.ActionButton;
			}
			else if (this.ConfirmPasswordField.IsFocused)
			{
				this.RightButton = this.ConfirmPasswordField.ActionButton;
			}
		}
		// Key slots 2 and 8 step focus back and forward through 0 to 8 with wrap-around: back from
		// 0 goes to 8, and forward from 8 goes to 0. Indices 4 to 8 focus no field.
		if (GameMain.KeyPressed[2])
		{
			this.focusIndex--;
			if (this.focusIndex < 0)
			{
				this.focusIndex = 8;
			}
			this.ApplyFocus();
		}
		else if (GameMain.KeyPressed[8])
		{
			this.focusIndex++;
			if (this.focusIndex > 8)
			{
				this.focusIndex = 0;
			}
			this.ApplyFocus();
		}
		// Key state is cleared after either step, so the same press is not handled again.
		if (GameMain.KeyPressed[2] || GameMain.KeyPressed[8])
		{
			GameMain.ClearKeyState();
		}
		// On pointer release the fields are hit-tested in form order, and the first one containing
		// the release point takes focus. A release elsewhere keeps the current focus.
		if (GameMain.IsPointerReleased)
		{
			if (GameMain.IsTouchReleasedInArea(this.AccountNameField.X, this.AccountNameField.Y, this.AccountNameField.Width, this.AccountNameField.Height))
			{
				this.focusIndex = 0;
				this.ApplyFocus();
			}
			else if (GameMain.IsTouchReleasedInArea(this.PhoneField.X, this.PhoneField.Y, this.PhoneField.Width, this.PhoneField.Height))
			{
				this.focusIndex = 1;
				this.ApplyFocus();
			}
			else if (GameMain.IsTouchReleasedInArea(this.PasswordField.X, this.PasswordField.Y, this.PasswordField.Width, this.PasswordField.Height))
			{
				this.focusIndex = 2;
				this.ApplyFocus();
			}
			else if (GameMain.IsTouchReleasedInArea(this.ConfirmPasswordField.X, this.ConfirmPasswordField.Y, this.ConfirmPasswordField.Width, this.ConfirmPasswordField.Height))
			{
				this.focusIndex = 3;
				this.ApplyFocus();
			}
		}
		base.HandleInput();
	}

	public void ResetScroll()
	{
		this.scrollY = -50;
	}

	public void perform(int a, object b) {
        switch (a)
        {
            case 1:
                if (InterfaceRenderer.GuiEnabled)
                {
                    LoginScreen.SubmitRegistration();
                }
                else
                {
                    // Any empty field shows a message and nothing is sent. Only the account name
                    // is trimmed; the other three values are sent as typed, followed by an empty
                    // fifth argument.
                    if (this.PasswordField.GetText().Equals(string.Empty) || this.ConfirmPasswordField.GetText().Equals(string.Empty) || this.PhoneField.GetText().Equals(string.Empty) || this.AccountNameField.GetText().Equals(string.Empty))
                    {
                        GameMain.ShowMessage("Vui lòng điền đầy đủ thông tin");
                    }
                    else
                    {
                        GameMain.ShowDialog(Strings.PleaseWait());
                        ServerMessenger.GetInstance().SendTextFields(this.AccountNameField.GetText().Trim(), this.PhoneField.GetText(), this.PasswordField.GetText(), this.ConfirmPasswordField.GetText(), "");
                    }
                }
                return;
            case 2:
                // Exit calls nrf on AppState, then shows GameMain.MainMenuView.
                AppState.GetInstance().nrf();
                GameMain.MainMenuView.SwitchToMe();
                break;
            default:
                return;
        }
    }

	/// <summary>
	/// A key goes to at most one field, the first focused one in form order, and then to the base
	/// screen as well.
	/// </summary>
	public override void OnKeyDown(int a) {
        if (InterfaceRenderer.GuiEnabled)
        {
            LoginScreen.HandleKey(true, a);
            return;
        }
        if (this.AccountNameField.IsFocused)
        {
            this.AccountNameField.OnKey(a);
        }
        else if (this.PhoneField.IsFocused)
        {
            this.PhoneField.OnKey(a);
        }
        else if (this.PasswordField.IsFocused)
        {
            this.PasswordField.OnKey(a);
        }
        else if (this.ConfirmPasswordField.IsFocused)
        {
            this.ConfirmPasswordField.OnKey(a);
        }
        base.OnKeyDown(a);
    }
}
