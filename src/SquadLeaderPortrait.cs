/*
 * Draws a fixed front-facing portrait for an NPC whose name, ignoring case and accents, is "doi
 * truong", loading the image once and caching it in a static field.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class SquadLeaderPortrait
{
	public static bool IsSquadLeader(Npc npc)
	{
		// FormD splits accents into nonspacing marks, which are dropped, while U+0111 has no
		// decomposition and is mapped to 'd' by hand, so "Đội Trưởng" becomes "doi truong". npc
		// must not be null.
		string normalized = (npc.NameText ?? "").ToLowerInvariant().Normalize(NormalizationForm.FormD);
		StringBuilder builder = new StringBuilder();
		for (int i = 0; i < normalized.Length; i++)
		{
			char c = normalized[i];
			if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
			{
				builder.Append((c == '\u0111') ? 'd' : c);
			}
		}
		return builder.ToString().Trim() == "doi truong";
	}

	public static bool DrawCaptainPortrait(Npc npc, GuiPainter painter)
	{
		if (!IsSquadLeader(npc))
		{
			return false;
		}
		// A missing file returns false, and the file is checked again on the next call.
		if (captainTexture == null)
		{
			string path = RemoteContent.GetStreamPath("rocket/captain-front.png");
			if (!System.IO.File.Exists(path))
			{
				return false;
			}
			captainTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			ImageConversion.LoadImage(captainTexture, System.IO.File.ReadAllBytes(path));
			captainTexture.filterMode = FilterMode.Bilinear;
			captainTexture.wrapMode = TextureWrapMode.Clamp;
		}
		float height = 64f;
		float width = height * (float)captainTexture.width / (float)captainTexture.height;
		float scale = (float)GuiPainter.uiScale;
		// 64 design units tall with width from the image aspect, centred on PosX with its bottom
		// at PosY, and rounded to whole screen pixels.
		GUI.DrawTexture(new Rect(Mathf.Round(((float)npc.PosX + (float)painter.GetOffsetX() - width / 2f) * scale), Mathf.Round(((float)npc.PosY + (float)painter.GetOffsetY() - height) * scale), Mathf.Round(width * scale), Mathf.Round(height * scale)), captainTexture, ScaleMode.StretchToFill, true);
		return true;
	}

	private static Texture2D captainTexture;
}
