/*
 * Turns decoded server messages into client state. Apply switches on the message Kind, reads that
 * kind's fields from message.GetReader() in the sender's exact order, and writes them into static
 * state on screens, menus, players and caches, or passes them to Listener. Skipping a field, or
 * reading one at the wrong width, shifts every later field of that message. Dismiss, Cancel and
 * Confirm set the static connection flags, and perform runs the menu buttons that Apply builds
 * with this object as their target. ReadItemTemplates parses item templates either from a live
 * message or from the copy cached in Storage. Exceptions in Apply are logged with the kind, and
 * writes made before the failure stay in place.
 */
using UnityEngine;
using System;
 using System.Linq;
using System.IO;

/// <summary>
/// One object serves as the target of the connection callbacks and of the menu buttons that Apply
/// creates with this; those buttons come back through perform with the action codes it handles.
/// </summary>
public class GameConnection : IActionHandler, IConfirmable
{
  
	/// <summary>
	/// Receives many parsed results: captions, lists, modes, chat and kick notices. Apply and
	/// Dismiss call it without a null check, so SetListener must run first. Inside Apply a null
	/// Listener throws, the outer catch logs the error, and the message is dropped.
	/// </summary>
	public ICommandSink Listener;

	/// <summary>
	/// Created on the first GetInstance call and returned by every later one. GetInstance takes no
	/// lock, so the first call decides which object all callers share.
	/// </summary>
	protected static GameConnection Instance;

	/// <summary>
	/// Set by the battle-start message (kind 20) and cleared by the next-turn message (kind 24).
	/// When kind 24 clears it and the battle screen is current, it also clears any open dialog, so
	/// only the first turn after a start does that.
	/// </summary>
	public static bool PendingTurnStart = false;

	public static bool IsLoaded = false;

	public static bool IsReady = false;

	/// <summary>
	/// Set to true only at the end of Dismiss, after the resets and the outgoing message, so a
	/// reader that sees true knows those steps have been issued.
	/// </summary>
	public static bool Connected = false;

	/// <summary>
	/// Volatile, so a thread polling these flags reads the value written by Cancel or Confirm
	/// without a lock. Nothing in this class clears either flag.
	/// </summary>
	public static volatile bool ConnectFailed = false;

	public static volatile bool Disconnected = false;

	public static object SyncLock = new object();

	public static int RetryCount = 0;

	/// <summary>
	/// Filled with Clock.CurrentTimeMillis() when the login profile (kind 3) arrives.
	/// </summary>
	public static long SessionStartTime = 0L;

	public static bool IsBusy = false;

	/// <summary>
	/// Lazily creates the shared instance. Nothing in this class resets it, so once created, the
	/// same object, with whatever Listener was set on it, is returned to every caller.
	/// </summary>
	public static GameConnection GetInstance()
	{
		if (Instance == null)
		{
			Instance = new GameConnection();
		}
		return Instance;
	}

	/// <summary>
	/// Runs when the connection is established. It resets the forms client, the crafting selection
	/// and state, the stored reconnect token and the avatars, closes the Listener, and sends a
	/// message of kind -102 over the messenger's link; only then does it set Connected. Listener
	/// must be non-null here, because the call has no guard.
	/// </summary>
	public void Dismiss()
	{
		ServerFormsClient.Reset();
		CraftingService.ClearSelection();
		CraftingService.Reset();
		ReconnectTokenStore.ClearToken();
		AvatarManager.Reset();
		GameUtil.Log("connect ok");
		Listener.Close();
		ServerMessenger messenger = ServerMessenger.GetInstance();
		// The outgoing block carries only its kind. It is built, handed to Link.SendMessage, and
		// then flushed.
		ColorBlock message = new ColorBlock((sbyte)-102);
		messenger.Link.SendMessage(message);
		message.Flush();
		Connected = true;
	}

	/// <summary>
	/// Only raises ConnectFailed; unlike Dismiss and Confirm, it resets no state.
	/// </summary>
	public void Cancel()
	{
		GameUtil.Log("connect fail");
		ConnectFailed = true;
	}

	/// <summary>
	/// Handles the disconnect callback: it resets the forms client and then raises Disconnected.
	/// </summary>
	public void Confirm()
	{
		ServerFormsClient.Reset();
		GameUtil.Log("connect onDisconnected");
		Disconnected = true;
	}

	/// <summary>
	/// Parses the item block: version, then the kind table, then the templates. Kind -32 feeds it a
	/// fresh block from the server, and kind -30 feeds it the same bytes reloaded from the Storage
	/// key dataItem, so the layout read here must match what -32 caches. The version is saved under
	/// vcItem as soon as it is read; that is what later makes -30 see matching versions and take
	/// the cached path.
	/// </summary>
	private void ReadItemTemplates(ByteReader reader)
	{
		BattleScene.ItemVersion = reader.ReadSByteAlias();
		Storage.SaveInt("vcItem", BattleScene.ItemVersion);
		ItemRegistry.Store.lol();
		// The kind count comes first and sizes the array. Each kind's Id is its position, so the
		// fourth kind read gets Id 3.
		BattleScene.ItemKinds = new ItemKind[reader.ReadSByteAlias()];
		for (int i = 0; i < BattleScene.ItemKinds.Length; i++)
		{
			BattleScene.ItemKinds[i] = new ItemKind();
			BattleScene.ItemKinds[i].Id = i;
			BattleScene.ItemKinds[i].Name = reader.ReadText();
			BattleScene.ItemKinds[i].Value = reader.ReadSByteAlias();
		}
		// The template count is a short, unlike the kind count. A count of zero registers nothing.
		int templateCount = reader.ReadShort();
		GameUtil.Log("nItem template= " + templateCount);
		for (int j = 0; j < templateCount; j++)
		{
			// C# evaluates arguments left to right, so the eight reads consume fields in the order
			// of the ItemInfo parameters; reordering those parameters would misparse the rest of
			// the block. The template id is the loop index cast to short, so the n-th template
			// read gets id n.
			ItemRegistry.Save(new ItemInfo((short)j, reader.ReadSByteAlias(), reader.ReadSByteAlias(), reader.ReadText(), reader.ReadText(), reader.ReadSByteAlias(), reader.ReadSByteAlias(), reader.ReadShort(), reader.ReadShort(), false));
		}
	}

	/// <summary>
	/// Builds one chat bubble from a status record and pushes it into the given slot. Kind -106
	/// passes slot 0, and -108 passes -1 for each of its records. A common header is read first,
	/// then fields that depend on the bubble kind. Any exception is caught here and discarded, so
	/// the caller carries on with the reader wherever the failure left it.
	/// </summary>
	public void ReadPlayerStatus(ColorBlock message, int slot)
	{
		try
		{
			ChatBubble bubble = new ChatBubble();
			// The chained assignment reads the kind once and stores it both on the bubble and in
			// the local used by the switch.
			int kind = bubble.Kind = message.GetReader().ReadSByteAlias();
			bubble.MessageId = message.GetReader().ReadInt();
			bubble.Time = message.GetReader().ReadInt();
			bubble.Sender = message.GetReader().ReadText();
			bubble.Tone = message.GetReader().ReadSByteAlias();
			// The wire int is offset by 1000000000 before it is stored, so a wire value of 500
			// becomes 1000000500.
			bubble.Timestamp = message.GetReader().ReadInt() + 1000000000;
			// Only kind 1 can set this; it is handed to ChatBubble.Push together with the slot.
			bool isNotMine = false;
			// Reset before the switch, so only the cases that set it leave a notice pending for
			// this bubble.
			BattleScene.HasClanNotice = false;
			switch (kind)
			{
			case 0:
			{
				string text = message.GetReader().ReadText();
				GameUtil.Log("str chat " + text);
				BattleScene.HasClanNotice = true;
				// Text wider than ItemCellWidth - 60 is wrapped at ItemCellWidth - 10; otherwise
				// it stays as one line. With ItemCellWidth 200, a 150-pixel text exceeds 140 and
				// is split into lines of at most 190, while a 120-pixel text stays whole.
				if (TextStyle.WhiteText.MeasureWidth(text) > ActionMenu.ItemCellWidth - 60)
				{
					bubble.Lines = TextStyle.WhiteText.SplitLines(text, ActionMenu.ItemCellWidth - 10);
				}
				else
				{
					bubble.Lines = new string[1]
					{
						text
					};
				}
				// Layout follows the text and exists only in kind 0 records.
				bubble.Layout = message.GetReader().ReadSByteAlias();
				break;
			}
			// Kind 1 carries a read count, a maximum and a flag. A flag equal to 1 sets isNotMine
			// and raises the notice.
			case 1:
				bubble.ReadCount = message.GetReader().ReadSByteAlias();
				bubble.MaxReads = message.GetReader().ReadSByteAlias();
				isNotMine = message.GetReader().ReadSByteAlias() == 1;
				if (isNotMine)
				{
					BattleScene.HasClanNotice = true;
				}
				// The int stored in Time is compared with the current player's Id. When they
				// differ, a read-more entry is offered only while ReadCount < MaxReads, so 2 of 5
				// gets it and 5 of 5 gets null.
				if (bubble.Time != Player.Current.Id)
				{
					if (bubble.ReadCount < bubble.MaxReads)
					{
						bubble.Extra = new string[1]
						{
							Strings.ReadMore()
						};
					}
					else
					{
						bubble.Extra = null;
					}
				}
				// The status line is updated only while the menu has a tooltip object.
				if (GameMain.Menu.Tooltip != null)
				{
					GameMain.Menu.SetStatusLine(bubble.ReadCount, bubble.MaxReads);
				}
				break;
			// Kind 2 gets accept and decline entries, and raises the notice, only when the current
			// player's MemberRole is 0. Other roles get a bubble with no Extra.
			case 2:
				if (Player.Current.MemberRole == 0)
				{
					BattleScene.HasClanNotice = true;
					bubble.Extra = new string[2]
					{
						Strings.Accept(),
						Strings.Decline()
					};
				}
				break;
			}
			// The casts to object force a reference comparison that bypasses any == overload. The
			// notice is dropped unless the battle scene is current, and also when the menu is
			// active in mode 21.
			if ((object)GameMain.CurrentScreen != (object)BattleScene.Instance)
			{
				BattleScene.HasClanNotice = false;
			}
			else if (GameMain.Menu.isActive && GameMain.Menu.Mode == 21)
			{
				BattleScene.HasClanNotice = false;
			}
			// Push runs after the notice flag is settled, so it sees the final value.
			ChatBubble.Push(bubble, slot, isNotMine);
			if (bubble.Kind == 0)
			{
				// Kind 0 bubbles are also copied to the system message list, with their wrapped
				// lines joined back together without separators; a null Lines array gives an empty
				// string.
				MainMenuUi.AddSystemMessage(bubble.Sender, (bubble.Lines == null) ? string.Empty : string.Join("", bubble.Lines));
			}
		}
		catch (Exception ex)
		{
			ex.StackTrace.ToString();
		}
	}

	/// <summary>
	/// Entry point for every received message. Kinds -94 and -128 are forwarded with the reader
	/// before the switch; every other kind goes through the switch, where each case reads its own
	/// fields. Unknown kinds pass through the switch without reading anything. The whole body sits
	/// in one try, so a failure in any case is logged with the kind and ends that message, leaving
	/// in place whatever the case had already written.
	/// </summary>
	public void Apply(ColorBlock message)
	{
		try
		{
			if (message.Kind == -94)
			{
				AvatarManager.ApplySyncMessage(message.GetReader());
			}
			else if (message.Kind == -128)
			{
				WaitingRoom.HandleServerPacket(message.GetReader());
			}
			else
			{
				switch (message.Kind)
				{
				// Carries a text and a byte kind. The old toast is cleared, the text is offered to
				// the gem workshop and the auto inserter, and it is then shown as a toast of that
				// kind.
				case 104:
				{
					string value = message.GetReader().ReadText();
					byte toastKind = message.GetReader().ReadByte();
					Toast.Clear();
					GemWorkshop.OnServerMessage(value, false);
					GemAutoInserter.TryHandleResult(value);
					NotificationBanner.ShowToastByKind(value, toastKind);
					break;
				}
				case 127:
					ServerFormsClient.Receive(message.GetReader().ReadText());
					break;
				case -87:
					CraftingService.HandleReply(message.GetReader().ReadText());
					break;
				case -89:
					// The flag is true only when the byte is exactly 1.
					GameMain.ShowAgeRating = (message.GetReader().ReadSByteAlias() == 1);
					break;
				// Captcha control. Action 0 carries an int length followed by that many image
				// bytes; action 1 finishes registration when a RegisterView exists.
				case -122:
				{
					int captchaAction = message.GetReader().ReadSByteAlias();
					if (captchaAction == 0)
					{
						int length = message.GetReader().ReadInt();
						// Lengths from 1 to 32768 are accepted. A length of 0, a negative length,
						// or a length such as 40000 skips the image and leaves its bytes unread;
						// nothing else is read from this message afterwards.
						if (length > 0 && length <= 32768)
						{
							sbyte[] image = new sbyte[length];
							message.GetReader().ReadBlock(ref image);
							LoginScreen.SetCaptchaImage(image);
						}
					}
					else if (captchaAction == 1 && GameMain.RegisterView != null)
					{
						LoginScreen.CompleteRegistration();
					}
					break;
				}
				// Clears dialogs and shows the registration screen. The screen type is read every
				// time but used only when the view is first created; later messages reuse the
				// existing view and ignore it.
				case 43:
				{
					GameMain.ClearDialog();
					sbyte screenType = message.GetReader().ReadSByteAlias();
					if (GameMain.RegisterView == null)
					{
						GameMain.RegisterView = new RegisterScreen(screenType);
					}
					GameMain.RegisterView.SwitchToMe();
					break;
				}
				// Boss actions addressed by player slot: 0 is a hit sequence, 1 binds a partner, 2
				// sends the boss at a target, and 3 sets the water level.
				case -68:
				{
					sbyte bossIndex = message.GetReader().ReadSByteAlias();
					sbyte bossAction = message.GetReader().ReadSByteAlias();
					GameUtil.Log("type boss= " + bossAction);
					switch (bossAction)
					{
					// When the slot is occupied, the cast below assumes it holds a SkillMonster.
					// Any other type throws InvalidCastException, which the outer catch logs,
					// ending the message before the hit list is read. An empty slot skips this
					// block, and the hit list is still read.
					case 0:
					{
						if (PlayerManager.Players[bossIndex] != null)
						{
							PlayerManager.Players[bossIndex].State = 20;
							((SkillMonster)PlayerManager.Players[bossIndex]).Restart();
							BattleScene.ActorCommands.SelectUnit(bossIndex);
						}
						BattleScene.RequestRedraw();
						// Each hit carries a bullet flag, a point, and a nested list of actors
						// moved by it, so a hit's moved list is read before the next hit starts.
						sbyte hitCount = message.GetReader().ReadSByteAlias();
						GameUtil.Log("n=" + hitCount);
						for (int i = 0; i < hitCount; i++)
						{
							sbyte hasBullet = message.GetReader().ReadSByteAlias();
							short hitX = message.GetReader().ReadShort();
							short hitY = message.GetReader().ReadShort();
							BattleScene.ActorCommands.SlideTo(hitX, hitY);
							// Only the first hit requests a redraw; later hits just move the
							// camera and spawn effects.
							if (i == 0)
							{
								BattleScene.RequestRedraw();
							}
							EffectManager.Register(new Effect(29, hitX, hitY, 3, 1, 1));
							CursorController.ShakeMode = 2;
							short[] xs = new short[1]
							{
								hitX
							};
							short[] ys = new short[1]
							{
								hitY
							};
							// A projectile of type 61 owned by the boss is added only when the
							// hit's flag byte is non-zero; the explosion effect and the shake
							// happen either way.
							if (hasBullet != 0)
							{
								BattleScene.ProjectileList.Bullets.Add(new Bullet(61, xs, ys, bossIndex));
							}
							// Moved actors are snapped: target, precise x and position all get the
							// same coordinates. Entries for empty slots are still read, so the
							// next hit stays aligned.
							sbyte movedCount = message.GetReader().ReadSByteAlias();
							for (int j = 0; j < movedCount; j++)
							{
								sbyte movedIndex = message.GetReader().ReadSByteAlias();
								short newX = message.GetReader().ReadShort();
								short newY = message.GetReader().ReadShort();
								if (PlayerManager.Players[movedIndex] != null)
								{
									PlayerManager.Players[movedIndex].TargetX = newX;
									PlayerManager.Players[movedIndex].PreciseX = newX;
									PlayerManager.Players[movedIndex].PosX = newX;
									PlayerManager.Players[movedIndex].TargetY = newY;
									PlayerManager.Players[movedIndex].PosY = newY;
								}
							}
						}
						break;
					}
					case 1:
					{
						sbyte partnerIndex = message.GetReader().ReadSByteAlias();
						SkillMonster.TryBindPartner(bossIndex, partnerIndex);
						break;
					}
					// The boss's target is first set to the sent point and then, when the target
					// actor exists, overwritten with that actor's position. Angle2 is computed
					// from the sent point minus the actor's position: point (100, 50) with the
					// actor at (60, 20) calls Atan2Degrees(40, 30). The return point and partner
					// index are kept only in that case.
					case 2:
					{
						short returnX = message.GetReader().ReadShort();
						short returnY = message.GetReader().ReadShort();
						sbyte targetIndex = message.GetReader().ReadSByteAlias();
						short targetX = message.GetReader().ReadShort();
						short targetY = message.GetReader().ReadShort();
						((SkillMonster)PlayerManager.Players[bossIndex]).TargetX = targetX;
						((SkillMonster)PlayerManager.Players[bossIndex]).TargetY = targetY;
						if (PlayerManager.Players[targetIndex] != null)
						{
							GameUtil.Log("!!!!!!!!!!! " + targetX + " " + PlayerManager.Players[targetIndex].PosX + " " + targetY + " " + PlayerManager.Players[targetIndex].PosY);
							((SkillMonster)PlayerManager.Players[bossIndex]).Angle2 = GameUtil.Atan2Degrees(targetX - PlayerManager.Players[targetIndex].PosX, targetY - PlayerManager.Players[targetIndex].PosY);
							PlayerManager.Players[bossIndex].FaceSide(PlayerManager.Players[targetIndex].PosX);
							PlayerManager.Players[bossIndex].TargetX = PlayerManager.Players[targetIndex].PosX;
							PlayerManager.Players[bossIndex].TargetY = PlayerManager.Players[targetIndex].PosY;
							PlayerManager.Players[bossIndex].State = 22;
							((SkillMonster)PlayerManager.Players[bossIndex]).ReturnX = returnX;
							((SkillMonster)PlayerManager.Players[bossIndex]).ReturnY = returnY;
							((SkillMonster)PlayerManager.Players[bossIndex]).PartnerIndex = targetIndex;
						}
						// Requested even when the target slot is empty.
						BattleScene.RequestLongRedraw();
						break;
					}
					case 3:
						// The water level is a single short.
						BattleScene.TargetWaterLevel = message.GetReader().ReadShort();
						break;
					}
					break;
				}
				// Returns to the game screen with menus closed and the toast cleared.
				case -67:
					GameMain.GameScreenView.SwitchToMe();
					GameMain.Menu.CloseMenu();
					Toast.Clear();
					break;
				// Movement update for one slot. The log line reads the slot before any null check,
				// so an empty slot throws and the outer catch ends the message.
				case 93:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					short x = message.GetReader().ReadShort();
					short y = message.GetReader().ReadShort();
					GameUtil.Log(string.Concat(new object[]
					{
						"FLY  x= ",
						x,
						" y= ",
						y,
						" ?? ",
						PlayerManager.Players[index].PosX,
						" , ",
						PlayerManager.Players[index].PosY
					}));
					// GetType() == typeof(SkillMonster) matches that exact type only, not
					// subclasses. Such a unit in eja state 2 gets a new target and State 1 only
					// when the target actually changes.
					if (PlayerManager.Players[index].GetType() == typeof(SkillMonster) && PlayerManager.Players[index].eja == 2)
					{
						if (PlayerManager.Players[index].TargetX != x || PlayerManager.Players[index].TargetY != y)
						{
							PlayerManager.Players[index].TargetX = x;
							PlayerManager.Players[index].TargetY = y;
							PlayerManager.Players[index].State = 1;
							BattleScene.RequestLongRedraw();
						}
					}
					else if (PlayerManager.Players[index].Mode == 0 || PlayerManager.Players[index].Mode == 9)
					{
						// Modes 0 and 9 are handed to the match model instead of having their
						// target set here.
						BattleScene.MatchModel.ApplyPlayerMove(index, x, y);
					}
					else
					{
						// Other modes update target and State only for slots other than the local
						// navigator's OwnerSlot, and only when the target changes.
						if (index != GameBootstrap2.Navigator.OwnerSlot)
						{
							if (PlayerManager.Players[index].TargetX != x || PlayerManager.Players[index].TargetY != y)
							{
								PlayerManager.Players[index].State = 1;
								PlayerManager.Players[index].TargetX = x;
								PlayerManager.Players[index].TargetY = y;
							}
						}
					}
					// Selection happens in every branch, including updates that change nothing.
					BattleScene.ActorCommands.SelectUnit(index);
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
					{
						// This check runs after the branch above, so it compares against whatever
						// ApplyPlayerMove left in TargetX and TargetY.
						if (PlayerManager.Players[index].Mode == 0 || PlayerManager.Players[index].Mode == 9)
						{
							if (PlayerManager.Players[index].TargetX != x || PlayerManager.Players[index].TargetY != y)
							{
								BattleScene.RequestRedraw();
							}
						}
					}
					break;
				}
				// Target update with full bounds and null checks. The match model always receives
				// the target, but a redraw is requested only when the position differs and the
				// slot is remote, not flagged eop, and not IsDefaultLook.
				case 21:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					short targetX = message.GetReader().ReadShort();
					short targetY = message.GetReader().ReadShort();
					if (PlayerManager.Players != null && index >= 0 && index < PlayerManager.Players.Length && BattleScene.MatchModel != null)
					{
						Player player = PlayerManager.Players[index];
						if (player != null)
						{
							BattleScene.MatchModel.SetPlayerTarget(index, targetX, targetY);
							if (player.PosX != targetX || player.PosY != targetY)
							{
								if (index != BattleScene.LocalSlot && !player.eop && !player.IsDefaultLook)
								{
									BattleScene.RequestRedraw();
								}
							}
						}
					}
					break;
				}
				// Like kind 21, but it first sets eop on the player and redraws for any slot, the
				// local one included, unless the player IsDefaultLook. Once eop is set, kind 21 no
				// longer redraws for that player.
				case -64:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					short targetX = message.GetReader().ReadShort();
					short targetY = message.GetReader().ReadShort();
					if (PlayerManager.Players != null && index >= 0 && index < PlayerManager.Players.Length && BattleScene.MatchModel != null)
					{
						Player player = PlayerManager.Players[index];
						if (player != null)
						{
							player.eop = true;
							BattleScene.MatchModel.SetPlayerTarget(index, targetX, targetY);
							if (player.PosX != targetX || player.PosY != targetY)
							{
								if (!player.IsDefaultLook)
								{
									BattleScene.RequestRedraw();
								}
							}
						}
					}
					break;
				}
				// Teleports through the match model. All three fields are read first; out-of-range
				// or empty slots are then ignored.
				case 53:
				{
					GameUtil.Log("UPDATE XY");
					sbyte index = message.GetReader().ReadSByteAlias();
					short x = message.GetReader().ReadShort();
					short y = message.GetReader().ReadShort();
					if (BattleScene.MatchModel != null && PlayerManager.Players != null && index >= 0 && index < PlayerManager.Players.Length && PlayerManager.Players[index] != null)
					{
						BattleScene.MatchModel.TeleportPlayer(index, x, y);
					}
					break;
				}
				// Bonus money. The navigator's total and formatted money text change only when the
				// id is the local navigator's. The floating amount is shown for any id while the
				// game screen is current.
				case 52:
				{
					int bonusPlayerId = message.GetReader().ReadInt();
					GameUtil.Log(bonusPlayerId + " whoBonus");
					int bonusMoney = message.GetReader().ReadInt();
					int totalMoney = message.GetReader().ReadInt();
					if (bonusPlayerId == GameBootstrap2.Navigator.Id)
					{
						GameBootstrap2.Navigator.Gold = totalMoney;
						GameBootstrap2.Navigator.MoneyText = FormatUtils.FormatMilliseconds(totalMoney);
					}
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
					{
						GameMain.GameScreenView.ShowDamageText(bonusMoney, bonusPlayerId);
					}
					GameUtil.Log(string.Concat(new object[]
					{
						"<< BonusMoney ID ",
						bonusPlayerId,
						" Money ",
						bonusMoney
					}));
					break;
				}
				// An int value, then a name. Both are read even on the main menu, where the value
				// is dropped instead of being passed to the Listener.
				case 9:
				{
					int value = message.GetReader().ReadInt();
					string name = message.GetReader().ReadText();
					if ((object)GameMain.CurrentScreen != (object)MainMenu.GetInstance())
					{
						Listener.SetNamedValue(name, value);
					}
					break;
				}
				// The auto inserter is aborted for every refusal. BulkPurchase gets the text
				// first, and the Listener caption is set only when BulkPurchase did not handle it
				// and the text is non-empty. The toast is cleared either way.
				case 10:
				{
					string text = message.GetReader().ReadText();
					GemAutoInserter.Abort();
					if (!BulkPurchase.HandleServerRefusal(text) && !text.Equals(string.Empty))
					{
						Listener.SetCaption(text);
					}
					if (Toast.IsActive)
					{
						Toast.Clear();
					}
					break;
				}
				case 11:
				{
					// A leading short is read and discarded to reach the kicked id.
					message.GetReader().ReadShort();
					int kickedId = message.GetReader().ReadInt();
					string reason = message.GetReader().ReadText();
					Listener.KickPlayer(kickedId, reason);
					GameUtil.Log("NHAN M KICK id: " + kickedId);
					break;
				}
				// A player left the board; the boss room drops the leaver and takes the new owner
				// id. If the leaver is the local navigator, every slot is cleared. Otherwise, on
				// the game screen, the first slot with that id is set to State 5, or emptied when
				// BossType is 7.
				case 14:
				{
					int leaverId = message.GetReader().ReadInt();
					GameUtil.Log("ID leave" + leaverId);
					int ownerId = message.GetReader().ReadInt();
					GameMain.BossRoom.RemovePlayer(leaverId);
					GameMain.BossRoom.SetOwner(ownerId);
					if (leaverId == GameBootstrap2.Navigator.Id)
					{
						for (int i = 0; i < PlayerManager.Players.Length; i++)
						{
							PlayerManager.Players[i] = null;
						}
					}
					else
					{
						if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
						{
							for (int i = 0; i < PlayerManager.Players.Length; i++)
							{
								Player player = PlayerManager.Players[i];
								if (player != null && leaverId == player.Id)
								{
									if (BossRoomScreen.BossType != 7)
									{
										PlayerManager.Players[i].State = 5;
									}
									else
									{
										PlayerManager.Players[i] = null;
									}
									break;
								}
							}
						}
						// When another player leaves mid-battle and the active player is not
						// local, the camera reselects the active slot; BossType 7 skips this.
						if (BossRoomScreen.BossType != 7 && (object)GameMain.CurrentScreen == (object)BattleScene.Instance && !BattleScene.MatchModel.IsActivePlayerLocal())
						{
							BattleScene.ActorCommands.SelectUnit(PlayerManager.ActiveSlot);
						}
					}
					// Team percentages are recomputed and a long redraw requested after every
					// leave, the local one included.
					BossRoomScreen.ComputeTeamPercents();
					BattleScene.RequestLongRedraw();
					GameUtil.Log("<< LeaveBoard ID : " + leaverId);
					break;
				}
				case 16:
				{
					int playerId = message.GetReader().ReadInt();
					bool flag = message.GetReader().ReadFlag();
					Listener.SetFlag(playerId, flag);
					break;
				}
				case 19:
				{
					// A discarded leading short, then the entry fee and BossType. The BossType set
					// here decides whether kind 20 reads a separate max HP.
					message.GetReader().ReadShort();
					int entryFee = message.GetReader().ReadInt();
					BossRoomScreen.BossType = message.GetReader().ReadSByteAlias();
					GameMain.BossRoom.SetEntryFee(entryFee);
					GameUtil.Log("NHAN M - DAT TIEN CUOC: " + entryFee);
					break;
				}
				// Battle start. It sets the reconnect scene flag when pvr is set and resets the
				// guns, then reads the map, the turn time, eight slot records, the start slot and
				// the gun list before starting the scene.
				case 20:
				{
					if (AppState.GetInstance().pvr)
					{
						MatchReconnectHandler.IsInMatchScene = true;
					}
					Gun.ResetAll();
					GameUtil.Log("START PHÁO THỦ ĐẠI CHIẾN");
					sbyte mapId = message.GetReader().ReadSByteAlias();
					GameUtil.Log("MAP ID= " + mapId);
					sbyte turnTime = message.GetReader().ReadSByteAlias();
					// The slot table is fixed at eight records, so the server must always send
					// eight.
					sbyte slotCount = 8;
					
					short[] xs = new short[slotCount];
					short[] ys = new short[slotCount];
					int[] hps = new int[slotCount];
					int[] maxHps = new int[slotCount];
					short[] extras = new short[slotCount];
					for (int i = 0; i < slotCount; i++)
					{
						xs[i] = message.GetReader().ReadShort();
						// An x of -1 marks an empty slot. Only that short is consumed, y is set to
						// -1, and the other arrays keep their defaults.
						if (xs[i] != -1)
						{
							ys[i] = message.GetReader().ReadShort();
							hps[i] = message.GetReader().ReadInt();
							// When BossType is 5 a separate max HP follows. Otherwise max HP
							// equals the current HP, so an entry with 800 HP starts full.
							if (BossRoomScreen.BossType == 5)
							{
								maxHps[i] = message.GetReader().ReadInt();
							}
							else
							{
								maxHps[i] = hps[i];
							}
							extras[i] = message.GetReader().ReadShort();
						}
						else
						{
							ys[i] = -1;
						}
					}
					sbyte startIndex = message.GetReader().ReadSByteAlias();
					sbyte gunCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("co tong cong " + gunCount + " loai sung");
					for (int i = 0; i < gunCount; i++)
					{
						short gunId = message.GetReader().ReadShort();
						GameUtil.Log("gun ID+ " + gunId);
						// When Register returns true, a bullet info request is sent. The answer
						// arrives as kind -40 or 0, which loads that gun's image.
						if (Gun.Register(gunId, true))
						{
							ServerMessenger.GetInstance().SendGetBullInfo(gunId);
						}
					}
					// The scene object is created lazily and reused by later battles.
					if (GameMain.GameScreenView == null)
					{
						GameMain.GameScreenView = new BattleScene();
					}
					GameMain.GameScreenView.StartBattle(mapId, turnTime, xs, ys, hps, maxHps, extras, 0, startIndex);
					GameMain.Scene.IsOpen = false;
					ShootingController.ClearEffects();
					// Marks that the first turn of this battle has not been handled yet; kind 24
					// clears it.
					PendingTurnStart = true;
					break;
				}
				// Next turn. It clears tracked popups and scheduled actions, resets the shot
				// state, and switches to the turn's player with the wind. It then reads, in this
				// order, the scores, the camera slot, the levels, an optional key block and the
				// status block.
				case 24:
				{
					DamagePopups.ClearTracked();
					ActionScheduler.ClearAll();
					GameUtil.Log("NEXT TURN");
					sbyte turnIndex = message.GetReader().ReadSByteAlias();
					int windX = message.GetReader().ReadShort();
					int windY = message.GetReader().ReadShort();
					// The current player's power values and input state are cleared only when
					// there is a current player.
					Player.IsShotPending = false;
					if (PlayerManager.GetCurrentPlayer() != null)
					{
						PlayerManager.GetCurrentPlayer().ShotPower = 0f;
						PlayerManager.GetCurrentPlayer().SecondShotPower = 0f;
						GameMain.ResetTouchState();
						GameMain.ClearKeyHold();
						GameMain.ClearKeyState();
					}
					Haptics.Play(Haptics.lkw, 2f);
					BattleScene.MatchModel.SwitchToPlayer(turnIndex, windX, windY);
					sbyte itemCount = message.GetReader().ReadSByteAlias();
					// The score arrays are replaced and sized by the count; a count of 0 leaves
					// two empty arrays.
					BattleScene.ScoreIds = new int[itemCount];
					BattleScene.ScoreValues = new int[itemCount];
					for (int i = 0; i < itemCount; i++)
					{
						BattleScene.ScoreIds[i] = message.GetReader().ReadSByteAlias();
						BattleScene.ScoreValues[i] = message.GetReader().ReadShort();
					}
					int cameraIndex = message.GetReader().ReadSByteAlias();
					BattleScene.CameraTarget.SetSeconds(cameraIndex);
					CharacterDisplay.LoadLevels(message.GetReader());
					int pendingKey = -1;
					// Without the key's marker, the reader goes back to where the status block starts.
					message.GetReader().Mark(2);
					// The optional block needs the 2-byte marker plus a 4-byte key, hence at least
					// 6 bytes. With only 4 bytes left, nothing is read here. With a different
					// marker, the two marker bytes have been consumed, and the Reset below
					// restores them for the status block.
					if (message.GetReader().Remaining() >= 6 && message.GetReader().ReadUShort() == 21586)
					{
						int key = message.GetReader().ReadInt();
						// The key is kept only when this turn belongs to the local slot; otherwise
						// it is read and dropped, and pendingKey stays -1.
						if (turnIndex == BattleScene.LocalSlot)
						{
							pendingKey = key;
						}
					}
					else
					{
						message.GetReader().Reset();
					}
					// While the intro is playing, the turn, camera slot and key are handed to the
					// scene to apply later. Otherwise a key of 0 or more is sent or queued right
					// away.
					if (GameMain.GameScreenView.IsIntroPlaying)
					{
						GameMain.GameScreenView.SetPendingAction(turnIndex, cameraIndex, pendingKey);
					}
					else if (pendingKey >= 0)
					{
						MatchReconnectHandler.SendOrQueueKey(pendingKey);
					}
					// The status block is read last, after the key check has settled the reader
					// position.
					UnitActionStatus.LoadStatuses(message.GetReader());
					BattleScene.ProjectileList.BulletsLeft = 0;
					// Only the first turn after a battle start clears the dialog, and only if the
					// battle screen is current.
					if (PendingTurnStart)
					{
						PendingTurnStart = false;
						if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
						{
							GameMain.ClearDialog();
						}
					}
					// In training mode, the tutorial is allowed to proceed once a turn starts.
					if (BattleScene.IsTrainingMode)
					{
						TrainingTutorial.CanProceed = true;
					}
					break;
				}
				case 25:
				{
					// Wind arrives as two bytes here, while kind 24 sends it as shorts.
					sbyte windX = message.GetReader().ReadSByteAlias();
					sbyte windY = message.GetReader().ReadSByteAlias();
					BattleScene.SetWind(windX, windY);
					GameUtil.Log(string.Concat(new object[]
					{
						"Nhan Message: CHANGE WIND: ",
						windX,
						" : ",
						windY
					}));
					break;
				}
				case 26:
				{
					sbyte userIndex = message.GetReader().ReadSByteAlias();
					sbyte itemId = message.GetReader().ReadSByteAlias();
					short itemValue = message.GetReader().ReadShort();
					GameUtil.Log("USED ITEM = " + itemId);
					// There is no bounds or null check, so an empty slot throws and the outer
					// catch ends the message.
					PlayerManager.Players[userIndex].UseItem(itemId, true, 0, itemValue);
					break;
				}
				// Player list for the Listener. Each record's look is read in head, hat, arm,
				// body, back, gun order. Experience is applied before RecalcLevel, and only the
				// clan kind is filled.
				case 29:
				{
					ObjectList players = new ObjectList();
					sbyte count = message.GetReader().ReadSByteAlias();
					for (int i = 0; i < count; i++)
					{
						Player player = new Player();
						player.Id = message.GetReader().ReadInt();
						player.NameText = message.GetReader().ReadText();
						player.HeadSlot = message.GetReader().ReadShort();
						player.HatSlot = message.GetReader().ReadShort();
						player.ArmSlot = message.GetReader().ReadShort();
						player.BodySlot = message.GetReader().ReadShort();
						player.BackSlot = message.GetReader().ReadShort();
						player.GunSlot = message.GetReader().ReadShort();
						player.Experience = message.GetReader().ReadInt();
						player.RecalcLevel();
						player.OnlineStatus = message.GetReader().ReadSByteAlias();
						player.Clan = new ProfileRecord();
						player.Clan.Kind = message.GetReader().ReadShort();
						players.Add(player);
					}
					Listener.UpdateList(players);
					Toast.Clear();
					break;
				}
				case 32:
				{
					sbyte mode = message.GetReader().ReadSByteAlias();
					Listener.SetMode(mode);
					break;
				}
				case 33:
				{
					sbyte state = message.GetReader().ReadSByteAlias();
					Listener.SetState(state);
					break;
				}
				// Entries are read until the reader is empty, so the count is implied by the
				// payload length. A truncated trailing entry throws, and the list never reaches
				// the Listener.
				case 36:
				{
					ObjectList units = new ObjectList();
					while (message.GetReader().Remaining() > 0)
					{
						UnitData unit = new UnitData();
						unit.Owner = message.GetReader().ReadInt();
						unit.Name = message.GetReader().ReadText();
						units.Add(unit);
					}
					Listener.ApplyList(units);
					break;
				}
				case 45:
				{
					Toast.Clear();
					string text = message.GetReader().ReadText();
					// BulkPurchase and then GemAutoInserter get the text first; the Listener title
					// is set only when neither consumed it.
					if (!BulkPurchase.TryConfirmBatch(text) && !GemAutoInserter.HandleResultMessage(text))
					{
						Listener.SetTitle(text);
					}
					break;
				}
				case 47:
					Listener.SetUrl(message.GetReader().ReadText());
					break;
				case 48:
					// Arguments are evaluated left to right, so the first text read becomes the
					// first label.
					Listener.SetLabels(message.GetReader().ReadText(), message.GetReader().ReadText());
					break;
					case -51:
					// The text is read only when it will be shown. Nothing follows it, so skipping
					// the read leaves no later field misaligned.
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView && GameMain.GameScreenView != null)
					{
						GameMain.GameScreenView.ShowFloatText(-1, message.GetReader().ReadText());
					}
					break;
				case 50:
				{
					// With pvr set, the result payload is not read at all, and the reconnect
					// handler leaves instead.
					if (AppState.GetInstance().pvr)
					{
						MatchReconnectHandler.RequestLeave();
					}
					else
					{
						sbyte winningTeam = message.GetReader().ReadSByteAlias();
						// Experience arrives first as a short. A trailing int replaces it when at
						// least 4 bytes remain after the rewards, so a short of 120 followed by an
						// int of 70000 finishes with 70000.
						int expBonus = message.GetReader().ReadShort();
						int moneyBonus = message.GetReader().ReadInt();
						short cupBonus = message.GetReader().ReadShort();
						short[] rewards = new short[0];
						sbyte rewardCount = message.GetReader().ReadSByteAlias();
						// A count of 0 or less keeps the empty reward array.
						if (rewardCount > 0)
						{
							rewards = new short[rewardCount];
							for (int i = 0; i < rewards.Length; i++)
							{
								rewards[i] = message.GetReader().ReadShort();
							}
						}
						if (message.GetReader().Remaining() >= 4)
						{
							expBonus = message.GetReader().ReadInt();
						}
						GameMain.GameScreenView.FinishMatch(winningTeam, expBonus, moneyBonus, cupBonus, rewards);
						GameMain.BossRoom.RefreshOwnerFlags();
						// The boss room start cooldown is set to 5 after every finished match.
						GameMain.BossRoom.startCooldown = 5;
						GameUtil.Log(string.Concat(new object[]
						{
							"<< team Win ",
							winningTeam,
							" moneyBonus ",
							moneyBonus
						}));
						BattleScene.RequestLongRedraw();
					}
					break;
				}
				case 59:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					GameMain.GameScreenView.ClearActorOffline(index);
					break;
				}
				// Three texts are read and only logged.
				case 63:
				{
					string text = message.GetReader().ReadText();
					string data = message.GetReader().ReadText();
					string target = message.GetReader().ReadText();
					GameUtil.Log("text: " + text + "    data: " + data + "    to: " + target);
					break;
				}
				case 72:
				{
					// The bought ids and amounts and two trailing ints are read to consume the
					// payload; the only visible effect is clearing the toast.
					sbyte boughtCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("nITEM BUY= " + boughtCount);
					sbyte[] itemIds = new sbyte[boughtCount];
					sbyte[] itemAmounts = new sbyte[boughtCount];
					for (int i = 0; i < boughtCount; i++)
					{
						itemIds[i] = message.GetReader().ReadSByteAlias();
						itemAmounts[i] = message.GetReader().ReadSByteAlias();
					}
					message.GetReader().ReadInt();
					message.GetReader().ReadInt();
					Toast.Clear();
					break;
				}
				// Map change. It is ignored while the game screen is current outside training; the
				// map id is the first field, so leaving it unread misaligns nothing.
				case 75:
				{
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView && !BattleScene.IsTrainingMode)
					{
						break;
					}
					sbyte mapId = message.GetReader().ReadSByteAlias();
					GameUtil.Log("Map ID = " + mapId);
					// True when the splash screen is current and the local slot is in range and
					// holds the local navigator. Only then are the redirect, training and bell
					// states reset.
					bool isOwnerInScene = (object)GameMain.CurrentScreen == (object)GameMain.SplashScreen && BattleScene.LocalSlot >= 0 && BattleScene.LocalSlot < PlayerManager.Players.Length && PlayerManager.Players[BattleScene.LocalSlot] != null && PlayerManager.Players[BattleScene.LocalSlot].Id == GameBootstrap2.Navigator.Id;
					if (isOwnerInScene)
					{
						MainMenu.RedirectPending = false;
						BattleScene.IsTrainingMode = false;
						BellOverlay.ClearBell();
					}
					Listener.SetSlot(mapId);
					// Both caches are cleared before SelectMap runs for the new id.
					MapManager.ImageCache.ClearAll();
					MapManager.Territories.ClearAll();
					Clock.ljo();
					BattleScene.Map.SelectMap(mapId);
					// The switch to the boss room repeats the screen test after SetSlot and
					// SelectMap have run, and it is skipped for BossType 5.
					if (isOwnerInScene && BossRoomScreen.BossType != 5 && (object)GameMain.CurrentScreen == (object)GameMain.SplashScreen)
					{
						GameMain.BossRoom.SwitchToMe();
					}
					break;
				}
				case 76:
				{
					// Mode index, board id and name, and BossType. The board id and name go to the
					// action menu status.
					BossRoomScreen.ModeIndex = message.GetReader().ReadSByteAlias();
					sbyte boardID = message.GetReader().ReadSByteAlias();
					string boardName = message.GetReader().ReadText();
					BossRoomScreen.BossType = message.GetReader().ReadSByteAlias();
					GameUtil.Log("boardID= " + boardID + " boardName= " + boardName);
					ActionMenu.SetStatus(boardID, boardName);
					break;
				}
				case 78:
				{
					// A leading flag picks the layout: true is a unit list for the bootstrap list,
					// and false is an invitation.
					if (message.GetReader().ReadFlag())
					{
						sbyte unitCount = message.GetReader().ReadSByteAlias();
						ObjectList units = new ObjectList();
						for (int i = 0; i < (int)unitCount; i++)
						{
							UnitData unit = new UnitData();
							unit.Name = message.GetReader().ReadText();
							unit.Owner = message.GetReader().ReadInt();
							unit.Kind = message.GetReader().ReadSByteAlias();
							unit.Count = message.GetReader().ReadInt();
							unit.Experience = message.GetReader().ReadByte();
							unit.Strength = message.GetReader().ReadByte();
							for (int j = 0; j < 5; j++)
							{
								// Skills are indexed by the unit's Kind, so Kind must be a valid
								// index into Skills. Five shorts are read per unit.
								unit.Skills[(int)unit.Kind][j] = message.GetReader().ReadShort();
							}
							unit.OnDeath();
							unit.OnExit();
							unit.IsVisible = true;
							units.Add(unit);
						}
						GameMain.ClearDialog();
						GameBootstrap.GetInstance().RefreshList(units);
						break;
					}
					GameUtil.Log("Someone invite ");
					string inviteText = message.GetReader().ReadText();
					sbyte roomX = message.GetReader().ReadSByteAlias();
					sbyte roomY = message.GetReader().ReadSByteAlias();
					string roomLabel = message.GetReader().ReadText();
					Cell cell = new Cell();
					cell.X = roomX;
					cell.Y = roomY;
					cell.Label = roomLabel;
					// Yes carries the room cell to perform action 1002, which applies it and sends
					// the room settings; No uses 1001, which only clears the dialog.
					GameMain.ShowConfirm(inviteText, new MenuButton(Strings.Yes(), this, 1002, cell), new MenuButton(Strings.No(), this, 1001, null));
					break;
				}
				case 86:
				{
					string first = message.GetReader().ReadText();
					string second = message.GetReader().ReadText();
					sbyte flag = message.GetReader().ReadSByteAlias();
					Listener.SetStringPair(first, second, flag);
					GameUtil.Log("B= " + second);
					break;
				}
				case 87:
				{
					string myName = message.GetReader().ReadText();
					GameUtil.Log("myName= " + myName);
					GameBootstrap2.Navigator.NameText = myName;
					break;
				}
				// Quest list. ItemList is replaced first, so a non-zero leading byte leaves an
				// empty list. The list is then shown or refreshed depending on the menu state.
				case 88:
				{
					GameMain.Menu.ItemList = new ObjectList();
					if (message.GetReader().ReadSByteAlias() == 0)
					{
						sbyte taskCount = message.GetReader().ReadSByteAlias();
						for (int i = 0; i < (int)taskCount; i++)
						{
							TaskProgress task = new TaskProgress();
							task.Tier = message.GetReader().ReadSByteAlias();
							task.Name = message.GetReader().ReadText();
							task.Description = message.GetReader().ReadText();
							// The description is also wrapped at ItemCellWidth - 10 in the black
							// list style.
							task.Rewards = TextStyle.BlackListText.SplitLines(task.Description, ActionMenu.ItemCellWidth - 10);
							task.Kind = message.GetReader().ReadSByteAlias();
							task.Progress = message.GetReader().ReadInt();
							task.Goal = message.GetReader().ReadInt();
							// Progress as a percentage, computed in long so that Progress * 100
							// cannot overflow int, then clamped to 0..100. Progress 30 of 40 gives
							// 75, 50 of 40 gives 125 clamped to 100, and a goal of 0 gives 0.
							task.Reward = ((task.Goal > 0) ? ((int)Math.Max(0L, Math.Min(100L, task.Progress * 100L / task.Goal))) : 0);
							task.Cost = message.GetReader().ReadInt();
							task.Level = message.GetReader().ReadSByteAlias();
							// The wire level is shifted by one, so 0 is stored as 1.
							task.Level++;
							GameMain.Menu.ItemList.Add(task);
						}
					}
					// An active menu in mode 22 is refreshed in place with its selection cleared,
					// and an inactive menu is opened on the list. An active menu in any other mode
					// is left alone.
					if (GameMain.Menu.isActive && GameMain.Menu.Mode == 22)
					{
						GameMain.Menu.ShowQuestList();
						GameMain.Menu.ClearSelection();
					}
					if (!GameMain.Menu.isActive)
					{
						GameMain.Menu.ShowQuestList();
						GameMain.Menu.Enter();
					}
					Toast.Clear();
					break;
				}
				case 89:
				{
					// Places a gift object into a player slot. Its slot, head and position come
					// from the message; the other Initialize arguments use the new object's
					// defaults.
					Player gift = new Player();
					gift.OwnerSlot = message.GetReader().ReadSByteAlias();
					sbyte giftType = message.GetReader().ReadSByteAlias();
					gift.HeadSlot = message.GetReader().ReadShort();
					gift.PosX = message.GetReader().ReadShort();
					gift.PosY = message.GetReader().ReadShort();
					// Note the inversion: enabled is true when the byte is 0.
					bool enabled = message.GetReader().ReadSByteAlias() == 0;
					GameUtil.Log(string.Concat(new object[]
					{
						"GIFT x= ",
						gift.PosX,
						" gift Y= ",
						gift.PosY,
						"------------------------- index= ",
						gift.OwnerSlot
					}));
					bool isRemote = GameBootstrap2.Navigator.Id != gift.Id;
					gift.Initialize(gift.PosX, gift.PosY, isRemote, gift.Direction, gift.MaxHp, 1000);
					gift.IsConcealed = true;
					PlayerManager.Players[gift.OwnerSlot] = gift;
					// Type 5 starts defense mode and type 6 starts boss mode; other types only
					// occupy the slot, concealed.
					if (giftType == 5)
					{
						gift.StartDefenseMode(enabled);
					}
					if (giftType == 6)
					{
						gift.StartBossMode(enabled);
					}
					break;
				}
				case 92:
				{
					short count = message.GetReader().ReadShort();
					// Replaced with an array of exactly the sent count; a count of 0 gives an
					// empty array.
					MapManager.RestrictedIds = new short[count];
					for (int i = 0; i < count; i++)
					{
						MapManager.RestrictedIds[i] = message.GetReader().ReadShort();
					}
					break;
				}
				case 95:
				{
					GameUtil.Log("CAPTURE");
					sbyte index = message.GetReader().ReadSByteAlias();
					sbyte rocketType = message.GetReader().ReadSByteAlias();
					// There is no null check on the slot, so an empty slot ends the message
					// through the outer catch.
					PlayerManager.Players[index].StartRocketLaunch(rocketType);
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
					{
						BattleScene.RequestRedraw();
					}
					break;
				}
				case 96:
				{
					// The target gets eor and eos set, and the source's enu is set to Player.ent.
					// Both slots must be occupied.
					sbyte sourceIndex = message.GetReader().ReadSByteAlias();
					sbyte targetIndex = message.GetReader().ReadSByteAlias();
					PlayerManager.Players[targetIndex].eor = true;
					PlayerManager.Players[targetIndex].eos = true;
					PlayerManager.Players[sourceIndex].enu = Player.ent;
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
					{
						BattleScene.RequestRedraw();
					}
					break;
				}
				// Experience update. The navigator's total is replaced and its level recalculated.
				// When the selected object is a different object with the same id, it gets a copy,
				// so both stay in step.
				case 97:
				{
					int expAdd = message.GetReader().ReadShort();
					GameBootstrap2.Navigator.Experience = message.GetReader().ReadInt();
					GameBootstrap2.Navigator.RecalcLevel();
					Player selected = PlayerManager.GetSelectedObject();
					if (selected != null && (object)selected != (object)GameBootstrap2.Navigator && selected.Id == GameBootstrap2.Navigator.Id)
					{
						selected.Experience = GameBootstrap2.Navigator.Experience;
						selected.RecalcLevel();
					}
					GameUtil.Log("expAdd= " + expAdd);
					// One byte is read and discarded. A trailing int, if 4 bytes remain, replaces
					// the short gain read first.
					message.GetReader().ReadSByteAlias();
					if (message.GetReader().Remaining() >= 4)
					{
						expAdd = message.GetReader().ReadInt();
					}
					// The gain is shown over the local slot only on the game screen, only for a
					// non-zero gain, and only when the slot is occupied.
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView && expAdd != 0 && PlayerManager.Players[BattleScene.LocalSlot] != null)
					{
						PlayerManager.Players[BattleScene.LocalSlot].ShowExpGain(expAdd);
					}
					break;
				}
				case 100:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					GameUtil.Log("Lucky " + index);
					// Bounds and null checked; the lucky player is tracked for damage popups and
					// given sparks.
					if (index >= 0 && index < PlayerManager.Players.Length && PlayerManager.Players[index] != null)
					{
						DamagePopups.Track(PlayerManager.Players[index]);
						PlayerManager.Players[index].SpawnSparks();
						BattleScene.RequestRedraw();
					}
					break;
				}
				case 101:
				{
					string url = message.GetReader().ReadText();
					GameBootstrap2.Instance.OpenPlatformUrl(url);
					break;
				}
				// Shop tabs. The layout depends on the screen width and on a sentinel sort byte.
				// Tabs, page limits and item arrays are rebuilt from scratch.
				case 103:
				{
					Toast.Clear();
					GameUtil.Log("SHOP EQUIP");
					bool isWideScreen = false;
					// The screen counts as wide when it is more than two cells across: width 480
					// with ItemCellWidth 200 is wide, and 360 is not.
					if (GameMain.ScreenWidth > 2 * ActionMenu.ItemCellWidth)
					{
						isWideScreen = true;
					}
					sbyte sortMode = message.GetReader().ReadSByteAlias();
					// A first byte of 127 signals that the real sort mode follows and that item
					// counts are ushorts instead of bytes.
					bool hasLargeCounts = sortMode == 127;
					if (hasLargeCounts)
					{
						sortMode = message.GetReader().ReadSByteAlias();
					}
					int tabCount = message.GetReader().ReadByte();
					GameUtil.Log("num TS= " + tabCount);
					Player.ShopTabs = new Item[tabCount][];
					// Narrow screens get one extra category entry after the tabs, filled with a
					// fixed label pair at index tabCount.
					ActionMenu.CategoryNames = new string[tabCount + ((!isWideScreen) ? 1 : 0)][];
					for (int i = 0; i < ActionMenu.CategoryNames.Length; i++)
					{
						ActionMenu.CategoryNames[i] = new string[2];
					}
					if (!isWideScreen)
					{
						ActionMenu.CategoryNames[tabCount] = new string[]
						{
							"Hành",
							"Trang"
						};
					}
					ActionMenu.MaxLevels = new int[tabCount];
					ActionMenu.CurrentLevels = new int[tabCount];
					GameMain.Menu.CharacterIds = new int[tabCount];
					for (int i = 0; i < tabCount; i++)
					{
						GameMain.Menu.CharacterIds[i] = message.GetReader().ReadSByteAlias();
						string tabName = message.GetReader().ReadText();
						int maxPage = message.GetReader().ReadSByteAlias();
						ActionMenu.MaxLevels[i] = maxPage;
						GameUtil.Log("max page= " + maxPage);
						ActionMenu.CurrentLevels[i] = 0;
						GameUtil.Log("tName= " + tabName);
						// A tab name with one newline fills both rows; a name without one leaves
						// the second row empty. Any other split count leaves the pre-created pair
						// with null entries.
						string[] nameParts = GameUtil.SplitString(tabName, "\n", 0);
						if (nameParts.Length == 2)
						{
							ActionMenu.CategoryNames[i] = nameParts;
						}
						if (nameParts.Length == 1)
						{
							ActionMenu.CategoryNames[i][0] = nameParts[0];
							ActionMenu.CategoryNames[i][1] = string.Empty;
						}
						// Counts use the wider form only when the sentinel was seen.
						int itemCount = hasLargeCounts ? message.GetReader().ReadUShort() : message.GetReader().ReadByte();
						GameUtil.Log("so luong item= " + itemCount);
						Player.ShopTabs[i] = new Item[itemCount];
						for (int j = 0; j < itemCount; j++)
						{
							short templateId = message.GetReader().ReadShort();
							GameUtil.Log("shop template id= " + templateId);
							// A template of -1 leaves the slot null, but the option count below is
							// still read for it.
							if (templateId != -1)
							{
								Player.ShopTabs[i][j] = new Item();
								Player.ShopTabs[i][j].Template = ItemRegistry.Find(templateId + string.Empty);
								Player.ShopTabs[i][j].Ammo = message.GetReader().ReadInt();
								Player.ShopTabs[i][j].MaxAmmo = message.GetReader().ReadInt();
								Player.ShopTabs[i][j].Prefix = FormatUtils.FormatMilliseconds(Player.ShopTabs[i][j].Ammo);
								Player.ShopTabs[i][j].Suffix = FormatUtils.FormatMilliseconds(Player.ShopTabs[i][j].MaxAmmo);
							}
							sbyte optionCount = message.GetReader().ReadSByteAlias();
							GameUtil.Log("option size= " + optionCount);
							if (optionCount != 0)
							{
								Player.ShopTabs[i][j].Parts = new ItemSlot[(int)optionCount];
								for (int k = 0; k < Player.ShopTabs[i][j].Parts.Length; k++)
								{
									sbyte optionId = message.GetReader().ReadSByteAlias();
									int optionValue = message.GetReader().ReadUShort();
									if (optionId != -1)
									{
										Player.ShopTabs[i][j].Parts[k] = new ItemSlot(optionId, optionValue);
										// RegistryId is recomputed after each option is added, so
										// the final value reflects all of the item's options.
										Player.ShopTabs[i][j].RegistryId = GameMain.Menu.GetItemValue(Player.ShopTabs[i][j]);
									}
								}
							}
						}
					}
					// On wide screens, a new sub menu is created with a single empty label for
					// mode 7, shown on the guild tab, and entered next to the main menu.
					if (isWideScreen)
					{
						GameMain.SubMenu = new ActionMenu();
						GameMain.SubMenu.ModeLabels[7] = new string[][]
						{
							new string[]
							{
								string.Empty
							}
						};
						GameMain.SubMenu.ShowGuildTab();
						GameMain.SubMenu.Enter();
					}
					// Both label sets share one array, so a change made through either index shows
					// in the other.
					GameMain.Menu.ModeLabels[0] = (GameMain.Menu.ModeLabels[1] = ActionMenu.CategoryNames);
					GameMain.Menu.SetSortMode(sortMode);
					GameMain.Menu.Enter();
					break;
				}
				case 105:
				{
					// Gold and gems. The game screen is told first, so during OnMoneyChanged the
					// navigator still holds the previous amounts. The totals, formatted texts and
					// scroll counters are updated afterwards.
					int xu = message.GetReader().ReadInt();
					int luong = message.GetReader().ReadInt();
					GameUtil.Log("xu= " + xu + " luong= " + luong);
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
					{
						GameMain.GameScreenView.OnMoneyChanged(xu, luong);
					}
					GameBootstrap2.Navigator.Gold = xu;
					GameBootstrap2.Navigator.Gems = luong;
					GameBootstrap2.Navigator.MoneyText = FormatUtils.FormatMilliseconds(xu);
					GameBootstrap2.Navigator.BadgeText = FormatUtils.FormatMilliseconds(luong);
					Player.ScrollCount = message.GetReader().ReadSByteAlias();
					Player.ScrollMax = message.GetReader().ReadSByteAlias();
					break;
				}
				case 106:
				{
					sbyte invIndex = message.GetReader().ReadSByteAlias();
					sbyte invTo = message.GetReader().ReadSByteAlias();
					// The second field read is passed first, so the call receives the target and
					// then the index.
					GameMain.GameScreenView.SetActorVisibility(invTo, invIndex);
					break;
				}
				case 107:
				{
					sbyte invIndex = message.GetReader().ReadSByteAlias();
					sbyte invTo = message.GetReader().ReadSByteAlias();
					// Same argument order as kind 106.
					GameMain.GameScreenView.SetActorControl(invTo, invIndex);
					break;
				}
				// Time bombs keyed by id: action 0 places one, 1 sets it off and moves the camera
				// to it, 2 sets its progress, 3 removes it, and 4 sets its amount.
				case 109:
				{
					GameUtil.Log("DAT BOM HEN GIO");
					int bombAction = message.GetReader().ReadSByteAlias();
					sbyte bombId = message.GetReader().ReadSByteAlias();
					switch (bombAction)
					{
					case 0:
					{
						int bombX = message.GetReader().ReadInt();
						int bombY = message.GetReader().ReadInt();
						sbyte bombAmount = message.GetReader().ReadSByteAlias();
						GameUtil.Log("bomb x= " + bombX + " bomb y= " + bombY);
						DropItem bomb = new DropItem(bombId, bombX, bombY, bombAmount);
						GameMain.GameScreenView.AddTimeBomb(bomb);
						break;
					}
					case 1:
					{
						GameUtil.Log("BOM EXPLORE id=" + bombId);
						sbyte explodeType = message.GetReader().ReadSByteAlias();
						// Explode type 0 triggers the time bomb and type 1 the super power. Other
						// values trigger neither, but the camera still moves.
						if (explodeType == 0)
						{
							GameMain.GameScreenView.ActivateTimeBomb(bombId);
						}
						if (explodeType == 1)
						{
							GameMain.GameScreenView.ActivateSuperPower(bombId);
						}
						// When no bomb has the id, the camera slides to (0, 0).
						int bombX = 0;
						int bombY = 0;
						for (int i = 0; i < BattleScene.TimeBombs.GetCount(); i++)
						{
							DropItem bomb = (DropItem)BattleScene.TimeBombs.GetAt(i);
							if (bomb.Value == bombId)
							{
								bombX = bomb.PosX;
								bombY = bomb.PosY;
								break;
							}
						}
						BattleScene.ActorCommands.SlideTo(bombX, bombY);
						BattleScene.RequestRedraw();
						break;
					}
					case 2:
					{
						sbyte percent = message.GetReader().ReadSByteAlias();
						int bombCount = BattleScene.TimeBombs.GetCount();
						for (int i = 0; i < bombCount; i++)
						{
							DropItem bomb = (DropItem)BattleScene.TimeBombs.GetAt(i);
							if (bomb.Value == bombId)
							{
								bomb.Progress = percent;
								GameUtil.Log("perCent= " + percent);
								break;
							}
						}
						break;
					}
					case 3:
					{
						int bombCount = BattleScene.TimeBombs.GetCount();
						for (int i = 0; i < bombCount; i++)
						{
							if (((DropItem)BattleScene.TimeBombs.GetAt(i)).Value == bombId)
							{
								// Only the first bomb with the id is removed; the loop ends right
								// after RemoveAt, so the shifted indices are not revisited.
								BattleScene.TimeBombs.RemoveAt(i);
								break;
							}
						}
						break;
					}
					case 4:
					{
						int bombCount = BattleScene.TimeBombs.GetCount();
						for (int i = 0; i < bombCount; i++)
						{
							DropItem bomb = (DropItem)BattleScene.TimeBombs.GetAt(i);
							if (bomb.Value == bombId)
							{
								// The amount byte is read only when a bomb with that id exists.
								// Otherwise it stays unread, which changes nothing because it is
								// the last field.
								bomb.Amount = message.GetReader().ReadSByteAlias();
								break;
							}
						}
						break;
					}
					}
					break;
				}
				case 110:
				{
					int index = message.GetReader().ReadSByteAlias();
					// All eleven status bytes are read before the bounds check, so an unknown slot
					// still consumes the whole record.
					int[] statuses = new int[11];
					for (int i = 0; i < statuses.Length; i++)
					{
						statuses[i] = message.GetReader().ReadSByteAlias();
					}
					if (PlayerManager.Players != null && index >= 0 && index < PlayerManager.Players.Length && PlayerManager.Players[index] != null)
					{
						PlayerManager.Players[index].BuildStatusText(statuses);
					}
					break;
				}
				case 113:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					sbyte angry = message.GetReader().ReadSByteAlias();
					GameUtil.Log("angry= " + angry);
					// An empty slot skips SetCharge; the value has already been read.
					if (PlayerManager.Players[index] != null)
					{
						PlayerManager.Players[index].SetCharge(angry);
					}
					break;
				}
				// Closes every menu, the scene and the dialogs, and clears input. Action 0 then
				// opens the slot menu, and action 1 loads nine items for it.
				case 119:
				{
					sbyte menuAction = message.GetReader().ReadSByteAlias();
					Toast.Clear();
					if (GameMain.Menu != null)
					{
						GameMain.Menu.CloseMenu();
						GameMain.Menu.isActive = false;
						GameMain.Menu.IsEditing = false;
					}
					if (GameMain.SubMenu != null)
					{
						GameMain.SubMenu.CloseMenu();
					}
					GameMain.SubMenu = null;
					MainMenuUi.ResetMenuState();
					GameMain.Scene.IsOpen = false;
					GameMain.ClearDialog();
					GameMain.ResetTouchState();
					GameMain.ClearKeyHold();
					GameMain.ClearKeyState();
					if (menuAction == 0)
					{
						GameMain.SplashScreen.OpenSlotMenu();
					}
					if (menuAction == 1)
					{
						Item[] items = new Item[9];
						for (int i = 0; i < 9; i++)
						{
							short templateId = message.GetReader().ReadShort();
							sbyte enchant = message.GetReader().ReadSByteAlias();
							// A template of -1 leaves the slot null; its option count is still
							// read next.
							if (templateId != -1)
							{
								items[i] = new Item();
								items[i].Template = ItemRegistry.Find(templateId + string.Empty);
								items[i].Enchant = enchant;
							}
							sbyte optionCount = message.GetReader().ReadSByteAlias();
							if (optionCount != 0)
							{
								items[i].Parts = new ItemSlot[(int)optionCount];
								for (int j = 0; j < items[i].Parts.Length; j++)
								{
									sbyte optionId = message.GetReader().ReadSByteAlias();
									int optionValue = message.GetReader().ReadUShort();
									if (optionId != -1)
									{
										items[i].Parts[j] = new ItemSlot(optionId, optionValue);
									}
									// Option 16 counts a socket in Damage, and for a non-zero
									// value that names a known template, it records that
									// template's Width as text in Gems. Option 17 sets Weight.
									if (optionId == 16)
									{
										items[i].Damage++;
										if (optionValue != 0)
										{
											ItemInfo gem = ItemRegistry.Find(optionValue + string.Empty);
											if (gem != null)
											{
												items[i].Gems.Add(gem.Width + string.Empty);
											}
										}
									}
									if (optionId == 17)
									{
										items[i].Weight = optionValue;
									}
								}
							}
						}
						// The item at SelectedCell is swapped to the front. With SelectedCell 3,
						// entries 0 and 3 trade places; with 0, nothing moves.
						Item first = items[0];
						items[0] = items[GameMain.SplashScreen.SelectedCell];
						items[GameMain.SplashScreen.SelectedCell] = first;
						GameMain.SplashScreen.SetMenuItems(items);
					}
					break;
				}
				case -118:
				{
					// The current and maximum levels come before the slot list.
					GameMain.Menu.CurrentIndex2 = message.GetReader().ReadSByteAlias();
					GameMain.Menu.MaxLevel = message.GetReader().ReadSByteAlias();
					sbyte slotCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("size= " + slotCount + " max= " + GameMain.Menu.MaxLevel);
					GameMain.Menu.SlotItems = new Item[slotCount];
					for (int i = 0; i < slotCount; i++)
					{
						short templateId = message.GetReader().ReadShort();
						GameMain.Menu.SlotItems[i] = new Item();
						// Registry lookups use the template id converted to a string, as
						// everywhere in this class.
						GameMain.Menu.SlotItems[i].Template = ItemRegistry.Find(templateId + string.Empty);
						GameMain.Menu.SlotItems[i].Ammo = message.GetReader().ReadInt();
						GameMain.Menu.SlotItems[i].MaxAmmo = message.GetReader().ReadInt();
						GameMain.Menu.SlotItems[i].Prefix = FormatUtils.FormatMilliseconds(GameMain.Menu.SlotItems[i].Ammo);
						GameMain.Menu.SlotItems[i].Suffix = FormatUtils.FormatMilliseconds(GameMain.Menu.SlotItems[i].MaxAmmo);
						GameUtil.Log("xu = " + GameMain.Menu.SlotItems[i].Ammo + " luong= " + GameMain.Menu.SlotItems[i].MaxAmmo);
						sbyte optionCount = message.GetReader().ReadSByteAlias();
						GameUtil.Log("option size= " + optionCount);
						if (optionCount != 0)
						{
							GameMain.Menu.SlotItems[i].Parts = new ItemSlot[(int)optionCount];
							for (int j = 0; j < GameMain.Menu.SlotItems[i].Parts.Length; j++)
							{
								sbyte optionId = message.GetReader().ReadSByteAlias();
								int optionValue = message.GetReader().ReadUShort();
								if (optionId != -1)
								{
									GameMain.Menu.SlotItems[i].Parts[j] = new ItemSlot(optionId, optionValue);
									GameMain.Menu.SlotItems[i].RegistryId = GameMain.Menu.GetItemValue(GameMain.Menu.SlotItems[i]);
								}
							}
						}
					}
					// The list is shown and both scroll fields are reset only in sub mode 2.
					if (GameMain.Menu.SubMode == 2)
					{
						GameMain.Menu.ShowLentList();
						GameMain.Menu.scrollOffset = 0;
						GameMain.Menu.ScrollOffset = 0;
					}
					Toast.Clear();
					break;
				}
				case -119:
				{
					sbyte usingCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("using = " + usingCount);
					// A count of 0 installs an empty array rather than null.
					if (usingCount == 0)
					{
						GameMain.Menu.BagItems = new Item[0];
						if (GameMain.Menu.Mode == 21 && GameMain.Menu.SubMode == 3)
						{
							GameMain.Menu.ShowLentItems();
						}
					}
					else
					{
						GameMain.Menu.BagItems = new Item[usingCount];
						for (int i = 0; i < usingCount; i++)
						{
							short templateId = message.GetReader().ReadShort();
							GameMain.Menu.BagItems[i] = new Item();
							GameMain.Menu.BagItems[i].Template = ItemRegistry.Find(templateId + string.Empty);
							sbyte optionCount = message.GetReader().ReadSByteAlias();
							GameUtil.Log("option size= " + optionCount);
							if (optionCount != 0)
							{
								GameMain.Menu.BagItems[i].Parts = new ItemSlot[(int)optionCount];
								for (int j = 0; j < GameMain.Menu.BagItems[i].Parts.Length; j++)
								{
									sbyte optionId = message.GetReader().ReadSByteAlias();
									int optionValue = message.GetReader().ReadUShort();
									if (optionId != -1)
									{
										GameMain.Menu.BagItems[i].Parts[j] = new ItemSlot(optionId, optionValue);
										GameMain.Menu.BagItems[i].RegistryId = GameMain.Menu.GetItemValue(GameMain.Menu.BagItems[i]);
									}
								}
							}
						}
						// In both branches, the lent list is redrawn only in mode 21, sub mode 3.
						if (GameMain.Menu.Mode == 21 && GameMain.Menu.SubMode == 3)
						{
							GameMain.Menu.ShowLentItems();
						}
					}
					break;
				}
				case 123:
				{
					GameUtil.Log("CHAT TO TEAM");
					ChatMessage chat = new ChatMessage();
					// The teammate tag is appended to the sender name after a space.
					chat.SenderName = message.GetReader().ReadText() + " " + Strings.TeammateTag();
					chat.Text = message.GetReader().ReadText();
					Listener.SetPlayer(chat);
					break;
				}
				case 124:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					sbyte opponentIndex = message.GetReader().ReadSByteAlias();
					// The flag is set before the player turns; both slots must be occupied.
					PlayerManager.Players[index].SetPendingFlag(opponentIndex);
					PlayerManager.Players[index].FaceOpponentLeft(PlayerManager.Players[opponentIndex].PosX, PlayerManager.Players[index].PosX);
					if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
					{
						BattleScene.RequestRedraw();
					}
					break;
				}
				case 125:
					// One byte is read and ignored.
					message.GetReader().ReadSByteAlias();
					break;
				case 126:
					// While a room is loading, the whole payload is ignored.
					if (!BossRoomScreen.IsLoadingRoom)
					{
						int iconId = message.GetReader().ReadShort();
						short length = message.GetReader().ReadShort();
						// Ids of 256 and above address a map chunk at id - 256, and the reader is
						// passed on so the chunk code reads its own bytes; id 260 is chunk 4.
						// Lower ids are land images built from exactly length bytes.
						if (iconId >= 256)
						{
							BattleScene.Map.ReceiveMapChunk(iconId - 256, length, message.GetReader());
						}
						else
						{
							GameUtil.Log("Get material Icon " + iconId + " lent= " + length);
							sbyte[] data = new sbyte[length];
							message.GetReader().ReadBytesRange(ref data, 0, (int)length);
							Texture2 image = Texture2.CreateImage(data, 0, (int)length);
							BattleScene.Map.SetLandImage(iconId, image);
						}
					}
					break;
				case 80:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					GameMain.GameScreenView.ClearActorAttacked(index);
					break;
				}
				case -6:
					// Random map selection runs only while the game screen is not current.
					// Territories are cleared before the map is selected.
					if ((object)GameMain.CurrentScreen != (object)GameMain.GameScreenView)
					{
						GameUtil.Log("RANDOM MAP");
						sbyte mapId = message.GetReader().ReadSByteAlias();
						GameUtil.Log("tMID= " + mapId);
						GameMain.ShowDialog(Strings.PleaseWait());
						MapManager.Territories.ClearAll();
						if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
						{
							GameMain.CurrentScreen = GameMain.BossRoom;
						}
						BattleScene.Map.SelectMap(mapId);
						Clock.ljo();
					}
					break;
				case -10:
					// Exactly eight cooldown bytes, one per slot.
					for (int i = 0; i < 8; i++)
					{
						BattleScene.SlotCooldowns[i] = message.GetReader().ReadSByteAlias();
						GameUtil.Log("item num= " + BattleScene.SlotCooldowns[i]);
					}
					break;
				case -12:
				{
					GameUtil.Log("nhan shop biet doi");
					GameMain.ClearDialog();
					// Records are parsed into a list, shown on the list tab, and the tab is
					// entered.
					sbyte recordCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("nCL+ " + recordCount);
					ObjectList records = new ObjectList();
					for (int i = 0; i < recordCount; i++)
					{
						ServerRecord record = new ServerRecord();
						record.Type = message.GetReader().ReadSByteAlias();
						record.Label = message.GetReader().ReadText();
						GameUtil.Log("name= " + record.Label);
						record.Amount = message.GetReader().ReadInt();
						record.Count = message.GetReader().ReadInt();
						record.Flags = message.GetReader().ReadSByteAlias();
						record.Quality = message.GetReader().ReadSByteAlias();
						records.Add(record);
					}
					GameMain.Menu.ShowListTab(records);
					GameMain.Menu.Enter();
					break;
				}
				case -99:
					GameMain.ClearDialog();
					GameMain.RecruitView = new RecruitMenu();
					GameMain.RecruitView.SwitchToMe();
					break;
				case -100:
				{
					int resultType = message.GetReader().ReadSByteAlias();
					string code = message.GetReader().ReadText();
					int rewardCount = message.GetReader().ReadShort();
					// Reward counts outside 0..50 throw IOException, which the outer catch logs,
					// so nothing is shown for such a message.
					if (rewardCount < 0 || rewardCount > 50)
					{
						throw new IOException("Invalid GiftCode rewards");
					}
					short[] rewardIds = new short[rewardCount];
					string[] rewardNames = new string[rewardCount];
					int[] rewardAmounts = new int[rewardCount];
					for (int i = 0; i < rewardCount; i++)
					{
						rewardIds[i] = message.GetReader().ReadShort();
						rewardNames[i] = message.GetReader().ReadText();
						rewardAmounts[i] = message.GetReader().ReadInt();
					}
					Toast.Clear();
					// Result 2 hands control to the menu's action 12000, result 1 opens a reward
					// dialog with the parsed lists, and anything else shows the code text as a
					// message.
					if (resultType == 2)
					{
						GameMain.Menu.perform(12000, null);
					}
					else if (resultType == 1)
					{
						new RewardDialog(code, rewardIds, rewardNames, rewardAmounts, null).SwitchToMe();
					}
					else
					{
						GameMain.ShowMessage(code);
					}
					break;
				}
				case -126:
				{
					Player profile = new Player();
					profile.Id = message.GetReader().ReadInt();
					profile.NameText = message.GetReader().ReadText();
					profile.HeadSlot = message.GetReader().ReadShort();
					profile.HatSlot = message.GetReader().ReadShort();
					profile.ArmSlot = message.GetReader().ReadShort();
					profile.BodySlot = message.GetReader().ReadShort();
					profile.BackSlot = message.GetReader().ReadShort();
					profile.GunSlot = message.GetReader().ReadShort();
					profile.Experience = message.GetReader().ReadInt();
					profile.RecalcLevel();
					profile.OnlineStatus = message.GetReader().ReadSByteAlias();
					profile.Clan = new ProfileRecord();
					profile.Clan.Kind = message.GetReader().ReadShort();
					// Power is optional. It needs the 2-byte marker plus an 8-byte long, hence 10
					// bytes. A mismatching marker is consumed, but nothing follows it, so no reset
					// is needed.
					if (message.GetReader().Remaining() >= 10 && message.GetReader().ReadUShort() == 17232)
					{
						profile.Power = message.GetReader().ReadLong();
					}
					GameMain.Menu.SetRoom(profile);
					GameMain.Menu.Enter();
					Toast.Clear();
					break;
				}
				case 71:
				{
					int whoId = message.GetReader().ReadInt();
					sbyte slotIndex = message.GetReader().ReadSByteAlias();
					// The team percentages are recomputed after every slot change.
					Listener.SetSlotIndex(whoId, slotIndex);
					BossRoomScreen.ComputeTeamPercents();
					break;
				}
				case 83:
					MainMenu.GetInstance().SwitchToMe();
					GameMain.GameScreenView.ResetBattle();
					Clock.ljo();
					break;
				// Clan member changes: 0 adds a member if its id is not listed, 1 removes one by
				// id, and 2 replaces an entry in place.
				case -107:
				{
					sbyte clanAction = message.GetReader().ReadSByteAlias();
					GameUtil.Log("clan update action = " + clanAction);
					if ((int)clanAction == 0)
					{
						DialogText member = new DialogText();
						member.Id = message.GetReader().ReadInt();
						member.Level = message.GetReader().ReadShort();
						member.Job = message.GetReader().ReadShort();
						member.Rank = message.GetReader().ReadShort();
						member.Title = message.GetReader().ReadText();
						member.Type = message.GetReader().ReadSByteAlias();
						member.Body = message.GetReader().ReadText();
						member.Gold = message.GetReader().ReadInt();
						member.Points = message.GetReader().ReadInt();
						member.Cost = message.GetReader().ReadInt();
						member.Note = FormatUtils.FormatDate(message.GetReader().ReadInt());
						// The member list is created on demand only for adds; actions 1 and 2
						// expect it to exist.
						if (GameMain.Menu.SecondaryList == null)
						{
							GameMain.Menu.SecondaryList = new ObjectList("ameCanvas.panel.myMember");
						}
						bool exists = false;
						for (int i = 0; i < GameMain.Menu.SecondaryList.GetCount(); i++)
						{
							if (((DialogText)GameMain.Menu.SecondaryList.GetAt(i)).Id == member.Id)
							{
								exists = true;
								break;
							}
						}
						// A duplicate id is ignored, so a repeated add message leaves one entry.
						if (!exists)
						{
							GameMain.Menu.SecondaryList.Add(member);
							GameMain.Menu.UpdateTabs();
						}
					}
					if ((int)clanAction == 1)
					{
						int memberId = message.GetReader().ReadInt();
						for (int i = 0; i < GameMain.Menu.SecondaryList.GetCount(); i++)
						{
							DialogText member = (DialogText)GameMain.Menu.SecondaryList.GetAt(i);
							if (memberId == member.Id)
							{
								GameMain.Menu.SecondaryList.RemoveAt(i);
								break;
							}
						}
						// After the search, RowCount drops by one and the tabs are refreshed.
						GameMain.Menu.RowCount--;
						GameMain.Menu.UpdateTabs();
					}
					if ((int)clanAction == 2)
					{
						DialogText updated = new DialogText();
						updated.Id = message.GetReader().ReadInt();
						updated.Level = message.GetReader().ReadShort();
						updated.Job = message.GetReader().ReadShort();
						updated.Rank = message.GetReader().ReadShort();
						updated.Title = message.GetReader().ReadText();
						updated.Type = message.GetReader().ReadSByteAlias();
						updated.Body = message.GetReader().ReadText();
						updated.Gold = message.GetReader().ReadInt();
						updated.Points = message.GetReader().ReadInt();
						updated.Cost = message.GetReader().ReadInt();
						updated.Note = FormatUtils.FormatDate(message.GetReader().ReadInt());
						for (int i = 0; i < GameMain.Menu.SecondaryList.GetCount(); i++)
						{
							DialogText existing = (DialogText)GameMain.Menu.SecondaryList.GetAt(i);
							GameUtil.Log(string.Concat(new object[]
							{
								"my ID= ",
								Player.Current.Id,
								" memID= ",
								updated.Id
							}));
							if (existing.Id == updated.Id)
							{
								// When the updated member is the current player, their role is
								// taken from the record's Type.
								if (Player.Current.Id == updated.Id)
								{
									Player.Current.MemberRole = updated.Type;
									GameUtil.Log("server tra ve role= " + Player.Current.MemberRole);
								}
								// Removing and then inserting at the same index keeps the member's
								// position in the list.
								GameMain.Menu.SecondaryList.RemoveItem(existing);
								GameMain.Menu.SecondaryList.InsertAt(updated, i);
								break;
							}
						}
					}
					break;
				}
				case -105:
				{
					Toast.Clear();
					int clanId = message.GetReader().ReadInt();
					// Members of another clan go to PrimaryList and members of the player's own
					// clan to SecondaryList. The same test picks the target list for each record
					// below.
					if (Player.Current.Clan == null || Player.Current.Clan.Index != clanId)
					{
						GameMain.Menu.PrimaryList = new ObjectList(".panel.member");
					}
					else
					{
						GameMain.Menu.SecondaryList = new ObjectList(".panel.member");
					}
					sbyte memberCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("member lent====================================" + memberCount);
					for (int i = 0; i < (int)memberCount; i++)
					{
						DialogText member = new DialogText();
						member.Id = message.GetReader().ReadInt();
						member.Level = message.GetReader().ReadShort();
						member.Job = message.GetReader().ReadShort();
						member.Rank = message.GetReader().ReadShort();
						member.Title = message.GetReader().ReadText();
						member.Type = message.GetReader().ReadSByteAlias();
						member.Body = message.GetReader().ReadText();
						member.Gold = message.GetReader().ReadInt();
						member.Points = message.GetReader().ReadInt();
						member.Cost = message.GetReader().ReadInt();
						member.Note = FormatUtils.FormatDate(message.GetReader().ReadInt());
						if (Player.Current.Clan != null && Player.Current.Clan.Index == clanId)
						{
							GameMain.Menu.SecondaryList.Add(member);
						}
						else
						{
							GameMain.Menu.PrimaryList.Add(member);
						}
					}
					if (Player.Current.Clan == null || Player.Current.Clan.Index != clanId)
					{
						if (GameMain.Menu.SubMode == 0)
						{
							GameMain.Menu.ShowDetail = true;
							GameMain.Menu.allowMulti = false;
							GameMain.Menu.IsInteractive = false;
							// Two extra rows are counted on top of the member count, so 12 members
							// give RowCount 14.
							GameMain.Menu.RowCount = GameMain.Menu.PrimaryList.GetCount() + 2;
							GameMain.Menu.InitClanTabs();
						}
						else if (GameMain.Menu.SubMode == 1)
						{
							GameMain.Menu.HasPartner = true;
							GameMain.Menu.ResetList();
						}
					}
					break;
				}
				case -113:
				{
					Toast.Clear();
					sbyte clanCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("clan = " + clanCount);
					// No results gives a status text and a null entry list.
					if ((int)clanCount == 0)
					{
						GameMain.Menu.StatusText = Strings.NoResultsFound();
						GameMain.Menu.entryList = null;
					}
					else
					{
						GameMain.Menu.entryList = new ProfileRecord[(int)clanCount];
						GameUtil.Log("clan search lent= " + GameMain.Menu.entryList.Length);
						for (int i = 0; i < GameMain.Menu.entryList.Length; i++)
						{
							GameMain.Menu.entryList[i] = new ProfileRecord();
							GameMain.Menu.entryList[i].Index = message.GetReader().ReadInt();
							GameMain.Menu.entryList[i].Name = message.GetReader().ReadText();
							GameMain.Menu.entryList[i].Icon = message.GetReader().ReadText();
							GameMain.Menu.entryList[i].Kind = message.GetReader().ReadShort();
							GameMain.Menu.entryList[i].Title = message.GetReader().ReadText();
							GameMain.Menu.entryList[i].Description = message.GetReader().ReadText();
							GameMain.Menu.entryList[i].Cost = message.GetReader().ReadByte();
							GameMain.Menu.entryList[i].Weight = message.GetReader().ReadByte();
							GameMain.Menu.entryList[i].Group = message.GetReader().ReadInt();
						}
					}
					// allowMulti is set to true just before the test, so UpdateTabs always runs.
					GameMain.Menu.allowMulti = true;
					GameMain.Menu.ShowDetail = false;
					GameMain.Menu.IsInteractive = false;
					if (GameMain.Menu.allowMulti)
					{
						GameMain.Menu.UpdateTabs();
					}
					break;
				}
				case -117:
				{
					sbyte memberCount = message.GetReader().ReadSByteAlias();
					if ((int)memberCount == 0)
					{
						GameMain.Menu.PartyMembers = new ProfileRecord[0];
					}
					else
					{
						GameMain.Menu.PartyMembers = new ProfileRecord[(int)memberCount];
						for (int i = 0; i < (int)memberCount; i++)
						{
							GameMain.Menu.PartyMembers[i] = new ProfileRecord();
							GameMain.Menu.PartyMembers[i].Rarity = message.GetReader().ReadInt();
							GameMain.Menu.PartyMembers[i].Index = message.GetReader().ReadInt();
							GameMain.Menu.PartyMembers[i].Name = message.GetReader().ReadText();
							GameMain.Menu.PartyMembers[i].Icon = message.GetReader().ReadText();
							GameUtil.Log("slogan = >" + GameMain.Menu.PartyMembers[i].Icon + "<");
							// Slogans of 80 characters or more get a tooltip holding the first
							// line wrapped at 80.
							if (GameMain.Menu.PartyMembers[i].Icon != null && !GameMain.Menu.PartyMembers[i].Icon.Equals(string.Empty) && GameMain.Menu.PartyMembers[i].Icon.Length >= 80)
							{
								GameUtil.Log("vo day");
								GameMain.Menu.PartyMembers[i].Tooltip = TextStyle.WhiteText.SplitLines(GameMain.Menu.PartyMembers[i].Icon, 80)[0];
							}
							GameMain.Menu.PartyMembers[i].Kind = message.GetReader().ReadShort();
							GameMain.Menu.PartyMembers[i].Cost = message.GetReader().ReadSByteAlias();
							GameMain.Menu.PartyMembers[i].Weight = message.GetReader().ReadSByteAlias();
							GameMain.Menu.PartyMembers[i].Title = message.GetReader().ReadText();
							GameMain.Menu.PartyMembers[i].Group = message.GetReader().ReadInt();
							GameMain.Menu.PartyMembers[i].Description = message.GetReader().ReadText();
							GameMain.Menu.PartyMembers[i].Slot = message.GetReader().ReadByte();
							GameMain.Menu.PartyMembers[i].Tier = message.GetReader().ReadSByteAlias();
						}
					}
					break;
				}
				case -103:
				{
					Toast.Clear();
					sbyte clanAction = message.GetReader().ReadSByteAlias();
					GameUtil.Log("cAction= " + clanAction);
					// Actions 1 and 3 rebuild the emblem page; action 4 updates the player's own
					// clan kind and slogan.
					if ((int)clanAction == 1 || (int)clanAction == 3)
					{
						GameMain.ClearDialog();
						ClanEmblem.ClanImages.ClearAll();
						PagedItemPanel.currentPage = message.GetReader().ReadSByteAlias();
						PagedItemPanel.pageCount = message.GetReader().ReadSByteAlias();
						int emblemCount = (int)message.GetReader().ReadByte();
						for (int i = 0; i < emblemCount; i++)
						{
							ClanEmblem emblem = new ClanEmblem();
							emblem.ClanId = message.GetReader().ReadShort();
							GameUtil.Log("id icon = " + emblem.ClanId);
							emblem.ClanName = message.GetReader().ReadText();
							// Negative ids take a fixed color name from ColorNames at i + 1
							// instead of the sent name. The sent name is still read, to keep
							// alignment.
							if (emblem.ClanId < 0)
							{
								emblem.ClanName = PagedItemPanel.ColorNames[i + 1];
							}
							emblem.Mark = message.GetReader().ReadInt();
							emblem.Rank = message.GetReader().ReadInt();
							// Unknown ids are passed to ClanEmblem.Unregister; known ids have
							// their name, mark and rank updated in place. FindById takes the id
							// cast to sbyte.
							if (!ClanEmblem.ExistsId(emblem.ClanId))
							{
								ClanEmblem.Unregister(emblem);
							}
							else
							{
								ClanEmblem.FindById((sbyte)emblem.ClanId).ClanName = emblem.ClanName;
								ClanEmblem.FindById((sbyte)emblem.ClanId).Mark = emblem.Mark;
								ClanEmblem.FindById((sbyte)emblem.ClanId).Rank = emblem.Rank;
							}
						}
						if (GameMain.Menu.activeDialog == null)
						{
							GameMain.Menu.activeDialog = new PagedItemPanel();
						}
						GameMain.Menu.activeDialog.Open(false);
						// Settings are applied only when the player belongs to a clan.
						if (Player.Current.Clan != null)
						{
							GameMain.Menu.ApplySettings();
						}
					}
					if ((int)clanAction == 4)
					{
						Player.Current.Clan.Kind = message.GetReader().ReadShort();
						Player.Current.Clan.Icon = message.GetReader().ReadText();
						GameUtil.Log("change slogan " + Player.Current.Clan.Icon);
					}
					break;
				}
				case -90:
				{
					GameUtil.Log("GET INFO User");
					int userId = message.GetReader().ReadInt();
					// This message sends the look as head, body, arm, hat, back, gun, a different
					// order from kinds 29 and -126, which send hat second.
					short headSlot = message.GetReader().ReadShort();
					short bodySlot = message.GetReader().ReadShort();
					short armSlot = message.GetReader().ReadShort();
					short hatSlot = message.GetReader().ReadShort();
					short backSlot = message.GetReader().ReadShort();
					short gunSlot = message.GetReader().ReadShort();
					Player.Current.HeadSlot = headSlot;
					Player.Current.BodySlot = bodySlot;
					Player.Current.ArmSlot = armSlot;
					Player.Current.HatSlot = hatSlot;
					Player.Current.BackSlot = backSlot;
					Player.Current.GunSlot = gunSlot;
					Player.Current.Mode = message.GetReader().ReadSByteAlias();
					// AI-controlled players move at speed 2.
					if (Player.Current.IsAiControlled())
					{
						Player.Current.MoveSpeed = 2;
					}
					if (PlayerManager.GetSelectedObject() != null && userId == PlayerManager.GetSelectedObject().Id)
					{
						PlayerManager.GetSelectedObject().HeadSlot = headSlot;
						PlayerManager.GetSelectedObject().BodySlot = bodySlot;
						PlayerManager.GetSelectedObject().ArmSlot = armSlot;
						PlayerManager.GetSelectedObject().HatSlot = hatSlot;
						PlayerManager.GetSelectedObject().BackSlot = backSlot;
						PlayerManager.GetSelectedObject().GunSlot = gunSlot;
						PlayerManager.GetSelectedObject().Mode = Player.Current.Mode;
						// The selected object mirrors the update when its id matches. emd is true
						// for non-AI players, and AI players keep their current Y as both
						// destination and move target.
						if (!Player.Current.IsAiControlled())
						{
							Player.Current.emd = true;
							PlayerManager.GetSelectedObject().emd = true;
						}
						else
						{
							Player.Current.emd = false;
							PlayerManager.GetSelectedObject().emd = false;
							PlayerManager.GetSelectedObject().DestY = PlayerManager.GetSelectedObject().PosY;
							PlayerManager.GetSelectedObject().MoveY = (short)PlayerManager.GetSelectedObject().PosY;
						}
					}
					break;
				}
				case -92:
				{
					GameUtil.Log("");
					sbyte holeAction = message.GetReader().ReadSByteAlias();
					// Action 1 clears the terrain cache; action 0 replaces the pixel data of the
					// listed territories.
					if ((int)holeAction == 1)
					{
						MapManager.TerrainCache.ClearAll();
					}
					if ((int)holeAction == 0)
					{
						sbyte holeCount = message.GetReader().ReadSByteAlias();
						for (int i = 0; i < (int)holeCount; i++)
						{
							// The index addresses MapManager.Territories, whose entry must be a
							// BulletHole. Its pixel array is replaced by one of exactly pixelCount
							// ints, which is then marked for refresh.
							short holeIndex = message.GetReader().ReadShort();
							int pixelCount = message.GetReader().ReadInt();
							((BulletHole)MapManager.Territories.GetAt(holeIndex)).pixelData = new int[pixelCount];
							for (int j = 0; j < pixelCount; j++)
							{
								((BulletHole)MapManager.Territories.GetAt(holeIndex)).pixelData[j] = message.GetReader().ReadInt();
							}
							((BulletHole)MapManager.Territories.GetAt(holeIndex)).needsRefresh = true;
						}
					}
					break;
				}
				case -47:
				{
					string title = message.GetReader().ReadText();
					sbyte optionCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("size=" + optionCount);
					ObjectList buttons = new ObjectList();
					for (int i = 0; i < (int)optionCount; i++)
					{
						// Each button carries an Item whose Strength is the option's position;
						// perform action 1004 sends that index back as the choice.
						Item choice = new Item();
						choice.Strength = i;
						buttons.Add(new MenuButton(message.GetReader().ReadText(), this, 1004, choice));
					}
					// GemWorkshop and then GemAutoInserter may take the dialog. Only when neither
					// does is it shown as a popup with the buttons, with the toast cleared and
					// editing cancelled.
					if (!GemWorkshop.HandleDialog(title, buttons))
					{
						
						if (!GemAutoInserter.HandleConfirmDialog(title, buttons))
						{
							ChatPopup.Open(title, 100000, 35, 1);
							GameMain.Scene.Initialize(buttons, 0);
							if (Toast.IsActive)
							{
								Toast.Clear();
							}
							if (GameMain.Menu.IsEditing)
							{
								GameMain.Menu.Cancel();
							}
						}
					}
					break;
				}
				// Version handshake. Local versions come from Storage and server versions from the
				// message. Each mismatch requests fresh data, answered by -31 or -32; each match
				// loads the cached copy at once. ReadyFlag1 and ReadyFlag2 end up set either here
				// or by those replies.
				case -30:
				{
					BattleScene.DataVersion = Storage.LoadInt("vcData");
					BattleScene.ItemVersion = Storage.LoadInt("vcItem");
					BattleScene.MapVersion = Storage.LoadInt("vcMap");
					BattleScene.ServerDataVersion = message.GetReader().ReadSByteAlias();
					BattleScene.ServerItemVersion = message.GetReader().ReadSByteAlias();
					BattleScene.ServerMapVersion = message.GetReader().ReadSByteAlias();
					GameUtil.Log(string.Concat(new object[]
					{
						"server load vMap= ",
						BattleScene.ServerMapVersion,
						" vItem= ",
						BattleScene.ServerItemVersion,
						" vData= ",
						BattleScene.ServerDataVersion
					}));
					GameUtil.Log("***************************************: Server " + BattleScene.ServerDataVersion);
					if (AppState.GetInstance().pvq)
					{
						MapManager.ImageCache.ClearAll();
					}
					// The profile is requested on every handshake, before any data check.
					ServerMessenger.GetInstance().SendRequestProfile();
					if (BattleScene.ServerDataVersion != BattleScene.DataVersion)
					{
						ServerMessenger.GetInstance().SendRequestData();
					}
					else
					{
						// On the matching path, the three loaders receive null rather than fresh
						// bytes.
						GameMain.LoadPartData(null);
						SpriteCache.ParseTable(null);
						GameMain.LoadLevelData(null);
						BattleScene.ReadyFlag1 = true;
					}
					if (BattleScene.ServerItemVersion != BattleScene.ItemVersion)
					{
						ServerMessenger.GetInstance().SendRequestItemList();
					}
					else
					{
						// The cached item bytes saved by kind -32 are parsed with the same routine
						// as a fresh block.
						AssetReader assetReader = new AssetReader(Storage.LoadData("dataItem"));
						ReadItemTemplates(assetReader.Reader);
						BattleScene.ReadyFlag2 = true;
					}
					break;
				}
				case -31:
				{
					GameUtil.Log("doc data");
					// The version is saved before the three arrays are read. Each array is stored
					// under its key and then loaded.
					Storage.SaveInt("vcData", message.GetReader().ReadSByteAlias());
					sbyte[] imageData = FormatUtils.ReadByteArray(message.GetReader());
					sbyte[] partData = FormatUtils.ReadByteArray(message.GetReader());
					sbyte[] levelData = FormatUtils.ReadByteArray(message.GetReader());
					GameUtil.Log("doc het");
					Storage.SaveData("dataImage", imageData);
					Storage.SaveData("dataPart", partData);
					Storage.SaveData("dataLevel", levelData);
					SpriteCache.ParseTable(imageData);
					GameMain.LoadPartData(partData);
					GameMain.LoadLevelData(levelData);
					BattleScene.ReadyFlag1 = true;
					break;
				}
				case -32:
				{
					GameUtil.Log("doc item option");
					ReadItemTemplates(message.GetReader());
					// After parsing, Reset rewinds the reader, and every byte from there to the
					// end is stored as dataItem. Kind -30 later feeds those bytes to
					// ReadItemTemplates, so the cached copy starts where this parse started.
					message.GetReader().Reset();
					sbyte[] itemData = new sbyte[message.GetReader().Remaining()];
					message.GetReader().ReadBlock(ref itemData);
					Storage.SaveData("dataItem", itemData);
					BattleScene.ReadyFlag2 = true;
					break;
				}
				case -34:
				{
					// Equipped look. Player.Current is created if needed, and its mode, eut, gun
					// slot and state are reset for every action; only action 0 then reads the slot
					// list.
					sbyte bodyAction = message.GetReader().ReadSByteAlias();
					GameUtil.Log("cAction= " + bodyAction);
					if (Player.Current == null)
					{
						Player.Current = new Player();
					}
					Player.Current.Mode = 0;
					Player.Current.eut = 0;
					Player.Current.GunSlot = -1;
					Player.Current.State = 0;
					if ((int)bodyAction == 0)
					{
						int bodyCount = (int)message.GetReader().ReadByte();
						GameUtil.Log("num body = " + bodyCount);
						// Slot positions 0 to 5 map to head, body, arm, hat, back and gun. Each
						// filled slot copies its template's Height into the matching look field of
						// Player.Current and of the selected object.
						Player.Equipped = new Item[bodyCount];
						for (int i = 0; i < bodyCount; i++)
						{
							short templateId = message.GetReader().ReadShort();
							GameUtil.Log(string.Concat(new object[]
							{
								"template id= ",
								templateId,
								" i= ",
								i
							}));
							// A template of -1 sets the matching look slot to -1 and reads nothing
							// more for it.
							if (templateId != -1)
							{
								Player.Equipped[i] = new Item();
								Player.Equipped[i].Template = ItemRegistry.Find(templateId + string.Empty);
								Player.Equipped[i].Enchant = message.GetReader().ReadInt();
								Player.Equipped[i].Variant = message.GetReader().ReadSByteAlias();
								Player.Equipped[i].Title = message.GetReader().ReadText();
								Player.Equipped[i].Description = message.GetReader().ReadText();
								Player.Equipped[i].Gems = new ObjectList(string.Empty);
								Player.Equipped[i].Damage = 0;
								Player.Equipped[i].IsHidden = false;
								sbyte optionCount = message.GetReader().ReadSByteAlias();
								if ((int)optionCount != 0)
								{
									Player.Equipped[i].Parts = new ItemSlot[(int)optionCount];
									for (int j = 0; j < Player.Equipped[i].Parts.Length; j++)
									{
										sbyte optionId = message.GetReader().ReadSByteAlias();
										int optionValue = message.GetReader().ReadUShort();
										if (optionId != -1)
										{
											Player.Equipped[i].Parts[j] = new ItemSlot(optionId, optionValue);
										}
										if (optionId == 16)
										{
											Player.Equipped[i].Damage++;
											if (optionValue != 0)
											{
												ItemInfo gem = ItemRegistry.Find(optionValue + string.Empty);
												if (gem != null)
												{
													Player.Equipped[i].Gems.Add(gem.Width + string.Empty);
												}
											}
										}
										if (optionId == 17)
										{
											Player.Equipped[i].Weight = optionValue;
										}
									}
								}
								if (i == 0)
								{
									Player.Current.HeadSlot = Player.Equipped[0].Template.Height;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().HeadSlot = Player.Current.HeadSlot;
									}
								}
								if (i == 1)
								{
									Player.Current.BodySlot = Player.Equipped[1].Template.Height;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().BodySlot = Player.Current.BodySlot;
									}
								}
								if (i == 2)
								{
									Player.Current.ArmSlot = Player.Equipped[2].Template.Height;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().ArmSlot = Player.Current.ArmSlot;
									}
								}
								if (i == 3)
								{
									Player.Current.HatSlot = Player.Equipped[3].Template.Height;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().HatSlot = Player.Current.HatSlot;
									}
								}
								if (i == 4)
								{
									Player.Current.BackSlot = Player.Equipped[4].Template.Height;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().BackSlot = Player.Current.BackSlot;
									}
								}
								if (i == 5)
								{
									// Gun templates with ids 391 to 397 inclusive leave the gun
									// slot at -1 instead of using the template's Height.
									if (Player.Equipped[5].Template.Id >= 391 && Player.Equipped[5].Template.Id <= 397)
									{
										Player.Current.GunSlot = -1;
										if (PlayerManager.GetSelectedObject() != null)
										{
											PlayerManager.GetSelectedObject().GunSlot = -1;
										}
									}
									else
									{
										Player.Current.GunSlot = Player.Equipped[5].Template.Height;
										if (PlayerManager.GetSelectedObject() != null)
										{
											PlayerManager.GetSelectedObject().GunSlot = Player.Current.GunSlot;
										}
									}
								}
							}
							else
							{
								if (i == 0)
								{
									Player.Current.HeadSlot = -1;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().HeadSlot = -1;
									}
								}
								if (i == 1)
								{
									Player.Current.BodySlot = -1;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().BodySlot = -1;
									}
								}
								if (i == 2)
								{
									Player.Current.ArmSlot = -1;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().ArmSlot = -1;
									}
								}
								if (i == 3)
								{
									Player.Current.HatSlot = -1;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().HatSlot = -1;
									}
								}
								if (i == 4)
								{
									Player.Current.BackSlot = -1;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().BackSlot = -1;
									}
								}
								if (i == 5)
								{
									Player.Current.GunSlot = -1;
									if (PlayerManager.GetSelectedObject() != null)
									{
										PlayerManager.GetSelectedObject().GunSlot = -1;
									}
								}
							}
						}
						if (GameBootstrap2.Navigator != null)
						{
							// With a navigator present and an active menu whose target is valid, a
							// toggle message is sent after the update.
							if (GameMain.Menu != null && GameMain.Menu.isActive && MainMenuUi.IsMenuTargetValid(GameMain.Menu))
							{
								ServerMessenger.GetInstance().SendSimpleToggle();
							}
						}
						Toast.Clear();
					}

					break;
				}
				// Inventory. Action 0 rebuilds the whole bag with its options and gem data, then
				// recomputes IsRanged and clears the merge items; action 2 updates one slot's
				// amount.
				case -35:
				{
					sbyte bagAction = message.GetReader().ReadSByteAlias();
					GameUtil.Log("cAction= " + bagAction);
					if ((int)bagAction == 0)
					{
						int bagCount = (int)message.GetReader().ReadByte();
						Player.Inventory = new Item[bagCount];
						GameUtil.Log("numC=" + bagCount);
						for (int i = 0; i < bagCount; i++)
						{
							short templateId = message.GetReader().ReadShort();
							if (templateId != -1)
							{
								Player.Inventory[i] = new Item();
								Player.Inventory[i].Template = ItemRegistry.Find(templateId + string.Empty);
								Player.Inventory[i].Enchant = message.GetReader().ReadInt();
								GameUtil.Log("item quaitly= " + Player.Inventory[i].Enchant);
								Player.Inventory[i].Variant = message.GetReader().ReadSByteAlias();
								Player.Inventory[i].Title = message.GetReader().ReadText();
								Player.Inventory[i].Description = message.GetReader().ReadText();
								Player.Inventory[i].Level = i;
								Player.Inventory[i].Gems = new ObjectList(string.Empty);
								Player.Inventory[i].Damage = 0;
								Player.Inventory[i].IsHidden = false;
								sbyte optionCount = message.GetReader().ReadSByteAlias();
								if ((int)optionCount != 0)
								{
									Player.Inventory[i].Parts = new ItemSlot[(int)optionCount];
									for (int j = 0; j < Player.Inventory[i].Parts.Length; j++)
									{
										sbyte optionId = message.GetReader().ReadSByteAlias();
										int optionValue = (int)message.GetReader().ReadUShort();
										// ReadUShort yields 0..65535. For option 15, the value is
										// reinterpreted as a signed short, so 65535 becomes -1.
										if (optionId == 15)
										{
											optionValue = (int)((short)optionValue);
										}
										if (optionId != -1)
										{
											Player.Inventory[i].Parts[j] = new ItemSlot(optionId, optionValue);
										}
										if (optionId == 15)
										{
											Player.Inventory[i].IsHidden = true;
											// Option 15 splits the non-negative value into a
											// quotient and a remainder by 24: 50 gives Defense 2
											// and Durability 2, while -1 gives 0 and 0. The clock
											// timer receives the raw value.
											Player.Inventory[i].Defense = Math.Max(0, optionValue) / 24;
											Player.Inventory[i].Durability = Math.Max(0, optionValue) % 24;
											DrillClock.StartTimer(Player.Inventory[i], optionValue);
										}
										if (optionId == 16)
										{
											Player.Inventory[i].Damage++;
											if (optionValue != 0)
											{
												ItemInfo gem = ItemRegistry.Find(optionValue + string.Empty);
												if (gem != null)
												{
													Player.Inventory[i].Gems.Add(gem.Width + string.Empty);
												}
											}
										}
										if (optionId == 17)
										{
											Player.Inventory[i].Weight = optionValue;
										}
									}
									// RegistryId is computed only for items that have options.
									Player.Inventory[i].RegistryId = GameMain.Menu.GetItemValue(Player.Inventory[i]);
								}
							}
						}
						// IsRanged is first cleared for every bag item, then set for each position
						// named by an equipped item's TierTo, so Items[2].TierTo of 5 marks
						// Inventory[5]. Kind -42 runs the same pass, so the flags agree whichever
						// of the two lists arrives last.
						for (int i = 0; i < Player.Inventory.Length; i++)
						{
							if (Player.Inventory[i] != null)
							{
								Player.Inventory[i].IsRanged = false;
							}
						}
						for (int i = 0; i < Player.Items.Length; i++)
						{
							if (Player.Items[i] != null)
							{
								for (int j = 0; j < Player.Inventory.Length; j++)
								{
									if (Player.Inventory[j] != null)
									{
										if ((int)Player.Items[i].TierTo == j)
										{
											Player.Inventory[j].IsRanged = true;
										}
									}
								}
							}
						}
						for (int i = 0; i < Player.GemMergeItems.Length; i++)
						{
							Player.GemMergeItems[i] = null;
						}
						// Clock state is read from the bytes after the bag list.
						DrillClock.LoadClockState(message.GetReader(), Player.Inventory);
						MainMenuUi.ApplyExpansion(false, bagCount);
						GemAutoInserter.RequestNextAttempt();
						GemWorkshop.RefreshEnchant();
						Toast.Clear();
					}
					if ((int)bagAction == 2)
					{
						sbyte itemIndex = message.GetReader().ReadSByteAlias();
						int amount = message.GetReader().ReadInt();
						// There is no bounds check on the index. An amount of 0 empties the slot.
						Player.Inventory[(int)itemIndex].Enchant = amount;
						if (Player.Inventory[(int)itemIndex].Enchant == 0)
						{
							Player.Inventory[(int)itemIndex] = null;
						}
						Toast.Clear();
					}
					break;
				}
				case -36:
				{
					sbyte boxAction = message.GetReader().ReadSByteAlias();
					GameUtil.Log("d Action= " + boxAction);
					if ((int)boxAction == 2)
					{
						int boxIndex = (int)message.GetReader().ReadByte();
						int amount = message.GetReader().ReadInt();
						// The storage update is bounds and null checked; an amount of 0 empties
						// the slot.
						if (boxIndex < Player.StorageItems.Length && Player.StorageItems[boxIndex] != null)
						{
							Player.StorageItems[boxIndex].Enchant = amount;
							if (amount == 0)
							{
								Player.StorageItems[boxIndex] = null;
							}
						}
						Toast.Clear();
					}
					else if ((int)boxAction == 0)
					{
						// Storage rebuild. Unlike the bag, it has no option 15 handling and sets
						// no Level.
						int boxCount = (int)message.GetReader().ReadByte();
						GameUtil.Log("num box = " + boxCount);
						Player.StorageItems = new Item[boxCount];
						for (int i = 0; i < boxCount; i++)
						{
							short templateId = message.GetReader().ReadShort();
							if (templateId != -1)
							{
								Player.StorageItems[i] = new Item();
								Player.StorageItems[i].Template = ItemRegistry.Find(templateId + string.Empty);
								Player.StorageItems[i].Enchant = message.GetReader().ReadInt();
								Player.StorageItems[i].Variant = message.GetReader().ReadSByteAlias();
								Player.StorageItems[i].Title = message.GetReader().ReadText();
								Player.StorageItems[i].Description = message.GetReader().ReadText();
								Player.StorageItems[i].Gems = new ObjectList(string.Empty);
								Player.StorageItems[i].Damage = 0;
								Player.StorageItems[i].IsHidden = false;
								sbyte optionCount = message.GetReader().ReadSByteAlias();
								if ((int)optionCount != 0)
								{
									Player.StorageItems[i].Parts = new ItemSlot[(int)optionCount];
									for (int j = 0; j < Player.StorageItems[i].Parts.Length; j++)
									{
										sbyte optionId = message.GetReader().ReadSByteAlias();
										int optionValue = (int)message.GetReader().ReadUShort();
										if (optionId != -1)
										{
											Player.StorageItems[i].Parts[j] = new ItemSlot(optionId, optionValue);
										}
										if (optionId == 16)
										{
											Player.StorageItems[i].Damage++;
											if (optionValue != 0)
											{
												ItemInfo gem = ItemRegistry.Find(optionValue + string.Empty);
												if (gem != null)
												{
													Player.StorageItems[i].Gems.Add(gem.Width + string.Empty);
												}
											}
										}
										if (optionId == 17)
										{
											Player.StorageItems[i].Weight = optionValue;
										}
									}
								}
							}
						}
						MainMenuUi.ApplyExpansion(true, boxCount);
						Toast.Clear();
					}
					break;
				}
				case -38:
				{
					// The map block is saved, then read back from Storage and parsed, so the live
					// path and a later cached load use the same bytes.
					Storage.SaveInt("vcMap", message.GetReader().ReadSByteAlias());
					sbyte[] mapData = FormatUtils.ReadByteArray(message.GetReader());
					Storage.SaveData("dataMap", mapData);
					MapManager.ReadMapData(new AssetReader(Storage.LoadData("dataMap")).Reader);
					BattleScene.ReadyFlag3 = true;
					break;
				}
				// Bullet image for a gun, sent in answer to the info request made at battle start.
				// Players holding that gun refresh their gun type unless a shot is pending.
				case -40:
				case 0:
				{
					short gunId = message.GetReader().ReadShort();
					sbyte bulletType = message.GetReader().ReadSByteAlias();
					GameUtil.Log("get bull image id= " + gunId);
					GameUtil.Log("get bullType id= " + bulletType);
					short imageLength = message.GetReader().ReadShort();
					GameUtil.Log("lent image= " + imageLength);
					sbyte[] imageData = new sbyte[imageLength];
					message.GetReader().ReadBytesRange(ref imageData, 0, (int)imageLength);
					Texture2 texture = Texture2.CreateImage(imageData, 0, (int)imageLength);
					// The new Gun object, built from the id, the texture and the bullet type, is
					// handed to Gun.Unregister.
					Gun.Unregister(new Gun(gunId, texture, bulletType));
					if (PlayerManager.Players != null && !Player.IsShotPending)
					{
						foreach (Player player in PlayerManager.Players)
						{
							if (player != null && player.GunSlot == gunId && !player.ItemUsed)
							{
								player.RefreshGunType();
								player.NormalizeAngle();
							}
						}
					}
					
					// When Gun.ActiveCount is 0 and the game screen exists but is not current, the
					// loading view is updated.
					if (Gun.ActiveCount == 0 && GameMain.GameScreenView != null && (object)GameMain.CurrentScreen != (object)GameMain.GameScreenView)
					{
						GameMain.GameScreenView.UpdateLoading();
					}
					break;
				}
				// Icon bytes for a sprite slot. On scaled UIs they are also saved under a key
				// built as uiScale + "Small" + id, so scale 2 with id 17 gives "2Small17".
				case -41:
				{
					GameUtil.Log("RECIEVE ICON");
					int iconId = (int)message.GetReader().ReadShort();
					sbyte[] iconData = null;
					try
					{
						iconData = GameUtil.ReadByteArray(message);
						if (iconData != null && GuiPainter.uiScale > 1)
						{
							Storage.SaveData(GuiPainter.uiScale + "Small" + iconId, iconData);
						}
						// CreateImage returns null on failure, so a bad image can leave the slot
						// without a texture. A read failure instead installs a 1x1 placeholder
						// image.
						if (SpriteCache.Slots != null && SpriteCache.Slots[iconId] != null)
						{
							SpriteCache.Slots[iconId].Texture = CreateImage(iconData);
						}
					}
					catch (Exception)
					{
						if (SpriteCache.Slots != null && SpriteCache.Slots[iconId] != null)
						{
							SpriteCache.Slots[iconId].Texture = Texture2.CreateRGBImage(new int[]
							{
								8912896
							}, 1, 1, true);
						}
					}
					break;
				}
				case -42:
				{
					// Only action 0 is handled: the equipped item list, with TierTo read after
					// each item's options.
					if (message.GetReader().ReadSByteAlias() == 0)
					{
						int equipCount = (int)message.GetReader().ReadByte();
						Player.Items = new Item[equipCount];
						Player.ItemIconIds = new int[equipCount];
						for (int i = 0; i < equipCount; i++)
						{
							short templateId = message.GetReader().ReadShort();
							if (templateId != -1)
							{
								Player.Items[i] = new Item();
								Player.Items[i].Template = ItemRegistry.Find(templateId + string.Empty);
								// ItemIconIds holds each template's Width, in step with Items.
								Player.ItemIconIds[i] = Player.Items[i].Template.Width;
								Player.Items[i].Enchant = message.GetReader().ReadInt();
								Player.Items[i].Variant = message.GetReader().ReadSByteAlias();
								Player.Items[i].Title = message.GetReader().ReadText();
								Player.Items[i].Description = message.GetReader().ReadText();
								Player.Items[i].Gems = new ObjectList(string.Empty);
								Player.Items[i].Damage = 0;
								Player.Items[i].IsHidden = false;
								sbyte optionCount = message.GetReader().ReadSByteAlias();
								if ((int)optionCount != 0)
								{
									Player.Items[i].Parts = new ItemSlot[(int)optionCount];
									for (int j = 0; j < Player.Items[i].Parts.Length; j++)
									{
										sbyte optionId = message.GetReader().ReadSByteAlias();
										int optionValue = message.GetReader().ReadUShort();
										if (optionId != -1)
										{
											Player.Items[i].Parts[j] = new ItemSlot(optionId, optionValue);
										}
										if (optionId == 16)
										{
											Player.Items[i].Damage++;
											if (optionValue != 0)
											{
												ItemInfo gem = ItemRegistry.Find(optionValue + string.Empty);
												if (gem != null)
												{
													Player.Items[i].Gems.Add(gem.Width + string.Empty);
												}
											}
										}
										if (optionId == 17)
										{
											Player.Items[i].Weight = optionValue;
										}
									}
								}
								Player.Items[i].TierTo = message.GetReader().ReadSByteAlias();
							}
						}
						for (int i = 0; i < Player.Inventory.Length; i++)
						{
							if (Player.Inventory[i] != null)
							{
								Player.Inventory[i].IsRanged = false;
							}
						}
						for (int i = 0; i < Player.Items.Length; i++)
						{
							if (Player.Items[i] != null)
							{
								for (int j = 0; j < Player.Inventory.Length; j++)
								{
									if (Player.Inventory[j] != null)
									{
										if ((int)Player.Items[i].TierTo == j)
										{
											Player.Inventory[j].IsRanged = true;
										}
									}
								}
							}
						}
						// && binds tighter than ||, so the toast is cleared on the main menu when
						// the menu is active and not in mode 8, or in the boss room when the menu
						// is not in mode 8.
						if ((object)GameMain.CurrentScreen == (object)MainMenu.GetInstance() && GameMain.Menu.isActive && GameMain.Menu.Mode != 8 || (object)GameMain.CurrentScreen == (object)GameMain.BossRoom && GameMain.Menu.Mode != 8)
						{
							Toast.Clear();
						}
						BattleScene.BuildItemSlots();
					}
					break;
				}
				case -43:
				{
					// Shop page refresh for one tab; tab index 4 is mapped to tab 0.
					Toast.IsActive = false;
					sbyte tabIndex = message.GetReader().ReadSByteAlias();
					if ((int)tabIndex == 4)
					{
						tabIndex = 0;
					}
					GameUtil.Log("t Indxe= " + tabIndex);
					ActionMenu.CurrentLevels[(int)tabIndex] = message.GetReader().ReadSByteAlias();
					ActionMenu.MaxLevels[(int)tabIndex] = message.GetReader().ReadSByteAlias();
					int itemCount = (int)message.GetReader().ReadByte();
					GameUtil.Log(string.Concat(new object[]
					{
						"max page= ",
						ActionMenu.MaxLevels[(int)tabIndex],
						" curr page= ",
						ActionMenu.CurrentLevels[(int)tabIndex],
						" item lent= ",
						itemCount
					}));
					Player.ShopTabs[(int)tabIndex] = new Item[itemCount];
					for (int i = 0; i < itemCount; i++)
					{
						short templateId = message.GetReader().ReadShort();
						// Every position gets an Item, even for template -1, unlike kind 103,
						// which leaves those null.
						Player.ShopTabs[(int)tabIndex][i] = new Item();
						if (templateId != -1)
						{
							Player.ShopTabs[(int)tabIndex][i] = new Item();
							Player.ShopTabs[(int)tabIndex][i].Template = ItemRegistry.Find(templateId + string.Empty);
							Player.ShopTabs[(int)tabIndex][i].Ammo = message.GetReader().ReadInt();
							Player.ShopTabs[(int)tabIndex][i].MaxAmmo = message.GetReader().ReadInt();
							Player.ShopTabs[(int)tabIndex][i].Prefix = FormatUtils.FormatMilliseconds(Player.ShopTabs[(int)tabIndex][i].Ammo);
							Player.ShopTabs[(int)tabIndex][i].Suffix = FormatUtils.FormatMilliseconds(Player.ShopTabs[(int)tabIndex][i].MaxAmmo);
							sbyte optionCount = message.GetReader().ReadSByteAlias();
							// Here an option count of -1 means no options, while 0 gives an empty
							// Parts array.
							if ((int)optionCount != -1)
							{
								Player.ShopTabs[(int)tabIndex][i].Parts = new ItemSlot[(int)optionCount];
								for (int j = 0; j < Player.ShopTabs[(int)tabIndex][i].Parts.Length; j++)
								{
									sbyte optionId = message.GetReader().ReadSByteAlias();
									int optionValue = message.GetReader().ReadUShort();
									if (optionId != -1)
									{
										Player.ShopTabs[(int)tabIndex][i].Parts[j] = new ItemSlot(optionId, optionValue);
										Player.ShopTabs[(int)tabIndex][i].RegistryId = GameMain.Menu.GetItemValue(Player.ShopTabs[(int)tabIndex][i]);
									}
								}
							}
						}
					}
					// The tab is reset and both scroll fields return to 0.
					GameMain.Menu.ResetTab();
					GameMain.Menu.scrollOffset = 0;
					GameMain.Menu.ScrollOffset = 0;
					break;
				}
				case -45:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					short throwItem = message.GetReader().ReadShort();
					PlayerManager.Players[index].StartItemThrow(throwItem);
					// A trailing short is read and dropped after the throw starts.
					message.GetReader().ReadShort();
					break;
				}
				case -46:
					// Sub action 0 loads the potential points and two six-entry tables, then opens
					// point editing or the quest tab; sub action 3 hands the reader to
					// MatchStatus.
					switch (message.GetReader().ReadSByteAlias())
					{
					case 0:
						GameBootstrap2.Navigator.PotentialPoints = message.GetReader().ReadInt();
						for (int i = 0; i < 6; i++)
						{
							GameMain.Menu.StatIncrements[i] = message.GetReader().ReadSByteAlias();
						}
						for (int i = 0; i < 6; i++)
						{
							GameMain.Menu.ownedIndices[i] = message.GetReader().ReadInt();
						}
						Toast.Clear();
						if (!MainMenuUi.TryBeginPointEdit())
						{
							GameMain.Menu.ShowQuestTab();
							if (!GameMain.Menu.isActive)
							{
								GameMain.Menu.Enter();
							}
						}
						break;
					case 3:
						MatchStatus.TryRead(message.GetReader(), GameBootstrap2.Navigator);
						break;
					}
					break;
				case -53:
				{
					short checksumCount = message.GetReader().ReadShort();
					// The checksums replace the whole array; the count is a short.
					SpriteCache.Checksums = new sbyte[checksumCount];
					for (int i = 0; i < checksumCount; i++)
					{
						SpriteCache.Checksums[i] = message.GetReader().ReadSByteAlias();
					}
					break;
				}
				case -58:
				{
					// A saved account was issued. Its name is stored under userAo, a login is sent
					// immediately with an empty second field, and a wait dialog is shown.
					LoginScreen2.GetInstance().hasSavedAccount = true;
					string savedUser = message.GetReader().ReadText();
					Storage.SaveString("userAo", savedUser);
					ServerMessenger.GetInstance().SendLogin(savedUser, string.Empty, "3.8.1", 1);
					GameMain.ShowDialog(Strings.PleaseWait());
					break;
				}
				case -59:
				{
					sbyte infoAction = message.GetReader().ReadSByteAlias();
					// A missing navigator is created, with empty timers and no active group,
					// before any sub action uses it.
					if (GameBootstrap2.Navigator == null)
					{
						GameBootstrap2.Navigator = new Player();
						MatchStatus.PendingTimers = new MatchStatus.TimedEntry[0];
						MatchStatus.ActiveGroup = -1;
					}
					switch (infoAction)
					{
					case 0:
						GameBootstrap2.Navigator.etg = message.GetReader().ReadText();
						GameBootstrap2.Navigator.KillAssistCount = message.GetReader().ReadText();
						break;
					case 1:
						Toast.Clear();
						GameBootstrap2.Navigator.Energy = message.GetReader().ReadSByteAlias();
						break;
					case 2:
						GameBootstrap2.Navigator.ItemCount = message.GetReader().ReadByte();
						BossRoomScreen.ComputeTeamPercents();
						break;
					case 3:
					{
						// The per-player value is applied only when the id is found; the team
						// percentages are recomputed either way.
						int playerId = message.GetReader().ReadInt();
						int team = (int)message.GetReader().ReadByte();
						if (PlayerManager.FindPlayerById(playerId) != null)
						{
							PlayerManager.FindPlayerById(playerId).ItemCount = team;
						}
						BossRoomScreen.ComputeTeamPercents();
						break;
					}
					}
					break;
				}
				case -60:
				{
					// Big image sheets: action 0 compares versions, 1 starts a download, and 2
					// receives one file of it.
					sbyte bigAction = message.GetReader().ReadSByteAlias();
					if ((int)bigAction == 0)
					{
						BattleScene.ServerBigImageVersion = message.GetReader().ReadSByteAlias();
						// The server version is saved only when /Big0.png loads, and the local
						// version is read back after that save. With server 5, local 3 and the
						// image present, 5 is saved and read back, the versions match, and the
						// sheets load. With the image absent, 3 is read back, the versions differ,
						// and the menu starts.
						if (GameMain.LoadImage("/Big0.png") != null)
						{
							Storage.SaveInt("vcBig", BattleScene.ServerBigImageVersion);
						}
						GameMain.MainMenuView.DataName = message.GetReader().ReadText();
						BattleScene.BigImageVersion = Storage.LoadInt("vcBig");
						GameUtil.Log(string.Concat(new object[]
						{
							"vBig= ",
							BattleScene.ServerBigImageVersion,
							" @@ ",
							GameMain.MainMenuView.DataName,
							" @@ vcBig=",
							BattleScene.BigImageVersion
						}));
						if (BattleScene.ServerBigImageVersion == BattleScene.BigImageVersion)
						{
							LoginScreen2.serverResponded = true;
							SpriteCache.LoadBigSheets();
							MainMenu2.IsInGame = true;
							if (InterfaceRenderer.GuiEnabled && GameMain.Loader != null && (object)GameMain.CurrentScreen == (object)GameMain.Loader)
							{
								GameMain.Loader.nzo();
							}
							else if ((object)GameMain.CurrentScreen != (object)LoginScreen2.GetInstance())
							{
								GameMain.MainMenuView.onEnter();
							}
						}
						else
						{
							LoginScreen2.serverResponded = false;
							GameMain.ClearDialog();
							MainMenu2.IsInGame = false;
							GameMain.MainMenuView.StartMenu();
						}
					}
					if ((int)bigAction == 1)
					{
						MainMenu2.SessionId = Strings.LoadingData();
						// The new version is kept in memory and saved only after the last file
						// arrives.
						BattleScene.BigImageVersion = message.GetReader().ReadSByteAlias();
						MainMenu2.PendingCount = message.GetReader().ReadShort();
					}
					// Files are accepted only while IsLeaving is set; otherwise the payload is
					// left unread.
					if ((int)bigAction == 2 && MainMenu2.IsLeaving)
					{
						string fileName = message.GetReader().ReadText();
						int fileLength = message.GetReader().ReadInt();
						// Only a bare file name is accepted. An empty name, "." or "..", names
						// containing '/', '\' or ':', and any name that Path.GetFileName would
						// change all throw IOException.
						if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".." || fileName.IndexOf('/') >= 0 || fileName.IndexOf('\\') >= 0 || fileName.IndexOf(':') >= 0 || Path.GetFileName(fileName) != fileName)
						{
							throw new IOException("Invalid big image file name");
						}
						// A negative length, or one beyond the remaining bytes, also throws.
						if (fileLength < 0 || fileLength > message.GetReader().Remaining())
						{
							throw new IOException("Invalid big image length");
						}
						sbyte[] fileData = new sbyte[fileLength];
						message.GetReader().ReadBytesRange(ref fileData, 0, fileLength);
						Storage.SaveData(fileName, fileData);
						MainMenu2.PendingAction++;
						// Progress is the percentage of files received, so 3 of 12 gives 25.
						// PendingCount comes from action 1; if it is 0, this division throws and
						// the outer handler catches it.
						MainMenu2.LoadProgress = MainMenu2.PendingAction * 100 / MainMenu2.PendingCount;
						MainMenu2.ResetCounter = MainMenu2.LoadProgress;
						// After the last file, the version is saved and the menu is entered with
						// the new sheets.
						if (MainMenu2.PendingAction == MainMenu2.PendingCount)
						{
							Storage.SaveInt("vcBig", BattleScene.BigImageVersion);
							MainMenu2.IsConnecting = true;
							LoginScreen2.serverResponded = true;
							GameMain.ClearDialog();
							SpriteCache.LoadBigSheets();
							MainMenu2.IsInGame = true;
							BackgroundRenderer.LoadBackground(0);
							GameMain.MainMenuView.onEnter();
						}
						GameUtil.Log("BIG IMAGE");
					}
					break;
				}
				case -63:
				{
					// A payload of exactly three bytes is a partner bind; anything else is a boss
					// spawn record.
					if (message.GetReader().Remaining() == 3)
					{
						sbyte bossIndex = message.GetReader().ReadSByteAlias();
						sbyte bindAction = message.GetReader().ReadSByteAlias();
						sbyte partnerIndex = message.GetReader().ReadSByteAlias();
						if (bindAction == 1)
						{
							SkillMonster.TryBindPartner(bossIndex, partnerIndex);
						}
					}
					else
					{
						Toast.Clear();
						message.GetReader().ReadSByteAlias();
						sbyte slot = message.GetReader().ReadSByteAlias();
						int wildPetType = message.GetReader().ReadInt();
						Player created;
						// The type picks the object: -58 is a scaled-down Player, -57 to -54 are
						// SkillMonster variants 4 to 1, and anything else is a plain Player. The
						// type also becomes the object's Id.
						switch (wildPetType)
						{
						case -58:
							created = new Player
							{
								Scale = 0.6f
							};
							break;
						case -57:
							created = new SkillMonster(4);
							break;
						case -56:
							created = new SkillMonster(3);
							break;
						case -55:
							created = new SkillMonster(2);
							break;
						case -54:
							created = new SkillMonster(1);
							break;
						default:
							created = new Player();
							break;
						}
						Player boss = created;
						boss.OwnerSlot = slot;
						boss.Id = wildPetType;
						boss.NameText = message.GetReader().ReadText();
						boss.HeadSlot = message.GetReader().ReadShort();
						boss.BodySlot = message.GetReader().ReadShort();
						boss.ArmSlot = message.GetReader().ReadShort();
						boss.HatSlot = message.GetReader().ReadShort();
						boss.BackSlot = message.GetReader().ReadShort();
						boss.GunSlot = message.GetReader().ReadShort();
						boss.PosX = message.GetReader().ReadShort();
						boss.PosY = message.GetReader().ReadShort();
						boss.MaxHp = message.GetReader().ReadInt();
						sbyte bossType = message.GetReader().ReadSByteAlias();
						GameUtil.Log("BOSS TYPE=================================" + bossType + " hp = " + boss.MaxHp);
						bool isLeft = true;
						boss.Initialize(boss.PosX, boss.PosY, isLeft, boss.Direction, boss.MaxHp, 1000);
						// Negative ids, which include the five listed types, are concealed and put
						// on team 2. Other ids take their team from slot parity, so slot 3 is team
						// 1 and slot 4 is team 0.
						if (boss.Id < 0)
						{
							boss.IsConcealed = true;
							boss.Team = 2;
						}
						else
						{
							int team;
							if (boss.OwnerSlot % 2 == 0)
							{
								team = 0;
							}
							else
							{
								team = 1;
							}
							boss.Team = (sbyte)team;
						}
						boss.UpdateFlashFlag();
						PlayerManager.Players[boss.OwnerSlot] = boss;
						// Type 0 concealed bosses flash and register with the battle scene. Type 0
						// visible bosses get a block at PosX - 30, PosY - 150, are moved to PosY -
						// 108 as lifted, and the camera follows them.
						if (bossType == 0 && boss.IsConcealed)
						{
							boss.StartFlashIfReady();
							if (GameMain.GameScreenView == null)
							{
								GameMain.GameScreenView = new BattleScene();
							}
							GameMain.GameScreenView.RegisterActor(boss);
						}
						else if (bossType == 0)
						{
							MovingBlock block = new MovingBlock(0, boss.PosY)
							{
								Speed = 0,
								PosX = boss.PosX - 30,
								PosY = boss.PosY - 150
							};
							if (GameMain.GameScreenView == null)
							{
								GameMain.GameScreenView = new BattleScene();
							}
							GameMain.GameScreenView.FloatingTexts.Add(block);
							Haptics.Play(Haptics.lla, 10f);
							boss.LiftedFromY = boss.PosY;
							boss.IsLifted = true;
							boss.SetPosition(boss.PosX, boss.PosY - 108);
							if (BattleScene.ActorCommands != null)
							{
								BattleScene.ActorCommands.SlideTo(boss.PosX, boss.PosY);
								BattleScene.RequestRedraw();
							}
							// The countdown limit becomes 100 only in the lifted case.
							GameMain.CountdownLimit = 100;
						}
						if (bossType == 3)
						{
							boss.LoadBossSprites();
						}
						if (bossType == 4)
						{
							boss.EnterWaitingState();
						}
						// Type 10 reads two more bytes, a mode and a team source slot; a source of
						// -1 means no source.
						if (bossType == 10)
						{
							boss.Mode = message.GetReader().ReadSByteAlias();
							boss.eph = true;
							boss.TeamSourceIndex = message.GetReader().ReadSByteAlias();
							if ((int)boss.TeamSourceIndex != -1)
							{
								// A disguised source gives its own team to a boss when the current
								// player is on that team, and its PendingSource team otherwise. An
								// undisguised source gives its team directly.
								if (PlayerManager.Players[(int)boss.TeamSourceIndex].IsDisguised)
								{
									if (PlayerManager.GetCurrentPlayer().Team == PlayerManager.Players[(int)boss.TeamSourceIndex].Team)
									{
										boss.Team = PlayerManager.Players[(int)boss.TeamSourceIndex].Team;
									}
									else
									{
										boss.Team = PlayerManager.Players[(int)boss.TeamSourceIndex].PendingSource.Team;
									}
								}
								else
								{
									boss.Team = PlayerManager.Players[(int)boss.TeamSourceIndex].Team;
								}
								boss.MoveSpeed = 3;
							}
						}
					}
					break;
				}
				case -70:
				{
					GameUtil.Log("BIG MESSAGE .......................................");
					GameMain.ClearDialog();
					ChatPopup.Open(message.GetReader().ReadText(), 100000, 35, 1);
					// Mode 0 shows only a close button. Mode 1 reads a link and a caption for an
					// extra button with action 1000. The buttons target ChatPopup.Current as it
					// stands after Open.
					sbyte buttonMode = message.GetReader().ReadSByteAlias();
					if ((int)buttonMode == 0)
					{
						ObjectList buttons = new ObjectList();
						buttons.Add(new MenuButton(Strings.Close(), ChatPopup.Current, 1001, null));
						GameMain.Scene.Initialize(buttons, 0);
					}
					if ((int)buttonMode == 1)
					{
						string link = message.GetReader().ReadText();
						string caption = message.GetReader().ReadText();
						ObjectList buttons = new ObjectList();
						buttons.Add(new MenuButton(caption, ChatPopup.Current, 1000, link));
						buttons.Add(new MenuButton(Strings.Close(), ChatPopup.Current, 1001, null));
						GameMain.Scene.Initialize(buttons, 0);
					}
					break;
				}
				case -71:
				{
					bool isRes = message.GetReader().ReadFlag();
					GameUtil.Log("isRes= " + isRes);
					// A false flag shows the text. A true flag clears the saved user name and
					// retries login, with no text read.
					if (!isRes)
					{
						GameMain.ShowMessage(message.GetReader().ReadText());
					}
					else
					{
						AppState.GetInstance().nrf();
						Storage.SaveString("userAo", string.Empty);
						GameMain.ClearDialog();
						LoginScreen2.GetInstance().TryLogin();
					}
					break;
				}
				case -91:
				{
					// Power messages: 7 sets a status for the local slot, 6 sets a slot's health,
					// 1, 2, 3 and 5 assign a power to the local slot, 0 applies a disguise, and 4
					// plays a strike.
					sbyte powerAction = message.GetReader().ReadSByteAlias();
					Toast.Clear();
					if ((int)powerAction == 7)
					{
						bool silent = message.GetReader().ReadFlag();
						string statusMessage = message.GetReader().ReadText();
						int statusId = (int)message.GetReader().ReadSByteAlias();
						int enabledFlag = (int)message.GetReader().ReadSByteAlias();
						int rewardMoney = (int)message.GetReader().ReadSByteAlias();
						int statusValue = message.GetReader().ReadInt();
						UnitActionStatus.SetStatus(BattleScene.LocalSlot, statusId, enabledFlag == 1, rewardMoney, statusValue);
						// The message is shown only when not silent and non-empty.
						if (!silent && !string.IsNullOrEmpty(statusMessage))
						{
							GameMain.ShowMessage(statusMessage);
						}
					}
					else if ((int)powerAction == 6)
					{
						sbyte index = message.GetReader().ReadSByteAlias();
						int hp = message.GetReader().ReadInt();
						int maxHp = message.GetReader().ReadInt();
						if (index >= 0 && index < PlayerManager.Players.Length && PlayerManager.Players[(int)index] != null)
						{
							PlayerManager.Players[(int)index].SetHealthValues(hp, maxHp);
						}
						// Statuses are cleared when the health update is for the local slot.
						if (index == BattleScene.LocalSlot)
						{
							UnitActionStatus.ClearAll();
						}
					}
					else if ((int)powerAction == 1 || (int)powerAction == 2 || (int)powerAction == 3 || (int)powerAction == 5)
					{
						UnitActionStatus.Assign(BattleScene.LocalSlot, (int)powerAction);
						Player current = PlayerManager.GetCurrentPlayer();
						if (current != null)
						{
							// Exactly one of the four power flags ends up true, matching the
							// action.
							current.HasTargetPower = ((int)powerAction == 1);
							current.HasClonePower = ((int)powerAction == 2);
							current.HasLightningPower = ((int)powerAction == 3);
							current.HasDisguisePower = ((int)powerAction == 5);
						}
					}
					else
					{
						if ((int)powerAction == 0)
						{
							sbyte disguisedIndex = message.GetReader().ReadSByteAlias();
							sbyte sourceIndex = message.GetReader().ReadSByteAlias();
							if (PlayerManager.Players[sourceIndex] != null && PlayerManager.Players[disguisedIndex] != null)
							{
								Player disguised = PlayerManager.Players[disguisedIndex];
								Player source = PlayerManager.Players[sourceIndex];
								// The disguised player's own look, HP cap, and the source's name
								// are saved in PendingSource before the look is replaced by the
								// source's.
								disguised.IsDisguised = true;
								disguised.PendingSource = new Player();
								disguised.PendingSource.HeadSlot = disguised.HeadSlot;
								disguised.PendingSource.BodySlot = disguised.BodySlot;
								disguised.PendingSource.ArmSlot = disguised.ArmSlot;
								disguised.PendingSource.GunSlot = disguised.GunSlot;
								disguised.PendingSource.HatSlot = disguised.HatSlot;
								disguised.PendingSource.BackSlot = disguised.BackSlot;
								disguised.PendingSource.Mode = disguised.Mode;
								disguised.PendingSource.MaxHp = disguised.MaxHp;
								disguised.PendingSource.NameText = source.NameText;
								// PendingSource.Team is the disguised player's team when the
								// current player is on that team, and the source's team otherwise.
								if (PlayerManager.GetCurrentPlayer().Team == disguised.Team)
								{
									disguised.PendingSource.Team = disguised.Team;
								}
								else
								{
									disguised.PendingSource.Team = source.Team;
								}
								disguised.HeadSlot = source.HeadSlot;
								disguised.BodySlot = source.BodySlot;
								disguised.ArmSlot = source.ArmSlot;
								disguised.GunSlot = source.GunSlot;
								disguised.HatSlot = source.HatSlot;
								disguised.BackSlot = source.BackSlot;
								disguised.Mode = source.Mode;
								if (disguisedIndex == BattleScene.LocalSlot)
								{
									UnitActionStatus.ClearAll();
								}
								disguised.Hp = source.Hp;
								disguised.MaxHp = source.MaxHp;
								// HpBarPercent is on a 25-step scale, so 300 of 1200 HP gives 6.
								disguised.HpBarPercent = source.Hp * 25 / source.MaxHp;
							}
							new VisualEffect(PlayerManager.Players[(int)disguisedIndex].PosX, PlayerManager.Players[(int)disguisedIndex].PosY, 9);
						}
						if ((int)powerAction == 1)
						{
							PlayerManager.Players[(int)BattleScene.LocalSlot].HasTargetPower = true;
							ObjectList buttons = new ObjectList(string.Empty);
							buttons.Add(new MenuButton("Bắn", GameMain.GameScreenView, 1019, null));
							buttons.Add(new MenuButton("Chọn mục tiêu", GameMain.GameScreenView, 15002, PlayerManager.Players[(int)BattleScene.LocalSlot]));
							GameMain.Scene.Initialize(buttons, 0);
						}
						if ((int)powerAction == 2)
						{
							PlayerManager.Players[(int)BattleScene.LocalSlot].HasClonePower = true;
							ObjectList buttons = new ObjectList(string.Empty);
							buttons.Add(new MenuButton("Bắn", GameMain.GameScreenView, 1019, null));
							buttons.Add(new MenuButton("Nhân bản", GameMain.GameScreenView, 15004, PlayerManager.Players[(int)BattleScene.LocalSlot]));
							GameMain.Scene.Initialize(buttons, 0);
						}
						if ((int)powerAction == 3)
						{
							PlayerManager.Players[(int)BattleScene.LocalSlot].HasLightningPower = true;
							ObjectList buttons = new ObjectList(string.Empty);
							buttons.Add(new MenuButton("Bắn", GameMain.GameScreenView, 1019, null));
							buttons.Add(new MenuButton("Sấm sét", GameMain.GameScreenView, 15005, PlayerManager.Players[(int)BattleScene.LocalSlot]));
							GameMain.Scene.Initialize(buttons, 0);
						}
						if ((int)powerAction == 4)
						{
							// spread / 3 is integer division, giving 3 here. The three debris
							// calls therefore get RandomRange(7), RandomRange(6) and
							// RandomRange(5), with vertical ranges (-11, -8), (-11, -7) and (-11,
							// -7).
							int spread = 10;
							// The first byte is discarded. The hole size and the strike count
							// follow, and more than one strike raises shake mode 4.
							message.GetReader().ReadSByteAlias();
							sbyte holeSize = message.GetReader().ReadSByteAlias();
							sbyte strikeCount = message.GetReader().ReadSByteAlias();
							if ((int)strikeCount > 1)
							{
								CursorController.ShakeMode = 4;
							}
							short[] strikeX = new short[(int)strikeCount];
							short[] strikeY = new short[(int)strikeCount];
							for (int i = 0; i < (int)strikeCount; i++)
							{
								strikeX[i] = message.GetReader().ReadShort();
								strikeY[i] = message.GetReader().ReadShort();
								new VisualEffect((int)strikeX[i], CursorController.ViewY, (int)strikeX[i], (int)strikeY[i], 17);
								new VisualEffect((int)strikeX[i], (int)strikeY[i], 9);
								// Each strike draws its effects, cuts a hole of holeSize, and
								// throws three debris pieces.
								BattleScene.Map.MakeHole(strikeX[i], strikeY[i], holeSize);
								BattleScene.BombList.AddWithVelocity(strikeX[i], strikeY[i], GameUtil.RandomRange(4 + spread / 3), GameUtil.RandomRange(-8 - spread / 3, -5 - spread / 3), 3);
								BattleScene.BombList.AddWithVelocity(strikeX[i], strikeY[i], GameUtil.RandomRange(3 + spread / 3), GameUtil.RandomRange(-8 - spread / 3, -4 - spread / 3), 3);
								BattleScene.BombList.AddWithVelocity(strikeX[i], strikeY[i], GameUtil.RandomRange(2 + spread / 3), GameUtil.RandomRange(-8 - spread / 3, -4 - spread / 3), 3);
							}
						}
						if ((int)powerAction == 5)
						{
							int targetCount = 0;
							for (int i = 0; i < PlayerManager.Players.Length; i++)
							{
								if (PlayerManager.Players[i] != null)
								{
									Player self = PlayerManager.Players[(int)BattleScene.LocalSlot];
									if (PlayerManager.Players[i].Id != self.Id && PlayerManager.Players[i].Id >= -1000000 && PlayerManager.Players[i].LeaveState == 0 && !PlayerManager.Players[i].IsConcealed && PlayerManager.Players[i].Hp > 0 && PlayerManager.Players[i].Team != self.Team)
									{
										targetCount++;
									}
								}
							}
							if (targetCount != 0)
							{
								PlayerManager.Players[(int)BattleScene.LocalSlot].HasDisguisePower = true;
								ObjectList buttons = new ObjectList(string.Empty);
								buttons.Add(new MenuButton("Bắn", GameMain.GameScreenView, 1019, null));
								buttons.Add(new MenuButton("Giả dạng", GameMain.GameScreenView, 15000, PlayerManager.Players[(int)BattleScene.LocalSlot]));
								GameMain.Scene.Initialize(buttons, 0);
							}
						}
					}
					break;
				}
				// These kinds pass the whole message to their handlers, which read it themselves.
				case -95:
					MailboxPanel.HandleMessage(message);
					break;
				case -93:
					EnemyHealthBars.ReadUpdate(message);
					break;
				case -98:
				{
					// Lobby scene actions on PlayerManager.Minions: join, leave, move, chat,
					// select, slot tables, trade, NPC list and dialog, ready flags, lists, and
					// record refresh.
					sbyte sceneAction = message.GetReader().ReadSByteAlias();
					switch (sceneAction)
					{
					case 0:
						try
						{
							sbyte slot = message.GetReader().ReadSByteAlias();
							// The slot is bounds checked; an out-of-range join skips the rest of
							// the record.
							if (PlayerManager.Minions != null && slot >= 0 && slot < PlayerManager.Minions.Length)
							{
								GameUtil.Log("join index= " + slot);
								Player joined = new Player();
								joined.Id = message.GetReader().ReadInt();
								ItemSlots.PlaceItem(PlayerManager.Minions, (int)slot, joined);
								PlayerManager.Minions[(int)slot].NameText = message.GetReader().ReadText();
								PlayerManager.Minions[(int)slot].ClanIconId = message.GetReader().ReadShort();
								PlayerManager.Minions[(int)slot].Experience = message.GetReader().ReadInt();
								PlayerManager.Minions[(int)slot].RecalcLevel();
								PlayerManager.Minions[(int)slot].HeadSlot = message.GetReader().ReadShort();
								PlayerManager.Minions[(int)slot].BodySlot = message.GetReader().ReadShort();
								PlayerManager.Minions[(int)slot].ArmSlot = message.GetReader().ReadShort();
								PlayerManager.Minions[(int)slot].HatSlot = message.GetReader().ReadShort();
								PlayerManager.Minions[(int)slot].BackSlot = message.GetReader().ReadShort();
								PlayerManager.Minions[(int)slot].GunSlot = message.GetReader().ReadShort();
								PlayerManager.Minions[(int)slot].OwnerSlot = slot;
								PlayerManager.Minions[(int)slot].Mode = message.GetReader().ReadSByteAlias();
								if (PlayerManager.Minions[(int)slot].IsAiControlled())
								{
									PlayerManager.Minions[(int)slot].IsWalkingToTarget = true;
									PlayerManager.Minions[(int)slot].MoveSpeed = 2;
									PlayerManager.Minions[(int)slot].emd = false;
								}
								else
								{
									PlayerManager.Minions[(int)slot].emd = true;
								}
								GameUtil.Log("joint id= " + PlayerManager.Minions[(int)slot].Id + ", name=" + PlayerManager.Minions[(int)slot].NameText + ", exp=" + PlayerManager.Minions[(int)slot].Experience + " head= " + PlayerManager.Minions[(int)slot].HeadSlot + " leg= " + PlayerManager.Minions[(int)slot].BodySlot + " body=" + PlayerManager.Minions[(int)slot].ArmSlot + " hat= " + PlayerManager.Minions[(int)slot].HatSlot + " wp= " + PlayerManager.Minions[(int)slot].GunSlot + " ??? isAvenger " + PlayerManager.Minions[(int)slot].Mode);
								// When the joiner is the local navigator, the sprite slots and
								// territories are cleared, the slot is remembered, and the nearest
								// target is selected.
								if (PlayerManager.Minions[(int)slot].Id == GameBootstrap2.Navigator.Id)
								{
									SpriteCache.ClearSlots();
									PlayerManager.Minions[(int)slot].IsSelf = true;
									MainScene.LastItemIndex = slot;
									GameBootstrap2.Navigator.OwnerSlot = slot;
									PlayerManager.Minions[(int)slot].ItemCount = GameBootstrap2.Navigator.ItemCount;
									PlayerManager.Minions[(int)slot].TargetIndex = GameMain.SplashScreen.SelectNearestTarget();
									MapManager.Territories.ClearAll();
								}
								PlayerManager.Minions[(int)slot].IsRoomReady = (message.GetReader().ReadSByteAlias() == 1);
								MainScene.LastSkillIndex = message.GetReader().ReadSByteAlias();
								GameUtil.Log("UPDATE CLAND ID ");
								int clanId = message.GetReader().ReadInt();
								if (clanId != -1)
								{
									PlayerManager.Minions[(int)slot].Clan = new ProfileRecord();
									PlayerManager.Minions[(int)slot].ClanIconId = clanId;
									PlayerManager.Minions[(int)slot].Clan.Kind = message.GetReader().ReadShort();
								}
								PlayerManager.Minions[(int)slot].RoomPoints = message.GetReader().ReadSByteAlias();
								int spawnX = message.GetReader().ReadShort();
								int spawnY = message.GetReader().ReadShort();
								GameMain.BossRoom.HandleChatLine(PlayerManager.Minions[(int)slot].NameText + " vừa vào bàn point = " + PlayerManager.Minions[(int)slot].RoomPoints);
								if (PlayerManager.Minions[(int)slot].IsSelf)
								{
									GameMain.SplashScreen.CenterCameraOnPlayer();
								}
								PlayerManager.Minions[(int)slot].IsRemote = (GameBootstrap2.Navigator.Id != PlayerManager.Minions[(int)slot].Id);
								if (PlayerManager.Minions[(int)slot].IsAiControlled())
								{
									PlayerManager.Minions[(int)slot].SetPosition(spawnX, spawnY);
									PlayerManager.Minions[(int)slot].emd = false;
								}
								else
								{
									// Non-AI joiners drop from spawnY to the first tile whose bit
									// 4 is set, checking down to at most 1001. Starting from 200
									// with ground first found at 237, the player stands at 237,
									// and the own player reports that position to the server. If
									// no ground is found, the spawn point is kept.
									int groundY = spawnY;
									// (tile & 4) == 4 tests the bit of value 4 in the tile flags.
									while ((MainScene.MapLayer.GetTileAt(spawnX, groundY) & 4) != 4)
									{
										groundY++;
										if (groundY > 1000)
										{
											break;
										}
									}
									if (groundY > 1000)
									{
										PlayerManager.Minions[(int)slot].SetPosition(spawnX, spawnY);
									}
									else
									{
										PlayerManager.Minions[(int)slot].SetPosition(spawnX, groundY);
										if (PlayerManager.Minions[(int)slot].IsSelf)
										{
											ServerMessenger.GetInstance().SendTradeOffer(spawnX, groundY);
										}
										PlayerManager.Minions[(int)slot].State = 0;
										PlayerManager.Minions[(int)slot].emd = false;
									}
								}
								if (PlayerManager.Minions[(int)slot].IsSelf)
								{
									BattleScene.LoadTextures();
									GameMain.SplashScreen.CenterCameraOnPlayer();
								}
							}
						}
						catch (Exception ex)
						{
							// Failures in a join are logged here, so the outer handler does not
							// see them.
							Debug.LogError(ex.ToString());
						}
						break;
					case 1:
					{
						sbyte slot = message.GetReader().ReadSByteAlias();
						if (PlayerManager.Minions != null && slot >= 0 && slot < PlayerManager.Minions.Length && PlayerManager.Minions[(int)slot] != null)
						{
							// When the local player leaves, every minion is cleared, both map
							// layers are unloaded, the NPCs and sprite slots are cleared. When
							// another player leaves, only that slot is emptied.
							if (PlayerManager.Minions[(int)slot].IsSelf)
							{
								if ((object)GameMain.CurrentScreen == (object)GameMain.SplashScreen)
								{
									TipScreen.GetInstance().SwitchToMe();
								}
								for (int i = 0; i < PlayerManager.Minions.Length; i++)
								{
									if (PlayerManager.Minions[i] != null)
									{
										PlayerManager.Minions[i] = null;
									}
								}
								if (MainScene.MapLayer != null)
								{
									MainScene.MapLayer.Unload();
								}
								if (MainScene.ItemMapLayer != null)
								{
									MainScene.ItemMapLayer.Unload();
								}
								MainScene.NpcList.ClearAll();
								SpriteCache.ClearSlots();
							}
							else
							{
								PlayerManager.Minions[(int)slot] = null;
							}
						}
						break;
					}
					case 2:
					{
						sbyte slot = message.GetReader().ReadSByteAlias();
						short targetX = message.GetReader().ReadShort();
						short targetY = message.GetReader().ReadShort();
						if (PlayerManager.Minions != null && slot >= 0 && slot < PlayerManager.Minions.Length)
						{
							Player minion = PlayerManager.Minions[(int)slot];
							// Remote minions only, and only when the target differs from the
							// position: AI minions switch to State 1, and others are steered by
							// the unit manager.
							if (minion != null && !minion.IsSelf)
							{
								minion.TargetX = targetX;
								minion.TargetY = targetY;
								if (minion.PosX != targetX || minion.PosY != targetY)
								{
									if (minion.IsAiControlled())
									{
										minion.State = 1;
									}
									else if (MainScene.UnitManager != null)
									{
										MainScene.UnitManager.SetObjectTarget((int)slot, targetX, targetY);
									}
								}
							}
						}
						break;
					}
					case 3:
					{
						sbyte slot = message.GetReader().ReadSByteAlias();
						string chatText = message.GetReader().ReadText();
						// An invalid slot still shows the chat, with a fixed fallback name.
						Player speaker = (PlayerManager.Minions == null || slot < 0 || slot >= PlayerManager.Minions.Length) ? null : PlayerManager.Minions[(int)slot];
						MainMenuUi.AddLocalChatMessage((speaker != null) ? speaker.NameText : "Người chơi", chatText);
						if ((object)GameMain.CurrentScreen == (object)GameMain.SplashScreen)
						{
							GameMain.SplashScreen.ShowSpeechBubble(slot, chatText);
						}
						break;
					}
					case 4:
					{
						sbyte slot = message.GetReader().ReadSByteAlias();
						if (PlayerManager.Minions != null && slot >= 0 && slot < PlayerManager.Minions.Length && PlayerManager.Minions[(int)slot] != null)
						{
							GameMain.SplashScreen.perform(2, PlayerManager.Minions[(int)slot]);
						}
						break;
					}
					case 7:
						Toast.Clear();
						try
						{
							// The slot tables are replaced. A read failure is swallowed, and the
							// lobby opens with whatever was read.
							int slotCount = (int)message.GetReader().ReadSByteAlias();
							ActionMenu.SlotIds = new int[slotCount];
							ActionMenu.SlotTypes = new int[slotCount];
							ActionMenu.SlotCurrentValues = new int[slotCount];
							ActionMenu.SlotMaxValues = new int[slotCount];
							for (int i = 0; i < slotCount; i++)
							{
								ActionMenu.SlotIds[i] = message.GetReader().ReadSByteAlias();
								ActionMenu.SlotTypes[i] = message.GetReader().ReadSByteAlias();
								ActionMenu.SlotCurrentValues[i] = message.GetReader().ReadSByteAlias();
								ActionMenu.SlotMaxValues[i] = message.GetReader().ReadSByteAlias();
							}
						}
						catch (Exception ex)
						{
							ex.StackTrace.ToString();
						}
						GameMain.Menu.OpenLobby();
						GameMain.Menu.Enter();
						break;
					case 9:
					{
						// Trade: 0 asks to confirm a challenge, 1 opens a trade with a known
						// partner, 2 removes an offered item, 6 loads the chest, and 7 leaves.
						sbyte tradeAction = message.GetReader().ReadSByteAlias();
						GameUtil.Log("server gui ve giao dich action = " + tradeAction);
						if ((int)tradeAction == 0)
						{
							int challengerId = message.GetReader().ReadInt();
							GameMain.SplashScreen.ConfirmChallenge(challengerId);
						}
						if ((int)tradeAction == 1)
						{
							int partnerId = message.GetReader().ReadInt();
							Player partner = PlayerManager.FindObjectById(partnerId);
							if (partner == null)
							{
								// This break leaves the whole trade case, so an unknown partner
								// ends the message here.
								break;
							}
							GameMain.Menu.OpenScreen(partner);
							GameMain.Menu.Enter();
							ServerMessenger.GetInstance().SendEmptyTrade(partnerId);
						}
						if ((int)tradeAction == 2)
						{
							sbyte removedLevel = message.GetReader().ReadSByteAlias();
							for (int i = 0; i < GameMain.Menu.BackpackItems.GetCount(); i++)
							{
								Item offered = (Item)GameMain.Menu.BackpackItems.GetAt(i);
								// The first backpack item whose Level equals the sent value is
								// removed.
								if ((int)offered.Level == (int)removedLevel)
								{
									GameMain.Menu.BackpackItems.RemoveItem(offered);
									break;
								}
							}
						}
						if ((int)tradeAction == 6)
						{
							GameMain.Menu.IsReady = true;
							if (GameMain.SubMenu != null)
							{
								GameMain.SubMenu.IsReady = true;
							}
							GameMain.Menu.ChestItems.ClearAll();
							if (GameMain.SubMenu != null)
							{
								GameMain.SubMenu.ChestItems.ClearAll();
							}
							// The chest goes to the sub menu when one exists, and otherwise to the
							// main menu. Its options are parsed as for the bag, including the
							// option 15 split.
							int backpackIndex = message.GetReader().ReadInt();
							int chestCount = (int)message.GetReader().ReadByte();
							GameUtil.Log("numC=" + chestCount);
							for (int i = 0; i < chestCount; i++)
							{
								short templateId = message.GetReader().ReadShort();
								if (templateId != -1)
								{
									Item chestItem = new Item();
									chestItem.Template = ItemRegistry.Find(templateId + string.Empty);
									chestItem.Enchant = message.GetReader().ReadInt();
									GameUtil.Log("item quaitly= " + chestItem.Enchant);
									chestItem.Variant = message.GetReader().ReadSByteAlias();
									chestItem.Title = message.GetReader().ReadText();
									chestItem.Description = message.GetReader().ReadText();
									chestItem.Level = i;
									chestItem.Gems = new ObjectList(string.Empty);
									chestItem.Damage = 0;
									chestItem.IsHidden = false;
									sbyte optionCount = message.GetReader().ReadSByteAlias();
									if ((int)optionCount != 0)
									{
										chestItem.Parts = new ItemSlot[(int)optionCount];
										for (int j = 0; j < chestItem.Parts.Length; j++)
										{
											sbyte optionId = message.GetReader().ReadSByteAlias();
											int optionValue = (int)message.GetReader().ReadUShort();
											if (optionId == 15)
											{
												optionValue = (int)((short)optionValue);
											}
											if (optionId != -1)
											{
												chestItem.Parts[j] = new ItemSlot(optionId, optionValue);
											}
											if (optionId == 15)
											{
												chestItem.IsHidden = true;
												chestItem.Defense = Math.Max(0, optionValue) / 24;
												chestItem.Durability = Math.Max(0, optionValue) % 24;
												DrillClock.StartTimer(chestItem, optionValue);
											}
											if (optionId == 16)
											{
												chestItem.Damage++;
												if (optionValue != 0)
												{
													ItemInfo gem = ItemRegistry.Find(optionValue + string.Empty);
													if (gem != null)
													{
														chestItem.Gems.Add(gem.Width + string.Empty);
													}
												}
											}
											if (optionId == 17)
											{
												chestItem.Weight = optionValue;
											}
										}
										chestItem.RegistryId = GameMain.Menu.GetItemValue(chestItem);
									}
									if (GameMain.SubMenu != null)
									{
										GameMain.SubMenu.ChestItems.Add(chestItem);
									}
									else
									{
										GameMain.Menu.ChestItems.Add(chestItem);
									}
								}
							}
							for (int i = 0; i < Player.Inventory.Length; i++)
							{
								if (Player.Inventory[i] != null)
								{
									Player.Inventory[i].IsRanged = false;
								}
							}
							for (int i = 0; i < Player.GemMergeItems.Length; i++)
							{
								Player.GemMergeItems[i] = null;
							}
							Toast.Clear();
							if (GameMain.SubMenu != null)
							{
								GameMain.SubMenu.SetListMode(false);
								GameMain.SubMenu.BackpackIndex = backpackIndex;
							}
							else
							{
								GameMain.Menu.BackpackIndex = backpackIndex;
								if (GameMain.Menu.SubMode == 2)
								{
									GameMain.Menu.SetListMode(false);
								}
							}
						}
						if ((int)tradeAction == 7)
						{
							int leaveReason;
							// When nothing remains, the leave reason defaults to 1.
							if ((int)message.GetReader().Remaining() <= 0)
							{
								leaveReason = 1;
							}
							else
							{
								leaveReason = (int)message.GetReader().ReadByte();
							}
							TradeWindow.Leave(leaveReason);
						}
						break;
					}
					case 10:
					{
						MainScene.NpcList.ClearAll();
						// Every NPC record is read in full. Template 6 records are then skipped,
						// so no NPC uses their position i.
						int npcCount = (int)message.GetReader().ReadSByteAlias();
						GameUtil.Log("NPC size= " + npcCount);
						for (int i = 0; i < npcCount; i++)
						{
							sbyte npcId = message.GetReader().ReadSByteAlias();
							string npcName = message.GetReader().ReadText();
							short npcX = message.GetReader().ReadShort();
							short npcY = message.GetReader().ReadShort();
							sbyte template = message.GetReader().ReadSByteAlias();
							GameUtil.Log("template = " + template);
							short head = message.GetReader().ReadShort();
							short body = message.GetReader().ReadShort();
							short arm = message.GetReader().ReadShort();
							short hat = message.GetReader().ReadShort();
							short gun = message.GetReader().ReadShort();
							if ((int)template != 6)
							{
								Npc npc = new Npc(i, npcId, npcName, npcX, npcY, template, head, body, arm, hat, gun);
								MainScene.NpcList.Add(npc);
							}
						}
						break;
					}
					case 12:
					{
						sbyte npcId = message.GetReader().ReadSByteAlias();
						GameUtil.Log("npc id= " + npcId);
						for (int i = 0; i < MainScene.NpcList.GetCount(); i++)
						{
							Npc npc = (Npc)MainScene.NpcList.GetAt(i);
							// Only the NPC whose Style matches and which is the selected object's
							// TargetNpc gets the dialog; with no match, the text and options stay
							// unread.
							if ((int)npc.Style == (int)npcId && npc.Equals(PlayerManager.GetSelectedObject().TargetNpc))
							{
								string npcText = message.GetReader().ReadText();
								int optionCount = (int)message.GetReader().ReadSByteAlias();
								ObjectList menu = new ObjectList("menu");
								if ((int)npcId == 2)
								{
									Player.AddDefaultMenuItems(menu);
								}
								if ((int)npcId == 3)
								{
									menu.Add(new MenuButton("Chiến đấu", GameMain.SplashScreen, 19, null));
								}
								for (int j = 0; j < optionCount; j++)
								{
									// For NPC 2, each option carries its index as the argument;
									// other NPCs pass null.
									menu.Add(new MenuButton(message.GetReader().ReadText(), GameMain.SplashScreen, 8, ((int)npcId == 2) ? ((object)j) : null));
								}
								// If a scene is already open, the new menu is dropped after its
								// options are read.
								if (GameMain.Scene.IsOpen)
								{
									break;
								}
								GameMain.Scene.Initialize(menu, 0);
								ChatPopup.Open(npc, npcText, 100000, npc.PosX, npc.PosY - 50);
								// SelectFirstNpcOption is one-shot: it selects entry 0 once and
								// then resets.
								if (!Player.SelectFirstNpcOption)
								{
									break;
								}
								Player.SelectFirstNpcOption = false;
								GameMain.Scene.SelectedIndex = 0;
								break;
							}
						}
						break;
					}
					case 13:
					{
						sbyte slot = message.GetReader().ReadSByteAlias();
						// There is no bounds check, and the flag byte is read only for an occupied
						// slot.
						if (PlayerManager.Minions[(int)slot] != null)
						{
							PlayerManager.Minions[(int)slot].IsRoomReady = (message.GetReader().ReadSByteAlias() == 1);
						}
						break;
					}
					case 14:
					{
						sbyte listAction = message.GetReader().ReadSByteAlias();
						if ((int)listAction == 0)
						{
							// Every map is marked not ready, then only the listed ids are marked
							// ready.
							int readyCount = (int)message.GetReader().ReadSByteAlias();
							for (int i = 0; i < MapManager.MapFiles.GetCount(); i++)
							{
								((MapInfo)MapManager.MapFiles.GetAt(i)).IsReady = false;
							}
							for (int i = 0; i < readyCount; i++)
							{
								sbyte mapId = message.GetReader().ReadSByteAlias();
								for (int j = 0; j < MapManager.MapFiles.GetCount(); j++)
								{
									MapInfo map = (MapInfo)MapManager.MapFiles.GetAt(j);
									if ((int)map.MapId == (int)mapId)
									{
										map.IsReady = true;
										break;
									}
								}
							}
							if (GameMain.Menu.Mode != 26)
							{
								GameMain.Menu.ShowMemberTab();
							}
							if (!GameMain.Menu.isActive)
							{
								GameMain.Menu.Enter();
							}
						}
						if ((int)listAction == 3)
						{
							int enabledCount = (int)message.GetReader().ReadSByteAlias();
							// Toggle states are cleared for PriceRanges.Length entries, then
							// enabled for each sent index.
							for (int i = 0; i < ActionMenu.PriceRanges.Length; i++)
							{
								GameMain.Menu.ToggleStates[i] = false;
							}
							for (int i = 0; i < enabledCount; i++)
							{
								GameMain.Menu.ToggleStates[(int)message.GetReader().ReadSByteAlias()] = true;
							}
							if (GameMain.Menu.Mode != 27)
							{
								GameMain.Menu.ShowAlertTab();
							}
							if (!GameMain.Menu.isActive)
							{
								GameMain.Menu.Enter();
							}
						}
						break;
					}
					case 15:
					{
						sbyte slot = message.GetReader().ReadSByteAlias();
						GameUtil.Log("join index= " + slot);
						// Refreshes a minion record, creating it if absent. Unlike a join, it has
						// no bounds check and no clan or spawn fields.
						if (PlayerManager.Minions[(int)slot] == null)
						{
							PlayerManager.Minions[(int)slot] = new Player();
						}
						PlayerManager.Minions[(int)slot].Id = message.GetReader().ReadInt();
						PlayerManager.Minions[(int)slot].NameText = message.GetReader().ReadText();
						PlayerManager.Minions[(int)slot].ClanIconId = message.GetReader().ReadShort();
						PlayerManager.Minions[(int)slot].Experience = message.GetReader().ReadInt();
						PlayerManager.Minions[(int)slot].RecalcLevel();
						PlayerManager.Minions[(int)slot].HeadSlot = message.GetReader().ReadShort();
						PlayerManager.Minions[(int)slot].BodySlot = message.GetReader().ReadShort();
						PlayerManager.Minions[(int)slot].ArmSlot = message.GetReader().ReadShort();
						PlayerManager.Minions[(int)slot].HatSlot = message.GetReader().ReadShort();
						PlayerManager.Minions[(int)slot].BackSlot = message.GetReader().ReadShort();
						PlayerManager.Minions[(int)slot].GunSlot = message.GetReader().ReadShort();
						PlayerManager.Minions[(int)slot].OwnerSlot = slot;
						PlayerManager.Minions[(int)slot].Mode = message.GetReader().ReadSByteAlias();
						if (PlayerManager.Minions[(int)slot].IsAiControlled())
						{
							PlayerManager.Minions[(int)slot].IsWalkingToTarget = true;
							PlayerManager.Minions[(int)slot].MoveSpeed = 2;
							PlayerManager.Minions[(int)slot].emd = false;
						}
						else
						{
							PlayerManager.Minions[(int)slot].emd = true;
						}
						GameUtil.Log("joint id= " + PlayerManager.Minions[(int)slot].Id + ", name=" + PlayerManager.Minions[(int)slot].NameText + ", exp=" + PlayerManager.Minions[(int)slot].Experience + " head= " + PlayerManager.Minions[(int)slot].HeadSlot + " leg= " + PlayerManager.Minions[(int)slot].BodySlot + " body=" + PlayerManager.Minions[(int)slot].ArmSlot + " hat= " + PlayerManager.Minions[(int)slot].HatSlot + " wp= " + PlayerManager.Minions[(int)slot].GunSlot + " ??? isAvenger " + PlayerManager.Minions[(int)slot].Mode);
						if (PlayerManager.Minions[(int)slot].Id == GameBootstrap2.Navigator.Id)
						{
							PlayerManager.Minions[(int)slot].IsSelf = true;
							MainScene.LastItemIndex = slot;
							GameBootstrap2.Navigator.OwnerSlot = slot;
							PlayerManager.Minions[(int)slot].ItemCount = GameBootstrap2.Navigator.ItemCount;
							PlayerManager.GetSelectedObject().TargetIndex = GameMain.SplashScreen.SelectNearestTarget();
						}
						PlayerManager.Minions[(int)slot].RoomPoints = message.GetReader().ReadSByteAlias();
						PlayerManager.Minions[(int)slot].IsRemote = (GameBootstrap2.Navigator.Id != PlayerManager.Minions[(int)slot].Id);
						if (PlayerManager.Minions[(int)slot].IsAiControlled())
						{
							PlayerManager.GetSelectedObject().DestY = PlayerManager.GetSelectedObject().PosY;
							PlayerManager.GetSelectedObject().MoveY = (short)PlayerManager.GetSelectedObject().PosY;
							PlayerManager.Minions[(int)slot].emd = false;
						}
						else
						{
							PlayerManager.Minions[(int)slot].emd = true;
						}
						break;
					}
					}
					break;
				}
				case -106:
					Toast.Clear();
					ReadPlayerStatus(message, 0);
					// Tabs refresh only when the menu is interactive in mode 21.
					if (GameMain.Menu.IsInteractive && GameMain.Menu.Mode == 21)
					{
						GameMain.Menu.UpdateTabs();
					}
					break;
				case -108:
				{
					GameUtil.Log("MY CLAN INFO");
					Toast.Clear();
					bool leftClan = false;
					int clanId = message.GetReader().ReadInt();
					GameUtil.Log("clanId= " + clanId);
					// A clan id of -1 means no clan: two tabs, no clan record, cleared messages
					// and lists, and the home tab on the main menu.
					if (clanId == -1)
					{
						GameMain.Menu.tabRows = new string[][]
						{
							new string[]
							{
								"Biệt",
								"đội"
							},
							new string[]
							{
								"Top",
								"đội"
							}
						};
						GameMain.Menu.ModeLabels[21] = GameMain.Menu.tabRows;
						leftClan = true;
						Player.Current.Clan = null;
						ChatBubble.Messages.ClearAll();
						if (GameMain.Menu.PrimaryList != null)
						{
							GameMain.Menu.PrimaryList.ClearAll();
						}
						if (GameMain.Menu.SecondaryList != null)
						{
							GameMain.Menu.SecondaryList.ClearAll();
						}
						if ((object)GameMain.CurrentScreen == (object)MainMenu.GetInstance())
						{
							GameMain.Menu.ShowHomeTab();
						}
					}
					else
					{
						GameMain.Menu.activeDialog = null;
						// A member gets four tabs and the full clan record, member list and
						// statuses.
						GameMain.Menu.tabRows = new string[][]
						{
							new string[]
							{
								"Biệt",
								"đội"
							},
							new string[]
							{
								"Top",
								"đội"
							},
							new string[]
							{
								"Cửa",
								"hàng"
							},
							new string[]
							{
								"Trạng",
								"thái"
							}
						};
						GameMain.Menu.ModeLabels[21] = GameMain.Menu.tabRows;
						if (Player.Current.Clan == null)
						{
							Player.Current.Clan = new ProfileRecord();
						}
						Player.Current.Clan.Index = clanId;
						Player.Current.Clan.Name = message.GetReader().ReadText();
						Player.Current.Clan.Icon = message.GetReader().ReadText();
						Player.Current.Clan.Kind = message.GetReader().ReadShort();
						Player.Current.Clan.Title = message.GetReader().ReadText();
						Player.Current.Clan.Description = message.GetReader().ReadText();
						// Clan.Cost carries the member count read here and bounds the member loop
						// below; Weight is the next byte.
						Player.Current.Clan.Cost = message.GetReader().ReadByte();
						GameUtil.Log("curr Member= " + Player.Current.Clan.Cost + "--------------------");
						Player.Current.Clan.Weight = message.GetReader().ReadByte();
						Player.Current.MemberRole = message.GetReader().ReadSByteAlias();
						GameMain.Menu.SecondaryList = new ObjectList("GameCanvas.panel.myMember ");
						for (int i = 0; i < (int)Player.Current.Clan.Cost; i++)
						{
							DialogText member = new DialogText();
							member.Id = message.GetReader().ReadInt();
							member.Level = message.GetReader().ReadShort();
							member.Job = message.GetReader().ReadShort();
							member.Rank = message.GetReader().ReadShort();
							member.Title = message.GetReader().ReadText();
							member.Type = message.GetReader().ReadSByteAlias();
							member.Body = message.GetReader().ReadText();
							member.Gold = message.GetReader().ReadInt();
							member.Points = message.GetReader().ReadInt();
							member.Cost = message.GetReader().ReadInt();
							member.Note = FormatUtils.FormatDate(message.GetReader().ReadInt());
							GameMain.Menu.SecondaryList.Add(member);
						}
						int statusCount = (int)message.GetReader().ReadByte();
						// Each status record goes through ReadPlayerStatus with slot -1.
						for (int i = 0; i < statusCount; i++)
						{
							ReadPlayerStatus(message, -1);
						}
						Player.Current.Clan.Slot = message.GetReader().ReadSByteAlias();
						if (GameMain.Menu.allowMulti || GameMain.Menu.ShowDetail || GameMain.Menu.IsInteractive)
						{
							GameMain.Menu.ResetToHome();
						}
						if (leftClan)
						{
							GameMain.Menu.ShowHomeTab();
						}
					}
					break;
				}
				case -114:
				{
					GameUtil.Log("UPDATE CLAND ID ");
					int playerId = message.GetReader().ReadInt();
					int clanId = message.GetReader().ReadInt();
					// The kind short is present only for a non-negative clan id.
					short clanKind = (clanId < 0) ? (short)-1 : message.GetReader().ReadShort();
					// Up to three references are updated for the same id. When two of them are the
					// same object, applying the same values twice changes nothing.
					Player[] candidates = new Player[]
					{
						PlayerManager.FindPlayerById(playerId),
						Player.Current,
						GameBootstrap2.Navigator
					};
					foreach (Player candidate in candidates)
					{
						if (candidate != null && candidate.Id == playerId)
						{
							candidate.ClanIconId = clanId;
							// Leaving a clan clears the record and sets MemberRole to 2.
							if (clanId < 0)
							{
								candidate.Clan = null;
								candidate.MemberRole = 2;
							}
							else
							{
								if (candidate.Clan == null)
								{
									candidate.Clan = new ProfileRecord();
								}
								candidate.Clan.Index = clanId;
								candidate.Clan.Kind = clanKind;
							}
						}
					}
					
					break;
				}
				case -120:
				{
					int effectLevel = 0;
					int effectLoop = 0;
					int effectId = 0;
					short effectX = 0;
					short effectY = 0;
					short effectTarget = -1;
					// If any read fails, the remaining values keep their defaults and the effect
					// is still registered. A failure after the loop byte registers effect 0 at (0,
					// 0) with target -1.
					try
					{
						effectLevel = (int)message.GetReader().ReadSByteAlias();
						effectLoop = (int)message.GetReader().ReadSByteAlias();
						effectId = (int)message.GetReader().ReadByte();
						effectX = message.GetReader().ReadShort();
						effectY = message.GetReader().ReadShort();
						effectTarget = message.GetReader().ReadShort();
					}
					catch (Exception ex)
					{
						ex.ToString();
					}
					EffectManager.Register(new Effect(effectId, (int)effectX, (int)effectY, effectLoop, effectLevel, (int)effectTarget));
					break;
				}
				case -124:
				{
					short frequence = message.GetReader().ReadShort();
					// frame takes the sent short, and phase restarts at 0 before Initialize(3).
					GameMain.Pages.frame = frequence;
					GameMain.Pages.phase = 0;
					GameMain.Pages.Initialize(3);
					break;
				}
				case -127:
					MatchReconnectHandler.HandlePacket(message);
					break;
				case -121:
					Toast.Clear();
					// TryOpenMenu gets the first chance. Otherwise wide screens open the mail tab
					// plus a guild sub menu, and narrow screens open the rank tab.
					if (!MainMenuUi.TryOpenMenu())
					{
						if (GameMain.ScreenWidth > 2 * ActionMenu.ItemCellWidth)
						{
							GameMain.Menu.ShowMailTab();
							GameMain.Menu.Enter();
							GameMain.SubMenu = new ActionMenu();
							GameMain.SubMenu.ShowGuildTab();
							GameMain.SubMenu.Enter();
						}
						else
						{
							GameMain.Menu.ShowRankTab();
							GameMain.Menu.Enter();
						}
					}
					break;
				case 2:
					AppState.GetInstance().nrf();
					AppState.GetInstance().nrk();
					LoginScreen2.GetInstance().TryLogin();
					break;
				case -111:
				{
					string exitText = message.GetReader().ReadText();
					int exitValue = message.GetReader().ReadInt();
					int exitTarget = message.GetReader().ReadInt();
					GameMain.GameScreenView.ConfirmExit(exitText, exitValue, exitTarget);
					break;
				}
				case -66:
				{
					// Adjusts merge item counts after an attempt. A first byte of 1 takes one from
					// every item, except that the first category 12 item loses 5, and items at 0
					// or below are removed. Otherwise items lose one and are removed only at
					// exactly 0, and category 12 items are spared when any category 15 item is
					// present.
					if (message.GetReader().ReadSByteAlias() == 1)
					{
						int shieldCount = 0;
						for (int i = 0; i < Player.GemMergeItems.Length; i++)
						{
							Item insured = Player.GemMergeItems[i];
							if (insured != null)
							{
								if (insured.Template.Category != 12)
								{
									insured.Enchant--;
									GameUtil.Log("so luong bao hiem = " + insured.Enchant);
									if (insured.Enchant <= 0)
									{
										GameUtil.Log("vi tri thu " + i + " = null");
										Player.GemMergeItems[i] = null;
									}
								}
								else
								{
									shieldCount++;
									if (shieldCount == 1)
									{
										// On this path, two category 12 items at 7 and 3 become 2
										// and 2.
										insured.Enchant -= 5;
										if (insured.Enchant <= 0)
										{
											Player.GemMergeItems[i] = null;
										}
									}
									else
									{
										insured.Enchant--;
										if (insured.Enchant <= 0)
										{
											Player.GemMergeItems[i] = null;
										}
									}
								}
							}
						}
					}
					else
					{
						bool hasGuard = false;
						for (int i = 0; i < Player.GemMergeItems.Length; i++)
						{
							Item insured = Player.GemMergeItems[i];
							if (insured != null && insured.Template.Category == 15)
							{
								hasGuard = true;
								break;
							}
						}
						for (int i = 0; i < Player.GemMergeItems.Length; i++)
						{
							Item insured = Player.GemMergeItems[i];
							if (insured != null)
							{
								if (insured.Template.Category != 12)
								{
									insured.Enchant--;
									if (insured.Enchant == 0)
									{
										Player.GemMergeItems[i] = null;
									}
								}
								else if (!hasGuard)
								{
									// Without a category 15 item, the same two items go to 6 and
									// 2.
									insured.Enchant--;
									if (insured.Enchant == 0)
									{
										Player.GemMergeItems[i] = null;
									}
								}
							}
						}
					}
					break;
				}
				case -57:
				{
					sbyte topCount = message.GetReader().ReadSByteAlias();
					GameUtil.Log("nTop Name= " + topCount);
					// Rankings and their tab names are rebuilt. Names come first for all tabs,
					// then the entries for each tab in turn.
					Player.Rankings = new Player[topCount][];
					GameMain.Menu.ModeLabels[18] = new string[topCount][];
					for (int i = 0; i < topCount; i++)
					{
						GameMain.Menu.ModeLabels[18][i] = new string[2];
						GameMain.Menu.ModeLabels[18][i][0] = message.GetReader().ReadText();
						GameMain.Menu.ModeLabels[18][i][1] = string.Empty;
					}
					for (int i = 0; i < topCount; i++)
					{
						sbyte entryCount = message.GetReader().ReadSByteAlias();
						GameUtil.Log("i= " + i + " top size= " + entryCount);
						Player.Rankings[i] = new Player[entryCount];
						for (int j = 0; j < entryCount; j++)
						{
							Player.Rankings[i][j] = new Player();
							Player.Rankings[i][j].Rank = message.GetReader().ReadInt();
							Player.Rankings[i][j].Id = message.GetReader().ReadInt();
							Player.Rankings[i][j].NameText = message.GetReader().ReadText();
							Player.Rankings[i][j].HeadSlot = message.GetReader().ReadShort();
							Player.Rankings[i][j].HatSlot = message.GetReader().ReadShort();
							Player.Rankings[i][j].ArmSlot = message.GetReader().ReadShort();
							Player.Rankings[i][j].BodySlot = message.GetReader().ReadShort();
							Player.Rankings[i][j].BackSlot = message.GetReader().ReadShort();
							Player.Rankings[i][j].GunSlot = message.GetReader().ReadShort();
							Player.Rankings[i][j].Experience = message.GetReader().ReadInt();
							Player.Rankings[i][j].RecalcLevel();
							Player.Rankings[i][j].OnlineStatus = message.GetReader().ReadSByteAlias();
							Player.Rankings[i][j].RankingValueText = message.GetReader().ReadText();
							Player.Rankings[i][j].Clan = new ProfileRecord();
							Player.Rankings[i][j].Clan.Kind = message.GetReader().ReadShort();
						}
					}
					GameUtil.Log("doc het");
					Toast.Clear();
					GameMain.Menu.ShowLevelTab();
					GameMain.Menu.Enter();
					break;
				}
				case -112:
				{
					GameUtil.Log("REIEVE eff data");
					short effectId = message.GetReader().ReadShort();
					sbyte[] effectBytes = GameUtil.ReadByteArray(message);
					EffectData effectData = Effect.FindCachedData(effectId);
					// Unknown effect ids stop here, leaving the image bytes unread; known ids read
					// their data and then the image.
					if (effectData == null)
					{
						break;
					}
					effectData.Read(effectBytes);
					sbyte[] imageBytes = GameUtil.ReadByteArray(message);
					effectData.Texture = Texture2.CreateImage(imageBytes, 0, imageBytes.Length);
					break;
				}
				case 4:
				{
					// The leading byte is read and ignored.
					message.GetReader().ReadSByteAlias();
					string text = message.GetReader().ReadText();
					Listener.ShowStatus(text);
					break;
				}
				case 3:
				{
					// Login profile. A paged request goes out first, then a fresh navigator is
					// filled from the message, and Player.Current takes its id and name, so
					// Player.Current must already exist.
					ServerMessenger.GetInstance().SendPagedRequest(-1, -1);
					GameUtil.Log("TOI DAY");
					SessionStartTime = Clock.CurrentTimeMillis();
					GameBootstrap2.Navigator = new Player();
					MatchStatus.PendingTimers = new MatchStatus.TimedEntry[0];
					MatchStatus.ActiveGroup = -1;
					Player me = GameBootstrap2.Navigator;
					me.Id = message.GetReader().ReadInt();
					me.NameText = message.GetReader().ReadText();
					Player.Current.NameText = me.NameText;
					Player.Current.Id = me.Id;
					GameUtil.Log("IDDB= " + me.Id);
					me.Gold = message.GetReader().ReadInt();
					me.Gems = message.GetReader().ReadInt();
					me.Experience = message.GetReader().ReadInt();
					me.RecalcLevel();
					me.CupCount = message.GetReader().ReadInt();
					me.ClanIconId = message.GetReader().ReadShort();
					// Three ints are read and discarded.
					message.GetReader().ReadInt();
					message.GetReader().ReadInt();
					message.GetReader().ReadInt();
					me.MoneyText = FormatUtils.FormatMilliseconds(me.Gold);
					me.BadgeText = FormatUtils.FormatMilliseconds(me.Gems);
					MainMenu.BuildMenuStrings(0);
					// The slot array is created only when absent, so existing slots survive a
					// repeated profile.
					if (PlayerManager.Players == null)
					{
						PlayerManager.Players = new Player[PlayerManager.MaxPlayers];
					}
					// IsReady is true when the byte is 0.
					GameBootstrap2.IsReady = message.GetReader().ReadSByteAlias() == 0;
					Player.ScrollCount = message.GetReader().ReadSByteAlias();
					Player.ScrollMax = message.GetReader().ReadSByteAlias();
					Listener.Refresh();
					break;
				}
				case -28:
				{
					ObjectList rooms = new ObjectList("rommList2");
					// A leading 1 asks for a room password, with action 1006 to submit and 1007 to
					// cancel; anything else is a room list.
					if (message.GetReader().ReadSByteAlias() == 1)
					{
						GameMain.CardEntry.SetupSerialEntry("Nhập mật khẩu của phòng", new MenuButton(string.Empty, this, 1006, null), new MenuButton(string.Empty, this, 1007, null), ArtSprite.AnyText, false);
						GameMain.CardEntry.SwitchToMe();
						GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
					}
					else
					{
						// areaDepth starts at -1 and rises at each area header, so rooms before
						// the first header get -1 and rooms after it get 0.
						sbyte areaDepth = -1;
						ItemState searchEntry = new ItemState();
						searchEntry.Title = "Tìm khu vực";
						rooms.Add(searchEntry);
						while (message.GetReader().Remaining() > 0)
						{
							ItemState room = new ItemState();
							room.Level = message.GetReader().ReadSByteAlias();
							GameUtil.Log("id = " + room.Level);
							// A level of -1 marks an area header with its name, followed by a
							// synthetic create entry at the new depth.
							if (room.Level != -1)
							{
								room.Spare = message.GetReader().ReadSByteAlias();
								room.Shift = message.GetReader().ReadSByteAlias();
								sbyte playerCount = message.GetReader().ReadSByteAlias();
								sbyte maxPlayers = message.GetReader().ReadSByteAlias();
								room.Note = playerCount + "/" + maxPlayers;
								room.Extra = message.GetReader().ReadInt();
								GameUtil.Log("money room= " + room.Extra);
								// Shift 100 uses a fixed label instead of a map lookup. Level 3,
								// spare 2 and shift 100 on a 320-wide screen give "P3-2 (" plus
								// that label plus ")"; at width 200 or less, the part in
								// parentheses is dropped.
								string mapName = (room.Shift != 100) ? MapManager.FindMapFileById(room.Shift).MapName : "Ngẫu nhiên";
								room.Title = "P" + room.Level + "-" + room.Spare + " " + ((GameMain.ScreenWidth <= 200) ? string.Empty : ("(" + mapName + ")"));
								room.Depth = areaDepth;
								rooms.Add(room);
							}
							else
							{
								room.Title = message.GetReader().ReadText();
								rooms.Add(room);
								areaDepth++;
								ItemState createEntry = new ItemState();
								createEntry.Title = "Tạo khu vực";
								createEntry.Depth = areaDepth;
								createEntry.Spare = -1;
								rooms.Add(createEntry);
							}
						}
						GameMain.Menu.RoomList = rooms;
						GameMain.Menu.ShowFriendTab();
						GameMain.Menu.Enter();
						// The battle scene's textures and state are released when the room list is
						// shown.
						if (GameMain.GameScreenView != null)
						{
							GameMain.GameScreenView.ReleaseTextures();
							GameMain.GameScreenView.ResetBattle();
						}
						Toast.Clear();
					}
					break;
				}
				case 8:
					try
					{
						GameUtil.Log("JOINT BOARD SUCCESS");
						// Board join. The slot is replaced with a new player whose team follows
						// slot parity: even slots are team 0 and odd slots team 1.
						sbyte slot = message.GetReader().ReadSByteAlias();
						GameUtil.Log("join index= " + slot);
						PlayerManager.Players[(int)slot] = new Player();
						Player joined = PlayerManager.Players[(int)slot];
						int team;
						if (slot % 2 == 0)
						{
							team = 0;
						}
						else
						{
							team = 1;
						}
						joined.Team = (sbyte)team;
						joined.Id = message.GetReader().ReadInt();
						joined.NameText = message.GetReader().ReadText();
						joined.ClanIconId = message.GetReader().ReadShort();
						joined.Experience = message.GetReader().ReadInt();
						joined.RecalcLevel();
						joined.HeadSlot = message.GetReader().ReadShort();
						joined.BodySlot = message.GetReader().ReadShort();
						joined.ArmSlot = message.GetReader().ReadShort();
						joined.HatSlot = message.GetReader().ReadShort();
						joined.BackSlot = message.GetReader().ReadShort();
						joined.GunSlot = message.GetReader().ReadShort();
						joined.Mode = message.GetReader().ReadSByteAlias();
						if (joined.IsAiControlled())
						{
							joined.MoveSpeed = 2;
						}
						GameUtil.Log("joint id= " + joined.Id + ", name=" + joined.NameText + ", exp=" + joined.Experience + " head= " + joined.HeadSlot + " leg= " + joined.BodySlot + " body=" + joined.ArmSlot + " hat= " + joined.HatSlot + " wp= " + joined.GunSlot);
						// When the local player joins, LocalSlot and the navigator's OwnerSlot are
						// set.
						if (joined.Id == GameBootstrap2.Navigator.Id)
						{
							SpriteCache.ClearSlots();
							BattleScene.LocalSlot = slot;
							GameBootstrap2.Navigator.OwnerSlot = slot;
							joined.ItemCount = GameBootstrap2.Navigator.ItemCount;
						}
						// The owner, win and loss counts follow the look, then the clan and the
						// room points.
						GameMain.BossRoom.SetOwner(message.GetReader().ReadInt());
						GameMain.BossRoom.WinCount = message.GetReader().ReadSByteAlias();
						GameMain.BossRoom.LossCount = message.GetReader().ReadSByteAlias();
						GameUtil.Log("UPDATE CLAND ID ");
						int clanId = message.GetReader().ReadInt();
						if (clanId != -1)
						{
							joined.Clan = new ProfileRecord();
							joined.ClanIconId = clanId;
							joined.Clan.Kind = message.GetReader().ReadShort();
						}
						joined.RoomPoints = message.GetReader().ReadSByteAlias();
						GameMain.BossRoom.HandleChatLine(joined.NameText + " vừa vào bàn.");
					}
					catch (Exception ex)
					{
						Debug.LogError("Error in START PHÁO THỦ ĐẠI CHIẾN: " + ex.Message);
					}
					break;
				case 22:
				case 84:
					try
					{
						Toast.Clear();
						// Shot record: a header, fields specific to the bullet type, a wind flag,
						// then a path for each bullet and a super point. Both kinds share this
						// parser.
						sbyte shootType = message.GetReader().ReadSByteAlias();
						GameUtil.Log("TYPE SHOOT= " + shootType);
						sbyte critical = message.GetReader().ReadSByteAlias();
						GameUtil.Log("FIRE PHÁO THỦ ĐẠI CHIẾN critical= " + critical);
						sbyte shooterIndex = message.GetReader().ReadSByteAlias();
						sbyte bulletType = message.GetReader().ReadSByteAlias();
						GameUtil.Log("BULLET TYPE= " + bulletType);
						short startX = message.GetReader().ReadShort();
						short startY = message.GetReader().ReadShort();
						short power = message.GetReader().ReadShort();
						sbyte extraFlag = 0;
						// Extra fields depend on bulletType: 17 and 19 add a flag, 14 and 40 add
						// an angle and a speed, and 44, 45 and 47 add an angle.
						if (bulletType == 17 || bulletType == 19)
						{
							extraFlag = message.GetReader().ReadSByteAlias();
						}
						if (bulletType == 14 || bulletType == 40)
						{
							ShootingController.Angle = message.GetReader().ReadSByteAlias();
							ShootingController.Speed = message.GetReader().ReadSByteAlias();
						}
						if (bulletType == 44 || bulletType == 45 || bulletType == 47)
						{
							ShootingController.Angle = message.GetReader().ReadSByteAlias();
							GameUtil.Log("ANGLE= " + ShootingController.Angle);
						}
						sbyte windFlag = message.GetReader().ReadSByteAlias();
						sbyte bulletCount = message.GetReader().ReadSByteAlias();
						ShootingController.FrameCount = bulletCount;
						GameUtil.Log("NBULL= " + bulletCount);
						short[][] pathX = new short[bulletCount][];
						short[][] pathY = new short[bulletCount][];
						short[][] hitX = new short[bulletCount][];
						short[][] hitY = new short[bulletCount][];
						for (int b = 0; b < bulletCount; b++)
						{
							short pointCount = message.GetReader().ReadShort();
							GameUtil.Log("LENT= " + pointCount);
							short[] deltaX = new short[pointCount];
							short[] deltaY = new short[pointCount];
							short[] pointsX = new short[pointCount];
							short[] pointsY = new short[pointCount];
							// Type 0 paths are compressed: the first point is two shorts, and
							// later points are byte deltas added to the previous point. A first
							// point of (100, 200) with deltas (3, -2) and (4, -1) gives (103, 198)
							// and (107, 197).
							if (shootType == 0)
							{
								for (int p = 0; p < pointCount; p++)
								{
									if (p == 0)
									{
										deltaX[p] = message.GetReader().ReadShort();
										deltaY[p] = message.GetReader().ReadShort();
										pointsX[p] = deltaX[p];
										pointsY[p] = deltaY[p];
									}
									else
									{
										// For bullet type 49, the last point is absolute and is
										// followed by two bytes, which are halved on high frame
										// rates; the loop then ends.
										if (p == pointCount - 1 && bulletType == 49)
										{
											try
											{
												pointsX[p] = message.GetReader().ReadShort();
												pointsY[p] = message.GetReader().ReadShort();
												Bullet.csb = message.GetReader().ReadSByteAlias();
												Bullet.csc = message.GetReader().ReadSByteAlias();
												if (Screen2.HasHighFrameRate())
												{
													Bullet.csb /= 2;
													Bullet.csc /= 2;
												}
											}
											catch (Exception)
											{
												GameUtil.Log("error");
											}
											break;
										}
										deltaX[p] = message.GetReader().ReadSByteAlias();
										deltaY[p] = message.GetReader().ReadSByteAlias();
										pointsX[p] = (short)(pointsX[p - 1] + deltaX[p]);
										pointsY[p] = (short)(pointsY[p - 1] + deltaY[p]);
									}
									if (bulletType == 17)
									{
										GameUtil.Log("xPaint= " + pointsX[p] + "yPaint= " + pointsY[p]);
									}
								}
							}
							// Type 1 paths send every point as two absolute shorts.
							if (shootType == 1)
							{
								for (int p = 0; p < pointCount; p++)
								{
									pointsX[p] = message.GetReader().ReadShort();
									pointsY[p] = message.GetReader().ReadShort();
								}
							}
							pathX[b] = pointsX;
							pathY[b] = pointsY;
							// Bullet type 48 adds a hit list per bullet; other types leave that
							// bullet's hit arrays null.
							if (bulletType == 48)
							{
								sbyte hitCount = message.GetReader().ReadSByteAlias();
								short[] bulletHitX = new short[hitCount];
								short[] bulletHitY = new short[hitCount];
								for (int h = 0; h < hitCount; h++)
								{
									bulletHitX[h] = message.GetReader().ReadShort();
									bulletHitY[h] = message.GetReader().ReadShort();
									GameUtil.Log("xHit= " + bulletHitX[h]);
								}
								hitX[b] = bulletHitX;
								hitY[b] = bulletHitY;
							}
						}
						sbyte superType = message.GetReader().ReadSByteAlias();
						GameUtil.Log("type sieu cao= " + superType);
						int superX = -1;
						int superY = -1;
						// Super types 1 and 2 carry a point; other types keep (-1, -1).
						if (superType == 1 || superType == 2)
						{
							superX = message.GetReader().ReadShort();
							superY = message.GetReader().ReadShort();
							GameUtil.Log("xsuper= " + superX + " ysuper= " + superY);
						}
						// The scheduled records are read and the shot launched only for an
						// occupied shooter slot.
						if (PlayerManager.Players[shooterIndex] != null)
						{
							ActionScheduler.LoadRecords(message.GetReader(), pathX);
							PlayerManager.Players[shooterIndex].LaunchServerShot(critical, shooterIndex, startX, startY, bulletType, pathX, pathY, windFlag, extraFlag, power, hitX, hitY, superX, superY);
							if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView)
							{
								BattleScene.RequestRedraw();
							}
						}
					}
					catch (Exception ex)
					{
						Debug.Log(ex.ToString());
					}
					break;
				case 51:
				{
					sbyte targetIndex = message.GetReader().ReadSByteAlias();
					GameUtil.Log("who update HP= " + targetIndex);
					int nextHp = message.GetReader().ReadInt();
					sbyte pixel = message.GetReader().ReadSByteAlias();
					sbyte lifeState = message.GetReader().ReadSByteAlias();
					if (PlayerManager.Players[targetIndex] != null)
					{
						// A trailing int, when present, replaces MaxHp before the damage is
						// applied.
						if (message.GetReader().Remaining() >= 4)
						{
							PlayerManager.Players[targetIndex].MaxHp = message.GetReader().ReadInt();
						}
						PlayerManager.Players[targetIndex].TakeDamage(nextHp, pixel);
						// The previous LeaveState is tested before it is overwritten below. A
						// change from 2 to 0 posts a fixed chat line under the player's name and,
						// in boss mode with HP above 0, records an attempt.
						if (PlayerManager.Players[targetIndex].LeaveState == 2 && lifeState == 0)
						{
							if (BossAutoController.IsBossMode && nextHp > 0)
							{
								NeighborSearch.RecordAttempt(PlayerManager.Players[targetIndex].Id);
							}
							MessageLog.Add(PlayerManager.Players[targetIndex].NameText, "Cám ơn đồng đội đã cứu mình!");
						}
						PlayerManager.Players[targetIndex].LeaveState = lifeState;
						// State 2 sets the epk, epl and epm fields; state 3 empties the slot
						// unless it holds the current player.
						switch (lifeState)
						{
						case 2:
							PlayerManager.Players[targetIndex].epk = true;
							PlayerManager.Players[targetIndex].epl = 0;
							PlayerManager.Players[targetIndex].epm = 25;
							break;
						case 3:
							if ((object)PlayerManager.Players[targetIndex] != (object)PlayerManager.GetCurrentPlayer())
							{
								PlayerManager.Players[targetIndex] = null;
							}
							break;
						}
						GameUtil.Log("Nhan Message: UPDATE HP: " + targetIndex + " nextHP: " + nextHp + " pixel= " + pixel);
					}
					break;
				}
				case 5:
				{
					GameUtil.Log("CHAT TO");
					ChatMessage chat = new ChatMessage();
					chat.SenderId = message.GetReader().ReadInt();
					chat.SenderName = message.GetReader().ReadText();
					chat.Text = message.GetReader().ReadText();
					Listener.SetPlayer(chat);
					break;
				}
				case 108:
				{
					sbyte index = message.GetReader().ReadSByteAlias();
					GameMain.GameScreenView.MarkActorReady(index);
					break;
				}
				case -14:
				{
					GameUtil.Log("BANG THANH TICH");
					sbyte rankType = message.GetReader().ReadSByteAlias();
					GameUtil.Log("TypE= " + rankType);
					// Type -1 replaces the menu names, in lower case. Other types carry a page, a
					// title, and unit entries read until the payload ends.
					if (rankType == -1)
					{
						sbyte nameCount = message.GetReader().ReadSByteAlias();
						MainMenu.MenuItems[2] = new string[nameCount];
						for (int i = 0; i < nameCount; i++)
						{
							MainMenu.MenuItems[2][i] = message.GetReader().ReadText().ToLower();
						}
					}
					else
					{
						sbyte page = message.GetReader().ReadSByteAlias();
						string rankTitle = message.GetReader().ReadText();
						ObjectList ranks = new ObjectList();
						while (message.GetReader().Remaining() > 0)
						{
							UnitData unit = new UnitData();
							unit.Owner = message.GetReader().ReadInt();
							unit.Name = message.GetReader().ReadText();
							unit.Kind = message.GetReader().ReadSByteAlias();
							unit.ImageId = message.GetReader().ReadShort();
							unit.Experience = message.GetReader().ReadByte();
							unit.Strength = message.GetReader().ReadSByteAlias();
							unit.OnDeath();
							unit.Level = message.GetReader().ReadByte();
							for (int i = 0; i < 5; i++)
							{
								unit.Skills[(int)unit.Kind][i] = message.GetReader().ReadShort();
							}
							unit.Description = message.GetReader().ReadText();
							unit.IsVisible = true;
							unit.OnExit();
							ranks.Add(unit);
						}
						// The type is negated for the Listener, so 3 becomes -3.
						Listener.SetListWithText((sbyte)(-rankType), page, ranks, rankTitle);
					}
					break;
				}
				case -19:
				{
					GameUtil.Log("Change room name");
					sbyte noteCount = message.GetReader().ReadSByteAlias();
					for (int i = 0; i < noteCount; i++)
					{
						sbyte noteIndex = message.GetReader().ReadSByteAlias();
						string noteText = message.GetReader().ReadText();
						sbyte noteOffset = message.GetReader().ReadSByteAlias();
						// The note position is index plus offset plus 1, so index 2 with offset 5
						// writes note 8.
						GameMain.Menu.SetFriendNote(noteIndex + noteOffset + 1, noteText);
					}
					break;
				}
				case -23:
				{
					GameUtil.Log("MISSION");
					GameMain.ClearDialog();
					ObjectList missions = new ObjectList();
					// Missions are read until the payload ends.
					while (message.GetReader().Remaining() > 0)
					{
						RoomData mission = new RoomData();
						mission.Id = message.GetReader().ReadSByteAlias();
						mission.Cost = message.GetReader().ReadSByteAlias();
						mission.Title = message.GetReader().ReadText();
						mission.Description = message.GetReader().ReadText();
						mission.Level = message.GetReader().ReadInt();
						mission.Capacity = message.GetReader().ReadInt();
						mission.IsLocked = message.GetReader().ReadFlag();
						GameUtil.Log("id = " + mission.Id + " level= " + mission.Cost + " name= " + mission.Title + " require=" + mission.Level + " have= " + mission.Capacity + " reward= " + mission.Description);
						missions.Add(mission);
					}
					GameMain.Menu.OnEmpty4();
					GameMain.Menu.Enter();
					break;
				}
				case -24:
				{
					message.GetReader().ReadSByteAlias();
					int cup = message.GetReader().ReadInt();
					GameUtil.Log("curr CUP= " + cup);
					GameBootstrap2.Navigator.CupCount = cup;
					break;
				}
				case -25:
				{
					Toast.Clear();
					int clanId = message.GetReader().ReadInt();
					string inviteText = message.GetReader().ReadText();
					string clanIdText = clanId + string.Empty;
					// The clan id travels as text in the Yes button and is parsed back by perform
					// action 1003.
					GameMain.ShowConfirm(inviteText, new MenuButton(Strings.Yes(), this, 1003, clanIdText), new MenuButton(Strings.No(), this, 1001, null));
					break;
				}
				case -26:
				{
					string agent = message.GetReader().ReadText();
					sbyte provider = message.GetReader().ReadSByteAlias();
					GameUtil.Log("agent= " + agent + " provider= " + provider);
					// The provider id and name are saved as well as kept in memory.
					GameBootstrap2.ProviderId = provider;
					GameUtil.SaveInt("provider", provider);
					GameBootstrap2.ProviderName = agent;
					GameUtil.SaveStringPair("agent", agent);
					break;
				}
				case -62:
				{
					string paymentText = message.GetReader().ReadText();
					GameMain.GuidePage = 0;
					// Both guides are split on newlines, and the menu entry at BaseMenuIndex gets
					// four shop labels.
					GameMain.DiamondGuide = GameUtil.SplitString(paymentText, "\n", 0);
					GameMain.DiamondCardHint = message.GetReader().ReadText();
					GameMain.GoldGuide = GameUtil.SplitString(message.GetReader().ReadText(), "\n", 0);
					GameMain.GoldCardHint = message.GetReader().ReadText();
					GameMain.StateFlag10 = true;
					MainMenu.MenuItems[(int)MainMenu.BaseMenuIndex] = new string[]
					{
						Strings.LabelShop(),
						Strings.LabelEquipShop(),
						"Nạp vàng",
						"Nạp kim cương"
					};
					break;
				}
				case 121:
					// Both texts are stored before Clock.ljd runs.
					Clock.liv = message.GetReader().ReadText();
					Clock.liw = message.GetReader().ReadText();
					Clock.ljd();
					break;
				case 122:
				{
					GameMain.ShowDialog(Strings.PleaseWait());
					short retrySeconds = message.GetReader().ReadShort();
					GameUtil.Log("second login = " + retrySeconds);
					// The retry countdown is set, and both tick times start at the same current
					// time.
					LoginScreen2.retryCountdown = retrySeconds;
					LoginScreen2.currentTickMs = LoginScreen2.lastTickMs = Clock.CurrentTimeMillis();
					GameMain.ClearDialog();
					break;
				}
				case 118:
				{
					// Task: action 0 loads a quest, 1 moves to the next step with progress reset,
					// and 2 sets the progress.
					sbyte taskAction = message.GetReader().ReadSByteAlias();
					switch (taskAction)
					{
					case 0:
					{
						short taskId = message.GetReader().ReadShort();
						sbyte taskIndex = message.GetReader().ReadSByteAlias();
						string taskName = MathTables.ncr(message.GetReader().ReadText());
						string taskDescription = MathTables.ncr(message.GetReader().ReadText());
						string[] subNames = new string[(int)message.GetReader().ReadSByteAlias()];
						string[] subDescriptions = new string[subNames.Length];
						short[] subCounts = new short[subNames.Length];
						MainScene.RankTable = new int[subNames.Length];
						short taskCount = -1;
						for (int i = 0; i < subNames.Length; i++)
						{
							string subName = MathTables.ncr(message.GetReader().ReadText());
							string subDescription = message.GetReader().ReadText();
							MainScene.RankTable[i] = message.GetReader().ReadSByteAlias();
							subDescription = MathTables.ncr(subDescription);
							// Sub counts default to -1, and empty sub names leave null entries.
							subCounts[i] = -1;
							if (!subName.Equals(string.Empty))
							{
								subNames[i] = subName;
								subDescriptions[i] = subDescription;
							}
						}
						// The counts are optional; if they are missing, the task count and any
						// unread counts stay -1.
						try
						{
							taskCount = message.GetReader().ReadShort();
							for (int i = 0; i < subNames.Length; i++)
							{
								subCounts[i] = message.GetReader().ReadShort();
							}
						}
						catch (Exception ex)
						{
							Logger.LogInfo("Loi TASK_GET " + ex.ToString());
						}
						GameBootstrap2.Navigator.Quest = new Inventory(taskId, taskIndex, taskName, taskDescription, subNames, subCounts, taskCount, subDescriptions);
						if (GameBootstrap2.Navigator.TargetNpc != null)
						{
							Npc.ResetAll();
						}
						break;
					}
					case 1:
						GameBootstrap2.Navigator.Quest.CurrentStep++;
						GameBootstrap2.Navigator.Quest.Progress = 0;
						Npc.ResetAll();
						break;
					case 2:
						GameBootstrap2.Navigator.Quest.Progress = message.GetReader().ReadShort();
						if (GameBootstrap2.Navigator.TargetNpc != null)
						{
							Npc.ResetAll();
						}
						break;
					}
					break;
				}
				case -125:
				{
					sbyte npcId = message.GetReader().ReadSByteAlias();
					string npcText = message.GetReader().ReadText();
					Npc npc = MainScene.FindNpcById(npcId);
					// For an NPC with role index 4, text equal to "ho ho ho" is replaced by a
					// fixed phrase. The comparison ignores case and runs after trimming and
					// removing trailing '!', '.' and spaces, so "Ho Ho Ho!!" matches.
					if (MilitaryNpcs.GetRoleIndex(npc) == 4 && string.Equals(npcText.Trim().TrimEnd(new char[] { '!', '.', ' ' }), "ho ho ho", StringComparison.OrdinalIgnoreCase))
					{
						npcText = "QUYẾT CHIẾN, QUYẾT THẮNG";
					}
					if (npc != null)
					{
						npc.ShowSpeechBubble(npcText);
					}
					break;
				}
				case -123:
				{
					sbyte modalAction = message.GetReader().ReadSByteAlias();
					switch (modalAction)
					{
					// Action 0 creates the navigator's partner from the look and experience;
					// action 1 recalculates its level and opens the event tab.
					case 0:
					{
						int modalId = message.GetReader().ReadInt();
						string modalName = message.GetReader().ReadText();
						short head = message.GetReader().ReadShort();
						short body = message.GetReader().ReadShort();
						short arm = message.GetReader().ReadShort();
						short hat = message.GetReader().ReadShort();
						short back = message.GetReader().ReadShort();
						short gun = message.GetReader().ReadShort();
						int exp = message.GetReader().ReadInt();
						GameBootstrap2.Navigator.Partner = new ModalScreen(modalId, modalName, head, body, arm, hat, back, gun, exp);
						break;
					}
					case 1:
						Toast.Clear();
						new Player();
						GameBootstrap2.Navigator.Partner.RecalcLevel();
						GameMain.Menu.ShowEventTab();
						GameMain.Menu.Enter();
						break;
					}
					break;
				}
				case -116:
					MatchStatus.TryReadTimers(message.GetReader(), GameBootstrap2.Navigator);
					break;
				}
			}
		}
		catch (Exception ex)
		{
			// Every failure in Apply lands here and is logged with the message kind.
			Logger.LogError("Loi tai cmd: " + message.Kind + "    " + ex.ToString());
		}
	}

	/// <summary>
	/// Builds a texture from the whole array; on failure it logs the stack trace and returns null.
	/// </summary>
	private static Texture2 CreateImage(sbyte[] data)
	{
		try
		{
			return Texture2.CreateImage(data, 0, data.Length);
		}
		catch (Exception ex)
		{
			Logger.LogError("createImage: " + ex.StackTrace);
		}
		return null;
	}

	/// <summary>
	/// Must be called before any message that uses the Listener is applied, and before Dismiss.
	/// </summary>
	public void SetListener(ICommandSink listener)
	{
		Listener = listener;
	}

	/// <summary>
	/// Runs the buttons that Apply creates: 1001 closes the dialog, 1002 applies an invitation
	/// cell, 1003 accepts a clan invite, 1004 sends a dialog choice, 1005 clears the popup, 1006
	/// submits a room password, and 1007 cancels it. The tests are independent, and at most one
	/// code matches.
	/// </summary>
	public void perform(int action, object arg)
	{
		if (action == 1001)
		{
			GameMain.ClearDialog();
		}
		if (action == 1002)
		{
			Cell cell = (Cell)arg;
			// The cell's X becomes the mode index, and its Y and Label become the board status,
			// before the settings are sent with an empty string.
			BossRoomScreen.ModeIndex = cell.X;
			ActionMenu.SetStatus(cell.Y, cell.Label);
			ServerMessenger.GetInstance().SendRoomSettings(cell.X, cell.Y, string.Empty);
		}
		if (action == 1003)
		{
			// The argument is the clan id text built in kind -25.
			int clanId = int.Parse((string)arg);
			ServerMessenger.GetInstance().SendRenewal(1, clanId);
		}
		if (action == 1004)
		{
			// Strength holds the option's position, set in kind -47.
			int choice = (int)((Item)arg).Strength;
			ServerMessenger.GetInstance().SendCommMenu((sbyte)choice);
			ChatPopup.Current = null;
		}
		if (action == 1005)
		{
			ChatPopup.Current = null;
		}
		if (action == 1006)
		{
			// The entered text is trimmed before sending, and a wait message replaces the dialog.
			ServerMessenger.GetInstance().SendStringAction(GameMain.CardEntry.PrimaryField.GetText().Trim());
			GameMain.ClearDialog();
			GameMain.ShowMessage(Strings.PleaseWait());
		}
		if (action == 1007)
		{
			Toast.Clear();
			GameMain.ClearDialog();
		}
	}
}
