/*
 * Routes asset loads to Resources, except Texture2D, which is first looked up in downloaded remote
 * content and only then in Resources; the untyped overload tries Resources first, then that
 * texture lookup.
 */
using System;
using UnityEngine;

public static partial class AssetLoader
{
	public static UnityEngine.Object Load(string path, Type type)
	{
		return (type != typeof(Texture2D)) ? Resources.Load(path, type) : Load<Texture2D>(path);
	}
	public static UnityEngine.Object Load(string path)
	{
		UnityEngine.Object obj = Resources.Load(path);
		if (obj == null)
		{
			obj = Load<Texture2D>(path);
		}
		return obj;
	}
	public static T Load<T>(string path) where T : UnityEngine.Object
	{
		return (typeof(T) != typeof(Texture2D)) ? Load(path, typeof(T)) as T : (RemoteContent.LoadTexture(path) ?? Resources.Load<Texture2D>(path)) as T;
	}
}
