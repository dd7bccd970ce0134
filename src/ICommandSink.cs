/// <summary>
/// Declares a wide set of void callbacks whose parameters are positional only. It has no-argument
/// lifecycle calls such as Refresh, Close, Reset, Save and Start. It has text, dialog and notice
/// setters, and list updates that may be keyed by an sbyte slot or an int index. A grid family
/// always leads with two sbyte arguments, and there are small short and byte value setters. Because
/// every parameter is named only by its position, what each argument holds has to be read from an
/// implementer or a caller.
/// </summary>
public interface ICommandSink
{
	void Refresh();

	void ShowStatus(string p0);

	void Close();

	void Reset();

	void Save();

	void SetItemList(ObjectList p0);

	void SetItemListForSlot(sbyte p0, ObjectList p1);

	void AddItemToSlot(int p0, int p1, ObjectList p2, sbyte p3);

	void SetText(string p0);

	void SetEntry(int p0, UnitData p1);

	void SetPair(int p0, int p1);

	void SetFlag(int p0, bool p1);

	void SetIndex(int p0);

	void SetNamedValue(string p0, int p1);

	void KickPlayer(int p0, string p1);

	void SetGridItem(sbyte p0, sbyte p1, ObjectList p2, int p3, sbyte p4);

	void SetGridBytes(sbyte p0, sbyte p1, int p2, sbyte[] p3, int p4);

	void SetGridValue(sbyte p0, sbyte p1, int p2);

	void SetGridCell(sbyte p0, sbyte p1, int p2, sbyte p3, sbyte p4);

	void SetGridPosition(sbyte p0, sbyte p1);

	void SetGridSize(sbyte p0, sbyte p1);

	void ClearGridCell(sbyte p0, sbyte p1);

	void SetGridCount(sbyte p0, sbyte p1, int p2);

	void SetListAt(int p0, ObjectList p1);

	void AppendListAt(int p0, ObjectList p1);

	void ShowDialog(string p0, bool p1, string p2, string p3);

	void ShowPrompt(string p0, bool p1, string p2);

	void ShowNotice(string p0, string p1);

	void UpdateList(ObjectList p0);

	void UpdateListForSlot(sbyte p0, ObjectList p1);

	void RefreshList(ObjectList p0);

	void ApplyList(ObjectList p0);

	void SetMode(int p0);

	void SetState(int p0);

	void SetPendingList(ObjectList p0);

	void SetPlayer(ChatMessage p0);

	void SetRecord(ItemRecord p0);

	void SetProfile(InventoryEntry p0);

	void Start();

	void SetPreviewList(ObjectList p0);

	void SetTimer(short p0);

	void SetOverlayList(ObjectList p0);

	void SetTitle(string p0);

	void SetSubtitle(string p0);

	void SetLabels(string p0, string p1);

	void SetUrl(string p0);

	void SetRange(sbyte p0, sbyte p1, int p2, sbyte p3, int p4, int p5);

	void SetBytes(sbyte p0, sbyte p1, int p2, sbyte[] p3);

	void SetTextAt(sbyte p0, sbyte p1, string p2);

	void SetCaption(string p0);

	void SetShortArrays(sbyte p0, sbyte p1, short[] p2, short[] p3);

	void SetShortPair(sbyte p0, short p1, short p2);

	void SetShortRange(sbyte p0, short p1, short p2);

	void SetShortValues(sbyte p0, sbyte p1, short p2, short p3, short p4, sbyte p5);

	void SetShort(sbyte p0, short p1);

	void SetByte(sbyte p0);

	void SetByteValue(sbyte p0);

	void SetIndexByte(int p0, sbyte p1);

	void SetIndexByteAt(int p0, sbyte p1);

	void SetSlot(sbyte p0);

	void SetSlotIndex(int p0, sbyte p1);

	void SetTriple(int p0, int p1, int p2);

	void SetStringPair(string p0, string p1, sbyte p2);

	void SetShortWithSource(short p0, Texture2 p1);

	void SetListWithText(sbyte p0, sbyte p1, ObjectList p2, string p3);
}
