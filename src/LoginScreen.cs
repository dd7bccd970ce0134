/*
 * Draws and drives two forms on one 960 by 540 virtual canvas: a login menu with a server dropdown
 * (screen false) and a registration form (screen true). Every rect is in virtual units.
 * HandleClick derives the scale and centring offsets from the screen size, and LayoutFields turns
 * the boxes into pixel positions for the text-input sprites, so drawing and hit tests use the same
 * rects. Focus, the failing field and its message are static state shared by both forms. The
 * captcha runs as a loop: ResetCaptcha marks it pending, UpdateCaptcha asks the server at most
 * every four seconds while connected, and SetCaptchaImage stores the image and ends the loop.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public static class LoginScreen
{
    static GUIStyle _fieldStyle;
    static Texture2D _frameTexture;
    static Texture2D _serverTexture;
    static Texture2D _titleTexture;
    static Texture2D _loginButtonTexture;
    static Texture2D _registerButtonTexture;
    static bool _serverListOpen;
    static bool _showLoginPassword;
    static bool _showPassword;
    static bool _showConfirmPassword;
    static int _focusIndex;
    static Texture2D _captchaTexture;
    static ArtSprite _captchaField;
    static bool _captchaPending;
    static float _lastCaptchaRequest;

    static readonly Rect FormR = new Rect(604, 64, 306, 406);
    static readonly Rect LoginB = new Rect(629, 354, 256, 44);
    static readonly Rect RegB = new Rect(695, 412, 124, 32);
    static readonly Rect ServB = new Rect(636, 303, 242, 35);
    static readonly Color ParchmentInk = new Color32(243, 194, 101, 255);
    static string description = "";
    /// <summary>
    /// Index of the field that failed the last registration check, or -1 when none failed; Fld
    /// draws that field with a red border and shows description under it.
    /// </summary>
    static int _errorIndex = -1;
    static readonly Rect loginDeleteCacheR = new Rect(26, 489, 80, 25);

    /// <summary>
    /// Virtual-space box of input field i. Login fields stack 59 units apart from y 183, and
    /// registration fields 62 apart from y 126. Field 4 is narrowed to 158 so the captcha image
    /// fits beside it. For example, login field 1 sits at y 242.
    /// </summary>
    static Rect FieldBox(bool screen, int i)
    {
        if (!screen)
            return new Rect(637f, 183f + i * 59f, 240f, 32f);
        return new Rect(390f, 126f + i * 62f, i == 4 ? 158f : 340f, 38f);
    }

    /// <summary>
    /// Returns the input sprites in display order. The registration captcha sprite is owned here
    /// and created on the first call, so any code that touches _captchaField needs this to have run
    /// first.
    /// </summary>
    static ArtSprite[] GroupFields(bool screen)
    {
        if (!screen)
            return new ArtSprite[] { LoginScreen2.GetInstance().UserNameInput, LoginScreen2.GetInstance().PasswordInput };
        RegisterScreen setupForm = GameMain.RegisterView;
        if (_captchaField == null)
        {
            _captchaField = new ArtSprite();
            _captchaField.Hint = "Mã xác thực";
            _captchaField.SetMaxLength(6);
        }
        return new ArtSprite[] { setupForm.AccountNameField, setupForm.PhoneField, setupForm.PasswordField, setupForm.ConfirmPasswordField, _captchaField };
    }

    /// <summary>
    /// Uses whatever GuiScale and offsets are current, which is why HandleClick sets them before
    /// calling this.
    /// </summary>
    static void LayoutFields(bool screen)
    {
        ArtSprite[] fields = GroupFields(screen);
        for (int i = 0; i < fields.Length; i++)
        {
            Rect r = FieldBox(screen, i);
            fields[i].X = Mathf.RoundToInt(InterfaceRenderer.GuiOffsetX + r.x * InterfaceRenderer.GuiScale);
            fields[i].Y = Mathf.RoundToInt(InterfaceRenderer.GuiOffsetY + r.y * InterfaceRenderer.GuiScale);
            fields[i].Width = Mathf.RoundToInt(r.width * InterfaceRenderer.GuiScale);
            fields[i].Height = Mathf.RoundToInt(r.height * InterfaceRenderer.GuiScale);
        }
    }

    /// <summary>
    /// Clears the dropdown, the error and the focus, focuses the first field and sets every length
    /// limit to 20. The registration form also masks both password fields and fetches a fresh
    /// captcha. UpdateCaptcha later sets the captcha limit back to 5.
    /// </summary>
    public static void ResetForm(bool screen)
    {
        _serverListOpen = false;
        description = "";
        _errorIndex = -1;
        _focusIndex = 0;
        foreach (ArtSprite f in GroupFields(screen))
        {
            f.SetFocused(false);
            f.SetMaxLength(20);
        }
        GroupFields(screen)[0].SetFocused(true);
        if (screen)
        {
            GroupFields(true)[2].SetInputType(ArtSprite.PasswordType);
            GroupFields(true)[3].SetInputType(ArtSprite.PasswordType);
            _captchaField.SetText("");
            ResetCaptcha();
        }
    }

    static void Fld(bool screen, int i, string hint, bool protect = false, bool showT = false)
    {
        Rect box = FieldBox(screen, i);
        ArtSprite field = GroupFields(screen)[i];
        field.Update();
        // Registration puts the hint in a column at x 246 to the left of the box, while login puts
        // it 28 units above the box.
        InterfaceRenderer.DrawLabel(hint, new Rect(screen ? 246f : box.x, screen ? box.y : box.y - 28f, screen ? 140f : box.width, screen ? 38 : 26), 17, false, TextAnchor.MiddleLeft);
        // Border colour priority is validation error first, then focus, then plain tan.
        Color edge = _errorIndex == i ? new Color(0.8f, 0.17f, 0.1f) :
            field.IsFocused ? new Color(0.12f, 0.62f, 0.75f) :
            new Color(0.68f, 0.56f, 0.4f);
        Rect rr = InterfaceRenderer.ToScreenRect(box);
        float s = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
        GUI.DrawTexture(rr, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, edge, 0, 10f * s);
        // The white fill is inset by one scaled unit, never less than one pixel, so the border
        // colour shows as a ring.
        float inset = Mathf.Max(1f, s);
        rr = Rect.MinMaxRect(rr.xMin + inset, rr.yMin + inset, rr.xMax - inset, rr.yMax - inset);
        GUI.DrawTexture(rr, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, Color.white, 0, 9f * s);
        string text = field.GetText() ?? "";
        if (protect && !showT)
            text = new string('•', text.Length);
        // Keeps only the last 27 characters so the end being typed stays visible; a 30-character
        // entry loses its first 3.
        if (text.Length > 27)
            text = text.Substring(text.Length - 27);
        // The cursor blinks on a 30-frame period, shown for 15 frames and hidden for 15.
        if (field.IsFocused && GameMain.FrameCount / 15 % 2 == 0)
            text += "|";
        if (_fieldStyle == null)
            _fieldStyle = new GUIStyle() { alignment = TextAnchor.MiddleLeft, clipping = TextClipping.Clip, wordWrap = false };
        _fieldStyle.font = FontManager.GetUiFont(false);
        _fieldStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(18f * s));
        _fieldStyle.normal.textColor = Color.black;
        // Protected fields reserve 48 units on the right for the eye toggle, and HandleClick
        // detects that toggle in the last 40 units of the box.
        GUI.Label(InterfaceRenderer.ToScreenRect(new Rect(box.x + 10f, box.y + 2f, box.width - (protect ? 48 : 18), box.height - 4f)), text, _fieldStyle);
        if (protect)
            InterfaceRenderer.DrawEyeToggle(new Rect(box.xMax - 38f, box.center.y - 16f, 34f, 32f), !showT);
        if (_errorIndex == i)
            InterfaceRenderer.DrawLabel(description, new Rect(box.x, box.yMax + 1f, screen ? 340 : 244, 23f), 13, false, TextAnchor.MiddleLeft);
    }

    static void EnsureMenuAssets()
    {
        _frameTexture = AssetLoader.Load<Texture2D>("res/gui/artillery/login-demo-frame");
        _titleTexture = AssetLoader.Load<Texture2D>("res/gui/artillery/login-title");
        _serverTexture = AssetLoader.Load<Texture2D>("res/gui/artillery/login-demo-server");
        _loginButtonTexture = AssetLoader.Load<Texture2D>("res/gui/artillery/login-demo-primary");
        _registerButtonTexture = AssetLoader.Load<Texture2D>("res/gui/artillery/login-demo-register");
    }

    static void Asset(Rect r, Texture2D tex)
    {
        if (tex != null)
            GUI.DrawTexture(InterfaceRenderer.ToScreenRect(r), tex, ScaleMode.StretchToFill, true);
        else
            InterfaceRenderer.DrawNineSlice(r, 1, 16f, false);
    }

    /// <summary>
    /// Strips a leading server number such as "S12 - " (hyphen or en dash, any letter case) before
    /// the name is shown, so "S3 - Alpha" becomes "Alpha". The lookahead needs a non-space after
    /// the dash, so "S3 -" stays unchanged.
    /// </summary>
    static string DisplayServername(string s)
    {
        return Regex.Replace(s ?? "", @"^S[0-9]+\s*[-–]\s*(?=\S)", "", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Dropdown rows grow upward so the last row ends just above the server box. With 3 rows, row 0
    /// starts at y 181 and row 2 at 259 and ends at 295, eight units above the box at 303.
    /// </summary>
    static Rect ServOption(int i, int c)
    {
        return new Rect(ServB.x, ServB.y - 5f - c * 39 + i * 39, ServB.width, 36f);
    }

    static void DrawMenu()
    {
        // The textures load only while the frame texture is missing, so a failed frame load is
        // retried every frame; any other missing texture falls back to a nine-slice through Asset.
        if (_frameTexture == null)
            EnsureMenuAssets();
        Asset(FormR, _frameTexture);
        Rect titleRect = new Rect(638, 91, 238, 79);
        if (_titleTexture != null)
            GUI.DrawTexture(InterfaceRenderer.ToScreenRect(titleRect), _titleTexture, ScaleMode.ScaleToFit, true);
        else
            InterfaceRenderer.DrawWrappedLabel("ĐĂNG NHẬP", titleRect, Vector2.zero, 34, true, TextAnchor.MiddleCenter, new Color?(ParchmentInk), false);
        Fld(false, 0, "Tên tài khoản");
        Fld(false, 1, "Mật khẩu", true, _showLoginPassword);
        string[] names = MainMenu2.ServerNames;
        // The list shows at most five servers, and HandleClick uses the same cap so the rows it
        // hit-tests match the rows drawn. The selection is clamped to the whole list, not to those
        // five.
        int count = Mathf.Min(names != null ? names.Length : 0, 5);
        int selected = count == 0 ? 0 : Mathf.Clamp(MainMenu2.SelectedServer, 0, names.Length - 1);
        Asset(ServB, _serverTexture);
        float arrowBoundary = ServB.xMax - 42f;
        InterfaceRenderer.DrawLabel("Máy chủ:", new Rect(ServB.x + 16f, ServB.y, 61f, ServB.height), 17, true, TextAnchor.MiddleLeft);
        InterfaceRenderer.DrawLabel(DisplayServername(count == 0 ? "Chưa có máy chủ" : names[selected]), Rect.MinMaxRect(ServB.x + 76f, ServB.y, arrowBoundary, ServB.yMax), 18, false, TextAnchor.MiddleCenter);
        InterfaceRenderer.FillRect(new Rect(arrowBoundary, ServB.y + 9f, 1f, 17f), ParchmentInk);
        InterfaceRenderer.DrawWrappedLabel("▾", new Rect(arrowBoundary + 2f, ServB.y, 35f, ServB.height), Vector2.zero, 22, true, TextAnchor.MiddleCenter, new Color?(ParchmentInk), false);
        Asset(LoginB, _loginButtonTexture);
        InterfaceRenderer.DrawWrappedLabel("Đăng nhập", LoginB, Vector2.zero, 26, false, TextAnchor.MiddleCenter, new Color?(new Color32(52, 28, 14, 255)), false);
        Asset(RegB, _registerButtonTexture);
        InterfaceRenderer.DrawLabel("Đăng ký", RegB, 18, true, TextAnchor.MiddleCenter);
        // A dark copy is drawn one unit down and right, then the light copy on top, as a shadow.
        Rect cacheShadow = loginDeleteCacheR;
        cacheShadow.position += Vector2.one;
        InterfaceRenderer.DrawWrappedLabel("Xóa dữ liệu", cacheShadow, Vector2.zero, 13, false, TextAnchor.MiddleCenter, new Color?(new Color32(18, 12, 8, 255)), false);
        InterfaceRenderer.DrawWrappedLabel("Xóa dữ liệu", loginDeleteCacheR, Vector2.zero, 13, false, TextAnchor.MiddleCenter, new Color?(new Color32(233, 217, 189, 255)), false);
        // The dropdown is drawn last so it covers the form beneath it.
        if (!_serverListOpen || count == 0)
            return;
        for (int i = 0; i < count; i++)
        {
            Rect row = ServOption(i, count);
            Asset(row, _serverTexture);
            InterfaceRenderer.DrawLabel(names[i] + (i == selected ? "  ✓" : ""), new Rect(row.x + 12f, row.y, row.width - 24f, row.height), 18, false, TextAnchor.MiddleLeft);
        }
    }

    /// <summary>
    /// Layout runs before drawing so the input sprites match this frame's boxes. The rects of the
    /// captcha refresh, create and back buttons are repeated in HandleClick, so both places must
    /// change together.
    /// </summary>
    public static void DrawScreen(GuiPainter p, bool screen)
    {
        InterfaceRenderer.BeginFrame(p);
        LayoutFields(screen);
        InterfaceRenderer.DrawLoginBackground();
        InterfaceRenderer.DrawLogo(new Rect(130, 26, 405, 183));
        if (!screen)
            DrawMenu();
        else
        {
            InterfaceRenderer.DrawScreenDim();
            InterfaceRenderer.DrawNineSlice(new Rect(215, 55, 550, 448), 1, 24f, false);
            InterfaceRenderer.DrawNineSlice(new Rect(300, 52, 370, 50), 0, 16f, false);
            InterfaceRenderer.DrawLabel("Đăng ký tài khoản", new Rect(315, 57, 340, 38), 27, true, TextAnchor.MiddleCenter);
            Fld(true, 0, "Tên tài khoản");
            Fld(true, 1, "Số điện thoại");
            Fld(true, 2, "Mật khẩu", true, _showPassword);
            Fld(true, 3, "Nhập lại mật khẩu", true, _showConfirmPassword);
            Fld(true, 4, "Mã xác thực");
            Rect capR = new Rect(558, 374, 130, 38);
            InterfaceRenderer.FillRect(capR, Color.white);
            if (_captchaTexture != null)
                GUI.DrawTexture(InterfaceRenderer.ToScreenRect(capR), _captchaTexture, ScaleMode.ScaleToFit);
            else
                InterfaceRenderer.DrawLabel("Đang tải mã…", capR, 14, false, TextAnchor.MiddleLeft);
            InterfaceRenderer.DrawButtonLabel("↻", new Rect(697, 374, 35, 38), false);
            InterfaceRenderer.DrawButtonLabel("Tạo tài khoản", new Rect(286, 442, 207, 42), true);
            InterfaceRenderer.DrawButtonLabel("Quay lại", new Rect(509, 442, 207, 42), false);
        }
        InterfaceRenderer.DrawLabel("Pháo Thủ Đại Chiến • 1.0.5", new Rect(25, 510, 905, 25), 14, true, TextAnchor.MiddleRight);
    }

    /// <summary>
    /// dir is the target index, not a step, and it wraps with (dir + length) % length, so -1
    /// selects the last field and length selects the first. On devices other than PC the on-screen
    /// keyboard opens for the new field.
    /// </summary>
    static void FocusField(bool screen, int dir)
    {
        ArtSprite[] fields = GroupFields(screen);
        _focusIndex = (dir + fields.Length) % fields.Length;
        foreach (ArtSprite f in fields)
            f.SetFocused(false);
        ArtSprite next = fields[_focusIndex];
        next.SetFocused(true);
        if (!Platform.isPC)
            next.OpenKeyboard(true);
    }

    public static void HandleKey(bool screen, int id)
    {
        if (GameMain.ActiveDialog != null || Toast.IsActive)
            return;
        // 9 is the tab character. -1 always moves back, -2 moves forward, and tab or -26 move back
        // while either Shift key is held.
        if (id == 9 || id == -26 || id == -1 || id == -2)
        {
            bool backward = id == -1 || ((id == 9 || id == -26) && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)));
            FocusField(screen, _focusIndex + (backward ? -1 : 1));
            return;
        }
        // 13 and 10 are carriage return and line feed; either one submits the current form.
        if (id == 13 || id == 10 || id == -5)
        {
            if (screen)
                SubmitRegistration();
            else
                LoginScreen2.GetInstance().TryLogin();
            return;
        }
        // Any other key goes only to the first focused field.
        foreach (ArtSprite f in GroupFields(screen))
        {
            if (f.IsFocused)
            {
                f.OnKey(id);
                break;
            }
        }
    }

    public static void HandleClick(GuiPainter p, bool screen)
    {
        // Fits the 960 by 540 canvas inside the screen and centres it; at 1920 by 1200 the scale
        // is min(2, 2.22) = 2 and the offsets are 0 and 60.
        InterfaceRenderer.GuiScale = Mathf.Min(GameMain.ScreenWidth / 960f, GameMain.ScreenHeight / 540f);
        InterfaceRenderer.GuiOffsetX = (GameMain.ScreenWidth - 960f * InterfaceRenderer.GuiScale) / 2f;
        InterfaceRenderer.GuiOffsetY = (GameMain.ScreenHeight - 540f * InterfaceRenderer.GuiScale) / 2f;
        LayoutFields(screen);
        if (GameMain.ActiveDialog != null || Toast.IsActive)
            return;
        // An open dropdown captures the click: a row selects that server and reconnects, while a
        // release anywhere else only closes the list.
        if (!screen && _serverListOpen)
        {
            string[] serverNames = MainMenu2.ServerNames;
            if (serverNames != null)
            {
                int storeCount = Mathf.Min(serverNames.Length, 5);
                for (int i = 0; i < storeCount; i++)
                {
                    if (InterfaceRenderer.IsMouseOver(ServOption(i, storeCount)))
                    {
                        SelectServer(i);
                        LoginScreen2.EnsureConnected();
                        _serverListOpen = false;
                        InterfaceRenderer.ClearInput();
                        return;
                    }
                }
            }
            if (GameMain.IsPointerReleased)
            {
                _serverListOpen = false;
                InterfaceRenderer.ClearInput();
            }
            return;
        }
        if (!screen && InterfaceRenderer.IsMouseOver(loginDeleteCacheR))
        {
            GameMain.ShowConfirm("Xóa toàn bộ dữ liệu trên máy, gồm dữ liệu đã tải, tài khoản và cài đặt? Game sẽ thoát; mở lại sẽ tải dữ liệu từ đầu.", new MenuButton("Xóa và thoát", LoginScreen2.GetInstance(), 1020, null), new MenuButton(Strings.Cancel(), LoginScreen2.GetInstance(), 10020, null));
            InterfaceRenderer.ClearInput();
            return;
        }
        ArtSprite[] fields = GroupFields(screen);
        for (int i = 0; i < fields.Length; i++)
        {
            if (InterfaceRenderer.IsMouseOver(FieldBox(screen, i)))
            {
                Rect box = FieldBox(screen, i);
                // On a password field, a click in the rightmost 40 units toggles that field's
                // visibility instead of focusing it.
                if (((screen && (i == 2 || i == 3)) || (!screen && i == 1)) &&
                    InterfaceRenderer.VirtualMousePosition.x > box.xMax - 40f)
                {
                    if (!screen)
                        _showLoginPassword = !_showLoginPassword;
                    else if (i == 2)
                        _showPassword = !_showPassword;
                    else
                        _showConfirmPassword = !_showConfirmPassword;
                }
                else
                    FocusField(screen, i);
                InterfaceRenderer.ClearInput();
                return;
            }
        }
        if (screen)
        {
            if (InterfaceRenderer.IsMouseOver(new Rect(697, 374, 35, 38)))
                ResetCaptcha();
            if (InterfaceRenderer.IsMouseOver(new Rect(286, 442, 207, 42)))
                SubmitRegistration();
            if (InterfaceRenderer.IsMouseOver(new Rect(509, 442, 207, 42)))
            {
                GameMain.ResetInputState();
                LoginScreen2.GetInstance().SwitchToMe();
            }
        }
        else
        {
            if (InterfaceRenderer.IsMouseOver(LoginB))
                LoginScreen2.GetInstance().TryLogin();
            if (InterfaceRenderer.IsMouseOver(RegB))
            {
                // The registration screen is created on first use and the same object is reused
                // afterwards.
                if (GameMain.RegisterView == null)
                    GameMain.RegisterView = new RegisterScreen(0);
                GameMain.ResetInputState();
                GameMain.RegisterView.SwitchToMe();
            }
            if (InterfaceRenderer.IsMouseOver(ServB) && (MainMenu2.ServerNames?.Length ?? 0) > 0)
                _serverListOpen = true;
        }
        if (GameMain.IsPointerReleased)
            GameMain.ResetInputState();
        InterfaceRenderer.ClearInput();
    }

    /// <summary>
    /// Ignores an index outside the name list, and does nothing when the host or port arrays are
    /// missing. Switching to a different host or port first resets the app state, the dialog and
    /// the menu progress. The choice is then applied and saved under "svselect", so picking the
    /// current server again only saves it again.
    /// </summary>
    public static void SelectServer(int i)
    {
        string[] names = MainMenu2.ServerNames;
        if (names == null || i < 0 || i >= names.Length || MainMenu2.ServerHosts == null || MainMenu2.ServerPorts == null)
            return;
        if (GameBootstrap2.ClientBuild != MainMenu2.ServerHosts[i] || GameBootstrap2.ServerPort != MainMenu2.ServerPorts[i])
        {
            AppState.GetInstance().nrf();
            GameMain.ClearDialog();
            MainMenu2.HighlightIndex = -1;
            MainMenu2.IsLeaving = false;
            MainMenu2.LoadProgress = MainMenu2.PendingAction = 0;
        }
        MainMenu2.SelectedServer = i;
        GameBootstrap2.ClientBuild = MainMenu2.ServerHosts[i];
        GameBootstrap2.ServerPort = MainMenu2.ServerPorts[i];
        LoginScreen2.statusText = names[i];
        Storage.SaveInt("svselect", i);
    }

    static bool Invalid(int i, string m)
    {
        _errorIndex = i;
        description = m;
        FocusField(true, i);
        return false;
    }

    /// <summary>
    /// Checks run in field order and stop at the first failure, which gets the red border. The
    /// messages passed are empty, so only the border marks the failing field.
    /// </summary>
    public static void SubmitRegistration()
    {
        ArtSprite[] f = GroupFields(true);
        string user = f[0].GetText().Trim();
        string phone = f[1].GetText();
        string pass = f[2].GetText();
        // The name must be 4 to 20 letters, digits or underscores after trimming, so "ab_1" passes
        // and "abc" fails.
        if (!Regex.IsMatch(user, @"^[A-Za-z0-9_]{4,20}$"))
        {
            Invalid(0, "");
            return;
        }
        // The phone must be exactly ten digits starting with 0, such as 0912345678. It is not
        // trimmed, so surrounding spaces make it fail.
        if (!Regex.IsMatch(phone, @"^0[0-9]{9}$"))
        {
            Invalid(1, "");
            return;
        }
        // The password must be 8 to 20 printable ASCII characters from ! to ~, which leaves out
        // space, with at least one letter and one digit; "abcdefgh" fails for lacking a digit.
        if (!Regex.IsMatch(pass, @"^[!-~]{8,20}$") || !Regex.IsMatch(pass, @"[A-Za-z]") || !Regex.IsMatch(pass, @"[0-9]"))
        {
            Invalid(2, "");
            return;
        }
        if (pass != f[3].GetText())
        {
            Invalid(3, "");
            return;
        }
        // The captcha needs a loaded image and exactly five characters after trimming.
        if (_captchaTexture == null || f[4].GetText().Trim().Length != 5)
        {
            Invalid(4, "");
            return;
        }
        description = "";
        _errorIndex = -1;
        GameMain.ResetInputState();
        ServerMessenger.GetInstance().SendTextFields(user, phone, pass, f[3].GetText(), f[4].GetText().Trim());
        GameMain.ShowDialog(Strings.PleaseWait());
    }

    /// <summary>
    /// Setting the last request time to -100 lets UpdateCaptcha's four-second gate pass at once.
    /// The old texture is destroyed because Unity textures are not freed by garbage collection.
    /// _captchaField must already exist, which GroupFields(true) ensures.
    /// </summary>
    public static void ResetCaptcha()
    {
        _captchaPending = true;
        _lastCaptchaRequest = -100f;
        _captchaField.SetText("");
        if (_captchaTexture != null)
            UnityEngine.Object.Destroy(_captchaTexture);
        _captchaTexture = null;
        LoginScreen2.EnsureConnected();
    }

    /// <summary>
    /// Meant to run repeatedly: while a captcha is pending and the connection is up, it asks at
    /// most once every four seconds. A request at time 10 is repeated after time 14 if no image has
    /// arrived by then.
    /// </summary>
    public static void UpdateCaptcha()
    {
        if (_captchaField != null)
        {
            _captchaField.SetMaxLength(5);
            _captchaField.Refresh();
        }
        if (_captchaPending && AppState.GetInstance().IsConnected() && Time.realtimeSinceStartup - _lastCaptchaRequest > 4f)
        {
            ServerMessenger.GetInstance().SendTradeFlush();
            _lastCaptchaRequest = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// BlockCopy copies the raw bits, so sbyte -1 becomes byte 255. The 2 by 2 texture is a
    /// placeholder that LoadImage resizes to the decoded image. Clearing pending stops
    /// UpdateCaptcha from asking again.
    /// </summary>
    public static void SetCaptchaImage(sbyte[] bytes)
    {
        byte[] b = new byte[bytes.Length];
        System.Buffer.BlockCopy(bytes, 0, b, 0, b.Length);
        if (_captchaTexture != null)
            UnityEngine.Object.Destroy(_captchaTexture);
        _captchaTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        UnityEngine.ImageConversion.LoadImage(_captchaTexture, b);
        _captchaPending = false;
    }

    /// <summary>
    /// Moves the new account name into the login form, clears every password and the captcha,
    /// closes the dialog and switches to the login view.
    /// </summary>
    public static void CompleteRegistration()
    {
        RegisterScreen f = GameMain.RegisterView;
        LoginScreen2 instance = LoginScreen2.GetInstance();
        instance.UserNameInput.SetText(f.AccountNameField.GetText().Trim());
        instance.PasswordInput.SetText("");
        f.PasswordField.SetText("");
        f.ConfirmPasswordField.SetText("");
        _captchaField.SetText("");
        GameMain.ClearDialog();
        instance.SwitchToMe();
        GameMain.ShowMessage("Đăng ký thành công. Hãy nhập mật khẩu để đăng nhập.");
    }
}
