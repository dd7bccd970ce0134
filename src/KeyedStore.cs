using System.Collections;

/// <summary>
/// A map from text keys to objects: loo puts, lok gets (null when absent), lor tests a key, lon
/// counts, lol clears. loj is the table itself, for walking the entries.
/// </summary>
public class KeyedStore
{
	public Hashtable loj = new Hashtable();

	public void loo(string key, object value)
	{
		this.loj[key] = value;
	}

	public object lok(string key)
	{
		return this.loj[key];
	}

	public bool lor(string key)
	{
		return this.loj.ContainsKey(key);
	}

	public int lon()
	{
		return this.loj.Count;
	}

	public void lol()
	{
		this.loj.Clear();
	}
}
