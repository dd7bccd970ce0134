/// <summary>
/// The live battle and hub effects (smoke, debris, flashes, bats). Effects remove themselves
/// through Remove, so the lists are walked from the end.
/// </summary>
public class BombManager
{
	public ObjectList Effects = new ObjectList("vEffect");

	public void AddTrail(float x, float y, sbyte kind)
	{
		this.Effects.Add(new Effect2(x, y, kind));
	}

	public void AddWithVelocity(int x, int y, int vx, int vy, sbyte kind)
	{
		this.Effects.Add(new Effect2(x, y, vx, vy, kind));
	}

	public void Remove(Effect2 effect)
	{
		this.Effects.RemoveItem(effect);
	}

	public void Update()
	{
		for (int i = this.Effects.GetCount() - 1; i >= 0; i--)
		{
			if (i < this.Effects.GetCount())
			{
				((Effect2)this.Effects.GetAt(i)).Update();
			}
		}
	}

	public void Draw(GuiPainter g)
	{
		for (int i = this.Effects.GetCount() - 1; i >= 0; i--)
		{
			if (i < this.Effects.GetCount())
			{
				((Effect2)this.Effects.GetAt(i)).Draw(g);
			}
		}
	}
}
