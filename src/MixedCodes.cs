/// <summary>
/// More constant code values, declared as short up to Code054 and for Code056, and as sbyte for
/// Code055 and from Code057 on. A short constant needs an explicit cast to go into an sbyte or
/// byte, while the sbyte ones widen to short or int without one. Large stretches repeat
/// CommandCodes value for value. Code001 to Code010 match CommandCodes Code001 to Code010, Code070
/// to Code091 match its Code056 to Code077, and Code103 to Code124 match its Code084 to Code105.
/// </summary>
public class MixedCodes {
	public const short Code001=3;
	public const short Code002=4;
	public const short Code003=5;
	public const short Code004=6;
	public const short Code005=7;
	public const short Code006=8;
	public const short Code007=12;
	public const short Code008=14;
	public const short Code009=16;
	public const short Code010=19;
	public const short Code011=9;
	public const short Code012=10;
	public const short Code013=11;
	public const short Code014=25;
	public const short Code015=26;
	public const short Code016=31;
	public const short Code017=34;
	public const short Code018=29;
	public const short Code019=36;
	public const short Code020=32;
	public const short Code021=33;
	public const short Code022=37;
	public const short Code023=40;
	public const short Code024=42;
	public const short Code025=43;
	public const short Code026=45;
	public const short Code027=46;
	public const short Code028=48;
	public const short Code029=47;
	public const short Code030=50;
	public const short Code031=51;
	public const short Code032=52;
	public const short Code033=20;
	public const short Code034=21;
	public const short Code035=22;
	public const short Code036=23;
	public const short Code037=24;
	public const short Code038=64;
	/// <summary>
	/// Code039 and Code040 repeat 25 and 26 from Code014 and Code015, just as Code038 repeats the
	/// 64 of Code053.
	/// </summary>
	public const short Code039=25;
	public const short Code040=26;
	public const short Code041=60;
	public const short Code042=51;
	public const short Code043=53;
	public const short Code044=59;
	public const short Code045=68;
	public const short Code046=69;
	public const short Code047=70;
	public const short Code048=71;
	public const short Code049=72;
	public const short Code050=73;
	public const short Code051=74;
	public const short Code052=63;
	public const short Code053=64;
	public const short Code054=75;
	/// <summary>
	/// The type switches to sbyte here and back to short for Code056. The value 76 fits either
	/// type, so only the cast rules differ.
	/// </summary>
	public const sbyte Code055=76;
	public const short Code056=78;
	public const sbyte Code057=81;
	public const sbyte Code058=82;
	public const sbyte Code059=84;
	public const sbyte Code060=86;
	public const sbyte Code061=88;
	public const sbyte Code062=89;
	/// <summary>
	/// Code063 is -90, the first negative entry, and reads 166 as an unsigned byte.
	/// </summary>
	public const sbyte Code063=-90;
	/// <summary>
	/// Code064 to Code069 restart at 0 and run to 5, so Code067 to Code069 share 3, 4 and 5 with
	/// Code001 to Code003.
	/// </summary>
	public const sbyte Code064=0;
	public const sbyte Code065=1;
	public const sbyte Code066=2;
	public const sbyte Code067=3;
	public const sbyte Code068=4;
	public const sbyte Code069=5;
	public const sbyte Code070=92;
	public const sbyte Code071=93;
	public const sbyte Code072=95;
	public const sbyte Code073=96;
	public const sbyte Code074=97;
	public const sbyte Code075=99;
	public const sbyte Code076=100;
	public const sbyte Code077=101;
	public const sbyte Code078=102;
	public const sbyte Code079=103;
	public const sbyte Code080=104;
	public const sbyte Code081=105;
	public const sbyte Code082=106;
	public const sbyte Code083=107;
	public const sbyte Code084=108;
	public const sbyte Code085=109;
	public const sbyte Code086=110;
	public const sbyte Code087=111;
	public const sbyte Code088=112;
	public const sbyte Code089=113;
	public const sbyte Code090=114;
	public const sbyte Code091=115;
	public const sbyte Code092=116;
	public const sbyte Code093=117;
	/// <summary>
	/// Code092 to Code095 (116 to 119) continue past 115, where the matching CommandCodes run
	/// stops.
	/// </summary>
	public const sbyte Code094=118;
	public const sbyte Code095=119;
	/// <summary>
	/// -120 reads 136 as an unsigned byte. The run then resumes at 121 and climbs to 126.
	/// </summary>
	public const sbyte Code096=-120;
	public const sbyte Code097=121;
	public const sbyte Code098=122;
	public const sbyte Code099=123;
	public const sbyte Code100=124;
	public const sbyte Code101=125;
	public const sbyte Code102=126;
	public const sbyte Code103=17;
	public const sbyte Code104=27;
	public const sbyte Code105=80;
	public const sbyte Code106=59;
	public const sbyte Code107=-3;
	public const sbyte Code108=-5;
	public const sbyte Code109=-6;
	public const sbyte Code110=-7;
	public const sbyte Code111=-10;
	public const sbyte Code112=-4;
	public const sbyte Code113=-12;
	public const sbyte Code114=-14;
	public const sbyte Code115=-17;
	public const sbyte Code116=-18;
	public const sbyte Code117=-19;
	public const sbyte Code118=-21;
	public const sbyte Code119=-22;
	public const sbyte Code120=-23;
	public const sbyte Code121=-24;
	public const sbyte Code122=-25;
	public const sbyte Code123=-100;
	public const sbyte Code124=-26;
}
