/*
 * Keeps one static list of TextureSlot entries and finds them by Index with linear scans. Register
 * accepts duplicate Index values, and each lookup returns the first match.
 */
using System;

public class EntryRegistry
{
	public static void Register(TextureSlot slot)
	{
		EntryRegistry.Entries.Add(slot);
	}

	public static bool Contains(int id)
	{
		for (int i = 0; i < EntryRegistry.Entries.GetCount(); i++)
		{
			if (((TextureSlot)EntryRegistry.Entries.GetAt(i)).Index == id)
			{
				return true;
			}
		}
		return false;
	}

	public static Texture2 FindByID(int id)
	{
		for (int i = 0; i < EntryRegistry.Entries.GetCount(); i++)
		{
			if (((TextureSlot)EntryRegistry.Entries.GetAt(i)).Index == id)
			{
				return ((TextureSlot)EntryRegistry.Entries.GetAt(i)).Texture;
			}
		}
		// When no entry has this Index, the caller gets null.
		return null;
	}

	public static ObjectList Entries = new ObjectList();
}
