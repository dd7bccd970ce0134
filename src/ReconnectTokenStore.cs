/// <summary>
/// Holds the turn key (R24) that MatchReconnectHandler could not send yet. A new connection drops
/// it, since the server hands each connection fresh keys.
/// </summary>
public static class ReconnectTokenStore
{
	public static int Token = -1;

	public static void ClearToken()
	{
		Token = -1;
	}
}
