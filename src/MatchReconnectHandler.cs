/// <summary>
/// Rejoining a match that runs on after a reconnect. R-127 carries one sbyte: 1 the server resumes
/// a running match of this account, 0 there is none. The turn key of R24 is answered with S-127
/// (int key).
/// </summary>
public static class MatchReconnectHandler
{
	/// <summary>
	/// True from the resume notice until the match is left: reveals and intros are skipped.
	/// </summary>
	public static bool IsInActiveMatch;

	private static bool inMatchScene;

	/// <summary>
	/// Set once the battle of a resumed match has started (R20); a key held back till then is sent.
	/// </summary>
	public static bool IsInMatchScene
	{
		get
		{
			return inMatchScene;
		}
		set
		{
			inMatchScene = value;
			if (value && ReconnectTokenStore.Token >= 0)
			{
				SendOrQueueKey(ReconnectTokenStore.Token);
			}
		}
	}

	public static void HandlePacket(ColorBlock message)
	{
		IsInActiveMatch = message.GetReader().ReadSByteAlias() == 1;
		AppState.GetInstance().pvr = IsInActiveMatch;
		if (!IsInActiveMatch)
		{
			inMatchScene = false;
		}
	}

	/// <summary>
	/// Sends the key when connected and, while resuming, once the battle has started; until then it
	/// waits in ReconnectTokenStore.
	/// </summary>
	public static void SendOrQueueKey(int key)
	{
		if (!AppState.IsReady || (IsInActiveMatch && !inMatchScene))
		{
			ReconnectTokenStore.Token = key;
			return;
		}
		ReconnectTokenStore.ClearToken();
		ColorBlock message = new ColorBlock(-127);
		message.GetWriter().WriteInt(key);
		ServerMessenger.GetInstance().Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The resumed match has ended (R50): its result is not shown, the board is left for the menu.
	/// </summary>
	public static void RequestLeave()
	{
		IsInActiveMatch = inMatchScene = false;
		AppState.GetInstance().pvr = false;
		ReconnectTokenStore.ClearToken();
		if (GameMain.GameScreenView != null)
		{
			GameMain.GameScreenView.ReloadScene();
		}
	}
}
