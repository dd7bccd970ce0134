/*
 * Keeps the weapon tier table and the label strings for the shop, equipment and workshop views,
 * and both can be replaced at run time. Lookups map an item to a tier through its weapon level for
 * category 5, or otherwise through a suffix such as "II" at the end of its title. The table starts
 * as five defaults. It changes only when TryLoadConfiguration passes a full validation, or when
 * ResetDefaults restores it. The presentation changes only through TrySetPresentation or
 * ResetDefaults.
 */
using System;
using System.Collections.Generic;

public static class WeaponTiers
{
    [Serializable]
    public class Presentation
    {
        public string[] shopTabs;
        public string[] equipmentSlots;
        public string[] workshopModes;
    }

    [Serializable]
    public class Tier
    {
        public int Id;
        public int weaponLevel;
        public int maxEnhancement;
        public string suffix;
    }

    [Serializable]
    public class Configuration
    {
        public int version;
        public Tier[] ranks;
        public int[] upgradeChances;
    }

    static Presentation _presentation;

    /// <summary>
    /// Ordered so each index equals Id - 1, with maxEnhancement rising strictly; GetMaxEnhancement
    /// and HighestMaxEnhancement depend on both rules.
    /// </summary>
    static Tier[] _tiers;

    public static Presentation CurrentPresentation
    {
        get
        {
            return _presentation;
        }
        private set
        {
            _presentation = value;
        }
    }

    /// <summary>
    /// Keeps the current presentation unless the new one has exactly seven slots and three modes;
    /// shop tabs are not checked.
    /// </summary>
    public static void TrySetPresentation(Presentation presentation)
    {
        if (presentation == null
            || presentation.equipmentSlots == null || presentation.equipmentSlots.Length != 7
            || presentation.workshopModes == null || presentation.workshopModes.Length != 3)
        {
            return;
        }

        CurrentPresentation = presentation;
    }

    static WeaponTiers()
    {
        _presentation = new Presentation()
        {
            equipmentSlots = new string[7],
            workshopModes = new string[3]
        };
        ResetDefaults();
    }

    public static void ResetDefaults()
    {
        CurrentPresentation = new Presentation()
        {
            equipmentSlots = new string[7],
            // Empty until the server's display arrives (the reply to the query EquipmentUpgradeView.Open sends).
            workshopModes = new string[] { string.Empty, string.Empty, string.Empty }
        };
        _tiers = new Tier[]
        {
            new Tier() { Id = 1, suffix = "I", weaponLevel = 1, maxEnhancement = 2 },
            new Tier() { Id = 2, suffix = "II", weaponLevel = 2, maxEnhancement = 4 },
            new Tier() { Id = 3, suffix = "III", weaponLevel = 3, maxEnhancement = 7 },
            new Tier() { Id = 4, suffix = "IV", weaponLevel = 4, maxEnhancement = 10 },
            new Tier() { Id = 5, suffix = "V", weaponLevel = 5, maxEnhancement = 14 }
        };
    }

    public static int TierCount { get { return _tiers.Length; } }
    public static int HighestMaxEnhancement { get { return _tiers[_tiers.Length - 1].maxEnhancement; } }

    /// <summary>
    /// Tiers are numbered from 1, so with the defaults GetMaxEnhancement(3) is 7 and anything
    /// outside 1..5 gives 0.
    /// </summary>
    public static int GetMaxEnhancement(int tier)
    {
        if (tier < 1 || tier > _tiers.Length)
            return 0;
        return _tiers[tier - 1].maxEnhancement;
    }

    public static int GetTierId(ItemInfo item)
    {
        if (item == null || !item.IsWearable)
            return 0;
        // Special weapons count as tier 4, or as the top tier when fewer than four tiers are
        // loaded.
        if (IsSpecialWeapon(item))
            return Math.Min(4, TierCount);
        foreach (Tier t in _tiers)
        {
            // The space before the suffix stops a title such as "Cannon III" from matching tier I,
            // and the first tier that matches wins.
            if (item.Category == 5)
            {
                if (item.SubCategory >= 0 && item.SubCategory <= 9 && item.Tier == t.weaponLevel)
                    return t.Id;
            }
            else if ((item.Title ?? "").Trim().EndsWith(" " + t.suffix, StringComparison.Ordinal))
                return t.Id;
        }
        return 0;
    }

    public static bool IsSpecialWeapon(ItemInfo item)
    {
        if (item == null)
            return false;
        // A category 5 item is special only for ids 391 through 401. A category 0 item is special
        // when its title carries no tier suffix, including a null title, and items of other
        // categories never are.
        if (item.Category == 5)
            return item.Id >= 391 && item.Id <= 401;
        if (item.Category != 0)
            return false;
        foreach (Tier t in _tiers)
        {
            if ((item.Title ?? "").Trim().EndsWith(" " + t.suffix, StringComparison.Ordinal))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Rejects the whole configuration and leaves the current table untouched if any check fails.
    /// </summary>
    public static bool TryLoadConfiguration(Configuration config)
    {
        if (config == null || config.version != 1 || config.ranks == null
            || config.ranks.Length < 1 || config.ranks.Length > 127
            || config.upgradeChances == null)
        {
            return false;
        }

        int prev = 0;
        HashSet<string> suffixes = new HashSet<string>();
        HashSet<int> levels = new HashSet<int>();
        foreach (Tier t in config.ranks)
        {
            // Each tier must sit at index Id - 1, checked by reference, so a tier object listed
            // twice is caught by the suffix set. Suffixes and weapon levels must be unique, levels
            // must fall in 1..127, and maxEnhancement must rise strictly up to 127.
            if (t == null || t.Id < 1 || t.Id > config.ranks.Length
                || !ReferenceEquals(config.ranks[t.Id - 1], t)
                || string.IsNullOrEmpty(t.suffix) || !suffixes.Add(t.suffix)
                || t.weaponLevel < 1 || t.weaponLevel > 127 || !levels.Add(t.weaponLevel)
                || t.maxEnhancement <= prev || t.maxEnhancement > 127)
            {
                return false;
            }
            // Suffix characters may only be uppercase A to Z or digits.
            foreach (char ch in t.suffix)
            {
                if (((ch < 'A' || ch > 'Z') && (ch < '0' || ch > '9')))
                    return false;
            }
            prev = t.maxEnhancement;
        }
        // Needs one chance for each value from 0 to the highest maxEnhancement, with the first
        // entry 0 and every entry in 0..100; a top value of 14 needs 15 entries.
        if (config.upgradeChances.Length != prev + 1 || config.upgradeChances[0] != 0)
            return false;
        foreach (int chance in config.upgradeChances)
        {
            if (chance < 0 || chance > 100)
                return false;
        }

        // Copies each tier into a new object so later edits to config cannot change the live
        // table, which is then swapped in with a single assignment.
        Tier[] chain = new Tier[config.ranks.Length];
        for (int i = 0; i < chain.Length; i++)
        {
            Tier r = config.ranks[i];
            chain[i] = new Tier()
            {
                Id = r.Id,
                suffix = r.suffix,
                weaponLevel = r.weaponLevel,
                maxEnhancement = r.maxEnhancement
            };
        }
        _tiers = chain;
        return true;
    }
}
