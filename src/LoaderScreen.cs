using UnityEngine;

/// <summary>
/// The first screen: the studio intro (2.75 s), then the loading screen until the core content is
/// ready, then the login screen. nzo ends it once the big images are current after login.
/// </summary>
public class LoaderScreen : Screen2
{
	private float startTime = -1f;

	public override void SwitchToMe()
	{
		this.startTime = Time.realtimeSinceStartup;
		base.SwitchToMe();
	}

	private float Elapsed
	{
		get
		{
			return Time.realtimeSinceStartup - this.startTime;
		}
	}

	public override void Update()
	{
		if (this.Elapsed >= 2.75f && RemoteContent.RequestCore())
		{
			LoginScreen2.GetInstance().SwitchToMe();
		}
	}

	public override void Draw(GuiPainter painter)
	{
		if (this.Elapsed < 2.75f)
		{
			LoadingScreen.DrawIntro(painter, this.Elapsed);
			return;
		}
		LoadingScreen.Draw(painter);
	}

	/// <summary>
	/// A form opened over the loader (registration) ends the studio intro.
	/// </summary>
	public void nzh()
	{
		this.startTime = Time.realtimeSinceStartup - 2.75f;
	}

	public void nzo()
	{
		GameMain.MainMenuView.onEnter();
	}
}
