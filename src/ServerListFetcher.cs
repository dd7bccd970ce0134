/*
 * Fetches text over HTTP and delivers results through Poll, which must be called repeatedly.
 * RequestServerList runs one UnityWebRequest at a time and ignores calls while one is pending.
 * PollRequest ends the request once it is done or 5 seconds of real time have passed, passing the
 * body only on success and up to 64 KiB, otherwise null. A separate WWW path hands its text, or an
 * empty string on error, to a MenuButton.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

internal class ServerListFetcher
{
	public static WWW wwwRequest;
	public static MenuButton wwwCallback;
	private static UnityWebRequest request;
	private static Action<string> callback;
	private static float startTime;

	public static void RequestServerList(string s, Action<string> cb)
	{
		if (request != null)
		{
			return;
		}
		callback = cb;
		startTime = Time.realtimeSinceStartup;
		try
		{
			request = UnityWebRequest.Get(s);
			request.timeout = 5;
			request.SetRequestHeader("Cache-Control", "no-cache");
			var _ = request.SendWebRequest();
		}
		catch (Exception ex)
		{
			// A failure while starting calls cb(null) right away, before Poll ever runs.
			if (request != null)
			{
				request.Dispose();
			}
			request = null;
			callback = null;
			Debug.LogWarning("Server list request failed: " + ex.GetType().Name);
			cb(null);
		}
	}

	private static void PollRequest()
	{
		if (request == null)
		{
			return;
		}
		bool flag = Time.realtimeSinceStartup - startTime >= 5f;
		if (!request.isDone && !flag)
		{
			return;
		}
		string value = null;
		if (request.isDone && request.result == UnityWebRequest.Result.Success && request.downloadedBytes <= 65536UL)
		{
			value = request.downloadHandler.text;
		}
		if (!request.isDone)
		{
			request.Abort();
		}
		// State is cleared before the callback runs, so the callback can start a new request.
		request.Dispose();
		request = null;
		Action<string> action = callback;
		callback = null;
		if (action != null)
		{
			action(value);
		}
	}

	public static void Poll()
	{
		PollRequest();
		if (!(wwwRequest != null) || !wwwRequest.isDone)
		{
			return;
		}
		string empty = string.Empty;
		if (wwwRequest.error == null || wwwRequest.error.Equals(string.Empty))
		{
			empty = wwwRequest.text;
		}
		wwwRequest = null;
		if (wwwCallback != null)
		{
			wwwCallback.RaiseSelected(empty);
		}
	}

	public static void StartWww(string s1, MenuButton iRequest)
	{
		wwwRequest = new WWW(s1);
		wwwCallback = iRequest;
	}
}
