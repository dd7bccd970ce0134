using UnityEngine;

/// <summary>
/// The text input field. While focused it takes typed characters and Backspace as key codes
/// through OnKey (the host hands the GUI's typed characters to GameMain.OnKeyDown, and screens
/// and dialogs pass them on), and the text of an open on-screen keyboard. The
/// input type limits what is taken: numbers only, letters and digits only (obv), or any text,
/// shown hidden as a password. When the on-screen keyboard closes, IsSubmitted is set and
/// DoneButton runs.
/// </summary>
public class ArtSprite : IActionHandler
{
	public const int AnyText = 0, InputModeAny = 0, TextInput = 0, MaxLength = 0, InputIcon = 1, NumberInput = 2, obv = 3, PasswordType = 4;

	public static Texture2 FieldImage;

	public int X;

	public int Y;

	public int Width;

	public int Height;

	public bool IsFocused;

	public string Title = string.Empty;

	public string Hint = string.Empty;

	public MenuButton ActionButton;

	private string text = string.Empty;

	private int maxLength = 500;

	private int inputType;

	public TouchScreenKeyboard NativeKeyboard;

	public bool IsSubmitted;

	public MenuButton DoneButton;

	public ArtSprite()
	{
		this.ActionButton = new MenuButton("Xóa", this, 1, null);
	}

	public static void LoadImages()
	{
		ArtSprite.FieldImage = GameMain.LoadImage("/gui/itf.png");
	}

	public string GetText() => this.text;

	public void SetText(string value)
	{
		this.text = value ?? string.Empty;
		this.Refresh();
	}

	public void SetFocused(bool focused) => this.IsFocused = focused;

	public void SetMaxLength(int length) => this.maxLength = length;

	public void SetInputType(int type) => this.inputType = type;

	public void SetMasked(bool masked) => this.inputType = masked ? ArtSprite.PasswordType : ArtSprite.AnyText;

	public void SetNativeInput(bool native)
	{
		if (native)
		{
			this.OpenKeyboard(false);
		}
	}

	/// <summary>
	/// Drops the characters past the maximum length.
	/// </summary>
	public void Refresh()
	{
		if (this.text.Length > this.maxLength)
		{
			this.text = this.text.Substring(0, this.maxLength);
		}
	}

	public void OpenKeyboard(bool secure)
	{
		this.IsFocused = true;
		this.NativeKeyboard = TouchKeyboard.OpenKeyboard(this.text, (this.inputType == ArtSprite.NumberInput) ? KeyboardType.NumberPad : KeyboardType.Default, false, false, secure || this.inputType == ArtSprite.PasswordType, false, this.Hint);
	}

	private void Type(char c)
	{
		if (this.text.Length < this.maxLength && !char.IsControl(c) && (this.inputType != ArtSprite.NumberInput || char.IsDigit(c)) && (this.inputType != ArtSprite.obv || char.IsLetterOrDigit(c)))
		{
			this.text += c;
		}
	}

	private void Erase()
	{
		if (this.text.Length > 0)
		{
			this.text = this.text.Substring(0, this.text.Length - 1);
		}
	}

	/// <summary>
	/// Printable codes are typed; 8 and -8 erase the last character.
	/// </summary>
	public void OnKey(int keyCode)
	{
		if (keyCode == 8 || keyCode == -8)
		{
			this.Erase();
		}
		else if (keyCode >= 32)
		{
			this.Type((char)keyCode);
		}
	}

	public void Update()
	{
		if (this.NativeKeyboard != null)
		{
			this.text = this.NativeKeyboard.text ?? string.Empty;
			this.Refresh();
			if (!this.NativeKeyboard.active)
			{
				this.NativeKeyboard = null;
				this.IsSubmitted = true;
				if (this.DoneButton != null)
				{
					this.DoneButton.Execute();
				}
			}
		}
	}

	public void perform(int id, object data) => this.Erase();

	/// <summary>
	/// A white box, blue-edged while focused, under the field image, with the text (dots for a password) and a blinking
	/// caret, or the hint while empty.
	/// </summary>
	public void Paint(GuiPainter painter)
	{
		painter.SetColor(this.IsFocused ? 2003135 : 11056208);
		painter.FillRect(this.X, this.Y, this.Width, this.Height);
		painter.SetColor(16777215);
		painter.FillRect(this.X + 1, this.Y + 1, this.Width - 2, this.Height - 2);
		painter.DrawFlippedTexture(ArtSprite.FieldImage, this.X, this.Y, this.Width, this.Height, 0, false);
		string shown = (this.inputType == ArtSprite.PasswordType) ? new string('*', this.text.Length) : this.text;
		if (shown.Length == 0 && !this.IsFocused)
		{
			TextStyle.Hint.DrawString(painter, (this.Hint.Length > 0) ? this.Hint : this.Title, this.X + 4, this.Y + (this.Height - TextStyle.Hint.GetHeight()) / 2, TextStyle.AlignLeft);
			return;
		}
		while (shown.Length > 0 && TextStyle.BlackListText.MeasureWidth(shown) > this.Width - 10)
		{
			shown = shown.Substring(1);
		}
		if (this.IsFocused && GameMain.FrameCount / 15 % 2 == 0)
		{
			shown += "|";
		}
		TextStyle.BlackListText.DrawString(painter, shown, this.X + 4, this.Y + (this.Height - TextStyle.BlackListText.GetHeight()) / 2, TextStyle.AlignLeft);
	}
}
