/// <summary>
/// One group of slots of a given kind. The constructor sizes Slots by kind: 0 gets 4, 1 and 2 get
/// 10, 3 gets 7, 4 gets 2, 5 gets 1, and any other kind leaves Slots null. Slot entries start null.
/// </summary>
public class SlotGroup
{
    public int Kind;
    public SlotData[] Slots;
    public SlotGroup(int kind)
    {
        this.Kind = kind;
        if (this.Kind == 0)
        {
            this.Slots = new SlotData[4];
        }
        if (this.Kind == 1)
        {
            this.Slots = new SlotData[10];
        }
        if (this.Kind == 2)
        {
            this.Slots = new SlotData[10];
        }
        if (this.Kind == 3)
        {
            this.Slots = new SlotData[7];
        }
        if (this.Kind == 4)
        {
            this.Slots = new SlotData[2];
        }
        if (this.Kind == 5)
        {
            this.Slots = new SlotData[1];
        }
    }
}
