using System;
using UnityEngine;

public class CardEntryDialog : ButtonScreen
{
	public CardEntryDialog()
	{
		this.bottomMargin = ((!ei.dbi) ? 0 : 15);
		this.PrimaryField = new ArtSprite();
		// Field width is ScreenWidth - 70 capped at 300, then centred, since the shift applies
		// after the subtraction. For example, width 320 gives a 250 px field at x 35.
		this.PrimaryField.obg = GameMain.ScreenWidth - 70;
		if (this.PrimaryField.obg > 300)
		{
			this.PrimaryField.obg = 300;
		}
		this.PrimaryField.obe = GameMain.ScreenWidth - this.PrimaryField.obg >> 1;
		this.PrimaryField.obf = GameMain.ScreenHeight - Screen2.ScreenDensity - 58 - this.bottomMargin;
		this.PrimaryField.obh = Screen2.ScreenDensity + 2;
		this.PrimaryField.obd = true;
		this.PrimaryField.odj.PosX = GameMain.ScreenWidth / 2 + 5;
		this.PrimaryField.odj.PosY = this.PrimaryField.obf + 40;
		if (!ei.dbi)
		{
			this.RightButton2 = this.PrimaryField.odj;
		}
	}

	/// <summary>
	/// Rebuilds the field as the constructor does, discarding any text typed into the old one.
	/// </summary>
	public void Reset()
	{
		this.bottomMargin = ((!ei.dbi) ? 0 : 15);
		this.PrimaryField = new ArtSprite();
		this.PrimaryField.obg = GameMain.ScreenWidth - 70;
		if (this.PrimaryField.obg > 300)
		{
			this.PrimaryField.obg = 300;
		}
		this.PrimaryField.obe = GameMain.ScreenWidth - this.PrimaryField.obg >> 1;
		this.PrimaryField.obf = GameMain.ScreenHeight - Screen2.ScreenDensity - 58 - this.bottomMargin;
		this.PrimaryField.obh = Screen2.ScreenDensity + 2;
		this.PrimaryField.obd = true;
		this.PrimaryField.odj.PosX = GameMain.ScreenWidth / 2 + 5;
		this.PrimaryField.odj.PosY = this.PrimaryField.obf + 40;
		if (!ei.dbi)
		{
			this.RightButton2 = this.PrimaryField.odj;
		}
	}

	public void SetupCardEntry(string text, MenuButton okButton, MenuButton cancelButton)
	{
		this.alwaysShowCancel = false;
		this.PrimaryField.ofi(500);
		this.PrimaryField.odf = "Mã thẻ";
		this.PrimaryField.off(string.Empty);
		this.PrimaryField.ofk(ArtSprite.obt);
		// In two-field mode the second field sits 30 px above the first and takes focus first.
		// Update swaps focus between them.
		this.SecondaryField = new ArtSprite();
		this.SecondaryField.odf = "Số seri";
		this.SecondaryField.ofk(ArtSprite.obv);
		this.SecondaryField.obg = this.PrimaryField.obg;
		this.SecondaryField.obh = this.PrimaryField.obh;
		this.SecondaryField.obe = this.PrimaryField.obe;
		this.SecondaryField.obf = this.PrimaryField.obf - 30;
		this.SecondaryField.obd = true;
		this.PrimaryField.obd = false;
		this.SecondaryField.odj.PosX = GameMain.ScreenWidth / 2 + 5;
		this.SecondaryField.odj.PosY = this.PrimaryField.obf + 40;
		this.PrimaryField.odh = "Mã thẻ";
		this.SecondaryField.odh = "Số seri";
		if (!ei.dbi)
		{
			this.RightButton2 = this.SecondaryField.odj;
		}
		if (cancelButton.Label.Equals(string.Empty))
		{
			cancelButton.Label = Strings.inn();
		}
		this.cardLines = TextStyle.jtu.jux(text, GameMain.ScreenWidth - 40);
		// With ei.dbi set, OK and cancel sit side by side 40 px below the first field.
		if (ei.dbi)
		{
			okButton.PosX = GameMain.ScreenWidth / 2 - 80;
			okButton.PosY = this.PrimaryField.obf + 40;
			cancelButton.PosX = GameMain.ScreenWidth / 2 + 5;
			cancelButton.PosY = okButton.PosY;
		}
		this.cancelButton = cancelButton;
		this.CenterButton = okButton;
		this.CenterButton.Label = "OK";
	}

	public void SetupSerialEntry(string text, MenuButton okButton, MenuButton cancelButton, int inputType, bool alwaysCancel = false)
	{
		this.alwaysShowCancel = alwaysCancel;
		// A null SecondaryField puts Draw, HandleKeyCode and Update into single-field mode.
		this.SecondaryField = null;
		this.PrimaryField.ofi(500);
		this.PrimaryField.odf = string.Empty;
		this.PrimaryField.off(string.Empty);
		this.PrimaryField.ofk(inputType);
		if (cancelButton.Label.Equals(string.Empty))
		{
			cancelButton.Label = Strings.inn();
		}
		this.cardLines = TextStyle.jtu.jux(text, GameMain.ScreenWidth - 40);
		if (ei.dbi)
		{
			okButton.PosX = GameMain.ScreenWidth / 2 - 80;
			okButton.PosY = this.PrimaryField.obf + 40;
			cancelButton.PosX = GameMain.ScreenWidth / 2 + 5;
			cancelButton.PosY = okButton.PosY;
		}
		this.cancelButton = cancelButton;
		this.CenterButton = okButton;
		this.CenterButton.Label = "OK";
	}

	public override void Draw(GuiPainter painter)
	{
		Screen2.DrawAltFramedPanel(painter, this.PrimaryField.obe - 10, GameMain.ScreenHeight - 105 - this.bottomMargin - ((this.SecondaryField == null) ? 0 : 30), this.PrimaryField.obg + 20, ((!ei.dbi) ? 65 : 85) + ((this.SecondaryField == null) ? 0 : 30));
		// The text block is centred on ScreenHeight - 95. For example, 4 lines of height 12 start
		// 24 px above it, and 30 px higher again with two fields.
		int num = GameMain.ScreenHeight - 45 - 50 - (this.cardLines.Length >> 1) * TextStyle.jtu.jvc() - ((this.SecondaryField == null) ? 0 : 30);
		int i = 0;
		int num2 = num;
		while (i < this.cardLines.Length)
		{
			TextStyle.jsr.jus(painter, this.cardLines[i], GameMain.HalfWidth, num2 - this.bottomMargin, 2);
			i++;
			num2 += TextStyle.jtu.jvc();
		}
		if (this.SecondaryField != null)
		{
			this.SecondaryField.oev(painter);
		}
		this.PrimaryField.oev(painter);
		base.Draw(painter);
	}

	public override void HandleKeyCode(int keyCode)
	{
		// A key goes to every field whose obd is set.
		if (this.PrimaryField.obd)
		{
			this.PrimaryField.oes(keyCode);
		}
		if (this.SecondaryField != null && this.SecondaryField.obd)
		{
			this.SecondaryField.oes(keyCode);
		}
		base.HandleKeyCode(keyCode);
	}

	public override void Update()
	{
		if (TouchKeyboard.IsPending)
		{
			GuiPainter.baseYOffset = 0;
		}
		// The right button is cancel while the first field is empty or alwaysShowCancel is set,
		// and the field's own button otherwise.
		if (this.alwaysShowCancel || this.PrimaryField.ofd().Equals(string.Empty))
		{
			this.RightButton2 = this.cancelButton;
		}
		else
		{
			this.RightButton2 = this.PrimaryField.odj;
		}
		this.PrimaryField.oez();
		if (this.SecondaryField != null)
		{
			if (GameMain.KeyPressed[2])
			{
				// The key is consumed here so base.Update does not act on it too. Flipping both
				// flags swaps focus when exactly one is set.
				GameMain.KeyPressed[2] = false;
				this.PrimaryField.obd = !this.PrimaryField.obd;
				this.SecondaryField.obd = !this.SecondaryField.obd;
			}
			else if (GameMain.KeyPressed[8])
			{
				GameMain.KeyPressed[8] = false;
				this.PrimaryField.obd = !this.PrimaryField.obd;
				this.SecondaryField.obd = !this.SecondaryField.obd;
			}
			this.SecondaryField.oez();
		}
		base.Update();
	}

	public override void SwitchToMe()
	{
		this.PrimaryField.oek();
		if (this.SecondaryField != null)
		{
			this.SecondaryField.oek();
		}
		// While ei.dcm is set, Toast.Draw shows nothing.
		ei.dcm = this;
	}

	public string[] cardLines;

	public ArtSprite PrimaryField;

	public ArtSprite SecondaryField;

	public IRefreshable LeftButton2;

	public IRefreshable RightButton2;

	private bool alwaysShowCancel = false;

	private int bottomMargin;

	private MenuButton cancelButton;
}
