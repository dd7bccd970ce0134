/// <summary>
/// Another table of sbyte constants with no behaviour. Unlike CommandCodes, no two of its 66 names
/// share a value, so each value here maps back to exactly one name. Many values coincide with
/// CommandCodes entries; for example, Code003 to Code006 here are 5 to 8, as are CommandCodes
/// Code003 to Code006. A bare value therefore doesn't show which of the two classes it was taken
/// from.
/// </summary>
public class ExtendedCodes {
	public const sbyte Code001=1;
	public const sbyte Code002=2;
	public const sbyte Code003=5;
	public const sbyte Code004=6;
	public const sbyte Code005=7;
	public const sbyte Code006=8;
	public const sbyte Code007=15;
	public const sbyte Code008=16;
	public const sbyte Code009=19;
	public const sbyte Code010=18;
	public const sbyte Code011=9;
	public const sbyte Code012=11;
	public const sbyte Code013=28;
	public const sbyte Code014=30;
	public const sbyte Code015=31;
	public const sbyte Code016=35;
	public const sbyte Code017=29;
	public const sbyte Code018=36;
	public const sbyte Code019=32;
	public const sbyte Code020=33;
	public const sbyte Code021=34;
	public const sbyte Code022=40;
	public const sbyte Code023=38;
	public const sbyte Code024=39;
	public const sbyte Code025=42;
	public const sbyte Code026=41;
	public const sbyte Code027=43;
	public const sbyte Code028=47;
	public const sbyte Code029=48;
	public const sbyte Code030=20;
	public const sbyte Code031=21;
	public const sbyte Code032=22;
	public const sbyte Code033=23;
	public const sbyte Code034=53;
	public const sbyte Code035=54;
	public const sbyte Code036=58;
	public const sbyte Code037=63;
	public const sbyte Code038=49;
	public const sbyte Code039=25;
	public const sbyte Code040=26;
	public const sbyte Code041=56;
	public const sbyte Code042=60;
	public const sbyte Code043=68;
	public const sbyte Code044=69;
	public const sbyte Code045=70;
	public const sbyte Code046=71;
	public const sbyte Code047=72;
	public const sbyte Code048=73;
	public const sbyte Code049=74;
	public const sbyte Code050=75;
	public const sbyte Code051=77;
	public const sbyte Code052=78;
	public const sbyte Code053=79;
	public const sbyte Code054=80;
	public const sbyte Code055=81;
	public const sbyte Code056=83;
	public const sbyte Code057=84;
	public const sbyte Code058=85;
	public const sbyte Code059=87;
	/// <summary>
	/// 127 is the sbyte maximum, and the entries after it stay below that limit.
	/// </summary>
	public const sbyte Code060=127;
	public const sbyte Code061=94;
	public const sbyte Code062=98;
	public const sbyte Code063=110;
	/// <summary>
	/// The last three entries are negative and read as 254, 252 and 228 when taken as unsigned
	/// bytes.
	/// </summary>
	public const sbyte Code064=-2;
	public const sbyte Code065=-4;
	public const sbyte Code066=-28;
}
