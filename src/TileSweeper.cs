/*
 * Animates one icon that appears at a random x and falls up to 5 units per tick, until the map
 * reports a hit or it passes BattleScene.BlastRadius. Every third Tick toggles visibility; active
 * is static, so all instances share it.
 */
using UnityEngine;

public class TileSweeper
{
	private int x = 0;
	private int y = 0;
	private int width = 0;
	private int height = 0;
	private Texture2 icon = null;
	private static bool active = false;
	private bool falling = true;
	private int counter = 0;
	private int targetY = 0;
	public TileSweeper()
	{
		width = icon.GetWidth();
		height = icon.GetHeight();
	}

	public void Start(int startX, int startY)
	{
		x = startX;
		y = startY;
		active = true;
		falling = true;
	}

	public void Tick()
	{
		counter++;
		if (counter == 3)
		{
			if (active)
			{
				active = false;
			}
			else
			{
				Start(GameUtil.RandomRange(300, 800), 400);
			}
			counter = 0;
		}
		if (active && falling)
		{
			targetY = y + 5;
			while (y < targetY)
			{
				y++;
				if (BattleScene.Map.HitTest(x, y))
				{
					falling = false;
					break;
				}
			}
			if (y > BattleScene.BlastRadius)
			{
				active = false;
				falling = false;
			}
		}
	}

	public void Draw(GuiPainter painter)
	{
		if (active)
		{
			painter.DrawIconAt(icon, x, y, GuiPainter.AlignCenterX | GuiPainter.AlignBottom, false);
		}
	}
}
