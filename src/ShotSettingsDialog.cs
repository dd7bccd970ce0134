/// <summary>
/// In-battle shot settings: aim line, force limits, guide line look, game speed, HUD theme and
/// layout, damage mode. Menu rows and entry dialogs send their ids back to perform.
/// </summary>
public class ShotSettingsDialog : IActionHandler
{
	/// <summary>
	/// Single shared instance that acts as the callback target; the class keeps no per-use state.
	/// </summary>
	public static ShotSettingsDialog Instance = new ShotSettingsDialog();

	/// <summary>
	/// Builds a new menu on every call, so the speed, theme and damage rows show the values current
	/// when it opens.
	/// </summary>
	public void Show()
	{
		ObjectList menu = new ObjectList();
		menu.Add(new MenuButton("Menu kẻ góc", this, 1, null));
		menu.Add(new MenuButton("Speed game: x" + BattleSpeed.Speed.ToString(), this, 2, null));
		menu.Add(new MenuButton("Giao diện: " + BattleHud.ThemeName, this, 12, null));
		menu.Add(new MenuButton("Bố cục HUD trong trận", this, 13, null));
		menu.Add(new MenuButton(DamagePopups.IsEnabled ? "Sát thương: Gộp mục tiêu" : "Sát thương: Từng viên", this, 14, null));
		GameMain.Scene.Open(menu, 0);
	}

	/// <summary>
	/// Replaces GameMain.CardEntry with an entry using input type 2, prefilled with the current
	/// cap. OK sends 6 for the first force and 9 for the second; Hủy sends 8.
	/// </summary>
	private void AskForce(bool second)
	{
		GameMain.CardEntry = new CardEntryDialog();
		GameMain.CardEntry.SetupSerialEntry((second ? "Lực 2" : "Lực 1") + ": nhập từ 1–30", new MenuButton("OK", this, second ? 9 : 6, null), new MenuButton("Hủy", this, 8, null), ArtSprite.InputIcon, false);
		GameMain.CardEntry.PrimaryField.SetInputType(2);
		GameMain.CardEntry.PrimaryField.SetText(AimGuide.GetForceCap(second).ToString());
		GameMain.CardEntry.SwitchToMe();
	}

	public void perform(int id, object data)
	{
		switch (id)
		{
		case 1:
			AimGuide.ShowShotMenu();
			break;
		case 2:
			BattleSpeed.ShowSpeedDialog();
			break;
		case 3:
			AimGuide.LineGuideEnabled = !AimGuide.LineGuideEnabled;
			AimGuide.SaveShotSettings();
			break;
		case 4:
			AimGuide.ForceLimitEnabled = !AimGuide.ForceLimitEnabled;
			AimGuide.SaveShotSettings();
			break;
		case 5:
			// Closes the menu scene before the force entry is shown.
			GameMain.Scene.Close();
			this.AskForce(false);
			break;
		case 6:
		// OK from both force prompts (6, 9) and from the speed entry (7) land here. The text is
		// read from whatever dialog CardEntry currently holds.
		case 9:
		case 7:
		{
			string text = GameMain.CardEntry.PrimaryField.GetText();
			bool ok = id == 7 ? BattleSpeed.TrySetSpeed(text) : BattleHud.TrySetPowerFromText(id == 9, text);
			// On bad input the entry stays open for another try. A valid first force (6) goes
			// straight on to the second prompt instead of closing.
			if (!ok)
			{
				GameMain.ShowMessage(id == 7 ? "Speed game: nhập từ 1–10" : "Lực: nhập từ 1–30");
			}
			else if (id == 6)
			{
				this.AskForce(true);
			}
			else
			{
				GameMain.ClearDialog();
			}
			break;
		}
		case 8:
			GameMain.ClearDialog();
			break;
		case 10:
			GameMain.Scene.Close();
			BattleHud.OpenButtonLayoutEditor();
			break;
		case 12:
			BattleHud.ShowThemeMenu();
			break;
		case 13:
			BattleHud.OpenLayoutEditor();
			break;
		case 14:
			DamagePopups.ToggleEnabled();
			break;
		}
	}
}
