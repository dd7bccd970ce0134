using Xunit;

/// <summary>
/// Jobs 2 and 3, which happen at the program's first start: the update prompt and the core
/// content. The collection's name sorts before the classes' own ("Test collection for …"), so its
/// tests are the first to start the program.
/// </summary>
[Collection("First start")]
public class FirstStartTests
{
	[Fact]
	public void Job02_UpdatePromptShowsTheManifestAndLaterLetsTheLoginGoOn()
	{
		Game.Boot();
		Assert.Contains("Đã có phiên bản 1.0.6.", Game.Screen);
		Assert.Contains("Sửa lỗi kết nối và thêm bản đồ mới.", Game.Screen);
		Assert.Contains("Để sau", Game.Screen);
		Game.Click((Screen2.ScreenWidth - Screen2.ButtonWidth / 2) * GuiPainter.uiScale, (Screen2.ScreenHeight - Screen2.ButtonHeight / 2) * GuiPainter.uiScale);
		Game.Frames(2);
		Assert.DoesNotContain("Đã có phiên bản", Game.Screen);
		Game.LogIn();
	}

	[Fact]
	public void Job03_CoreContentIsLoadedAtTheStartAndTheSettingsFetchTheRest()
	{
		Game.InHub();
		MainMenuUi.OpenSettingsTab();
		Game.Frames(2);
		Assert.Contains("Tải toàn bộ dữ liệu", Game.Screen);
		Assert.Contains("3 / 4 nhóm dữ liệu", Game.Screen);
		InterfaceRenderer.UpdateScale(0.8f);
		UnityEngine.Vector2 download = InterfaceRenderer.ToScreenRect(new UnityEngine.Rect(625f, 385f, 250f, 40f)).center;
		Game.Click(download.x, download.y);
		Game.Until(() => Game.Screen.Contains("4 / 4 nhóm dữ liệu"), 600);
		GameMain.Menu.CloseMenu();
	}
}
