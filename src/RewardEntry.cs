/// <summary>
/// Plain data record for one reward: identity, display, cost and level fields.
/// </summary>
public class RewardEntry
{
    public int Id;
    public string Title;
    public Texture2 Icon;
    public int Cost;
    public int Level;
    public int Rank;

}
