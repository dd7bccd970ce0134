/*
 * Runs full-screen battle backdrop effects, and only kind 4 does any work: a random 5 to 10 stars
 * are placed in the top 50 pixels of the screen and twinkle on their own timers. Spawn creates an
 * effect and adds it to the static Instances list. AdvanceAll and DrawAll then walk that list each
 * frame, so every effect must be registered through Spawn to animate or draw. All kind-4 effects
 * share one lazily loaded star texture.
 */
using UnityEngine;

public class BattleEffect
{
	public int kind;
	public int layer;
	public int priority;
	private bool[] visible;
	private int[] frameIndex;
	private int[] frameTimer;
	private bool[] flipped;
	private int tickCount;
	private int frameCount;
	public Texture2 leftSprite;
	/// <summary>
	/// Frame order a star twinkles through, indexed by frameStep 0 to 5, so its sprite row rises
	/// 0,1,2 and falls back to 0.
	/// </summary>
	private int[] frameSequence = { 0,1,2,1,0,0 };
	public Texture2 rightSprite;
	private int[] frameStep;
	private int[] starX;
	private int[] starY;
	private int[] driftX;
	private int[] driftY;
	public static int[] sharedIndices;
	private int tick;
	private int posX;
	private int posY;
	private int side;
	private int direction;
	private int velocityX;
	private int velocityY;
	private int delay;
	private int speed;
	private bool active;
	public static Texture2 effectTexture;
	private int[] sequence;
	private int starCount;

	public BattleEffect(int _type)
	{
		kind = _type;

		if (kind == 4)
		{
			// Kind 4 sizes its per-star arrays by this count; frameIndex starts at 0 for every
			// star until its first step change in Advance.
			starCount = GameUtil.RandomRange(5, 10);
			if (effectTexture == null)
			{
				effectTexture = GameMain.LoadImageRms("/eff/sao.png");
			}
			
			starX = new int[starCount];
			starY = new int[starCount];
			frameIndex = new int[starCount];
			frameTimer = new int[starCount];
			frameStep = new int[starCount];
			
			for (int i = 0; i < starCount; i++)
			{
				starX[i] = GameUtil.RandomRange(0, GameMain.ScreenWidth);
				starY[i] = GameUtil.RandomRange(0, 50);
				
				// Staggers star phases: i=0 and i=2 start at step 0, i=3 at step 1, and i=1 and
				// i=5 at step 3.
				if (i % 2 == 0)
				{
					frameStep[i] = 0;
				}
				else if (i % 3 == 0)
				{
					frameStep[i] = 1;
				}
				else if (i % 4 == 0)
				{
					frameStep[i] = 2;
				}
				else
				{
					frameStep[i] = 3;
				}
				
				// A random starting timer keeps stars from stepping on the same tick.
				frameTimer[i] = GameUtil.RandomRange(0, 10);
			}
		}
	}

	public static void Reset()
	{

	}

	public static void ClearLog(string _username, string _fname)
	{

	}

	private void RandomizeStart()
	{
		int num = CursorController.ViewX;
		int num2 = CursorController.ViewY;
		side = GameUtil.RandomRange(1, 3);
		active = false;
		speed = GameUtil.RandomRange(3, 5);
		if (side == 1)
		{
			posX = -50;
			posY = GameUtil.RandomRange(num2, GameMain.ScreenHeight - 100 + num2);
			direction = 0;
			return;
		}
		if (side == 2)
		{
			posX = MapManager.MapWidth + 50;
			posY = GameUtil.RandomRange(num2, GameMain.ScreenHeight - 100 + num2);
			direction = 2;
			return;
		}
		if (side == 3)
		{
			posX = GameUtil.RandomRange(50 + num, GameMain.ScreenWidth - 50 + num);
			posY = -50;
			int num3 = GameUtil.RandomRange(0, 2);
			if (num3 == 0)
			{
				direction = 0;
				return;
			}
			direction = 2;
			return;
		}
		else if (side == 4)
		{
			posX = GameUtil.RandomRange(50 + num, GameMain.ScreenWidth - 50 + num);
			posY = MapManager.MapHeight + 50;
			int num4 = GameUtil.RandomRange(0, 2);
			if (num4 == 0)
			{
				direction = 0;
				return;
			}
			direction = 2;
			return;
		}
	}

	public void Draw(GuiPainter _graphics)
	{
		// Cancels the painter's current offset, so star coordinates are used as plain screen
		// positions rather than scrolling with the view.
		_graphics.AddOffset(-_graphics.GetOffsetX(), -_graphics.GetOffsetY());
		if (kind == 4)
		{
			for (int i = 0; i < starCount; i++)
			{
				// Picks the 16x16 cell at row frameIndex of the star sheet.
				_graphics.DrawIcon(effectTexture, 0, 16 * frameIndex[i], 16, 16, 0, starX[i], starY[i], 0, false);
			}
		}
	}

	public void Advance()
	{
		if (kind == 4)
		{
			for (int i = 0; i < starCount; i++)
			{
				frameTimer[i]++;
				// A reset timer must be incremented 11 times to exceed 10, so each star changes
				// frame every 11 Advance calls.
				if (frameTimer[i] > 10)
				{
					frameStep[i]++;
					frameTimer[i] = 0;
					// Wraps the step at the end of frameSequence's six entries; for example, step
					// 3 advances to 4 and shows frame frameSequence[4] = 0.
					if (frameStep[i] > 5)
					{
						frameStep[i] = 0;
					}
					frameIndex[i] = frameSequence[frameStep[i]];
				}
			}			
		}
	}

	public void PreRender(GuiPainter _graphics)
	{
	}
	
	public void PostRender(GuiPainter _graphics)
	{
	}
	
	public static void Spawn(int _type)
	{
		// No effect is created while background rendering is disabled.
		if (!BackgroundRenderer.IsDisabled)
		{
			BattleEffect effect = new BattleEffect(_type);
			Instances.Add(effect);
		}		
	}
	
	public static void PreRenderAll(GuiPainter _graphics)
	{
		for (int i = 0; i < Instances.GetCount(); i++)
		{
			((BattleEffect)Instances.GetAt(i)).PreRender(_graphics);
		}		
	}
	
	public static void DrawAll(GuiPainter _graphics)
	{
		for (int i = 0; i < Instances.GetCount(); i++)
		{
			((BattleEffect)Instances.GetAt(i)).Draw(_graphics);
		}		
	}
	
	public static void PostRenderAll(GuiPainter _graphics)
	{
		for (int i = 0; i < Instances.GetCount(); i++)
		{
			((BattleEffect)Instances.GetAt(i)).PostRender(_graphics);
		}		
	}
	
	public static void AdvanceAll()
	{
		for (int i = 0; i < Instances.GetCount(); i++)
		{
			((BattleEffect)Instances.GetAt(i)).Advance();
		}
	}

	public const int SaoKind = 4;
	public static ObjectList Instances = new ObjectList();
}
