/// <summary>
/// A Player built from an id, name, slot values and experience value, with eul set to true.
/// </summary>
public class ModalScreen : Player
{
    public ModalScreen(int id, string name, short head, short extra, short arm, short body, short back, short gun, int data)
    {
        this.Id = id;
        this.NameText = name;
        this.HeadSlot = head;
        this.ArmSlot = arm;
        this.BodySlot = body;
        this.BackSlot = back;
        this.GunSlot = gun;
        this.Experience = data;
        this.eul = true;
    }
}
