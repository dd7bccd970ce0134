/// <summary>
/// Pairs a Texture2 with an integer Index.
/// </summary>
public class ObjectBinding
{
	public ObjectBinding(Texture2 target, int index)
	{
		this.Target = target;
		this.Index = index;
	}

	public Texture2 Target;

	public int Index;
}
