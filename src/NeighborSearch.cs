/// <summary>
/// Picks a target among players that are at or below zero Hp with LeaveState 2 and inside the map,
/// plus an x to move to near it, using static per-id state shared across calls. RecordAttempt
/// counts a try and lifts any block, MarkBlocked excludes an id, and ClearAll resets both, so a
/// target drops out once blocked or after two recorded attempts. ChooseSeedIndex separately picks
/// an item slot from the ratio of current to maximum.
/// </summary>
internal static class NeighborSearch
{
    internal const int KindPrimary = 251;
    internal const int KindSecondary = 252;
    /// <summary>
    /// Squared, these give the 1296 and 1600 thresholds in FindNearestCandidate.
    /// </summary>
    internal const int Spacing = 36;
    internal const int Radius = 40;

    internal static void ClearAll()
    {
        attemptCounts.Clear();
        blockedIds.Clear();
    }

    internal static void RecordAttempt(int id)
    {
        int count;
        // The first attempt stores 1 and later ones add 1.
        attemptCounts[id] = attemptCounts.TryGetValue(id, out count) ? count + 1 : 1;
        blockedIds.Remove(id);
    }

    internal static void MarkBlocked(Player player)
    {
        if (player != null)
        {
            blockedIds.Add(player.Id);
        }
    }

    internal static int ChooseSeedIndex(int current, int maximum, Item[] items)
    {
        // Non-positive values or no item array give -1, meaning no slot.
        if (current <= 0 || maximum <= 0 || items == null)
        {
            return -1;
        }

        int primaryIndex = -1;
        int secondaryIndex = -1;
        // Only the first 100 slots are scanned and only enchanted items count; the first slot of
        // each template id wins.
        for (int i = 0; i < items.Length && i < 100; i++)
        {
            Item item = items[i];
            if (item != null && item.Template != null && item.Enchant > 0)
            {
                if (item.Template.Id == 251 && primaryIndex < 0)
                {
                    primaryIndex = i;
                }

                if (item.Template.Id == 252 && secondaryIndex < 0)
                {
                    secondaryIndex = i;
                }
            }
        }

        // Below a quarter (20 of 100: 80 < 100) the 252 slot is preferred, then the 251 slot, then
        // -1; long math keeps current*4 from overflowing.
        if (current * 4L < maximum)
        {
            if (secondaryIndex < 0)
            {
                return primaryIndex;
            }

            return secondaryIndex;
        }

        // Between a quarter and a half (40 of 100) the 251 slot is returned only when both kinds
        // exist; at half or above nothing is chosen.
        if (current * 2L < maximum && primaryIndex >= 0 && secondaryIndex >= 0)
        {
            return primaryIndex;
        }

        return -1;
    }

    internal static bool IsValidCandidate(Player self, Player target, int width, int height)
    {
        if (self == null || self.Hp <= 0 || self.LeaveState != 0 || target == null || (object)target == (object)self ||
            target.Id < 0 || target.IsConcealed || target.Hp > 0 || target.MaxHp <= 0 || target.LeaveState != 2 || target.PosX < 0 ||
            target.PosX >= width || target.PosY < 0 || target.PosY >= height || blockedIds.Contains(target.Id))
        {
            return false;
        }

        int attempts;
        // A target with no recorded attempt or with one is still valid; two or more exclude it.
        return !attemptCounts.TryGetValue(target.Id, out attempts) || attempts < 2;
    }

    internal static long SquaredDistance(int x, int y, Player player)
    {
        // Widening to long before subtracting and squaring keeps large coordinates from
        // overflowing int.
        long dx = x - (long)player.PosX;
        long dy = y - (long)player.PosY;
        return dx * dx + dy * dy;
    }

    internal static Player FindNearestCandidate(Player self, Player[] players, int range, int width, int height, CellResolver resolveY, out int targetX)
    {
        // targetX stays at self's own x when the result comes from the first pass or is null.
        targetX = self == null ? 0 : self.PosX;
        Player best = null;
        long bestScore = long.MaxValue;
        int bestOffset = int.MaxValue;
        if (self == null || self.Hp <= 0 || self.LeaveState != 0 || players == null)
        {
            return null;
        }

        // range is clamped to 0..96, so 150 becomes 96 and -5 becomes 0.
        range = System.Math.Max(0, System.Math.Min(96, range));
        Player closest = null;
        long closestDistance = long.MaxValue;
        foreach (Player candidate in players)
        {
            if (IsValidCandidate(self, candidate, width, height))
            {
                long distance = SquaredDistance(self.PosX, self.PosY, candidate);
                // First pass: the nearest valid target within 1600 squared (40 units) is returned
                // at once, with no move needed.
                if (distance <= 1600 && distance < closestDistance)
                {
                    closest = candidate;
                    closestDistance = distance;
                }
            }
        }

        if (closest != null)
        {
            return closest;
        }

        foreach (Player candidate in players)
        {
            if (!IsValidCandidate(self, candidate, width, height))
            {
                continue;
            }

            long currentDistance = SquaredDistance(self.PosX, self.PosY, candidate);
            for (int offset = -range; offset <= range; offset++)
            {
                // Only offsets that are multiples of 4, plus the one landing exactly on the
                // target's x, are tried; offset 0 never is.
                if (offset == 0 || ((offset % 4) != 0 && self.PosX + offset != candidate.PosX))
                {
                    continue;
                }

                int x = self.PosX + offset;
                int y;
                // resolveY decides whether column x is usable and supplies its y; false skips the
                // column.
                if (!resolveY(x, out y))
                {
                    continue;
                }

                bool blocked = false;
                foreach (Player other in players)
                {
                    // A spot within 100 units of any living player with IsSpecialSkinA is
                    // rejected.
                    if (other != null && other.Hp > 0 && other.IsSpecialSkinA && SquaredDistance(x, y, other) <= 10000)
                    {
                        blocked = true;
                        break;
                    }
                }

                if (blocked)
                {
                    continue;
                }

                long distance = SquaredDistance(x, y, candidate);
                // The spot must put self strictly closer to the target than its current position
                // does.
                if (distance >= currentDistance)
                {
                    continue;
                }

                // Every spot within 1296 squared (36 units) scores -1, so such spots tie and the
                // smallest absolute offset wins; farther ones rank by distance, e.g. 900 and 1200
                // both score -1 while 2000 beats 2500.
                long score = distance <= 1296 ? -1 : distance;
                int absOffset = System.Math.Abs(offset);
                // On equal score an equal offset does not replace the earlier find, so the first
                // one kept wins.
                if (score > bestScore || (score == bestScore && absOffset >= bestOffset))
                {
                    continue;
                }

                best = candidate;
                bestScore = score;
                bestOffset = absOffset;
                targetX = x;
            }
        }

        return best;
    }

    private static readonly System.Collections.Generic.Dictionary<int, int> attemptCounts =
        new System.Collections.Generic.Dictionary<int, int>();
    private static readonly System.Collections.Generic.HashSet<int> blockedIds = new System.Collections.Generic.HashSet<int>();

    internal delegate bool CellResolver(int x, out int y);
}
