/*
 * Recognizes five military NPC roles by id or name and draws them from per-role images.
 * GetRoleIndex maps an NPC to 0..4 or -1, and that index selects the entries in roleNames,
 * textureNames, positionFactors, handRegions and the lazily filled textures and materials arrays,
 * so all of them must stay in the same order. AssignRole renames and places a recognized NPC;
 * DrawNpc then draws it through a shader fed by ComputeMotionVector, falling back to a plain
 * texture draw.
 */
using System;
using System.IO;
using UnityEngine;

public static class MilitaryNpcs
{
	private static bool ContainsEither(string text, string first, string second)
	{
		return text.IndexOf(first, StringComparison.OrdinalIgnoreCase) >= 0 || text.IndexOf(second, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	/// <summary>
	/// Checks in order: null gives -1, id 32000 gives 0, an exact case-insensitive match in
	/// roleNames gives that index, and then name aliases and substrings map to roles 0..4; anything
	/// else gives -1.
	/// </summary>
	public static int GetRoleIndex(Npc npc)
	{
		if (npc == null)
		{
			return -1;
		}
		if (npc.Id == 32000)
		{
			return 0;
		}
		string name = npc.NameText ?? "";
		for (int i = 0; i < roleNames.Length; i++)
		{
			if (string.Equals(name, roleNames[i], StringComparison.OrdinalIgnoreCase))
			{
				return i;
			}
		}
		if (string.Equals(name, "Thợ vũ khí", StringComparison.OrdinalIgnoreCase))
		{
			return 0;
		}
		if (string.Equals(name, "Hậu cần", StringComparison.OrdinalIgnoreCase) || ContainsEither(name, "quân nhu", "quan nhu"))
		{
			return 1;
		}
		if (ContainsEither(name, "đội trưởng", "doi truong"))
		{
			return 2;
		}
		if (ContainsEither(name, "tình báo", "tinh bao"))
		{
			return 3;
		}
		if (string.Equals(name, "Thông tin", StringComparison.OrdinalIgnoreCase) || ContainsEither(name, "đại úy", "dai uy") || ContainsEither(name, "đại uý", "dai uy"))
		{
			return 4;
		}
		return -1;
	}

	public static void AssignRole(Npc npc, float sceneWidth)
	{
		int role = GetRoleIndex(npc);
		if (role < 0)
		{
			return;
		}
		// Writing the canonical name makes later lookups hit the exact-match branch. Example:
		// sceneWidth 1000 and role 2 put PosX at 725; PosY is always 360.
		npc.NameText = roleNames[role];
		npc.PosX = Mathf.RoundToInt(sceneWidth * positionFactors[role]);
		npc.PosY = 360;
	}

	public static Texture2D LoadNpcTexture(int index)
	{
		// Only one load is attempted per index; a missing or undecodable file leaves the slot null
		// for good. index is not bounds-checked here.
		if (!loadAttempted[index])
		{
			loadAttempted[index] = true;
			string path = RemoteContent.GetStreamPath("military-npcs/" + textureNames[index] + ".png");
			if (File.Exists(path))
			{
				Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
				if (ImageConversion.LoadImage(texture, File.ReadAllBytes(path)))
				{
					texture.filterMode = FilterMode.Bilinear;
					texture.wrapMode = TextureWrapMode.Clamp;
					texture.Apply(false, true);
					textures[index] = texture;
				}
				else
				{
					global::UnityEngine.Object.Destroy(texture);
				}
			}
		}
		return textures[index];
	}

	public static Vector4 ComputeMotionVector(int index, double time)
	{
		// time is reduced modulo 600 before the float cast so the sine arguments stay small; each
		// index is offset by 1.731 s so the NPCs move out of step.
		float phase = (float)(time % 600.0) + (float)index * 1.731f;
		// gesture ramps from 0 to 1 between 4.2 and 6.0 s into a cycle of 7.5 + 0.43*index s, and
		// weight is sin² of π times gesture. Example: index 0 at 5.1 s gives gesture 0.5 and
		// weight 1, so w is 0.012 and z is about 0.
		float gesture = Mathf.Clamp01((Mathf.Repeat(phase, 7.5f + (float)index * 0.43f) - 4.2f) / 1.8f);
		float weight = Mathf.Sin(gesture * 3.1415927f);
		weight *= weight;
		return new Vector4(Mathf.Sin(phase * 2.1f) * 0.026f, Mathf.Sin(phase * 0.82f) * 0.006f + weight * ((index % 2 == 0) ? 0.009f : -0.009f), weight * Mathf.Sin(gesture * 3.1415927f * 2f) * 0.009f, weight * Mathf.Sin(gesture * 3.1415927f) * 0.012f);
	}

	public static bool DrawNpc(Npc npc, GuiPainter painter)
	{
		int role = GetRoleIndex(npc);
		if (role < 0)
		{
			return false;
		}
		// Position plus painter offsets in design units; uiScale converts the result to screen
		// pixels.
		return DrawNpcShaded(role, (float)npc.PosX + (float)painter.GetOffsetX(), (float)npc.PosY + (float)painter.GetOffsetY(), (float)GuiPainter.uiScale, (double)Time.realtimeSinceStartupAsDouble);
	}

	public static bool DrawNpcIcon(int index, GuiPainter painter, float x, float y, float height = 48f)
	{
		if (index < 0 || index >= textures.Length)
		{
			return false;
		}
		Texture2D texture = LoadNpcTexture(index);
		if (texture == null)
		{
			return false;
		}
		// Outside Repaint it reports success without drawing.
		if (Event.current != null && Event.current.type != EventType.Repaint)
		{
			return true;
		}
		// Crops to the middle 84% horizontally and the UV band 0.43..0.93 vertically, and the
		// width keeps the crop's aspect; a 256x512 texture at height 48 gets width 40.32. y is the
		// bottom edge.
		Rect uv = new Rect(0.08f, 0.43f, 0.84f, 0.5f);
		float width = height * ((float)texture.width * uv.width) / ((float)texture.height * uv.height);
		float scale = (float)GuiPainter.uiScale;
		GUI.DrawTextureWithTexCoords(new Rect(((float)x + (float)painter.GetOffsetX()) * scale, ((float)y - height + (float)painter.GetOffsetY()) * scale, width * scale, height * scale), texture, uv, true);
		return true;
	}

	public static bool DrawNpcShaded(int index, float x, float y, float scale, double time)
	{
		Texture2D texture = LoadNpcTexture(index);
		if (texture == null)
		{
			return false;
		}
		if (Event.current != null && Event.current.type != EventType.Repaint)
		{
			return true;
		}
		// The image is centred on x, with 92% of its height above y.
		float height = 38.095238f;
		float width = height * (float)texture.width / (float)texture.height;
		Rect rect = new Rect(((float)x - width * 0.5f) * (float)scale, ((float)y - height * 0.92f) * (float)scale, width * (float)scale, height * (float)scale);
		Material material;
		// A missing or unsupported shader leaves the slot null, so the load is tried again on each
		// draw and the plain GUI draw below is used.
		if (materials[index] == null)
		{
			Shader shader = AssetLoader.Load<Shader>("MilitaryNpcIdle");
			if (shader != null && shader.isSupported)
			{
				Material created = new Material(shader);
				created.hideFlags = HideFlags.HideAndDontSave;
				materials[index] = created;
			}
		}
		if ((material = materials[index]) != null)
		{
			material.SetVector(MotionId, ComputeMotionVector(index, time));
			material.SetVector(HandId, handRegions[index]);
			Graphics.DrawTexture(rect, texture, new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, Color.white, material);
		}
		else
		{
			GUI.DrawTexture(rect, texture, ScaleMode.StretchToFill, true);
		}
		return true;
	}

	public const float DefaultNpcSize = 32f;

	public static readonly string[] roleNames = new string[] { "Thợ máy", "Đội trưởng vũ trang", "Quân y", "Trinh sát", "Tổng Chỉ Huy" };

	private static readonly string[] textureNames = new string[] { "engineer", "quartermaster-young", "medic", "scout", "commander" };

	private static readonly float[] positionFactors = new float[] { 0.275f, 0.38f, 0.725f, 0.625f, 0.5f };

	private static readonly Texture2D[] textures = new Texture2D[5];

	private static readonly Material[] materials = new Material[5];

	private static readonly bool[] loadAttempted = new bool[5];

	private static readonly int MotionId = Shader.PropertyToID("_Motion");

	private static readonly int HandId = Shader.PropertyToID("_Hand");

	private static readonly Vector4[] handRegions = new Vector4[]
	{
		new Vector4(0.2f, 0.25f, 0.21f, 0.15f),
		new Vector4(0.36f, 0.38f, 0.25f, 0.17f),
		new Vector4(0.61f, 0.3f, 0.22f, 0.15f),
		new Vector4(0.48f, 0.35f, 0.26f, 0.17f),
		new Vector4(0.21f, 0.52f, 0.18f, 0.2f)
	};
}
