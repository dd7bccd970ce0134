/*
 * Draws the touch HUD and routes pointer, touch and key input to it, laying everything out in HUD
 * units that InterfaceRenderer converts to screen pixels. DrawOverlay paints each element every
 * frame from the shared rect helpers. HandleInput tests the same rects in a fixed priority order
 * and returns true when the HUD consumed the input. heldPadButton links the two: HandleInput sets
 * it on a pad touch, DrawOverlay draws that button pressed, and CancelPendingInput clears it and
 * stops the player. Pinch zoom keeps its own distance and flag across frames.
 */
using UnityEngine;

/// <summary>
/// On-screen touch controls: a profile card and currency pills at the top left, a toolbar grid at
/// the top right, a four-button movement pad at the bottom left and an interact button at the
/// bottom right.
/// </summary>
public static class ActionHud
{
	/// <summary>
	/// Index 0–3 of the held pad button (right, up, left, down, as in PadButtonRect), or -1 when
	/// none; CancelPendingInput does nothing while it is -1.
	/// </summary>
	static int heldPadButton = -1;
	/// <summary>
	/// Starts at 0, so the first frame with a player sends SendSimpleToggle at once, then once
	/// every PingInterval seconds of unscaled time.
	/// </summary>
	static float nextPingTime = 0f;
	/// <summary>
	/// Zero means no earlier sample, so the first two-finger frame only records the distance and
	/// zooming starts on the next frame.
	/// </summary>
	static float lastPinchDistance = 0f;
	const float PingInterval=15f;
	/// <summary>
	/// Stays true after the second finger lifts, until every touch ends, so the remaining finger is
	/// not read as a tap or pad press.
	/// </summary>
	static bool pinching=false;

	/// <summary>
	/// Only the iOS player gets the larger touch sizes; every other platform uses the desktop
	/// sizes.
	/// </summary>
	static bool IsMobile { get { return UnityEngine.Device.Application.platform == RuntimePlatform.IPhonePlayer; } }
	static float SafeBottom { get { return LobbyHud.SafeBottom; } }
	static float SafeLeft { get { return LobbyHud.SafeLeft; } }
	static float SafeRight { get { return LobbyHud.SafeRight; } }
	static float SafeTop { get { return LobbyHud.SafeTop; } }
	static Rect ProfileRect { get { return new Rect(SafeLeft + 16f, SafeTop + 16f, 230f, 72f); } }

	/// <summary>Top-right toolbar buttons, three per row.</summary>
	internal static Rect ToolbarSlotRect(int i)
	{
		float size = IsMobile ? 48f : 40f;
		float gap = IsMobile ? 3.6f : 3f;
		float step = size + gap;
		// i % 3 counts the column from the right, so slot 2 touches the right edge; i / 3 is the
		// row. Desktop example, step 43: slot 4 is column 1, row 1, so x = SafeRight - 14 - 40 -
		// 43 and y = SafeTop + 16 + 43.
		return new Rect(SafeRight - 14f - size - (2 - i % 3) * step, SafeTop + 16f + i / 3 * step, size, size);
	}

	static Rect ToolbarArea
	{
		// Spans slot 0 to slot 8 of a 3x3 grid with a 4-unit margin, so the area is sized for nine
		// slots whatever the toolbar length.
		get { return Rect.MinMaxRect(ToolbarSlotRect(0).x - 4f, ToolbarSlotRect(0).y - 4f, ToolbarSlotRect(8).xMax + 4f, ToolbarSlotRect(8).yMax + 4f); }
	}

	/// <summary>Bottom of the toolbar area, used to keep overlays below it.</summary>
	internal static float ToolbarBottom { get { return ToolbarArea.yMax; } }

	/// <summary>Open a toolbar menu, releasing any held pad button.</summary>
	static void OpenToolbar(string id)
	{
		// Releases a held pad first so the player does not keep walking behind the opened menu.
		CancelPendingInput();
		LobbyButtons.highlightedButton=id;
		ServerFormsClient.OpenToolbar(id);
		InterfaceRenderer.ClearInput();
	}

	/// <summary>The four movement pad buttons in a cross: right, up, left, down.</summary>
	static Rect PadButtonRect(int i)
	{
		if (IsMobile)
		{
			float size = 58.8f;
			float step = size + 2f;
			float left = SafeLeft + 16f;
			// Leaves room for three rows (two steps plus one button) and a 14-unit margin above
			// SafeBottom: top = SafeBottom - (121.6 + 58.8 + 14) = SafeBottom - 194.4.
			float top = SafeBottom - (step * 2f + size + 14f);
			switch (i)
			{
				case 3: return new Rect(left + step, top + step * 2f, size, size);	// down
				case 1: return new Rect(left + step, top, size, size);	// up
				case 2: return new Rect(left, top + step, size, size);	// left
				// Index 0 and any out-of-range index both get the right button.
				default: return new Rect(left + step * 2f, top + step, size, size);	// right
			}
		}
		float x = SafeLeft + 24f;
		// 157 is the down button's bottom (92 + 49) plus a 16-unit margin.
		float y = SafeBottom - 157f;
		switch (i)
		{
			case 3: return new Rect(x + 51f, y + 92f, 49f, 49f);	// down
			case 1: return new Rect(x + 51f, y, 49f, 49f);	// up
			case 2: return new Rect(x, y + 46f, 49f, 49f);	// left
			default: return new Rect(x + 102f, y + 46f, 49f, 49f);	// right
		}
	}

	/// <summary>Interact button at the bottom right, larger on mobile.</summary>
	static Rect InteractButtonRect
	{
		get
		{
			float size=IsMobile?100.8f:84f;
			return new Rect(SafeRight-14f-size,SafeBottom-16f-size,size,size);
		}
	}

	/// <summary>Screen height in pixels that the HUD needs at the top.</summary>
	public static int ComputeRequiredHeight()
	{
		// Calls UpdateScale first so GuiScale and GuiOffsetY are current before the conversion
		// below.
		InterfaceRenderer.UpdateScale(1f);
		float bottom = Mathf.Max(ProfileRect.yMax, ToolbarBottom);
		// Takes whichever of profile card and toolbar reaches lower, adds a 10-unit margin,
		// converts to pixels and rounds up.
		return Mathf.CeilToInt(InterfaceRenderer.GuiOffsetY + (bottom + 10f) * InterfaceRenderer.GuiScale);
	}

	/// <summary>Releases every touch-driven emulated key so no movement or interaction gets "stuck".</summary>
	public static void CommitPendingInput()
	{
		// If a pad button was held, CancelPendingInput already clears the flags and sends the
		// position, leaving changed false here, so the position is sent only once.
		CancelPendingInput();
		Player player = PlayerManager.GetSelectedObject();
		if (player == null) return;
		bool changed = player.IsMoveHeld || player.esq || player.ShowMoveMarker || player.IsWalkingToTarget;
		player.IsMoveHeld = player.esq = player.ShowMoveMarker = player.IsWalkingToTarget = false;
		if (changed)
		{
			player.State = 0;
			player.ChooseAimFrame();
			ServerMessenger.GetInstance().SendTradeOffer((short)player.PosX, (short)player.PosY);
		}
	}

	public static void CancelPendingInput()
	{
		// With no held pad button the player is left alone, so movement started some other way
		// continues.
		if (heldPadButton < 0) return;
		heldPadButton = -1;
		Player player = PlayerManager.GetSelectedObject();
		if (player == null) return;
		player.IsMoveHeld = player.esq = player.ShowMoveMarker = player.IsWalkingToTarget = false;
		player.State = 0;
		player.ChooseAimFrame();
		ServerMessenger.GetInstance().SendTradeOffer((short)player.PosX, (short)player.PosY);
	}

	public static void DrawOverlay(GuiPainter game)
	{
		ServerFormsClient.EnsureReady();
		InterfaceRenderer.BeginFrame(game);
		VolumeOverlay.Dismiss();
		LobbyButtons.UpdateHighlight();

		// selected prefers the selected object and player prefers Navigator, each falling back to
		// the other; both can be null.
		Player selected = PlayerManager.GetSelectedObject() ?? GameBootstrap2.Navigator;
		Player player = GameBootstrap2.Navigator ?? selected;

		ProfileCard.DrawProfileCard(ProfileRect, selected, player);

		if (player != null && Time.unscaledTime >= nextPingTime)
		{
			nextPingTime = Time.unscaledTime + PingInterval;
			ServerMessenger.GetInstance().SendSimpleToggle();
		}

		// Toolbar background.
		Rect firstToolbar = ToolbarSlotRect(0);
		InterfaceRenderer.FillRoundedRect(ToolbarArea, new Color(0.035f, 0.11f, 0.14f, 0.56f), 9f);
		DrawTimers(game, player);
		// Icons are drawn only for existing toolbar entries, while the background above always
		// covers nine slots.
		for (int i = 0; i < ServerFormsClient.Toolbar.Length; i++) LobbyButtons.DrawLobbyButton(ServerFormsClient.Toolbar[i].icon, InterfaceRenderer.ToScreenRect(ToolbarSlotRect(i)));

		// Red dot on the top-right corner of slot 0 while mail is unclaimed.
		if (MailboxPanel.UnclaimedMailCount > 0)
			InterfaceRenderer.FillRoundedRect(new Rect(firstToolbar.xMax - 6f, firstToolbar.y - 3f, 9f, 9f), new Color(1f, 0.12f, 0.12f), 4.5f);

		// Gold pill 220 and gems pill 110 units left of the toolbar, each 104 wide, leaving 6-unit
		// gaps; both show 0 without a player.
		DrawCurrency(new Rect(firstToolbar.x - 220f, SafeTop + 16f, 104f, 34f), 0, player==null?0:player.Gold);
		DrawCurrency(new Rect(firstToolbar.x - 110f, SafeTop + 16f, 104f, 34f), 1, player==null?0:player.Gems);

		string[] glyphs = { "right", "up", "left", "down" };
		for (int i = 0; i < 4; i++)
		{
			Color restore = GUI.color;
			// Dimming matches HandleInput, which ignores up and down for a player that is not
			// AI-controlled.
			if (selected != null && !selected.IsAiControlled())
			{
				// Up and down are shown dimmed.
				if (i == 1 || i == 3) GUI.color = new Color(1f, 1f, 1f, 0.45f);
			}
			LobbyHud.DrawButton(glyphs[i], PadButtonRect(i), heldPadButton == i, 1f);
			// Restored every pass so the dimming does not carry over to the next button or the
			// interact button.
			GUI.color = restore;
		}
		LobbyHud.DrawButton("interact-circle", InteractButtonRect, false, 1f);
		ChatPanel.DrawChatPanel();
	}

	/// <summary>Draws a currency pill at the given HUD rect.</summary>
	static void DrawCurrency(Rect toolbarButton, int kind, long itemType)
	{
		CurrencyUi.DrawCurrencyPill(InterfaceRenderer.ToScreenRect(toolbarButton), kind, itemType);
	}

	/// <summary>
	/// Reads the frame from the first slot of PartGroups[index], tries an atlas region from
	/// SpriteCache.Table, then a standalone texture from SpriteCache.Slots, and draws it centered
	/// in area. Returns false when nothing can be drawn yet, after requesting a load if the
	/// standalone slot is not ready.
	/// </summary>
	public static bool DrawSpriteIcon(int index, Rect area, bool capScale = false)
	{
		if (GameMain.PartGroups == null || index < 0 || index >= GameMain.PartGroups.Length || GameMain.PartGroups[index] == null ||
			GameMain.PartGroups[index].Slots == null || GameMain.PartGroups[index].Slots.Length == 0 || GameMain.PartGroups[index].Slots[0] == null)
			return false;

		int frame = GameMain.PartGroups[index].Slots[0].Amount;
		Texture2D tex = null;
		Rect uv = new Rect(0f, 0f, 1f, 1f);
		float aspect = 1f;

		if (SpriteCache.BigTextures != null && SpriteCache.Table != null && frame >= 0 && frame < SpriteCache.Table.Length && SpriteCache.Table[frame] != null)
		{
			int[] rect = SpriteCache.Table[frame];
			// Row layout as used here: [0] texture index, [1] x, [2] y, [3] width, [4] height,
			// scaled by uiScale into pixels.
			int texIndex = rect[0];
			if (texIndex >= 0 && texIndex < SpriteCache.BigTextures.Length && SpriteCache.BigTextures[texIndex] != null && SpriteCache.BigTextures[texIndex].Texture != null)
			{
				tex = SpriteCache.BigTextures[texIndex].Texture;
				float cell = GuiPainter.uiScale;
				// V is flipped because texture coordinates start at the bottom: with cell 1, y 10,
				// height 20 and a 100-pixel texture, v = 1 - 30/100 = 0.7 and the height is 0.2.
				uv = new Rect(rect[1] * cell / tex.width, 1f - ((rect[2] + rect[4]) * cell / tex.height),
					rect[3] * cell / tex.width, rect[4] * cell / tex.height);
				aspect = (float)rect[3] / (float)Mathf.Max(1, rect[4]);
			}
		}

		if (tex == null && SpriteCache.Slots != null && frame >= 0 && frame < SpriteCache.Slots.Length)
		{
			SpriteSlot attached = SpriteCache.Slots[frame];
			// A texture 1 pixel wide or less is treated as not loaded yet.
			if (attached != null && attached.Texture != null && attached.Texture.Texture != null && attached.Texture.Texture.width > 1)
			{
				tex = attached.Texture.Texture;
				aspect = (float)tex.width / (float)tex.height;
			}
			else
			{
				SpriteCache.EnsureLoaded(frame);
				return false;
			}
		}

		if (tex == null) return false;
		// Fits inside area keeping the aspect ratio: a 40x40 area with aspect 2 gives 40x20,
		// centered vertically.
		float width = Mathf.Min(area.width, area.height * aspect);
		float height = width / aspect;
		Rect draw = new Rect(area.center.x - width / 2f, area.center.y - height / 2f, width, height);
		// capScale means area is already in screen coordinates; otherwise it is converted from HUD
		// units.
		GUI.DrawTextureWithTexCoords(capScale ? draw : InterfaceRenderer.ToScreenRect(draw), tex, uv, true);
		return true;
	}

	static void DrawTimers(GuiPainter painter, Player player)
	{
		// Timers show only when MatchStatus.ActiveGroup equals the player's Id.
		if (player == null || MatchStatus.ActiveGroup != player.Id) return;
		int slots = 0;
		Rect owner = ProfileRect;
		GUIStyle countStyle = new GUIStyle(LobbyHud.GetLabelStyle(10, true, Color.white,TextAnchor.MiddleCenter));
		countStyle.clipping = TextClipping.Overflow;
		float camW = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
		float width = 44f;
		// First pass sets one slot width for all timers: at least 44, or the widest label
		// converted from pixels to HUD units (divided by GuiScale * uiScale) plus 4.
		foreach (MatchStatus.TimedEntry type in MatchStatus.PendingTimers)
		{
			int count = MatchStatus.SecondsRemaining(type);
			if (count <= 0) continue;
			width = Mathf.Max(width, countStyle.CalcSize(new GUIContent(MatchStatus.FormatDuration(count))).x / camW + 4f);
		}
		foreach (MatchStatus.TimedEntry type in MatchStatus.PendingTimers)
		{
			int count = MatchStatus.SecondsRemaining(type);
			if (count <= 0) continue;
			// Five slots per row under the profile card; slot 6 lands in column 1 of row 1, at x +
			// (width + 2) and yMax + 5 + 48.
			Rect slot = new Rect(owner.x + slots % 5 * (width + 2f), owner.yMax + 5f + slots / 5 * 48, width, 46f);
			ItemRenderer.DrawSprite(painter, type.Id, new Rect(slot.center.x - 14f, slot.y, 28f, 28f), false);
			Rect label = InterfaceRenderer.ToScreenRect(new Rect(slot.x, slot.y + 29f, width, 16f));
			string text = MatchStatus.FormatDuration(count);
			countStyle.normal.textColor = Color.black;
			// Eight black copies offset by one pixel form an outline under the white text.
			for (int dx = -1; dx <= 1; dx++) for (int dy = -1; dy <= 1; dy++)
			{
				if (dx != 0 || dy != 0) GUI.Label(new Rect(label.x + dx, label.y + dy, label.width, label.height), text, countStyle);
			}
			countStyle.normal.textColor = Color.white;
			GUI.Label(label, text, countStyle);
			// Counts only drawn timers, so expired ones leave no gaps.
			slots++;
		}
	}

	/// <summary>Returns true if the touch was handled by the HUD instead of on-screen tiles.</summary>
	public static bool HandleInput()
	{
		MailboxPanel.RefreshUnreadCount();
		// While a menu, dialog or toast is open, the pad stays out of the way.
		if (GameMain.Menu.isActive || GameMain.ActiveDialog != null || Toast.IsActive || GameMain.Scene.IsOpen)
		{
			CancelPendingInput();
			ChatPanel.UnfocusInput();
			return false;
		}

		InterfaceRenderer.UpdateScale(1f);
		if (ChatPanel.IsPointerOverChat)
		{
			CancelPendingInput();
			ChatPanel.ResetSelection();
			return true;
		}
		if(Input.touchCount >= 2)
		{
			CancelPendingInput();
			float dist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
			// Scales zoom by how much the finger spread changed: 100 to 120 pixels multiplies the
			// scale by 1.2.
			if (lastPinchDistance > 0f) CameraZoom.SetZoom(CameraZoom.Scale * dist / lastPinchDistance);
			lastPinchDistance = dist;
			pinching = true;
			GameMain.ResetTouchState();
			return true;
		}
		lastPinchDistance = 0f;
		if(pinching)
		{
			pinching=Input.touchCount>0;
			GameMain.ResetTouchState();
			return true;
		}
		// GameMain.KeyPressed[12] opens the toolbar entry with id "menu".
		if (GameMain.KeyPressed[12])
		{
			OpenToolbar("menu");
			return true;
		}

		for (int i = 0; i < ServerFormsClient.Toolbar.Length; i++)
		{
			if (InterfaceRenderer.IsDraggingWithin(ToolbarSlotRect(i)))
			{
				OpenToolbar(ServerFormsClient.Toolbar[i].id);
				return true;
			}
		}

		Player player = PlayerManager.GetSelectedObject();
		Vector2 point = InterfaceRenderer.VirtualMousePosition;
		// Converts the touch origin from screen pixels to HUD units, so a drag that began on the
		// toolbar stays consumed while tracking even after the pointer leaves it.
		Vector2 orbPoint = new Vector2((GameMain.TouchOriginX - InterfaceRenderer.GuiOffsetX) / InterfaceRenderer.GuiScale, (GameMain.TouchOriginY - InterfaceRenderer.GuiOffsetY) / InterfaceRenderer.GuiScale);
		if ((GameMain.IsPointerDown || GameMain.IsPointerReleased) && (ToolbarArea.Contains(point) || (GameMain.IsTracking && ToolbarArea.Contains(orbPoint))))
		{
			// Touches on the toolbar area never reach the map.
			CancelPendingInput();
			GameMain.IsTouched = false;
			if (!GameMain.IsPointerDown) InterfaceRenderer.ClearInput();
			return true;
		}
		if (InterfaceRenderer.IsMouseOver(ProfileRect))
		{
			// Tapping the profile card opens the equipment form.
			CancelPendingInput();
			MainMenuUi.OpenEquipmentForm();
			InterfaceRenderer.ClearInput();
			return true;
		}

		if (Input.mouseScrollDelta.y != 0f)
		{
			CameraZoom.SetZoom(CameraZoom.Scale + Input.mouseScrollDelta.y * 0.05f);
			return true;
		}

		// Four arrow buttons act as the movement d-pad.
		if (player != null)
		{
			// A new press is taken only when no button is held and a fresh touch arrives; up or
			// down for a player that is not AI-controlled is swallowed without being held.
			if (heldPadButton<0 && GameMain.IsTouched)
			{
				for (int i = 0; i < 4; i++)
				{
					if (PadButtonRect(i).Contains(point))
					{
						if (i == 1 || i == 3)
						{
							if (!player.IsAiControlled()) { InterfaceRenderer.ClearInput(); return true; }
						}
						heldPadButton = i;
						player.ShowMoveMarker = false;
						player.IsWalkingToTarget = false;
						break;
					}
				}
			}
			if (heldPadButton >= 0)
			{
				if (GameMain.IsPointerDown)
				{
					// Moves every frame while pressed, but sends the position only on every tenth
					// frame.
					player.OnMoveInput(heldPadButton);
					if(GameMain.FrameCount%10==0)ServerMessenger.GetInstance().SendTradeOffer((short)player.PosX,(short)player.PosY);
					GameMain.IsTouched=false;
					return true;
				}
				// Pointer released: stop the player and drop the touch.
				CancelPendingInput();
				InterfaceRenderer.ClearInput();
				return true;
			}

			// The interact button or the E key opens the target menu.
			if (InterfaceRenderer.IsMouseOver(InteractButtonRect) || Input.GetKeyDown(KeyCode.E))
			{
				player.OpenTargetMenu();
				InterfaceRenderer.ClearInput();
				return true;
			}
		}

		// Keep desktop camera dragging/scroll behavior away from taps that landed on the HUD.
		if (GameMain.IsPointerDown || GameMain.IsPointerReleased)
		{
			// Touches in the top 100 units or on the pad and interact rects are consumed even when
			// nothing acted on them, such as pad taps with no player.
			bool hud = point.y < 100f || InteractButtonRect.Contains(point);
			for (int i = 0; i < 4; i++) hud |= PadButtonRect(i).Contains(point);
			if (hud)
			{
				GameMain.ResetTouchState();
				return true;
			}
		}
		return false;
	}
}
