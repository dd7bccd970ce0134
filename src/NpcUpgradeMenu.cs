/// <summary>
/// The hub's engineer (id 32000, MilitaryNpcs role 0), kept on the map by the client: tapped, it
/// offers the three workshop modes and opens EquipmentUpgradeView through UpgradeState.
/// </summary>
public class NpcUpgradeMenu : Npc, IActionHandler
{
	public const int NpcId = 32000;

	public NpcUpgradeMenu() : base(NpcId, 0, MilitaryNpcs.roleNames[0], 0, 360, -1, 0, -1, -1, -1, -1)
	{
	}

	/// <summary>Adds the engineer unless the NPC list (refilled by R-98/10) already has one.</summary>
	public static void EnsureNpcOnMap()
	{
		for (int i = 0; i < MainScene.NpcList.GetCount(); i++)
		{
			if (MilitaryNpcs.GetRoleIndex(MainScene.NpcList.GetAt(i) as Npc) == 0)
			{
				return;
			}
		}
		MainScene.NpcList.Add(new NpcUpgradeMenu());
	}

	/// <summary>
	/// Draws the engineer in the player's own look when MilitaryNpcs has no texture for it; false
	/// for every other NPC.
	/// </summary>
	public static bool DrawNpcSprite(Npc npc, GuiPainter painter)
	{
		Player me = GameBootstrap2.Navigator;
		if (!(npc is NpcUpgradeMenu) || me == null)
		{
			return false;
		}
		npc.HeadSlot = me.HeadSlot;
		npc.ArmSlot = me.ArmSlot;
		npc.BodySlot = me.BodySlot;
		npc.BackSlot = me.BackSlot;
		npc.DrawCharacter(painter, npc.PosX, npc.PosY);
		return true;
	}

	public override void OpenTargetMenu()
	{
		ObjectList menu = new ObjectList("menu");
		string[] modes = WeaponTiers.CurrentPresentation.workshopModes;
		for (int i = 0; i < modes.Length; i++)
		{
			menu.Add(new MenuButton(modes[i], this, i, null));
		}
		if (!GameMain.Scene.IsOpen)
		{
			GameMain.Scene.Initialize(menu, 0);
			ChatPopup.Open(this, "Cường hoá trang bị", 100000, PosX, PosY - 50);
		}
	}

	public void perform(int actionId, object data)
	{
		UpgradeState.BeginUpgrade(actionId);
	}
}
