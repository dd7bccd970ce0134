/*
 * Exercises the game's rule helpers through their public static entry points: the shot planner's
 * search and ranking, pack archive reading, seed and nearest-fallen selection, colour and trig
 * tables, integer math, file fallback, asset path folding, text and number formatting, and
 * byte-array reading. The tests share no instance state. NeighborSearch keeps static records, so
 * the test that uses it clears them before and after it runs.
 */
using System;
using System.IO;
using Xunit;

public class RulesTests
{
	/// <summary>
	/// xUnit builds a new instance for each test method, so every test runs after
	/// GameUtil.LoadAssets has been called.
	/// </summary>
	public RulesTests()
	{
		GameUtil.LoadAssets();
	}

	/// <summary>
	/// Every scene puts the target point at (100, 300) in an 800 by 400 field; only the horizontal
	/// push, the shape and the obstacles vary between tests.
	/// </summary>
	private static ShotPlanner.ShotScene Scene(int pushX, int shape, params ShotPlanner.Obstacle[] obstacles)
	{
		return new ShotPlanner.ShotScene { TargetX = 100, TargetY = 300, Width = 800, Height = 400, PushX = pushX, Shape = shape, Obstacles = obstacles };
	}

	/// <summary>
	/// Each body sits at Top 300 and is either a target or an alarm body, never both.
	/// </summary>
	private static ShotPlanner.Obstacle Body(int x, bool target)
	{
		return new ShotPlanner.Obstacle { CenterX = x, Top = 300, HalfWidth = 12, Thickness = 28, Target = target, Alarm = !target };
	}

	/// <summary>
	/// The enumerator only yields progress steps; the result lands in the shared BestShot as a side
	/// effect, so the loop must run to the end. The cancel callback always returns false, so the
	/// whole range of 0 to 180 is searched.
	/// </summary>
	private static ShotPlanner.BestShot Plan(ShotPlanner.ShotScene scene, int maxForce)
	{
		ShotPlanner.BestShot best = new ShotPlanner.BestShot();
		foreach (bool step in ShotPlanner.EnumerateCandidates(scene, 0, 180, maxForce, best, () => false))
		{
		}
		return best;
	}

	[Fact]
	public void ShotPlannerHitsAReachableTargetAndAimsAnewInWind()
	{
		ShotPlanner.ShotScene calm = Scene(0, 0, Body(400, true));
		ShotPlanner.BestShot plan = Plan(calm, 20);
		Assert.True(plan.HasCleanScore);
		Assert.InRange(plan.Angle, 1, 89);
		// A push of 100 must change the chosen angle or force, so the planner cannot reuse the
		// calm-air answer.
		ShotPlanner.ShotScene windy = Scene(100, 0, Body(400, true));
		ShotPlanner.BestShot against = Plan(windy, 20);
		Assert.True(against.HasCleanScore);
		Assert.NotEqual((plan.Angle, plan.Force), (against.Angle, against.Force));
	}

	[Fact]
	public void ShotPlannerFindsNoCleanShotOutOfRangeBesideAFriendOrForAnUnknownShape()
	{
		// A force cap of 4 cannot reach the body at 400; a non-target body 30 units beside it also
		// rules out every clean shot.
		Assert.False(Plan(Scene(0, 0, Body(400, true)), 4).HasCleanScore);
		Assert.False(Plan(Scene(0, 0, Body(400, true), Body(430, false)), 30).HasCleanScore);
		// Shape 3 yields no steps at all, and a cancel callback that already returns true stops
		// the search before its first step.
		Assert.Empty(ShotPlanner.EnumerateCandidates(Scene(0, 3, Body(400, true)), 0, 180, 30, new ShotPlanner.BestShot(), () => false));
		Assert.Empty(ShotPlanner.EnumerateCandidates(Scene(0, 0, Body(400, true)), 0, 180, 30, new ShotPlanner.BestShot(), () => true));
	}

	[Fact]
	public void ShotRankPutsAnyCleanHitBeforeAnyMissAndABlockedHitAmongMisses()
	{
		// Lower rank is better: a clean hit with depth 240 must rank below a zero-distance miss,
		// even when the hit is passed 30 and the miss 2.
		ShotPlanner.ShotResult hit = new ShotPlanner.ShotResult { Scored = true, Points = 1, Depth = 240 };
		ShotPlanner.ShotResult graze = new ShotPlanner.ShotResult { MinDistance = 0 };
		ShotPlanner.ShotResult blocked = new ShotPlanner.ShotResult { Scored = true, Blocked = true, Points = 100, MinDistance = long.MaxValue };
		Assert.True(ShotPlanner.RankResult(hit, 30) < ShotPlanner.RankResult(graze, 2));
		// A blocked hit is ranked as a miss, and with MinDistance at long.MaxValue its rank must
		// equal exactly 1100000002.
		Assert.Equal(1100000002L, ShotPlanner.RankResult(blocked, 2));
	}

	[Fact]
	public void PackArchiveReadsItsFilesAndRefusesATruncatedOrCorruptPack()
	{
		// The last three bytes are the file contents in entry order: "a" expects the first two and
		// "bc" the last one.
		sbyte[] pack = { 2, 1, (sbyte)'a', 0, 2, 2, (sbyte)'b', (sbyte)'c', 0, 1, 10, 11, 12 };
		PackArchive archive = new PackArchive(pack);
		Assert.Equal(new sbyte[] { 10, 11 }, archive.GetFileBytes("a"));
		Assert.Equal(new sbyte[] { 12 }, archive.GetFileBytes("bc"));
		// An unknown name throws, even when it is a prefix of a stored name; a pack one byte short
		// is refused when it is built.
		Assert.Throws<Exception>(() => archive.GetFileBytes("b"));
		Assert.Throws<Exception>(() => new PackArchive(pack[..^1]));
		Assert.ThrowsAny<Exception>(() => new PackArchive(new sbyte[] { 1, -1 }));
	}

	private static Item Seed(short id, int enchant)
	{
		// Only the template id and the enchant level matter to ChooseSeedIndex here; the other
		// ItemInfo fields are placeholders.
		return new Item { Template = new ItemInfo(id, 0, 0, "", "", 0, 1, 1, 1, false), Enchant = enchant };
	}

	[Fact]
	public void SeedIsSecondaryBelowAQuarterAndPrimaryBelowHalfOnlyWhenBothAreHeld()
	{
		Item[] both = { Seed(251, 1), Seed(252, 0), Seed(252, 2), Seed(251, 3) };
		Item[] primary = { Seed(251, 1) };
		// At 24 of 100 the item at index 2 is expected, not index 1. At 25 the item at index 0 is
		// expected over the one at index 3. A lone 251 item answers at 24 but not at 25, and 50 or
		// 0 gives -1 either way.
		Assert.Equal(2, NeighborSearch.ChooseSeedIndex(24, 100, both));
		Assert.Equal(0, NeighborSearch.ChooseSeedIndex(24, 100, primary));
		Assert.Equal(0, NeighborSearch.ChooseSeedIndex(25, 100, both));
		Assert.Equal(-1, NeighborSearch.ChooseSeedIndex(25, 100, primary));
		Assert.Equal(-1, NeighborSearch.ChooseSeedIndex(50, 100, both));
		Assert.Equal(-1, NeighborSearch.ChooseSeedIndex(0, 100, both));
	}

	[Fact]
	public void NearestFallenIsTakenWithinFortyElseReachedWithTheLeastMove()
	{
		NeighborSearch.ClearAll();
		Player self = new Player { Id = 1, Hp = 5, PosX = 100, PosY = 200 };
		Player near = new Player { Id = 2, LeaveState = 2, PosX = 130, PosY = 200 };
		Player far = new Player { Id = 3, LeaveState = 2, PosX = 160, PosY = 200 };
		// self is at 100 with Hp 5; near is 30 away and far is 60 away, both with LeaveState 2,
		// and far is listed first so list order does not decide the pick.
		Player[] all = { self, far, near };
		// The resolver reports flat ground at y 200 for every x, so only horizontal distance
		// matters.
		NeighborSearch.CellResolver flat = (int x, out int y) =>
		{
			y = 200;
			return true;
		};
		Assert.Same(near, NeighborSearch.FindNearestCandidate(self, all, 96, 800, 400, flat, out int targetX));
		// Two recorded attempts on id 2 make near skipped, and far is then reached through target
		// x 124.
		NeighborSearch.RecordAttempt(2);
		NeighborSearch.RecordAttempt(2);
		Assert.Same(far, NeighborSearch.FindNearestCandidate(self, all, 96, 800, 400, flat, out targetX));
		Assert.Equal(124, targetX);
		NeighborSearch.ClearAll();
		// A block mark also skips near, but one later attempt on id 2 brings it back.
		NeighborSearch.MarkBlocked(near);
		Assert.Same(far, NeighborSearch.FindNearestCandidate(self, all, 96, 800, 400, flat, out targetX));
		NeighborSearch.RecordAttempt(2);
		Assert.Same(near, NeighborSearch.FindNearestCandidate(self, all, 96, 800, 400, flat, out targetX));
		NeighborSearch.ClearAll();
	}

	[Fact]
	public void YuvConversionOfKnownColoursIgnoresAlpha()
	{
		// The top byte of the input is ignored: 0xFF0000FF converts the same way its low 24 bits
		// would.
		Assert.Equal(0x008080, YuvConverter.ConvertToYuv(0));
		Assert.Equal(76 << 16 | 84 << 8 | 255, YuvConverter.ConvertToYuv(0xFF0000));
		Assert.Equal(29 << 16 | 255 << 8 | 107, YuvConverter.ConvertToYuv(unchecked((int)0xFF0000FF)));
	}

	[Fact]
	public void TrigTablesFollowTheQuadrantsOnTheScaleOf1024()
	{
		// Sin and Cos return values scaled so that 1024 means 1. Angles wrap modulo 360, so -30
		// matches 330 and 390 matches 30.
		Assert.Equal(new[] { 0, 512, 1024, 512, 0, -512, -1024, -512, -512, 512 }, new[] { GameUtil.Sin(0), GameUtil.Sin(30), GameUtil.Sin(90), GameUtil.Sin(150), GameUtil.Sin(180), GameUtil.Sin(210), GameUtil.Sin(270), GameUtil.Sin(330), GameUtil.Sin(-30), GameUtil.Sin(390) });
		Assert.Equal(new[] { 1024, 512, 0, -512, -1024, -512, 512 }, new[] { GameUtil.Cos(0), GameUtil.Cos(60), GameUtil.Cos(90), GameUtil.Cos(120), GameUtil.Cos(180), GameUtil.Cos(240), GameUtil.Cos(300) });
		Assert.Equal(new[] { 45, 135, 225, 315, 90, 270 }, new[] { GameUtil.Atan2Degrees(10, 10), GameUtil.Atan2Degrees(-10, 10), GameUtil.Atan2Degrees(-10, -10), GameUtil.Atan2Degrees(10, -10), GameUtil.Atan2Degrees(0, 5), GameUtil.Atan2Degrees(0, -5) });
		// AngleDifference is the signed shortest turn from the first angle to the second: 350 to
		// 10 is +20, and the reverse is -20.
		Assert.Equal(20, GameUtil.AngleDifference(350, 10));
		Assert.Equal(-20, GameUtil.AngleDifference(10, 350));
	}

	[Fact]
	public void IntegerMathKeepsSignsAndFloorsRoots()
	{
		Assert.Equal(new[] { 7, 7, 0 }, new[] { GameUtil.Abs(-7), MathHelper.Abs(7), MathHelper.Abs(0) });
		// IntegerSqrt floors (10 gives 3), holds at int.MaxValue without overflow, and returns -1
		// for negative input.
		Assert.Equal(new[] { 3, 46340, -1, 1 }, new[] { MathHelper.IntegerSqrt(10), MathHelper.IntegerSqrt(int.MaxValue), MathHelper.IntegerSqrt(-1), MathHelper.IntegerSqrt(1) });
		Assert.Equal(81, MathHelper.Power(3, 4));
		// Groups of three digits are joined with dots; numbers under 1000 are left ungrouped.
		Assert.Equal("1.002.003", GameUtil.FormatGrouped(1002003));
		Assert.Equal("999", GameUtil.FormatGrouped(999));
	}

	[Fact]
	public void LoadOrCopyFileRefusesPathsAndFallsBackUnderTheLegacyName()
	{
		string root = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));
		string folder = Path.Combine(root, "a"), fallback = Path.Combine(root, "b");
		Directory.CreateDirectory(fallback);
		File.WriteAllBytes(Path.Combine(fallback, "armyUser"), new byte[] { 7 });
		// Any name that climbs out of the folder with ".." is refused, as is a name the fallback
		// does not know.
		Assert.Null(GameDataFiles.LoadOrCopyFile(folder, "../b/armyUser", fallback));
		Assert.Null(GameDataFiles.LoadOrCopyFile(folder, "..", fallback));
		Assert.Null(GameDataFiles.LoadOrCopyFile(folder, "other", fallback));
		// The fallback copy is stored under "armyUser", and the call copies it into the folder,
		// which did not exist before.
		Assert.Equal(new byte[] { 7 }, GameDataFiles.LoadOrCopyFile(folder, "ptdcUser", fallback));
		Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(Path.Combine(folder, "ptdcUser")));
		Directory.Delete(root, true);
	}

	[Fact]
	public void AssetPathsFoldIntoOldKeysAndResolveThroughTheTable()
	{
		// Normalizing lowercases, uses forward slashes, drops a leading slash and the .png
		// extension, and folds the newer folder layouts into the older keys. A path already in
		// that form is returned unchanged.
		Assert.Equal("res/gui/x3/fog1", AssetPathMapper.NormalizePath("\\res\\x3\\gui2\\fog1.PNG"));
		Assert.Equal("res/gui/battle/ufo", AssetPathMapper.NormalizePath("res/ui/battle/ufo.png"));
		Assert.Equal("res/x5/gui/a", AssetPathMapper.NormalizePath("res/x5/gui/a"));
		Assert.Equal(new[] { "res/x1/gui/angle" }, AssetPathMapper.ResolveCandidatePaths("res/x1/gui2/angle.png"));
		Assert.Equal(new[] { "res/gui/shop/tab" }, AssetPathMapper.ResolveCandidatePaths("res/ui/shop/tab"));
		// ResolvePrimaryPath maps the other way, from the older keys to the newer gui2 layout.
		Assert.Equal("res/x1/gui2/bar", AssetPathMapper.ResolvePrimaryPath("/RES/GUI/x1/Bar.png"));
		Assert.Equal("res/x1/gui2/angle", AssetPathMapper.ResolvePrimaryPath("res/x1/gui2/angle"));
	}

	[Fact]
	public void GemWordsBecomeDiamondsExceptForGemLevelsAndGemActions()
	{
		// A quantity before the gem word gets the diamond phrase. A gem word followed by a level
		// or by an action phrase is left as it is.
		Assert.Equal("1.200 kim cương", GemTextNormalizer.ReplaceGemWithDiamond("1.200 Ngọc tím"));
		Assert.Equal("5 ngọc cấp 3", GemTextNormalizer.ReplaceGemWithDiamond("5 ngọc cấp 3"));
		Assert.Equal("Hãy nạp kim cương", GemTextNormalizer.ReplaceGemWithDiamond("Hãy nạp ngọc"));
		Assert.Equal("Không đủ kim cương", GemTextNormalizer.ReplaceGemWithDiamond("Không đủ ngọc"));
		Assert.Equal("thiếu ngọc để ép", GemTextNormalizer.ReplaceGemWithDiamond("thiếu ngọc để ép"));
		Assert.Equal("Mua bằng kim cương", GemTextNormalizer.ReplaceGemWithDiamond("Mua bằng lượng"));
		// IsGemCurrency ignores case.
		Assert.True(GemTextNormalizer.IsGemCurrency("NGỌC TÍM"));
		Assert.False(GemTextNormalizer.IsGemCurrency("Vàng"));
	}

	[Fact]
	public void NumbersAndDurationsFormatAtTheirBoundaries()
	{
		// Below 100000 the number is grouped with dots. From there the K, M and B suffixes keep
		// one decimal at most, which is cut rather than rounded (999999 gives 999.9K), and a whole
		// value drops ".0".
		Assert.Equal(new[] { "99.999", "100K", "999.9K", "2M", "-150K", "1.5B" }, new[] { CurrencyFormat.FormatNumber(99999, false), CurrencyFormat.FormatNumber(100000, false), CurrencyFormat.FormatNumber(999999, false), CurrencyFormat.FormatNumber(2000000, true), CurrencyFormat.FormatNumber(-150000, false), CurrencyFormat.FormatNumber(1500000000, false) });
		Assert.Equal(new[] { "-1.234.567", "123", "" }, new[] { FormatUtils.FormatThousands("-1234567"), FormatUtils.FormatThousands("123"), FormatUtils.FormatThousands("") });
		// Under an hour the result is mm:ss. Past an hour seconds are dropped (3725 gives "1h2'"),
		// and 90000 seconds gives one day and one hour.
		Assert.Equal(new[] { "02:05", "1h2'", "1d1h" }, new[] { FormatUtils.FormatDuration(125), FormatUtils.FormatDuration(3725), FormatUtils.FormatDuration(90000) });
		// Thirty seconds still shows one minute, and 125 seconds shows two.
		Assert.Equal(new[] { "1ph", "2ph" }, new[] { FormatUtils.FormatDurationPh(30), FormatUtils.FormatDurationPh(125) });
		Assert.Equal(new[] { "1.005", "0" }, new[] { FormatUtils.FormatMilliseconds(1005), FormatUtils.FormatMilliseconds(0) });
		// Empty fields between separators are kept.
		Assert.Equal(new[] { "a", "", "b" }, FormatUtils.SplitString("a,,b", ","));
	}

	[Fact]
	public void ByteArrayLengthMustFitTheRemainingBytes()
	{
		Assert.Equal(new sbyte[] { 5, 6 }, FormatUtils.ReadByteArray(new ByteReader(new sbyte[] { 0, 0, 0, 2, 5, 6 })));
		// A declared length larger than the bytes left, or a negative one, yields null instead of
		// a partial array.
		Assert.Null(FormatUtils.ReadByteArray(new ByteReader(new sbyte[] { 0, 0, 0, 9, 5 })));
		Assert.Null(FormatUtils.ReadByteArray(new ByteReader(new sbyte[] { -1, -1, -1, -1 })));
	}
}
