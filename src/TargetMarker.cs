using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Battle intro: the camera visits each fighter in slot order, holding HoldTime on each while a
/// pulsing glow marks it. The fighter being shown is drawn above the others.
/// </summary>
public class TargetMarker
{
	private const float EaseTime = 0.24f;

	private const float HoldTime = 0.9f;

	private static Texture2 glow;

	private readonly List<Player> slots = new List<Player>();

	private Player current;

	private float start;

	private int fromX;

	private int fromY;

	/// <summary>
	/// A 64x64 white radial glow whose alpha falls off to the edge.
	/// </summary>
	public static void BuildTextures()
	{
		int[] pixels = new int[64 * 64];
		for (int y = 0; y < 64; y++)
		{
			for (int x = 0; x < 64; x++)
			{
				float d = Mathf.Sqrt((x - 31.5f) * (x - 31.5f) + (y - 31.5f) * (y - 31.5f)) / 32f;
				int alpha = (int)(Mathf.Clamp01(1f - d) * Mathf.Clamp01(1f - d) * 200f);
				pixels[y * 64 + x] = (alpha << 24) | 0xFFF0A0;
			}
		}
		glow = Texture2.CreateRGBImage(pixels, 64, 64, true);
	}

	public void SetTargets(Player[] players)
	{
		this.ClearSlots();
		if (players == null)
		{
			return;
		}
		foreach (Player player in players)
		{
			if (player != null)
			{
				this.slots.Add(player);
			}
		}
	}

	public void ClearSlots()
	{
		this.slots.Clear();
		this.current = null;
	}

	public bool IsCurrent(Player player)
	{
		return player != null && ReferenceEquals(player, this.current);
	}

	/// <summary>
	/// Moves on to the next fighter once the current one has been held long enough. False once
	/// every fighter has been shown.
	/// </summary>
	public bool TryDrawNext(CursorController camera, Player[] players)
	{
		float now = Time.unscaledTime;
		if (this.current != null && now - this.start < HoldTime)
		{
			return true;
		}
		this.current = null;
		while (this.slots.Count > 0)
		{
			Player next = this.slots[0];
			this.slots.RemoveAt(0);
			if (players != null && System.Array.IndexOf(players, next) >= 0)
			{
				this.current = next;
				this.start = now;
				this.fromX = CursorController.ViewX;
				this.fromY = CursorController.ViewY;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Smoothstep ease of the view from where it was onto the fighter, 20 px above its feet.
	/// </summary>
	public void DrawCurrent(CursorController camera, float now)
	{
		if (this.current == null || camera == null)
		{
			return;
		}
		float t = Mathf.Clamp01((now - this.start) / EaseTime);
		camera.LerpToView(this.current.PosX, this.current.PosY - 20, this.fromX, this.fromY, t * t * (3f - 2f * t));
	}

	/// <summary>
	/// Behind the fighters: the pulsing glow. In front: the fighter itself.
	/// </summary>
	public void DrawAnimated(GuiPainter g, bool front)
	{
		if (this.current == null)
		{
			return;
		}
		if (!front)
		{
			if (glow != null)
			{
				int size = 70 + (int)(Mathf.Sin((Time.unscaledTime - this.start) * 8f) * 8f);
				g.DrawSprite(glow, this.current.PosX - size / 2, this.current.PosY - 14 - size / 2, size, size);
			}
			return;
		}
		this.current.OnDraw(g);
	}
}
