/*
 * A data record for a unit: scalar fields, fixed-length per-slot arrays and static name and id
 * tables. ResetStats and ClearDamage reset the stat, damage and healing arrays, two methods format
 * Count with the currency label, and the On* hooks are empty.
 */
using System;
public class UnitData
{
    public string Name;
    public int Level;
    public int Experience;
    public int Strength;
    public int Power;
    public int Armor;
    public sbyte Kind;
    public short ImageId;
    public int Price;
    public string Title;
    public int Money;
    public sbyte Gender;
    public short HeadId;
    public sbyte State;
    public sbyte Flags;
    public bool IsAlive;
    public bool IsVisible;
    public int Count;
    public int Rank;
    public int Score;
    public ObjectList Items;
    public bool IsEquipped;
    public int Slot;
    public sbyte Tier;
    public sbyte Quality;
    public static string[] Names;
    public static int[] Ids;
    public Texture2 Icon;
    public static int TotalCount;
    public string Description;
    public string Tooltip;
    /// <summary>
    /// Owner starts at -1, Faction at 1 and Stance at 2 until they are assigned.
    /// </summary>
    public int Owner = -1;
    public sbyte Faction = 1;
    public sbyte Stance = 2;
    public short[][] Skills = new short[10][];
    public short[][] Effects = new short[10][];
    public short[] Cooldowns = new short[10];
    public short[] Stats = new short[5];
    public sbyte[] Resistances = new sbyte[5];
    public sbyte[] Weaknesses = new sbyte[5];
    public int[] Damage = new int[5];
    public int[] Healing = new int[5];
    public Insets Inventory = new Insets();
    /// <summary>
    /// BaseStats has six entries, but ResetStats copies only the first five, one per Stats entry.
    /// </summary>
    public short[] BaseStats = new short[6];
    public sbyte[] BaseResistances = new sbyte[6];
    public string[] Labels = new string[5];
    public int[] Values = new int[5];
    /// <summary>
    /// Copies BaseStats into Stats and zeroes Damage and Healing for each Stats index. It relies on
    /// BaseStats, Damage and Healing having at least Stats.Length entries (6, 5 and 5 here).
    /// </summary>
    public void ResetStats()
    {
        for (int i = 0; i < this.Stats.Length; i++)
        {
            this.Stats[i] = this.BaseStats[i];
            this.Damage[i] = 0;
            this.Healing[i] = 0;
        }
    }
    public void OnEnter()
    {
    }
    public void OnExit()
    {
    }
    public void OnUpdate()
    {
    }
    public string GetCountLabel()
    {
        // Both count methods return the same text: Count followed by Strings.CurrencyLabel().
        return this.Count.ToString() + Strings.CurrencyLabel();
    }
    public string GetCountText()
    {
        return this.Count.ToString() + Strings.CurrencyLabel();
    }
    /// <summary>
    /// Zeroes the first five Damage and Healing entries and leaves Stats untouched.
    /// </summary>
    public void ClearDamage()
    {
        for (int i = 0; i < 5; i++)
        {
            this.Damage[i] = 0;
            this.Healing[i] = 0;
        }
    }
    public void OnDeath()
    {
    }
    public int GetLevel()
    {
        return this.Level;
    }
}
