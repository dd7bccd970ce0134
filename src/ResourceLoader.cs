/*
 * Opens a resource under the platform resource path and returns null instead of throwing when the
 * open fails.
 */
using System;

using UnityEngine;

public class ResourceLoader
{
	public static AssetReader LoadFile(string name)
	{
		name = Platform.res + name;
		try
		{
			return AssetReader.Open(name);
		}
		catch (Exception)
		{
		}
		return null;
	}
}
