/// <summary>
/// Loads the menu icons that ActionMenu draws (item kinds, equipment slots, frames); nothing else
/// assigns them.
/// </summary>
public class IconSet
{
	/// <summary>
	/// Each ActionMenu icon field receives the result of GameMain.LoadImage for a fixed path under
	/// /gui.
	/// </summary>
	public static void LoadImages()
	{
		ActionMenu.IconShield = GameMain.LoadImage("/gui/iconShield.png");
		ActionMenu.IconSword = GameMain.LoadImage("/gui/iconSword.png");
		ActionMenu.IconBag = GameMain.LoadImage("/gui/iconBag.png");
		ActionMenu.IconGold = GameMain.LoadImage("/gui/iconGold.png");
		ActionMenu.IconHeart = GameMain.LoadImage("/gui/iconHeart.png");
		ActionMenu.IconPotion = GameMain.LoadImage("/gui/iconPotion.png");
		ActionMenu.IconScroll = GameMain.LoadImage("/gui/iconScroll.png");
		ActionMenu.IconKey = GameMain.LoadImage("/gui/iconKey.png");
		ActionMenu.FrameTexture = GameMain.LoadImage("/gui/frame.png");
		ActionMenu.EmptySlotSprite = GameMain.LoadImage("/gui/emptySlot.png");
		// Nine numbered slot images: index i loads file number i + 1, so slots[0] becomes
		// IconSlot1 and slots[8] becomes IconSlot9.
		Texture2[] slots = new Texture2[9];
		for (int i = 0; i < slots.Length; i++)
		{
			slots[i] = GameMain.LoadImage("/gui/slot" + (i + 1).ToString() + ".png");
		}
		ActionMenu.IconSlot1 = slots[0];
		ActionMenu.IconSlot2 = slots[1];
		ActionMenu.IconSlot3 = slots[2];
		ActionMenu.IconSlot4 = slots[3];
		ActionMenu.IconSlot5 = slots[4];
		ActionMenu.IconSlot6 = slots[5];
		ActionMenu.IconSlot7 = slots[6];
		ActionMenu.IconSlot8 = slots[7];
		ActionMenu.IconSlot9 = slots[8];
	}
}
