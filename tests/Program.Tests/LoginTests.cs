/*
 * Drives the login screen through the initial form, an empty-password refusal, a normal login, a
 * server switch and a forced reconnect. Each test checks screen text, the messages sent and the
 * state left behind. Every test starts from Game.LogOut, so none depends on another's login state.
 */
using Xunit;

public class LoginTests
{
	private static void ToLoginScreen()
	{
		Game.LogOut();
	}

	[Fact]
	public void StartReachesTheLoginFormWithTheServerFromTheSetting()
	{
		ToLoginScreen();
		Assert.Contains("Đăng nhập", Game.Screen);
		Assert.Contains("Máy chủ thử", Game.Screen);
		// ClientBuild holds the selected server's host; the switch test expects it to become
		// localhost.
		Assert.Equal("127.0.0.1", GameBootstrap2.ClientBuild);
	}

	[Fact]
	public void EmptyPasswordIsRefusedWithTheFormsMessage()
	{
		ToLoginScreen();
		Game.FillLogin("tester", string.Empty);
		Game.Click(1009, 501);
		Game.Frames(2);
		Assert.Contains("Vui lòng điền đầy đủ thông tin", Game.Screen);
	}

	[Fact]
	public void LoginSendsAccountPasswordAndVersionThenSavesTheAccount()
	{
		ToLoginScreen();
		Game.ClearSent();
		Game.FillLogin("tester", "matkhau1");
		Game.Click(1009, 501);
		ByteReader login = Game.Expect(1);
		Assert.Equal("tester", login.ReadText());
		Assert.Equal("matkhau1", login.ReadText());
		// Message 1 carries account, password, then the version text, in that order.
		Assert.Equal("3.8.1", login.ReadText());
		// Push(3) answers with the account data; the client then sends -14, keeps id and gold, and
		// saves the account name under ptdcUser.
		Game.Server.Push(3, 1001, "tester", 5000, 20, 0, 0, (short)0, 0, 0, 0, (sbyte)1, (sbyte)0, (sbyte)0);
		Game.Expect(-14);
		Assert.Equal(1001, GameBootstrap2.Navigator.Id);
		Assert.Equal(5000, GameBootstrap2.Navigator.Gold);
		Assert.Equal("tester", Storage.LoadString("ptdcUser"));
	}

	// Job 4: a second server is chosen without an error and the login goes to it.
	[Fact]
	public void ChosenServerIsSwitchedQuietlyAndTheLoginGoesToIt()
	{
		ToLoginScreen();
		// The server lists are shared static arrays, so the originals are kept and the finally
		// block restores them along with selection 0.
		string[] names = MainMenu2.ServerNames, hosts = MainMenu2.ServerHosts;
		short[] ports = MainMenu2.ServerPorts;
		MainMenu2.ServerNames = new[] { names[0], "Máy chủ hai" };
		MainMenu2.ServerHosts = new[] { hosts[0], "localhost" };
		MainMenu2.ServerPorts = new[] { ports[0], ports[0] };
		try
		{
			Game.Click(1009, 427);
			// Opens the server list and picks the second entry; switching sends -102 and must not
			// show the lost-connection text.
			Game.Click(1009, 369);
			Game.Expect(-102);
			Assert.DoesNotContain("Mất kết nối", Game.Screen);
			Assert.Contains("Máy chủ hai", Game.Screen);
			Game.FillLogin("tester", "matkhau1");
			Game.Click(1009, 501);
			Assert.Equal("tester", Game.Expect(1).ReadText());
			Assert.Equal("localhost", GameBootstrap2.ClientBuild);
		}
		finally
		{
			LoginScreen.SelectServer(0);
			MainMenu2.ServerNames = names;
			MainMenu2.ServerHosts = hosts;
			MainMenu2.ServerPorts = ports;
		}
	}

	// Job 6: a forced reconnect (R2) during the login sends the login again; the lobby opens.
	[Fact]
	public void ForcedReconnectSendsTheLoginAgainAndTheLobbyOpens()
	{
		ToLoginScreen();
		Game.FillLogin("tester", "matkhau1");
		Game.Click(1009, 501);
		Game.Expect(1);
		// Push(2) forces the reconnect: the client sends -102, then repeats message 1 for the same
		// account without the form being filled again.
		Game.Server.Push(2);
		Game.Expect(-102);
		Assert.Equal("tester", Game.Expect(1).ReadText());
		Game.Server.Push(3, 1001, "tester", 5000, 20, 0, 0, (short)0, 0, 0, 0, (sbyte)1, (sbyte)0, (sbyte)0);
		Game.Expect(-14);
		Assert.True(AppState.GetInstance().pvt);
	}
}
