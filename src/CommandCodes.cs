/// <summary>
/// Named sbyte constants and nothing else, with no fields, methods or state. Each const is compiled
/// into its callers as a fixed value between -128 and 127. Declaration order doesn't follow value
/// order, and several names share one value: 3 appears as Code001, Code053 and Code220. So a value
/// read back can't by itself tell which name produced it. Negative entries stand for the upper half
/// of a byte when the same eight bits are read unsigned; for example, -102 becomes 256 - 102 = 154.
/// </summary>
public class CommandCodes {
	public const sbyte Code001=3;
	public const sbyte Code002=4;
	public const sbyte Code003=5;
	public const sbyte Code004=6;
	public const sbyte Code005=7;
	public const sbyte Code006=8;
	public const sbyte Code007=12;
	public const sbyte Code008=14;
	public const sbyte Code009=16;
	public const sbyte Code010=19;
	public const sbyte Code011=11;
	public const sbyte Code012=25;
	public const sbyte Code013=26;
	public const sbyte Code014=31;
	public const sbyte Code015=34;
	public const sbyte Code016=36;
	public const sbyte Code017=32;
	public const sbyte Code018=33;
	public const sbyte Code019=37;
	public const sbyte Code020=40;
	/// <summary>
	/// As a byte this is 154. Comparing it with a raw byte needs a cast on one side, since sbyte
	/// -102 and byte 154 become different ints when promoted.
	/// </summary>
	public const sbyte Code021=-102;
	public const sbyte Code022=43;
	public const sbyte Code023=45;
	public const sbyte Code024=10;
	public const sbyte Code025=48;
	public const sbyte Code026=47;
	public const sbyte Code027=50;
	public const sbyte Code028=52;
	public const sbyte Code029=20;
	public const sbyte Code030=51;
	public const sbyte Code031=53;
	public const sbyte Code032=59;
	public const sbyte Code033=69;
	public const sbyte Code034=70;
	public const sbyte Code035=71;
	public const sbyte Code036=72;
	public const sbyte Code037=73;
	public const sbyte Code038=74;
	public const sbyte Code039=63;
	public const sbyte Code040=64;
	public const sbyte Code041=75;
	public const sbyte Code042=76;
	public const sbyte Code043=78;
	public const sbyte Code044=81;
	public const sbyte Code045=82;
	public const sbyte Code046=84;
	public const sbyte Code047=86;
	public const sbyte Code048=88;
	public const sbyte Code049=89;
	/// <summary>
	/// Code050 to Code055 restart at 0 and run to 5, so Code053 to Code055 repeat the values of
	/// Code001 to Code003 (3, 4, 5). A switch can hold a case for only one name per value, because
	/// duplicate case labels don't compile.
	/// </summary>
	public const sbyte Code050=0;
	public const sbyte Code051=1;
	public const sbyte Code052=2;
	public const sbyte Code053=3;
	public const sbyte Code054=4;
	public const sbyte Code055=5;
	public const sbyte Code056=92;
	public const sbyte Code057=93;
	public const sbyte Code058=95;
	public const sbyte Code059=96;
	public const sbyte Code060=97;
	public const sbyte Code061=99;
	public const sbyte Code062=100;
	public const sbyte Code063=101;
	public const sbyte Code064=102;
	public const sbyte Code065=103;
	public const sbyte Code066=104;
	public const sbyte Code067=105;
	public const sbyte Code068=106;
	public const sbyte Code069=107;
	public const sbyte Code070=108;
	public const sbyte Code071=109;
	public const sbyte Code072=110;
	public const sbyte Code073=111;
	public const sbyte Code074=112;
	public const sbyte Code075=113;
	public const sbyte Code076=114;
	public const sbyte Code077=115;
	public const sbyte Code078=119;
	public const sbyte Code079=-71;
	public const sbyte Code080=123;
	public const sbyte Code081=124;
	public const sbyte Code082=125;
	public const sbyte Code083=126;
	public const sbyte Code084=17;
	public const sbyte Code085=27;
	public const sbyte Code086=80;
	/// <summary>
	/// Holds 59, the same value as Code032, so the two names can't be told apart in any comparison.
	/// </summary>
	public const sbyte Code087=59;
	public const sbyte Code088=-3;
	public const sbyte Code089=-5;
	public const sbyte Code090=-6;
	public const sbyte Code091=-7;
	public const sbyte Code092=-10;
	public const sbyte Code093=-4;
	public const sbyte Code094=-12;
	public const sbyte Code095=-14;
	public const sbyte Code096=-17;
	public const sbyte Code097=-18;
	public const sbyte Code098=-19;
	public const sbyte Code099=-21;
	public const sbyte Code100=-22;
	public const sbyte Code101=-23;
	public const sbyte Code102=-24;
	public const sbyte Code103=-25;
	/// <summary>
	/// This -100 sits inside the run of small negatives from Code088 to Code105. As an unsigned
	/// byte it reads 156.
	/// </summary>
	public const sbyte Code104=-100;
	public const sbyte Code105=-26;
	/// <summary>
	/// Another low run starts here (1, 2, 6, 7, 8, ...) and overlaps values declared above; 6, for
	/// instance, is both Code004 and Code108.
	/// </summary>
	public const sbyte Code106=1;
	public const sbyte Code107=2;
	public const sbyte Code108=6;
	public const sbyte Code109=7;
	public const sbyte Code110=8;
	public const sbyte Code111=15;
	public const sbyte Code112=16;
	public const sbyte Code113=18;
	public const sbyte Code114=9;
	public const sbyte Code115=28;
	public const sbyte Code116=30;
	public const sbyte Code117=31;
	public const sbyte Code118=35;
	public const sbyte Code119=29;
	public const sbyte Code120=32;
	public const sbyte Code121=33;
	public const sbyte Code122=34;
	public const sbyte Code123=38;
	public const sbyte Code124=39;
	public const sbyte Code125=41;
	public const sbyte Code126=43;
	public const sbyte Code127=47;
	public const sbyte Code128=21;
	public const sbyte Code129=22;
	public const sbyte Code130=23;
	public const sbyte Code131=54;
	public const sbyte Code132=58;
	public const sbyte Code133=24;
	public const sbyte Code134=49;
	public const sbyte Code135=25;
	public const sbyte Code136=26;
	public const sbyte Code137=56;
	public const sbyte Code138=60;
	public const sbyte Code139=-28;
	public const sbyte Code140=77;
	public const sbyte Code141=79;
	public const sbyte Code142=80;
	public const sbyte Code143=83;
	public const sbyte Code144=84;
	public const sbyte Code145=85;
	public const sbyte Code146=87;
	/// <summary>
	/// 127 is the largest value an sbyte can hold, so every code above it in this class is written
	/// as a negative number.
	/// </summary>
	public const sbyte Code147=127;
	public const sbyte Code148=-2;
	/// <summary>
	/// Same value as Code093. Read as unsigned bytes, the -2 above and this -4 are 254 and 252.
	/// </summary>
	public const sbyte Code149=-4;
	public const sbyte Code150=-29;
	public const sbyte Code151=-30;
	public const sbyte Code152=-31;
	public const sbyte Code153=-38;
	public const sbyte Code154=-112;
	public const sbyte Code155=-32;
	public const sbyte Code156=-33;
	public const sbyte Code157=-34;
	public const sbyte Code158=-35;
	public const sbyte Code159=-36;
	public const sbyte Code160=-42;
	public const sbyte Code161=-37;
	public const sbyte Code162=-40;
	public const sbyte Code163=-41;
	public const sbyte Code164=-43;
	public const sbyte Code165=-44;
	public const sbyte Code166=-47;
	public const sbyte Code167=-46;
	/// <summary>
	/// Code166 also holds -47, so these two names are the same code in every comparison.
	/// </summary>
	public const sbyte Code168=-47;
	public const sbyte Code169=-48;
	public const sbyte Code170=-99;
	public const sbyte Code171=-45;
	public const sbyte Code172=-50;
	public const sbyte Code173=-51;
	public const sbyte Code174=-52;
	public const sbyte Code175=-53;
	public const sbyte Code176=-54;
	public const sbyte Code177=-55;
	public const sbyte Code178=-60;
	public const sbyte Code179=-61;
	public const sbyte Code180=-57;
	public const sbyte Code181=-70;
	public const sbyte Code182=-58;
	public const sbyte Code183=-59;
	public const sbyte Code184=-63;
	public const sbyte Code185=-64;
	public const sbyte Code186=-65;
	public const sbyte Code187=-62;
	public const sbyte Code188=-92;
	public const sbyte Code189=-66;
	public const sbyte Code190=-67;
	public const sbyte Code191=-90;
	public const sbyte Code192=-91;
	public const sbyte Code193=-111;
	public const sbyte Code194=-110;
	public const sbyte Code195=-109;
	public const sbyte Code196=-108;
	public const sbyte Code197=-107;
	public const sbyte Code198=-106;
	public const sbyte Code199=-105;
	public const sbyte Code200=-103;
	public const sbyte Code201=-113;
	public const sbyte Code202=-114;
	public const sbyte Code203=-115;
	public const sbyte Code204=-116;
	public const sbyte Code205=-104;
	public const sbyte Code206=-117;
	public const sbyte Code207=-118;
	public const sbyte Code208=-119;
	/// <summary>
	/// Zero also appears as Code050 and again as Code217, so a zero byte matches three names in
	/// this class.
	/// </summary>
	public const sbyte Code209=0;
	public const sbyte Code210=121;
	public const sbyte Code211=122;
	public const sbyte Code212=-121;
	public const sbyte Code213=-126;
	public const sbyte Code214=-122;
	public const sbyte Code215=-68;
	public const sbyte Code216=-98;
	/// <summary>
	/// Code217 to Code232 count from 0 to 16 with 6 left out: Code222 is 5 and Code223 jumps to 7.
	/// </summary>
	public const sbyte Code217=0;
	public const sbyte Code218=1;
	public const sbyte Code219=2;
	public const sbyte Code220=3;
	public const sbyte Code221=4;
	public const sbyte Code222=5;
	public const sbyte Code223=7;
	public const sbyte Code224=8;
	public const sbyte Code225=9;
	public const sbyte Code226=10;
	public const sbyte Code227=11;
	public const sbyte Code228=12;
	public const sbyte Code229=13;
	public const sbyte Code230=14;
	public const sbyte Code231=15;
	public const sbyte Code232=16;
	public const sbyte Code233=43;
	public const sbyte Code234=-89;
	public const sbyte Code235=118;
	/// <summary>
	/// Read as an unsigned byte, -125 is 131, three above the unsigned form of the sbyte minimum
	/// -128.
	/// </summary>
	public const sbyte Code236=-125;
}
