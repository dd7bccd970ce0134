/// <summary>
/// The shot in flight: its bullets, the whirlwinds that bend shots (Effects), and the shared shot
/// state the server sets (R22/R84 aim angle and speed for bullet types 14, 40, 44, 45, 47; the
/// bullet count). IsStopped tells PlayerManager to report the shot once every bullet has landed.
/// </summary>
public class ShootingController
{
	public static bool IsActive;

	public static bool isCooldown;

	public static bool IsCharged;

	public static bool IsStopped;

	public static int BeamX;

	public static int BeamY;

	public static int Angle;

	public static int Speed;

	public static int FrameCount;

	public static int NodeCount;

	public static ObjectList Effects = new ObjectList("vLocXoay");

	private static Texture2 beamSprite;

	public ObjectList Bullets = new ObjectList("vBullet");

	public int BulletsLeft;

	public static bool HasSprites
	{
		get
		{
			return ShootingController.Effects.GetCount() > 0;
		}
	}

	/// <summary>
	/// The spark drawn at the beam point while a shot is charged.
	/// </summary>
	public static void LoadSprite()
	{
		ShootingController.beamSprite = GameMain.LoadImage("/eff/electric.png");
	}

	public static void ClearEffects()
	{
		ShootingController.Effects.ClearAll();
	}

	/// <summary>
	/// Steps the whirlwinds and every bullet; landed bullets leave the list. When the last one of
	/// an active shot lands, the shot stops.
	/// </summary>
	public void Tick()
	{
		for (int i = ShootingController.Effects.GetCount() - 1; i >= 0; i--)
		{
			((SpinningSprite)ShootingController.Effects.GetAt(i)).Advance();
		}
		bool flying = this.Bullets.GetCount() > 0;
		for (int j = this.Bullets.GetCount() - 1; j >= 0; j--)
		{
			if (((Bullet)this.Bullets.GetAt(j)).Update())
			{
				this.Bullets.RemoveAt(j);
			}
		}
		if (flying && this.Bullets.GetCount() == 0 && this.BulletsLeft <= 0 && ShootingController.IsActive)
		{
			ShootingController.IsActive = false;
			ShootingController.IsCharged = false;
			ShootingController.IsStopped = true;
		}
	}

	public void Draw(GuiPainter g)
	{
		for (int i = 0; i < ShootingController.Effects.GetCount(); i++)
		{
			((SpinningSprite)ShootingController.Effects.GetAt(i)).Draw(g);
		}
		for (int j = 0; j < this.Bullets.GetCount(); j++)
		{
			Bullet bullet = (Bullet)this.Bullets.GetAt(j);
			bullet.cxj(g, bullet.cpp, bullet.cpq);
		}
		if (BattleScene.ActorCommands != null)
		{
			BattleScene.ActorCommands.DrawBlend(g);
		}
		if (ShootingController.IsCharged && ShootingController.beamSprite != null)
		{
			g.DrawIconAt(ShootingController.beamSprite, ShootingController.BeamX, ShootingController.BeamY, 3, false);
		}
	}
}
