/*
 * A dialog that collects one or two typed entries below a block of wrapped prompt text. The
 * constructor or Reset lays out the main field. SetupCardEntry then adds a second field above it
 * and gives that field focus, while SetupSerialEntry removes the second field for single-entry
 * use. Each frame, Update picks the right-hand button and can swap focus, HandleKeyCode passes
 * keys to the focused field, and Draw paints the panel, text, fields and base buttons. A setup
 * call must come before Draw, because Draw reads cardLines.
 */
using System;
using UnityEngine;

public class CardEntryDialog : ButtonScreen
{
	public CardEntryDialog()
	{
		// Touch devices reserve a 15 px band at the bottom, which lifts the field, the panel and
		// the text.
		this.bottomMargin = ((!GameMain.IsTouchDevice) ? 0 : 15);
		this.PrimaryField = new ArtSprite();
		// Width is the screen width less 70, capped at 300: a 320 px screen gives 250, and a 480
		// px screen gives 410, which is capped to 300.
		this.PrimaryField.Width = GameMain.ScreenWidth - 70;
		if (this.PrimaryField.Width > 300)
		{
			this.PrimaryField.Width = 300;
		}
		// Subtraction binds tighter than >>, so the leftover space is halved and the field is
		// centred: width 250 on a 320 px screen gives X 35.
		this.PrimaryField.X = GameMain.ScreenWidth - this.PrimaryField.Width >> 1;
		this.PrimaryField.Y = GameMain.ScreenHeight - Screen2.ScreenDensity - 58 - this.bottomMargin;
		this.PrimaryField.Height = Screen2.ScreenDensity + 2;
		this.PrimaryField.IsFocused = true;
		this.PrimaryField.ActionButton.PosX = GameMain.ScreenWidth / 2 + 5;
		this.PrimaryField.ActionButton.PosY = this.PrimaryField.Y + 40;
		if (!GameMain.IsTouchDevice)
		{
			// Without touch, the field's action button becomes the right button, and Update
			// reassigns RightButton every frame after this.
			this.RightButton = this.PrimaryField.ActionButton;
		}
	}

	/// <summary>
	/// Rebuilds the main field exactly as the constructor does, dropping its text and settings, and
	/// leaves SecondaryField as it was.
	/// </summary>
	public void Reset()
	{
		this.bottomMargin = ((!GameMain.IsTouchDevice) ? 0 : 15);
		this.PrimaryField = new ArtSprite();
		this.PrimaryField.Width = GameMain.ScreenWidth - 70;
		if (this.PrimaryField.Width > 300)
		{
			this.PrimaryField.Width = 300;
		}
		this.PrimaryField.X = GameMain.ScreenWidth - this.PrimaryField.Width >> 1;
		this.PrimaryField.Y = GameMain.ScreenHeight - Screen2.ScreenDensity - 58 - this.bottomMargin;
		this.PrimaryField.Height = Screen2.ScreenDensity + 2;
		this.PrimaryField.IsFocused = true;
		this.PrimaryField.ActionButton.PosX = GameMain.ScreenWidth / 2 + 5;
		this.PrimaryField.ActionButton.PosY = this.PrimaryField.Y + 40;
		if (!GameMain.IsTouchDevice)
		{
			this.RightButton = this.PrimaryField.ActionButton;
		}
	}

	/// <summary>
	/// Two-field mode. cancelButton.Label must be non-null, because Equals is called on it; an
	/// empty label is replaced by Strings.Close().
	/// </summary>
	public void SetupCardEntry(string text, MenuButton okButton, MenuButton cancelButton)
	{
		this.alwaysShowCancel = false;
		this.PrimaryField.SetMaxLength(500);
		this.PrimaryField.Title = "Mã thẻ";
		this.PrimaryField.SetText(string.Empty);
		this.PrimaryField.SetInputType(ArtSprite.NumberInput);
		// The new second field copies the main field's size and X, sits 30 px above it, and takes
		// the focus.
		this.SecondaryField = new ArtSprite();
		this.SecondaryField.Title = "Số seri";
		this.SecondaryField.SetInputType(ArtSprite.obv);
		this.SecondaryField.Width = this.PrimaryField.Width;
		this.SecondaryField.Height = this.PrimaryField.Height;
		this.SecondaryField.X = this.PrimaryField.X;
		this.SecondaryField.Y = this.PrimaryField.Y - 30;
		this.SecondaryField.IsFocused = true;
		this.PrimaryField.IsFocused = false;
		this.SecondaryField.ActionButton.PosX = GameMain.ScreenWidth / 2 + 5;
		this.SecondaryField.ActionButton.PosY = this.PrimaryField.Y + 40;
		this.PrimaryField.Hint = "Mã thẻ";
		this.SecondaryField.Hint = "Số seri";
		if (!GameMain.IsTouchDevice)
		{
			this.RightButton = this.SecondaryField.ActionButton;
		}
		if (cancelButton.Label.Equals(string.Empty))
		{
			cancelButton.Label = Strings.Close();
		}
		// The prompt is wrapped 20 px inside each screen edge, and Draw uses the resulting line
		// count to raise the text.
		this.cardLines = TextStyle.WhiteDialogLayout.SplitLines(text, GameMain.ScreenWidth - 40);
		// With GameMain.IsTouchDevice set, OK and cancel sit side by side 40 px below the first field.
		if (GameMain.IsTouchDevice)
		{
			okButton.PosX = GameMain.ScreenWidth / 2 - 80;
			okButton.PosY = this.PrimaryField.Y + 40;
			cancelButton.PosX = GameMain.ScreenWidth / 2 + 5;
			cancelButton.PosY = okButton.PosY;
		}
		// Kept so that Update can fall back to it while the main field is empty.
		this.cancelButton = cancelButton;
		this.CenterButton = okButton;
		this.CenterButton.Label = "OK";
	}

	/// <summary>
	/// Single-field mode: a null SecondaryField makes Draw, Update and HandleKeyCode skip it and
	/// removes its extra 30 px from the panel. With alwaysCancel true, cancel stays on the right
	/// button even after text is typed.
	/// </summary>
	public void SetupSerialEntry(string text, MenuButton okButton, MenuButton cancelButton, int inputType, bool alwaysCancel = false)
	{
		this.alwaysShowCancel = alwaysCancel;
		this.SecondaryField = null;
		this.PrimaryField.SetMaxLength(500);
		this.PrimaryField.Title = string.Empty;
		this.PrimaryField.SetText(string.Empty);
		this.PrimaryField.SetInputType(inputType);
		if (cancelButton.Label.Equals(string.Empty))
		{
			cancelButton.Label = Strings.Close();
		}
		this.cardLines = TextStyle.WhiteDialogLayout.SplitLines(text, GameMain.ScreenWidth - 40);
		if (GameMain.IsTouchDevice)
		{
			okButton.PosX = GameMain.ScreenWidth / 2 - 80;
			okButton.PosY = this.PrimaryField.Y + 40;
			cancelButton.PosX = GameMain.ScreenWidth / 2 + 5;
			cancelButton.PosY = okButton.PosY;
		}
		this.cancelButton = cancelButton;
		this.CenterButton = okButton;
		this.CenterButton.Label = "OK";
	}

	public override void Draw(GuiPainter painter)
	{
		// The panel starts 105 px above the bottom and is 65 px tall, or 85 px on touch; a second
		// field adds 30 px upward, so touch with two fields gives 115 px.
		Screen2.DrawAltFramedPanel(painter, this.PrimaryField.X - 10, GameMain.ScreenHeight - 105 - this.bottomMargin - ((this.SecondaryField == null) ? 0 : 30), this.PrimaryField.Width + 20, ((!GameMain.IsTouchDevice) ? 65 : 85) + ((this.SecondaryField == null) ? 0 : 30));
		// Text starts 95 px above the bottom, raised by half the line count times the line height:
		// 4 lines of height 14 start 28 px higher, and 30 px more with a second field.
		int num = GameMain.ScreenHeight - 45 - 50 - (this.cardLines.Length >> 1) * TextStyle.WhiteDialogLayout.GetHeight() - ((this.SecondaryField == null) ? 0 : 30);
		int i = 0;
		int num2 = num;
		while (i < this.cardLines.Length)
		{
			TextStyle.BlackText.DrawString(painter, this.cardLines[i], GameMain.HalfWidth, num2 - this.bottomMargin, 2);
			i++;
			num2 += TextStyle.WhiteDialogLayout.GetHeight();
		}
		if (this.SecondaryField != null)
		{
			// Fields are painted after the text and before base.Draw, so the base buttons end up
			// on top.
			this.SecondaryField.Paint(painter);
		}
		this.PrimaryField.Paint(painter);
		base.Draw(painter);
	}

	public override void HandleKeyCode(int keyCode)
	{
		// Only focused fields receive keys, and each setup leaves exactly one field focused.
		if (this.PrimaryField.IsFocused)
		{
			this.PrimaryField.OnKey(keyCode);
		}
		if (this.SecondaryField != null && this.SecondaryField.IsFocused)
		{
			this.SecondaryField.OnKey(keyCode);
		}
		base.HandleKeyCode(keyCode);
	}

	public override void Update()
	{
		if (TouchKeyboard.IsPending)
		{
			GuiPainter.baseYOffset = 0;
		}
		// Cancel takes the right button while the main field is empty or alwaysShowCancel is set,
		// and the field's action button takes it otherwise. Only the main field's text is checked,
		// even in two-field mode.
		if (this.alwaysShowCancel || this.PrimaryField.GetText().Equals(string.Empty))
		{
			this.RightButton = this.cancelButton;
		}
		else
		{
			this.RightButton = this.PrimaryField.ActionButton;
		}
		this.PrimaryField.Update();
		if (this.SecondaryField != null)
		{
			// Keys 2 and 8 each flip focus on both fields, which alternates focus because exactly
			// one field starts focused; the flag is cleared after use.
			if (GameMain.KeyPressed[2])
			{
				GameMain.KeyPressed[2] = false;
				this.PrimaryField.IsFocused = !this.PrimaryField.IsFocused;
				this.SecondaryField.IsFocused = !this.SecondaryField.IsFocused;
			}
			else if (GameMain.KeyPressed[8])
			{
				GameMain.KeyPressed[8] = false;
				this.PrimaryField.IsFocused = !this.PrimaryField.IsFocused;
				this.SecondaryField.IsFocused = !this.SecondaryField.IsFocused;
			}
			this.SecondaryField.Update();
		}
		base.Update();
	}

	public override void SwitchToMe()
	{
		this.PrimaryField.Refresh();
		if (this.SecondaryField != null)
		{
			this.SecondaryField.Refresh();
		}
		// While GameMain.ActiveDialog is set, Toast.Draw shows nothing.
		GameMain.ActiveDialog = this;
	}

	public string[] cardLines;

	public ArtSprite PrimaryField;

	public ArtSprite SecondaryField;

	public MenuButton LeftButton2;

	private bool alwaysShowCancel = false;

	/// <summary>
	/// Set to 0 normally and 15 on touch devices, by both the constructor and Reset.
	/// </summary>
	private int bottomMargin;

	private MenuButton cancelButton;
}
