/*
 * Builds action menus for items, shop tabs, detail records and chat entries, and formats item and
 * record tooltips. The selection methods map a list kind and position onto the shared
 * selectedIndex. They check that the caller's item is still at that position, then call a DoFire
 * builder that fills actionMenu, which is returned or executed. Most of them clear IsEditing and
 * fireDelay once they succeed. Paging goes through Mode, SubMode and the static level arrays. A
 * page change is sent to the server as a request, not applied locally.
 */
using System;
using UnityEngine;

public partial class ActionMenu : IActionHandler
{
	public ObjectList BuildItemMenu(int source, int index)
	{
		// source picks the array: 0 is Equipped, 1 is Inventory, 2 is Items, and any other value
		// is StorageItems.
		Item[] items;
		if (source != 0)
		{
			if (source != 1)
			{
				if (source != 2)
				{
					items = Player.StorageItems;
				}
				else
				{
					items = Player.Items;
				}
			}
			else
			{
				items = Player.Inventory;
			}
		}
		else
		{
			items = Player.Equipped;
		}
		// An empty slot or one without a Template returns null and leaves all state unchanged.
		if (items == null || index < 0 || index >= items.Length || items[index] == null || items[index].Template == null)
		{
			return null;
		}
		// Inventory positions are offset by 7, so for example inventory index 3 becomes
		// selectedIndex 10.
		this.selectedIndex = ((source == 1) ? (index + 7) : index);
		// For sources 0 and 1 the row count covers seven slots plus the inventory, so 20 inventory
		// slots give 27. Other sources count only their own array.
		this.RowCount = ((source >= 2) ? items.Length : (7 + ((Player.Inventory == null) ? 0 : Player.Inventory.Length)));
		this.actionMenu = new ObjectList("modern item actions");
		if (source < 2)
		{
			this.DoFireEquip();
		}
		else if (source == 2)
		{
			this.DoFireBag();
		}
		else
		{
			this.DoFireInventory();
		}
		// For inventory items a "Bán" button with action 1058 is appended only when the builder
		// did not already add one, so that label never appears twice.
		if (source == 1)
		{
			bool hasSell = false;
			for (int i = 0; i < this.actionMenu.GetCount(); i++)
			{
				if (((MenuButton)this.actionMenu.GetAt(i)).Label == "Bán")
				{
					hasSell = true;
				}
			}
			if (!hasSell)
			{
				this.actionMenu.Add(new MenuButton("Bán", this, 1058, null));
			}
		}
		Item item = items[index];
		// Non-wearable inventory or storage items with Enchant above 1 that are not hidden get a
		// "Tách" button at the top. Its tuple carries source, index, item and Enchant for action
		// 12114.
		if ((source == 1 || source == 3) && !item.Template.IsWearable && item.Enchant > 1 && !item.IsHidden)
		{
			this.actionMenu.InsertAt(new MenuButton("Tách", this, 12114, new ValueTuple<int, int, Item, int>(source, index, item, item.Enchant)), 0);
		}
		this.IsEditing = false;
		this.fireDelay = 0;
		return this.actionMenu;
	}

	public string[] TextLines
	{
		get
		{
			// With no labels an empty array is returned. Otherwise each tab's label parts are
			// joined with spaces and trimmed.
			if (this.TabLabels == null)
			{
				return new string[0];
			}
			string[] lines = new string[this.TabLabels.Length];
			for (int i = 0; i < lines.Length; i++)
			{
				lines[i] = string.Join(" ", this.TabLabels[i]).Trim();
			}
			return lines;
		}
	}

	public void SelectTab(int tab)
	{
		if (this.TabLabels == null)
		{
			return;
		}
		// Out-of-range tabs are ignored, so SubMode stays a valid index into TabLabels.
		if (tab < 0 || tab >= this.TabLabels.Length)
		{
			return;
		}
		this.SubMode = tab;
		// Remembers the chosen tab per Mode and clears the selection. Mode 21 then reloads its
		// lent list instead of resetting the tab.
		this.LastSubTabs[this.Mode] = tab;
		this.selectedIndex = -1;
		this.IsEditing = false;
		this.fireDelay = 0;
		if (this.Mode == 21)
		{
			this.ShowLentList();
			return;
		}
		this.ResetTab();
	}

	public Item[] CurrentItems
	{
		get
		{
			// Mode 21 lists SlotItems. Other modes show the shop tab at SubMode, or null when that
			// index is out of range.
			if (this.Mode == 21)
			{
				return this.SlotItems;
			}
			if (Player.ShopTabs == null || this.SubMode < 0 || this.SubMode >= Player.ShopTabs.Length)
			{
				return null;
			}
			return Player.ShopTabs[this.SubMode];
		}
	}

	public ObjectList SelectItem(int index, Item item)
	{
		Item[] items = this.CurrentItems;
		// The same item object must still be at index, so a list replaced since the row was shown
		// is rejected instead of acting on another item.
		if (items == null || index < 0 || index >= items.Length || item == null || item.Template == null || items[index] != item)
		{
			return null;
		}
		this.selectedIndex = index;
		this.RowCount = items.Length;
		if (this.Mode == 21)
		{
			this.DoFireItem(false);
		}
		else
		{
			this.DoFireShopBuy();
		}
		this.IsEditing = false;
		this.fireDelay = 0;
		return this.actionMenu;
	}

	public void ConfirmItemSelection(MenuButton button, int index, Item item)
	{
		// Null means the list changed, so a message is shown and the button is not executed.
		if (this.SelectItem(index, item) == null)
		{
			GameMain.ShowMessage("Danh sách cửa hàng đã thay đổi, hãy chọn lại.");
			return;
		}
		if (button != null)
		{
			button.Execute();
		}
		this.IsEditing = false;
		this.fireDelay = 0;
	}

	public bool MoveSelection(int delta)
	{
		if (this.Mode == 15)
		{
			return false;
		}
		if (this.Mode == 21)
		{
			// In Mode 21 CurrentIndex2 is the zero-based page and MaxLevel bounds it. For example,
			// on page index 1 of 3 a delta of 1 requests index 2, while the same delta on the last
			// page returns false and sends nothing.
			int page = (int)this.CurrentIndex2 + delta;
			if (page >= 0 && page < (int)this.MaxLevel)
			{
				ServerMessenger.GetInstance().SendClanShopPage((sbyte)page);
				Toast.ShowStatus();
				return true;
			}
			return false;
		}
		else
		{
			int tab = this.SubMode;
			if (ActionMenu.CurrentLevels == null || ActionMenu.MaxLevels == null || this.CharacterIds == null || tab < 0 || tab >= ActionMenu.CurrentLevels.Length || tab >= ActionMenu.MaxLevels.Length || tab >= this.CharacterIds.Length)
			{
				return false;
			}
			// Other modes step the current tab's level within MaxLevels for that tab and send the
			// tab's character id with the new level. True only means a request was sent.
			int level = ActionMenu.CurrentLevels[tab] + delta;
			if (level < 0 || level >= ActionMenu.MaxLevels[tab])
			{
				return false;
			}
			ServerMessenger.GetInstance().SendRequestTab((sbyte)this.CharacterIds[tab], (sbyte)level);
			Toast.ShowStatus();
			return true;
		}
	}

	public string PageLabel
	{
		get
		{
			if (this.Mode == 15)
			{
				return "1 / 1";
			}
			if (this.Mode == 21)
			{
				// Labels are one-based and the total is at least 1, so page index 0 with MaxLevel
				// 0 reads "1 / 1".
				return (this.CurrentIndex2 + 1).ToString() + " / " + Mathf.Max(1, (int)this.MaxLevel).ToString();
			}
			int tab = this.SubMode;
			if (ActionMenu.CurrentLevels == null || ActionMenu.MaxLevels == null || tab < 0 || tab >= ActionMenu.CurrentLevels.Length || tab >= ActionMenu.MaxLevels.Length)
			{
				return "1 / 1";
			}
			return (ActionMenu.CurrentLevels[tab] + 1).ToString() + " / " + Mathf.Max(1, ActionMenu.MaxLevels[tab]).ToString();
		}
	}

	public ObjectList DetailList
	{
		get
		{
			return this.detailList;
		}
	}

	public ObjectList SelectDetail(int index, ServerRecord record)
	{
		// The record must be the same object still at index in detailList, or null is returned.
		if (this.detailList == null || index < 0 || index >= this.detailList.GetCount() || this.detailList.GetAt(index) != record)
		{
			return null;
		}
		this.selectedIndex = index;
		this.DoFirePairEquip();
		this.IsEditing = false;
		this.fireDelay = 0;
		return this.actionMenu;
	}

	public void ConfirmItemAction(MenuButton button, int source, int index, Item item)
	{
		Item[] items;
		if (source != 0)
		{
			if (source != 1)
			{
				if (source != 2)
				{
					items = Player.StorageItems;
				}
				else
				{
					items = Player.Items;
				}
			}
			else
			{
				items = Player.Inventory;
			}
		}
		else
		{
			items = Player.Equipped;
		}
		Item[] list = items;
		// Compared by reference, so a list refreshed after the menu opened aborts with a message
		// and the button is not run.
		if (list == null || index < 0 || index >= list.Length || list[index] != item)
		{
			GameMain.ShowMessage("Danh sách đồ đã thay đổi. Vui lòng chọn lại vật phẩm.");
			return;
		}
		// Uses the same +7 inventory offset as BuildItemMenu, so selectedIndex matches the value
		// that method set.
		this.selectedIndex = ((source == 1) ? (index + 7) : index);
		if (button != null)
		{
			button.Execute();
		}
		this.fireDelay = 0;
		this.IsEditing = false;
	}

	public void ChatMessageAction(int index, bool delete)
	{
		// Entry 0 cannot be deleted, and selecting it runs action 1035. Other entries run 1030 to
		// delete or 1032 otherwise.
		if (index < 0 || index >= this.ActionMenu2.GetCount())
		{
			return;
		}
		this.selectedIndex = index;
		ChatMessage message = (ChatMessage)this.ActionMenu2.GetAt(index);
		if (delete)
		{
			if (index == 0)
			{
				GameMain.ShowMessage("Không thể xóa kênh chat chung.");
				return;
			}
			this.perform(1030, null);
			return;
		}
		else
		{
			if (index == 0)
			{
				this.perform(1035, message);
				return;
			}
			// A message whose SenderName is "ADMIN" shows a notice instead of running action 1032.
			if (message.SenderName == "ADMIN")
			{
				GameMain.ShowMessage("Không thể trả lời tin nhắn hệ thống.");
				return;
			}
			this.perform(1032, message);
			return;
		}
	}

	private int CountItemsOfKind(int kind)
	{
		// Only kinds 220 and 221 are counted, by matching Template.Id in Player.Items. Any other
		// kind returns -1.
		if (kind != 220 && kind != 221)
		{
			return -1;
		}
		int count220 = 0;
		int count221 = 0;
		for (int i = 0; i < Player.Items.Length; i++)
		{
			if (Player.Items[i] != null)
			{
				if (Player.Items[i].Template.Id == 220)
				{
					count220++;
				}
				if (Player.Items[i].Template.Id == 221)
				{
					count221++;
				}
			}
		}
		int result;
		if (kind != 220)
		{
			if (kind != 221)
			{
				result = -1;
			}
			else
			{
				result = count221;
			}
		}
		else
		{
			result = count220;
		}
		return result;
	}

	private void UseSelectedItem()
	{
		// Does nothing without a selection. Otherwise it replaces actionMenu with one button for
		// action 1001, clears the text, closes the scene and runs action 1000.
		if (this.selectedIndex == -1)
		{
			return;
		}
		this.actionMenu = new ObjectList("cmd do  fire item");
		this.actionMenu.Add(new MenuButton(Strings.UseLabel(), this, 1001, null));
		this.ShowText(string.Empty, null);
		GameMain.Scene.IsOpen = false;
		this.perform(1000, null);
	}

	public Item GetSelectedItem()
	{
		Item[] items = this.CurrentItems;
		// Returns null when nothing is selected or selectedIndex is past the end of CurrentItems.
		if (this.selectedIndex == -1 || items == null || this.selectedIndex >= items.Length)
		{
			return null;
		}
		return items[this.selectedIndex];
	}

	public void BuildItemTooltip(Item item)
	{
		string line = string.Empty;
		string text = string.Empty;
		if (item.Parts != null)
		{
			// Each broken part is passed to RemoveStat and the result is stored back into
			// item.Parts, so building the tooltip changes the item itself.
			ItemSlot[] stats = this.CloneStats(item.Parts);
			for (int i = 0; i < item.Parts.Length; i++)
			{
				if (item.Parts[i].IsBroken)
				{
					stats = this.RemoveStat(stats, item.Parts[i]);
				}
			}
			item.Parts = this.CloneStats(stats);
			bool merged = this.TryMergeItemStats(item);
			for (int j = 0; j < item.Parts.Length; j++)
			{
				// Parts of kind 15, 16 and 17 are left out of the text.
				if (item.Parts[j].Kind.Id != 15 && item.Parts[j].Kind.Id != 16 && item.Parts[j].Kind.Id != 17)
				{
					if (!merged)
					{
						line = item.Parts[j].Label();
						if (!line.Equals(string.Empty))
						{
							if (j != 0)
							{
								text += "\n";
							}
							text = text + "|0|0|" + line;
						}
					}
					else
					{
						// After a merge, a nonzero Modifier is appended with its sign: Modifier 3
						// gives "label (+3)" and -2 gives "label (-2)".
						line = ((!item.Parts[j].IsBroken) ? ((item.Parts[j].Modifier == 0) ? item.Parts[j].Label() : (item.Parts[j].Label() + " (" + ((item.Parts[j].Modifier <= 0) ? string.Empty : "+") + item.Parts[j].Modifier.ToString() + ")")) : item.Parts[j].NameWithModifier());
						if (!line.Equals(string.Empty))
						{
							if (j != 0)
							{
								text += "\n";
							}
							// The line prefix follows the modifier: |1|0| when positive, |7|0|
							// when negative and |0|0| when zero.
							text = ((item.Parts[j].Modifier <= 0) ? ((item.Parts[j].Modifier >= 0) ? (text + "|0|0|" + line) : (text + "|7|0|" + line)) : (text + "|1|0|" + line));
						}
					}
				}
			}
		}
		// Every tooltip ends with a line showing Template.Stack, a separator, and the description
		// prefixed |3|.
		text = text + "\n|0|0|Cấp độ yêu cầu: " + item.Template.Stack.ToString();
		text += "\n--";
		text = text + "\n|3|" + item.Template.Description;
		this.ShowText(text, item);
	}

	public void BuildChatTooltip(ServerRecord record)
	{
		string text = string.Empty;
		text = text + "|0|1|" + record.Label;
		// Flags and Quality fill the second and fourth lines, and no item is passed to ShowText.
		text = text + "\n|0|1|Thời gian: " + record.Flags.ToString() + " giờ";
		text += "\n--";
		text = text + "\n|3|Cấp độ yêu cầu: " + record.Quality.ToString();
		this.ShowText(text, null);
	}
}
