/// <summary>
/// The live battle and hub effects (smoke, debris, flashes, bats). Effects remove themselves
/// through nyl, so the lists are walked from the end.
/// </summary>
public class BombManager
{
	public ObjectList nyd = new ObjectList("vEffect");

	public void AddTrail(float x, float y, sbyte kind)
	{
		this.nyd.Add(new Effect2(x, y, kind));
	}

	public void nyi(int x, int y, int vx, int vy, sbyte kind)
	{
		this.nyd.Add(new Effect2(x, y, vx, vy, kind));
	}

	public void nyl(Effect2 effect)
	{
		this.nyd.RemoveItem(effect);
	}

	public void Update()
	{
		for (int i = this.nyd.GetCount() - 1; i >= 0; i--)
		{
			if (i < this.nyd.GetCount())
			{
				((Effect2)this.nyd.GetAt(i)).Update();
			}
		}
	}

	public void Draw(GuiPainter g)
	{
		for (int i = this.nyd.GetCount() - 1; i >= 0; i--)
		{
			if (i < this.nyd.GetCount())
			{
				((Effect2)this.nyd.GetAt(i)).Draw(g);
			}
		}
	}
}
