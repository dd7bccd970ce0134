/// <summary>
/// Whether the equipment workshop ("Cường hoá trang bị") is open. BeginUpgrade opens it in mode
/// 0 upgrade, 1 tier raise or 2 transfer; the host's OnGUI calls Draw every event.
/// </summary>
public static class UpgradeState
{
	public static bool IsOpen;

	public static void BeginUpgrade(int mode)
	{
		EquipmentUpgradeView.Open(mode);
		IsOpen = true;
	}

	public static void ResetUpgradeState()
	{
		IsOpen = false;
	}

	public static void Draw()
	{
		if (IsOpen)
		{
			EquipmentUpgradeView.Draw();
		}
	}
}
