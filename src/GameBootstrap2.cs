/*
 * Holds process-wide launch settings and the live GameMain session, and wires the connection
 * singletons together. Constructing it sets Instance and runs Initialize, which links AppState to
 * GameConnection, makes GameBootstrap the connection's listener and points ServerMessenger at
 * AppState. Initialize then creates and initializes the session and loads assets. LoadProvider
 * reads the provider id from a text asset and repeats the same wiring, and the quit paths end in
 * Platform.exit.
 */
using System;

using UnityEngine;

public class GameBootstrap2
{
	public static sbyte ProviderId = 0;

	public static sbyte ProviderIndex = 0;

	public const string AppVersion = "1.0.5";

	public const string DataVersion = "3.8.1";

	public const string SdkVersion = "3.8.1";

	public static string ClientBuild = "203.0.113.10";

	public static int ServerPort = 19150;

	public static GameMain Session;

	public static GameBootstrap2 Instance;

	public static Player Navigator;

	public static string ProviderName;

	public static sbyte LaunchMode = 0;

	public static bool[] FeatureFlags = new bool[10];

	public static bool IsEnabled = true;

	public static bool IsReady;

	private bool started = false;

	public GameBootstrap2()
	{
		Instance = this;
		this.Initialize();
	}

	public void LoadProvider()
	{
		try
		{
			System.IO.StringReader stringReader = null;
			// Only the first line is used, parsed as a signed byte after trimming. Any load or
			// parse error is ignored, and ProviderId keeps its prior value.
			stringReader = new System.IO.StringReader(((TextAsset)AssetLoader.Load(Platform.res + "/provider", typeof(TextAsset))).text);
			if (stringReader != null)
			{
				string text = stringReader.ReadLine();
				if (text != null)
				{
					ProviderId = sbyte.Parse(text.ToString().Trim());
				}
			}
		}
		catch (System.Exception)
		{
		}
		GameConnection.GetInstance().SetListener(GameBootstrap.GetInstance());
		AppState.GetInstance().SetConnection(GameConnection.GetInstance());
		ServerMessenger.GetInstance().SetConnection(AppState.GetInstance());
	}

	protected void ReleaseSession(bool unPauseMusic)
	{
		if (Session != null)
		{
			Session.StopGame();
			Session = null;
		}
		this.ExitApp();
	}

	public void Initialize()
	{
		Instance = this;
		ScreenHost.Instance = new ScreenHost();
		AppState.GetInstance().SetConnection(GameConnection.GetInstance());
		GameConnection.GetInstance().SetListener(GameBootstrap.GetInstance());
		ServerMessenger.GetInstance().SetConnection(AppState.GetInstance());
		Instance = this;
		Session = new GameMain();
		Session.Initialize();
		GameUtil.LoadAssets();
	}

	protected void OnResume()
	{
	}

	protected void MarkStarted()
	{
		if (!this.started)
		{
			this.started = true;
		}
	}

	public void QuitGame()
	{
		// Client type 6 exits directly; other clients first clear GameMain.IsRunning and stop
		// Clock.
		if (Platform.clientType == 6)
		{
			Platform.exit();
		}
		else
		{
			GameMain.IsRunning = false;
			Clock.Stop();
			this.ExitApp();
		}
	}

	/// <summary>
	/// Codes 1000 and 1001 show messages, 1002 quits, and any other code does nothing.
	/// </summary>
	public void HandleCommand(int type, object p)
	{
		if (type == 1000)
		{
			GameMain.ShowMessage(Strings.GetMessage1000());
		}
		if (type == 1001)
		{
			GameMain.ShowMessage(Strings.GetMessage1001());
		}
		if (type == 1002)
		{
			this.QuitGame();
		}
	}

	public void ExitApp()
	{
		Platform.exit();
	}

	public void OpenPlatformUrl(string url)
	{
		Logger.LogVerbose("PLATFORM REQUEST: " + url);
		Application.OpenURL(url);
	}
}
