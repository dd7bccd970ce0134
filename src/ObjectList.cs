/*
 * Wraps an ArrayList with index-checked access. For an out-of-range index, GetAt returns null and
 * SetAt, ReplaceAt and RemoveAt do nothing. InsertAt, First and Last pass straight to the list, so
 * they throw on a bad index or an empty list.
 */
using System;
using System.Collections;

using UnityEngine;

public class ObjectList
{
	private ArrayList items;

	public ObjectList()
	{
		this.items = new ArrayList();
	}

	public ObjectList(string path)
	{
		this.items = new ArrayList();
	}

	/// <summary>
	/// Keeps the given list itself, so changes made through either reference are seen by both.
	/// </summary>
	public ObjectList(ArrayList data)
	{
		this.items = data;
	}

	public void Add(object atom)
	{
		this.items.Add(atom);
	}

	public bool Contains(object value)
	{
		if (this.items.Contains(value))
		{
			return true;
		}
		return false;
	}

	public int GetCount()
	{
		// Items is null only when the ArrayList constructor was given null; the count is then 0.
		if (this.items == null)
		{
			return 0;
		}
		return this.items.Count;
	}

	public object GetAt(int _index)
	{
		if (_index > -1 && _index < this.items.Count)
		{
			return this.items[_index];
		}
		return null;
	}

	public void SetAt(int _index, object value)
	{
		if (_index > -1 && _index < this.items.Count)
		{
			this.items[_index] = value;
		}
	}

	public void ReplaceAt(object value, int _index)
	{
		if (_index > -1 && _index < this.items.Count)
		{
			this.items[_index] = value;
		}
	}

	public int IndexOfItem(object value)
	{
		return this.items.IndexOf(value);
	}

	public void RemoveAt(int _index)
	{
		if (_index > -1 && _index < this.items.Count)
		{
			this.items.RemoveAt(_index);
		}
	}

	public void RemoveItem(object atom)
	{
		this.items.Remove(atom);
	}

	public void ClearAll()
	{
		this.items.Clear();
	}

	public void InsertAt(object atom, int _index)
	{
		this.items.Insert(_index, atom);
	}

	public object First()
	{
		return this.items[0];
	}

	public object Last()
	{
		return this.items[this.items.Count - 1];
	}
}
