/// <summary>
/// Holds the GameMain instance and passes key and pointer events to it, dividing pointer
/// coordinates by GuiPainter.uiScale first. The constructor sets that static scale from the base
/// GUI size: Windows Phone, non-PC devices and PCs each have their own area thresholds, and
/// TextStyle is reloaded afterward.
/// </summary>
public class ScreenHost
{
	public static ScreenHost Instance;

	public GameMain game;

	public int scaleFactor = 1;

	public Texture2 view;

	private int[] keyCodes;

	private int keyHead;

	private int keyTail;

	private int[] keyStates;

	private int keyCapacity = 20;

	public ScreenHost()
	{
		ApplyResolutionScale(GetScreenWidth(), GetScreenHeight());
	}

	public void ApplyResolutionScale(int width, int height)
	{
		if (Platform.isWindowsPhone) {
			GuiPainter.uiScale = 2;
			// Thresholds compare pixel area; for example, 1280 × 720 = 921600 gives 3 here and on
			// non-PC devices other than iPod.
			if (width * height >= 2073600) {
				GuiPainter.uiScale = 4;
			} else if (width * height > 384000) {
				GuiPainter.uiScale = 3;
			}
		} else if (!Platform.isPC) {
			if (Platform.isIpod) {
				GuiPainter.uiScale = 2;
			} else if (width * height >= 2073600) {
				GuiPainter.uiScale = 4;
			} else if (width * height >= 691200) {
				GuiPainter.uiScale = 3;
			} else if (width * height > 153600) {
				GuiPainter.uiScale = 2;
			}
		} else {
			// This branch is reached only when Platform.isPC is true; an Android or iPhone runtime
			// can then raise the scale again.
			if (Platform.isPC) {
				GuiPainter.uiScale = 2;
				if (width * height < 480000) {
					GuiPainter.uiScale = 1;
				}
			}
			if (UnityEngine.Device.Application.platform == UnityEngine.RuntimePlatform.Android || UnityEngine.Device.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer) {
				if (width * height >= 2073600) {
					GuiPainter.uiScale = 4;
				} else if (width * height >= 691200) {
					GuiPainter.uiScale = 3;
				}
			}
			Platform.main.doClearRMS();
		}
		TextStyle.Reload();
	}

	public int GetScreenWidth()
	{
		return (int)ScaleGui.BaseWidth;
	}

	public int GetScreenHeight()
	{
		return (int)ScaleGui.BaseHeight;
	}

	public void SetGame(GameMain gameMain)
	{
		game = gameMain;
	}

	protected void DrawGame(GuiPainter painter)
	{
		game.Render(painter);
	}

	protected void ProcessGameInput(int keyCode)
	{
		game.OnKeyDown(keyCode);
	}

	protected void UpdateGame(int keyCode)
	{
		game.OnKeyUp(keyCode);
	}

	protected void ForwardPointerDown(int x, int y)
	{
		x /= GuiPainter.uiScale;
		y /= GuiPainter.uiScale;
		game.OnTouchDown(x, y);
	}

	protected void ForwardPointerDrag(int x, int y)
	{
		x /= GuiPainter.uiScale;
		y /= GuiPainter.uiScale;
		game.OnTouchMove(x, y);
	}

	protected void ForwardPointerUp(int x, int y)
	{
		x /= GuiPainter.uiScale;
		y /= GuiPainter.uiScale;
		game.OnTouchDrag(x, y);
	}

	public int GetScaledWidth()
	{
		int width = GetScreenWidth();
		// The remainder is added back: width 1280 at scale 3 gives 426 + 2 = 428.
		return width / GuiPainter.uiScale + width % GuiPainter.uiScale;
	}

	public int GetScaledHeight()
	{
		int height = GetScreenHeight();
		return height / GuiPainter.uiScale + height % GuiPainter.uiScale;
	}
}
