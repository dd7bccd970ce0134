/*
 * Builds each client-to-server request as a ColorBlock created with a signed command code. It
 * writes the request's fields in a fixed order through GetWriter and hands the block to the shared
 * Link sink; most methods then call Flush on the block. Callers reach the class through
 * GetInstance, and SetConnection (or assigning Link) has to happen before any send, because the
 * sending methods call Link.SendMessage directly; only TryAddTradeName tests Link for null first.
 * Several requests share one code and are told apart by a leading sub-action byte, as with -98,
 * -46, -120, 88 and the 14 group inside -98. Some methods first consult local game state (update
 * status, spectating, item cooldown) or let BossAutoController.TryHandleCommand consume the text,
 * and then return without sending anything.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// GetInstance hands out one lazily created shared object, but the constructor is public, so
/// separate instances can also exist, each with its own Link and all sharing the static sequence
/// counter.
/// </summary>
public class ServerMessenger
{
	public ServerMessenger()
	{
	}

	/// <summary>
	/// Stores the sink that every later send goes through; calling it again replaces the sink for
	/// all subsequent messages from this instance, including the shared one returned by
	/// GetInstance.
	/// </summary>
	public void SetConnection(IRequestSink link)
	{
		this.Link = link;
	}

	/// <summary>
	/// Creates the instance on the first call and returns that same object afterwards, so a
	/// connection set on it is seen by every caller that goes through GetInstance.
	/// </summary>
	public static ServerMessenger GetInstance()
	{
		if (ServerMessenger.Instance == null)
		{
			ServerMessenger.Instance = new ServerMessenger();
		}
		return ServerMessenger.Instance;
	}

	/// <summary>
	/// The payload is a single int item id. Any exception from writing or sending is logged through
	/// Debug.LogException and not rethrown, and the finally flushes the block whether or not the
	/// send succeeded.
	/// </summary>
	public void SendItemInfoRequest(int itemId)
	{
		ColorBlock message = new ColorBlock(24);
		try
		{
			message.GetWriter().WriteInt(itemId);
			this.Link.SendMessage(message);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sends the code as one UTF-8 string; on any failure the player sees a message through
	/// GameMain.ShowMessage instead of a log entry, and nothing is rethrown to the caller.
	/// </summary>
	public void SendGiftCode(string code)
	{
		ColorBlock message = new ColorBlock(-100);
		try
		{
			message.GetWriter().WriteUtf8String(code);
			this.Link.SendMessage(message);
		}
		catch (Exception)
		{
			GameMain.ShowMessage("Không thể gửi GiftCode. Vui lòng kiểm tra kết nối.");
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// The wire layout is the member id as an int followed by the role as a signed byte; exceptions
	/// are swallowed, so the caller gets no sign of a failed send.
	/// </summary>
	public void SendRemoteClanRole(int memberId, sbyte role)
	{
		GameUtil.Log("REMOTE CLAN id = " + memberId + " role= " + role);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-110);
			message.GetWriter().WriteInt(memberId);
			message.GetWriter().WriteSByteValue(role);
			this.Link.SendMessage(message);
		}
		catch (Exception exception)
		{
			((object)exception.StackTrace).ToString();
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sends the clan id as an int under -105. SendClanMemberInfo uses the same code with a
	/// different layout (page byte plus short clan id), so the server tells the two apart by
	/// content, not by code.
	/// </summary>
	public void SendClanMember(int clanId)
	{
		GameUtil.Log("MEMBER CLAN " + clanId);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-105);
			message.GetWriter().WriteInt(clanId);
			this.Link.SendMessage(message);
		}
		catch (Exception exception)
		{
			((object)exception.StackTrace).ToString();
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// The icon id goes through WriteShortFromInt rather than WriteInt, unlike most int parameters
	/// in this class; the log line runs inside the try, before the block is created.
	/// </summary>
	public void SendRequestIcon(int iconId)
	{
		ColorBlock message = null;
		try
		{
			GameUtil.Log("REQUEST ICON " + iconId);
			message = new ColorBlock(-41);
			message.GetWriter().WriteShortFromInt(iconId);
			this.Link.SendMessage(message);
		}
		catch (Exception exception)
		{
			((object)exception.StackTrace).ToString();
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Writes exactly seven short template ids, one for each slot index from 0 to 6, with -1
	/// standing for an empty slot. The slots array therefore needs at least seven elements; a
	/// shorter array throws IndexOutOfRangeException, which the IOException handler does not catch.
	/// Example: slots {A, null, B, null, null, null, null} with template ids 10 and 12 are written
	/// as 10, -1, 12, -1, -1, -1, -1.
	/// </summary>
	public void SendCombineSlots(Item[] slots)
	{
		ColorBlock message = new ColorBlock(-66);
		try
		{
			for (int i = 0; i < 7; i++)
			{
				if (slots[i] != null)
				{
					message.GetWriter().WriteShort(slots[i].Template.Id);
				}
				else
				{
					message.GetWriter().WriteShort(-1);
				}
			}
			this.Link.SendMessage(message);
			message.Flush();
		}
		catch (IOException)
		{
		}
		finally
		{
			message.Flush();
		}
		GameUtil.Log("SendM_Ghep hoc");
	}

	/// <summary>
	/// Sends nothing unless GameUpdater.ProceedIfUpToDate returns true. The layout is username,
	/// password and version as UTF-8 strings, then the type byte. An IOException while writing or
	/// sending is swallowed, and Flush only runs when SendMessage itself returned.
	/// </summary>
	public void SendLogin(string username, string password, string version, sbyte type)
	{
		if (!GameUpdater.ProceedIfUpToDate())
		{
			return;
		}
		ColorBlock message = new ColorBlock(1);
		try
		{
			message.GetWriter().WriteUtf8String(username);
			message.GetWriter().WriteUtf8String(password);
			message.GetWriter().WriteUtf8String(version);
			message.GetWriter().WriteSByteValue(type);
			this.Link.SendMessage(message);
			message.Flush();
		}
		catch (IOException)
		{
		}
		GameUtil.Log("SendM_LOGIN");
	}

	/// <summary>
	/// Gated by the same GameUpdater.ProceedIfUpToDate check as SendLogin; the layout is the
	/// username string followed by a constant 1 byte under code -58.
	/// </summary>
	public void SendLoginSecondary(string username)
	{
		if (!GameUpdater.ProceedIfUpToDate())
		{
			return;
		}
		GameUtil.Log("Login 2 user= " + username);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-58);
			message.GetWriter().WriteUtf8String(username);
			message.GetWriter().WriteSByteValue(1);
			this.Link.SendMessage(message);
		}
		catch (Exception exception)
		{
			((object)exception.StackTrace).ToString();
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Mode 0 means only the mode byte is written, so the -1 option and the null text never reach
	/// the writer.
	/// </summary>
	public void SendDefaultEmptyRoom()
	{
		this.SendEmptyRoomRequest(0, -1, null);
	}

	/// <summary>
	/// Every request starts with the mode byte. Mode 1 appends the option byte, mode 2 appends the
	/// text, and any other mode sends the mode alone. Only the writes are inside the try, so
	/// SendMessage, Toast.ShowStatus and Flush run even if a write failed. SendStringAction reuses
	/// this code with mode 3 followed by a string.
	/// </summary>
	public void SendEmptyRoomRequest(sbyte mode, sbyte option, string text)
	{
		GameUtil.Log("request empty room");
		ColorBlock message = new ColorBlock(-28);
		try
		{
			message.GetWriter().WriteSByteValue(mode);
			if (mode == 1)
			{
				message.GetWriter().WriteSByteValue(option);
			}
			if (mode == 2)
			{
				message.GetWriter().WriteUtf8String(text);
			}
		}
		catch (IOException)
		{
		}
		// The send sits outside the try, so an exception from Link reaches the caller and Flush is
		// skipped.
		this.Link.SendMessage(message);
		Toast.ShowStatus();
		message.Flush();
	}

	/// <summary>
	/// Uses code -57, the same code SendTopRanking sends; here the payload is the int item id.
	/// </summary>
	public void SendItemDetail(int itemId)
	{
		ColorBlock message = new ColorBlock(-57);
		try
		{
			message.GetWriter().WriteInt(itemId);
			this.Link.SendMessage(message);
		}
		catch (IOException)
		{
		}
		finally
		{
			message.Flush();
		}
	}

	public void SendTopRanking(sbyte type)
	{
		ColorBlock message = new ColorBlock(-57);
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendM TOP: " + type);
	}

	/// <summary>
	/// As in most methods from here on, the catch covers only the writes. If a write throws,
	/// whatever was written so far is still sent and flushed, and exceptions from SendMessage
	/// itself reach the caller.
	/// </summary>
	public void SendBoardList(sbyte boardId)
	{
		ColorBlock message = new ColorBlock(7);
		try
		{
			message.GetWriter().WriteSByteValue(boardId);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendM RequestBoardList BID: " + boardId);
	}

	public void SendBoardPage(sbyte boardId)
	{
		ColorBlock message = new ColorBlock(-29);
		try
		{
			message.GetWriter().WriteSByteValue(boardId);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendM RequestBoardList BID: " + boardId);
	}

	/// <summary>
	/// BossAutoController.ResetAll runs before the message is built, so that state is cleared even
	/// if the send later fails. The layout is room id byte, board id byte, password string.
	/// </summary>
	public void SendRoomSettings(sbyte roomId, sbyte boardId, string password)
	{
		BossAutoController.ResetAll();
		ColorBlock message = new ColorBlock(8);
		try
		{
			message.GetWriter().WriteSByteValue(roomId);
			message.GetWriter().WriteSByteValue(boardId);
			message.GetWriter().WriteUtf8String(password);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// A single UTF-8 string under code 54.
	/// </summary>
	public void SendPlayerName(string name)
	{
		ColorBlock message = new ColorBlock(54);
		try
		{
			message.GetWriter().WriteUtf8String(name);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The payload is the mode byte only. The log labels 0 as TEAM_MODE and any other value as
	/// FREE_MODE.
	/// </summary>
	public void SendChangeMode(sbyte mode)
	{
		ColorBlock message = new ColorBlock(73);
		try
		{
			message.GetWriter().WriteSByteValue(mode);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("GUI M - CHANGE_MODE: " + ((mode != 0) ? "FREE_MODE" : "TEAM_MODE"));
	}

	/// <summary>
	/// Resets BossAutoController, sends an empty code 15 message and flushes it, then calls
	/// Clock.StopTimer. Because the stop comes last, an exception from SendMessage leaves the timer
	/// running.
	/// </summary>
	public void SendLeaveBoard()
	{
		BossAutoController.ResetAll();
		ColorBlock message = new ColorBlock(15);
		this.Link.SendMessage(message);
		message.Flush();
		Clock.StopTimer();
		GameUtil.Log("GUI MESSAGE: LEAVE BOARD");
	}

	/// <summary>
	/// The ready flag is written with WriteBool as the only field.
	/// </summary>
	public void SendReadyState(bool ready)
	{
		ColorBlock message = new ColorBlock(16);
		try
		{
			message.GetWriter().WriteBool(ready);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The money value is written as a single int; the log line is produced before the message is
	/// built.
	/// </summary>
	public void SendSetMoney(int money)
	{
		GameUtil.Log("set money " + money);
		ColorBlock message = new ColorBlock(19);
		try
		{
			message.GetWriter().WriteInt(money);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendRoomName(string name)
	{
		ColorBlock message = new ColorBlock(18);
		try
		{
			message.GetWriter().WriteUtf8String(name);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The text is first offered to BossAutoController.TryHandleCommand; when that returns true,
	/// the text counts as handled locally and nothing is sent. The same check guards
	/// SendNamedValue, SendWithChatLog, SendNote, SendTradeName and type 0 of SendClanMessage.
	/// </summary>
	public void SendChatText(string text)
	{
		if (BossAutoController.TryHandleCommand(text))
		{
			return;
		}
		ColorBlock message = new ColorBlock(9);
		try
		{
			message.GetWriter().WriteUtf8String(text);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The player id is written as an int; the log line follows the flush.
	/// </summary>
	public void SendKickPlayer(int playerId)
	{
		ColorBlock message = new ColorBlock(11);
		try
		{
			message.GetWriter().WriteInt(playerId);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendM Kick: ID" + playerId);
	}

	/// <summary>
	/// Like SendRoomSettings and SendLeaveBoard, this calls BossAutoController.ResetAll before
	/// building the message.
	/// </summary>
	public void SendTeamChoice(sbyte team)
	{
		BossAutoController.ResetAll();
		ColorBlock message = new ColorBlock(28);
		try
		{
			message.GetWriter().WriteSByteValue(team);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The layout is the option byte followed by the enabled flag as a bool.
	/// </summary>
	public void SendSetOption(sbyte option, bool enabled)
	{
		ColorBlock message = new ColorBlock(80);
		try
		{
			message.GetWriter().WriteSByteValue(option);
			message.GetWriter().WriteBool(enabled);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The int slot is written through WriteSByteValue, so it occupies one byte-sized field.
	/// </summary>
	public void SendSelectSlot(int slot)
	{
		ColorBlock message = new ColorBlock(31);
		try
		{
			message.GetWriter().WriteSByteValue(slot);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The page is written through WriteSByteValue under code 30; SendPagedRequest writes a type
	/// byte before its page under -14.
	/// </summary>
	public void SendRequestListPage(int page)
	{
		GameUtil.Log("request list : page= " + page);
		ColorBlock message = new ColorBlock(30);
		try
		{
			message.GetWriter().WriteSByteValue(page);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The message carries four strings: username, password, extra, and then extra again when it is
	/// non-null and non-empty, otherwise the empty string. The whole build, send and flush sit
	/// inside the IOException catch.
	/// </summary>
	public void SendRegister(string username, string password, string extra)
	{
		GameUtil.Log("Request Register " + extra + " " + password);
		try
		{
			ColorBlock message = new ColorBlock(-71);
			message.GetWriter().WriteUtf8String(username);
			message.GetWriter().WriteUtf8String(password);
			message.GetWriter().WriteUtf8String(extra);
			if (extra != null && !extra.Equals(string.Empty))
			{
				message.GetWriter().WriteUtf8String(extra);
			}
			else
			{
				message.GetWriter().WriteUtf8String(string.Empty);
			}
			this.Link.SendMessage(message);
			message.Flush();
		}
		catch (IOException)
		{
		}
	}

	/// <summary>
	/// The action byte always goes first. The player id follows only for actions 1 and 2, which are
	/// the values SendFriendAdd and SendFriendRemove pass; any other action sends the byte alone.
	/// Every exception type raised during the writes is caught here.
	/// </summary>
	public void SendFriendAction(sbyte action, int playerId)
	{
		GameUtil.Log("FRIEND");
		ColorBlock message = new ColorBlock(29);
		try
		{
			message.GetWriter().WriteSByteValue(action);
			if (action == 1 || action == 2)
			{
				message.GetWriter().WriteInt(playerId);
			}
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The search name is sent as one string under code 36.
	/// </summary>
	public void SendFriendSearch(string name)
	{
		ColorBlock message = new ColorBlock(36);
		try
		{
			message.GetWriter().WriteUtf8String(name);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendFriendAdd(int playerId)
	{
		this.SendFriendAction(1, playerId);
	}

	public void SendFriendRemove(int playerId)
	{
		this.SendFriendAction(2, playerId);
	}

	/// <summary>
	/// Under the shared code -120, the sub-action byte is 4 when enabled and 3 when disabled,
	/// followed by value as a byte. There is no catch, so a write or send exception reaches the
	/// caller after the finally flushes.
	/// </summary>
	public void SendToggleFlag(bool enabled, int value)
	{
		ColorBlock message = new ColorBlock(-120);
		try
		{
			message.GetWriter().WriteSByteValue((!enabled) ? 3 : 4);
			message.GetWriter().WriteSByteValue(value);
			this.Link.SendMessage(message);
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Under -120, the sub-action is 6 when enabled and 5 otherwise. It is followed by a long
	/// sequence number, the slot byte, the item id short and the two ints, first then second.
	/// Example: enabled=false on the third call in the process writes 5 then 3 as the long.
	/// </summary>
	public void SendTimedAction(bool enabled, int slot, short itemId, int first, int second)
	{
		ColorBlock message = new ColorBlock(-120);
		try
		{
			message.GetWriter().WriteSByteValue((!enabled) ? 5 : 6);
			// Interlocked.Increment gives each call a distinct, increasing number even when calls
			// come from several threads. The first call sends 1, because the static field starts
			// at 0.
			message.GetWriter().WriteLong(Interlocked.Increment(ref ServerMessenger.requestSequence));
			message.GetWriter().WriteSByteValue(slot);
			message.GetWriter().WriteShort(itemId);
			message.GetWriter().WriteInt(first);
			message.GetWriter().WriteInt(second);
			this.Link.SendMessage(message);
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sends only the state byte under -120, so its value sits in the same position as the
	/// sub-action bytes 3 to 6 written by SendToggleFlag and SendTimedAction.
	/// </summary>
	public void SendStateChange(sbyte state)
	{
		ColorBlock message = new ColorBlock(-120);
		try
		{
			message.GetWriter().WriteSByteValue(state);
			this.Link.SendMessage(message);
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// The index is written as a single short under code 38.
	/// </summary>
	public void SendSelectIndex(short index)
	{
		ColorBlock message = new ColorBlock(38);
		try
		{
			message.GetWriter().WriteShort(index);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// After the TryHandleCommand check, writes the target id as an int, then the text, under code
	/// 5.
	/// </summary>
	public void SendNamedValue(int targetId, string text)
	{
		if (BossAutoController.TryHandleCommand(text))
		{
			return;
		}
		ColorBlock message = new ColorBlock(5);
		try
		{
			message.GetWriter().WriteInt(targetId);
			message.GetWriter().WriteUtf8String(text);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// Shows the text locally through ChatPanel.ShowNotice before sending, so it appears even if
	/// the send fails. It uses code 5 like SendNamedValue, with a fixed -2 in the int position
	/// followed by two strings: name, then text.
	/// </summary>
	public void SendWithChatLog(string name, string text)
	{
		if (BossAutoController.TryHandleCommand(text))
		{
			return;
		}
		ChatPanel.ShowNotice(name, text);
		ColorBlock message = new ColorBlock(5);
		try
		{
			message.GetWriter().WriteInt(-2);
			message.GetWriter().WriteUtf8String(name);
			message.GetWriter().WriteUtf8String(text);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// Same TryHandleCommand gate as the other text senders; the text is the only field under code
	/// 124.
	/// </summary>
	public void SendNote(string text)
	{
		if (BossAutoController.TryHandleCommand(text))
		{
			return;
		}
		ColorBlock message = new ColorBlock(124);
		try
		{
			message.GetWriter().WriteUtf8String(text);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendCancelAction()
	{
		ColorBlock message = new ColorBlock(40);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The log line includes the command code itself; the message carries no payload.
	/// </summary>
	public void SendPing()
	{
		GameUtil.Log("SEND PING " + -102);
		ColorBlock message = new ColorBlock(-102);
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendFastResume()
	{
		ColorBlock message = new ColorBlock(39);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The field order is Label, Kind, Code, IconPath, Tooltip. The record must be non-null,
	/// because reading its properties would throw NullReferenceException, which the IOException
	/// handler does not catch.
	/// </summary>
	public void SendContactInfo(ItemRecord record)
	{
		ColorBlock message = new ColorBlock(41);
		try
		{
			message.GetWriter().WriteUtf8String(record.Label);
			message.GetWriter().WriteSByteValue(record.Kind);
			message.GetWriter().WriteInt(record.Code);
			message.GetWriter().WriteUtf8String(record.IconPath);
			message.GetWriter().WriteUtf8String(record.Tooltip);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The code is written as a single short under 43; SendTextFields sends five strings under the
	/// same code.
	/// </summary>
	public void SendSubmitCode(short code)
	{
		ColorBlock message = new ColorBlock(43);
		try
		{
			message.GetWriter().WriteShort(code);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The provider byte is the only field under code 58; the log runs before the message is built.
	/// </summary>
	public void SendProviderSelect(sbyte provider)
	{
		GameUtil.Log("gui provider= " + provider);
		ColorBlock message = new ColorBlock(58);
		try
		{
			message.GetWriter().WriteSByteValue(provider);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The layout is serial, code, type. The log text is one of two fixed strings, picked by
	/// whether type is 0.
	/// </summary>
	public void SendTopUp(string serial, string code, sbyte type)
	{
		ColorBlock message = new ColorBlock(-62);
		try
		{
			message.GetWriter().WriteUtf8String(serial);
			message.GetWriter().WriteUtf8String(code);
			message.GetWriter().WriteSByteValue(type);
			GameUtil.Log((type != 0) ? "Nạp kim cương" : "Nạp vàng");
		}
		catch (IOException ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendTraining()
	{
		GameUtil.Log("send Training");
		ColorBlock message = new ColorBlock(83);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// Three UTF-8 strings in argument order under code 77.
	/// </summary>
	public void SendTripleText(string first, string second, string third)
	{
		ColorBlock message = new ColorBlock(77);
		try
		{
			message.GetWriter().WriteUtf8String(first);
			message.GetWriter().WriteUtf8String(second);
			message.GetWriter().WriteUtf8String(third);
		}
		catch (IOException ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendTextValue(string text)
	{
		ColorBlock message = new ColorBlock(47);
		try
		{
			message.GetWriter().WriteUtf8String(text);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
	}

	public void SendStartGame()
	{
		GameUtil.Log("gui start game");
		ColorBlock message = new ColorBlock(20);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// Same code 75 and single-byte layout as SendChangeMap; the two differ only in log text and in
	/// which exceptions they catch.
	/// </summary>
	public void SendMapSelect(sbyte mapId)
	{
		ColorBlock message = new ColorBlock(75);
		GameUtil.Log("gui map " + mapId);
		try
		{
			message.GetWriter().WriteSByteValue(mapId);
		}
		catch (IOException ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendRefreshRoom()
	{
		ColorBlock message = new ColorBlock(-6);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// Writes count as a byte, then count (x, y) int pairs taken from the same index in xs and ys.
	/// Both arrays need at least count entries, and a count of 0 or below sends only the count
	/// byte. Example: count 2, xs {5, 9}, ys {1, 3} gives 2, 5, 1, 9, 3.
	/// </summary>
	public void SendPositionList(sbyte count, int[] xs, int[] ys)
	{
		ColorBlock message = new ColorBlock(79);
		try
		{
			message.GetWriter().WriteSByteValue(count);
			for (int i = 0; i < (int)count; i++)
			{
				GameUtil.Log("x= " + xs[i]);
				message.GetWriter().WriteInt(xs[i]);
				message.GetWriter().WriteInt(ys[i]);
			}
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// x and y are written as two shorts; any exception during the writes is swallowed.
	/// </summary>
	public void SendMove(short x, short y)
	{
		ColorBlock message = new ColorBlock(21);
		try
		{
			message.GetWriter().WriteShort(x);
			message.GetWriter().WriteShort(y);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("GUI MOVE: x=" + x + " y=" + y);
	}

	/// <summary>
	/// The layout is the bullet type byte, then x, y and angle as shorts, then force as a byte.
	/// secondForce is written only when Bullet.UsesSecondForce(bulletType) is true, and the shot
	/// count byte comes last. The server has to apply the same rule to parse, so changing
	/// UsesSecondForce changes the wire format.
	/// </summary>
	public void SendFireShot(sbyte bulletType, short x, short y, short angle, sbyte force, sbyte secondForce, sbyte shotCount)
	{
		ColorBlock message = new ColorBlock(84);
		try
		{
			message.GetWriter().WriteSByteValue(bulletType);
			message.GetWriter().WriteShort(x);
			message.GetWriter().WriteShort(y);
			message.GetWriter().WriteShort(angle);
			message.GetWriter().WriteSByteValue(force);
			if (Bullet.UsesSecondForce(bulletType))
			{
				message.GetWriter().WriteSByteValue(secondForce);
			}
			message.GetWriter().WriteSByteValue(shotCount);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendWait_Fire bull: " + bulletType.ToString() + " nShoot: " + shotCount.ToString() + " force2= " + secondForce.ToString());
	}

	/// <summary>
	/// Writes exactly the same layout as SendFireShot, including the conditional second force, but
	/// under code 22 and with more fields in the log.
	/// </summary>
	public void SendFireShotDetailed(sbyte bulletType, short x, short y, short angle, sbyte force, sbyte secondForce, sbyte shotCount)
	{
		ColorBlock message = new ColorBlock(22);
		try
		{
			message.GetWriter().WriteSByteValue(bulletType);
			message.GetWriter().WriteShort(x);
			message.GetWriter().WriteShort(y);
			message.GetWriter().WriteShort(angle);
			message.GetWriter().WriteSByteValue(force);
			if (Bullet.UsesSecondForce(bulletType))
			{
				message.GetWriter().WriteSByteValue(secondForce);
			}
			message.GetWriter().WriteSByteValue(shotCount);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendWait_Fire bull: " + bulletType.ToString() + " nShoot: " + shotCount.ToString() + " force2= " + secondForce.ToString() + " X= " + x.ToString() + " Y= " + y.ToString() + " angle= " + angle.ToString());
	}

	/// <summary>
	/// Returns without sending while BattleScene.IsSpectating is true; otherwise sends an empty
	/// code 23 message.
	/// </summary>
	public void SendShootResult()
	{
		if (BattleScene.IsSpectating)
		{
			return;
		}
		GameUtil.Log("SHOOT RESULT");
		ColorBlock message = new ColorBlock(23);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// Nothing is sent while spectating or while Player.IsBusy is true; otherwise x and y go out as
	/// two shorts.
	/// </summary>
	public void SendAimTarget(short x, short y)
	{
		if (BattleScene.IsSpectating || Player.IsBusy)
		{
			return;
		}
		ColorBlock message = new ColorBlock(53);
		try
		{
			message.GetWriter().WriteShort(x);
			message.GetWriter().WriteShort(y);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// A bool flag followed by an int value under code 78.
	/// </summary>
	public void SendFlagAndValue(bool flag, int value)
	{
		ColorBlock message = new ColorBlock(78);
		try
		{
			message.GetWriter().WriteBool(flag);
			message.GetWriter().WriteInt(value);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// Skipped while spectating; the log line comes only after a send.
	/// </summary>
	public void SendSkipTurn()
	{
		if (BattleScene.IsSpectating)
		{
			return;
		}
		ColorBlock message = new ColorBlock(49);
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("Send SkipTurn");
	}

	/// <summary>
	/// Returns false without sending unless these all hold: an active player exists, its OwnerSlot
	/// equals BattleScene.LocalSlot, it has not used an item, its cooldown has passed,
	/// ShootingController is not active, and both velocities are exactly zero. It returns true once
	/// the message has been handed to the link.
	/// </summary>
	public bool TryUseItem(sbyte itemIndex)
	{
		Player player = PlayerManager.GetActivePlayer();
		long now = Clock.CurrentTimeMillis();
		if (player == null || player.OwnerSlot != BattleScene.LocalSlot || player.ItemUsed || player.NextItemTime > now || ShootingController.IsActive || player.VelocityX != 0f || player.VelocityY != 0f)
		{
			return false;
		}
		// The cooldown is stamped before sending, so a second call within 1500 ms is refused even
		// if this send throws. Example: now 10000 sets NextItemTime 11500; a call at 11499 is
		// refused, and one at 11500 passes because the check is strictly greater-than.
		player.NextItemTime = now + 1500L;
		ColorBlock message = new ColorBlock(26);
		try
		{
			message.GetWriter().WriteSByteValue(itemIndex);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendM UseITEM " + itemIndex);
		return true;
	}

	/// <summary>
	/// The gun id is the only byte under code 69.
	/// </summary>
	public void SendChooseGun(sbyte gunId)
	{
		ColorBlock message = new ColorBlock(69);
		try
		{
			message.GetWriter().WriteSByteValue(gunId);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendM chooseGun " + gunId);
	}

	public void SendChangeMap(sbyte mapId)
	{
		ColorBlock message = new ColorBlock(75);
		try
		{
			message.GetWriter().WriteSByteValue(mapId);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
		GameUtil.Log("SendM ChangeMap " + mapId);
	}

	public void SendLeaveMatch()
	{
		ColorBlock message = new ColorBlock(71);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// Sends nothing; it only resets the Clock timer, exactly as SendResetFlow does.
	/// </summary>
	public void SendResetState()
	{
		Clock.ResetTimer();
	}

	/// <summary>
	/// The int index is written through WriteSByteValue under code 56.
	/// </summary>
	public void SendSelectedIndex(int index)
	{
		ColorBlock message = new ColorBlock(56);
		try
		{
			message.GetWriter().WriteSByteValue(index);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Two strings, first then second, under code 81.
	/// </summary>
	public void SendPair(string first, string second)
	{
		ColorBlock message = new ColorBlock(81);
		try
		{
			message.GetWriter().WriteUtf8String(first);
			message.GetWriter().WriteUtf8String(second);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The layout is type byte, item id short, quantity byte. Toast.ShowStatus is called before the
	/// send here, whereas most methods call it after.
	/// </summary>
	public void SendBuyItem(sbyte type, short itemId, sbyte quantity)
	{
		GameUtil.Log("Buy Item id" + itemId);
		ColorBlock message = new ColorBlock(72);
		try
		{
			message.GetWriter().WriteSByteValue(type);
			message.GetWriter().WriteShort(itemId);
			message.GetWriter().WriteSByteValue(quantity);
		}
		catch (Exception)
		{
		}
		Toast.ShowStatus();
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The gun id byte and option byte under code 74; the log follows the send.
	/// </summary>
	public void SendBuyGun(sbyte gunId, sbyte option)
	{
		ColorBlock message = new ColorBlock(74);
		try
		{
			message.GetWriter().WriteSByteValue(gunId);
			message.GetWriter().WriteSByteValue(option);
		}
		catch (Exception)
		{
		}
		this.Link.SendMessage(message);
		GameUtil.Log("SendM BuyGun " + gunId);
	}

	/// <summary>
	/// A null text is replaced by the empty string before writing, so a string field always follows
	/// the type byte.
	/// </summary>
	public void SendTextWithType(sbyte type, string text)
	{
		if (text == null)
		{
			text = string.Empty;
		}
		ColorBlock message = new ColorBlock(85);
		try
		{
			message.GetWriter().WriteSByteValue(type);
			message.GetWriter().WriteUtf8String(text);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Null becomes the empty string, as in SendTextWithType. A write failure is reported through
	/// Logger.LogError rather than discarded, and the message is still sent.
	/// </summary>
	public void SendForgetPassword(string account)
	{
		if (account == null)
		{
			account = string.Empty;
		}
		ColorBlock message = new ColorBlock(-61);
		try
		{
			message.GetWriter().WriteUtf8String(account);
		}
		catch (Exception ex)
		{
			Logger.LogError("forgetPass: " + ex.ToString());
		}
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The type goes through WriteSByte rather than the WriteSByteValue used everywhere else. The
	/// field order is first, second, type, third.
	/// </summary>
	public void SendCodeRequest(string first, string second, sbyte type, string third)
	{
		ColorBlock message = new ColorBlock(87);
		try
		{
			message.GetWriter().WriteUtf8String(first);
			message.GetWriter().WriteUtf8String(second);
			message.GetWriter().WriteSByte(type);
			message.GetWriter().WriteUtf8String(third);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The text is logged inside the try and then sent as one string under code 127.
	/// </summary>
	public void SendStringRaw(string text)
	{
		ColorBlock message = new ColorBlock(127);
		try
		{
			GameUtil.Log("string = " + text);
			message.GetWriter().WriteUtf8String(text);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	public void SendProviderAgentQuery()
	{
		GameUtil.Log("get provider and agent");
		ColorBlock message = new ColorBlock(-26);
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Code -46 starts with a sub-action byte: 0 for SendResetAll, 1 for SendModeSelect, 2 here, 3
	/// for SendSimpleToggle, 4 for SendBoolOption. Here no try surrounds the writes, so a writer
	/// exception reaches the caller.
	/// </summary>
	public void SendTypedValue(sbyte type, int value)
	{
		ColorBlock message = new ColorBlock(-46);
		message.GetWriter().WriteSByteValue(2);
		message.GetWriter().WriteSByteValue(type);
		message.GetWriter().WriteInt(value);
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Sub-action 4 followed by a bool; like SendTypedValue, nothing is caught.
	/// </summary>
	public void SendBoolOption(bool enabled)
	{
		ColorBlock message = new ColorBlock(-46);
		message.GetWriter().WriteSByteValue(4);
		message.GetWriter().WriteBool(enabled);
		this.Link.SendMessage(message);
	}

	public void SendSimpleToggle()
	{
		ColorBlock message = new ColorBlock(-46);
		message.GetWriter().WriteSByteValue(3);
		this.Link.SendMessage(message);
	}

	public void SendModeSelect(sbyte mode)
	{
		ColorBlock message = new ColorBlock(-46);
		try
		{
			message.GetWriter().WriteSByteValue(1);
			message.GetWriter().WriteSByteValue(mode);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// One int per element in array order, with no count prefix, so the array length alone sets the
	/// payload size. A null array throws inside the try, and the message with no payload is still
	/// sent.
	/// </summary>
	public void SendEquipChange(int[] equipIds)
	{
		GameUtil.Log("CHANGE EQUIP");
		ColorBlock message = new ColorBlock(102);
		try
		{
			for (int i = 0; i < equipIds.Length; i++)
			{
				message.GetWriter().WriteInt(equipIds[i]);
				GameUtil.Log("qweqwdasdsad= " + equipIds[i]);
			}
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	public void SendRequestShopEquip()
	{
		GameUtil.Log("request shop equip");
		ColorBlock message = new ColorBlock(103);
		this.Link.SendMessage(message);
	}

	public void SendRequestShopData()
	{
		GameUtil.Log("request shop equip");
		ColorBlock message = new ColorBlock(-33);
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Action 1 writes the ids count as a byte followed by each id as an int. Action 0 writes the
	/// item id short and the quantity byte, and any other action sends the action byte alone.
	/// Example: action 1 with ids {7, 8} gives 1, 2, 7, 8.
	/// </summary>
	public void SendSlotSelection(sbyte action, int[] ids, short itemId, sbyte quantity)
	{
		ColorBlock message = new ColorBlock(104);
		try
		{
			message.GetWriter().WriteSByteValue(action);
			if (action == 1)
			{
				message.GetWriter().WriteSByteValue(ids.Length);
				for (int i = 0; i < ids.Length; i++)
				{
					message.GetWriter().WriteInt(ids[i]);
				}
			}
			if (action == 0)
			{
				message.GetWriter().WriteShort(itemId);
				message.GetWriter().WriteSByteValue(quantity);
			}
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The type byte is sent under code 110; the log follows the send.
	/// </summary>
	public void SendRouletteSpin(sbyte type)
	{
		ColorBlock message = new ColorBlock(110);
		try
		{
			message.GetWriter().WriteSByteValue(type);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
		GameUtil.Log("SEND RULET");
	}

	/// <summary>
	/// Sub-action 0 under -46 with no further fields; Toast.ShowStatus runs after the send.
	/// </summary>
	public void SendResetAll()
	{
		ColorBlock message = new ColorBlock(-46);
		try
		{
			message.GetWriter().WriteSByteValue(0);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
		Toast.ShowStatus();
	}

	public void SendRequestRanking()
	{
		ColorBlock message = new ColorBlock(99);
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The fields are read by position: Platform.clientType byte, GuiPainter.uiScale byte, the
	/// version string, an empty string, three 1 bytes and the int 389. Reordering or dropping any
	/// write changes how the server parses the message. The logged version text is a separate
	/// literal from the one written.
	/// </summary>
	public void SendClientVersion()
	{
		ColorBlock message = new ColorBlock(114);
		try
		{
			message.GetWriter().WriteSByteValue(Platform.clientType);
			message.GetWriter().WriteSByteValue(GuiPainter.uiScale);
			message.GetWriter().WriteUtf8String("3.8.1");
			message.GetWriter().WriteUtf8String(string.Empty);
			message.GetWriter().WriteSByteValue(1);
			message.GetWriter().WriteSByteValue(1);
			message.GetWriter().WriteSByteValue(1);
			message.GetWriter().WriteInt(389);
			GameUtil.Log("----------------gui version 3.8.1 ,zoomlevel=" + GuiPainter.uiScale);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The action byte and an int value under code -2; the log line prints only the action.
	/// </summary>
	public void SendGuiAction(sbyte action, int value)
	{
		GameUtil.Log("GUI + " + action);
		ColorBlock message = new ColorBlock(-2);
		try
		{
			message.GetWriter().WriteSByteValue(action);
			message.GetWriter().WriteInt(value);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	public void SendRequestClanList()
	{
		ColorBlock message = new ColorBlock(-108);
		this.Link.SendMessage(message);
	}

	public void SendRequestFriends()
	{
		ColorBlock message = new ColorBlock(-117);
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Ids 0 and -1 are ignored. The cache key is the id's decimal string, so 42 becomes "42". When
	/// lor reports the key, the object from lok is cast to Texture2 and passed to
	/// GameBootstrap.SetShortWithSource, and no request is sent. Only a miss sends code 115 with
	/// the short id.
	/// </summary>
	public void RequestCachedIcon(short iconId)
	{
		if (iconId == 0 || iconId == -1)
		{
			return;
		}
		if (ClanEmblem.ClanCache.lor(iconId + string.Empty))
		{
			GameUtil.Log("tim thay icon");
			Texture2 icon = (Texture2)ClanEmblem.ClanCache.lok(iconId + string.Empty);
			GameBootstrap.GetInstance().SetShortWithSource(iconId, icon);
			return;
		}
		GameUtil.Log("request icon");
		ColorBlock message = new ColorBlock(115);
		try
		{
			message.GetWriter().WriteShort(iconId);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Shares -108 with SendRequestClanList, which sends no payload; this form appends the clan id
	/// as a short.
	/// </summary>
	public void SendClanInfoRequest(short clanId)
	{
		GameUtil.Log("get Clan Info");
		ColorBlock message = new ColorBlock(-108);
		try
		{
			message.GetWriter().WriteShort(clanId);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The page byte comes before the short clan id.
	/// </summary>
	public void SendClanMemberInfo(sbyte page, short clanId)
	{
		GameUtil.Log("get Clan member");
		ColorBlock message = new ColorBlock(-105);
		try
		{
			message.GetWriter().WriteSByteValue(page);
			message.GetWriter().WriteShort(clanId);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	public void SendTextRequest(string text)
	{
		ColorBlock message = new ColorBlock(123);
		try
		{
			message.GetWriter().WriteUtf8String(text);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	public void SendMaterialIconRequest(short iconId)
	{
		GameUtil.Log("get material icon " + iconId);
		ColorBlock message = new ColorBlock(126);
		try
		{
			message.GetWriter().WriteShort(iconId);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The type and action bytes are always written; the option byte follows only when action is 2.
	/// </summary>
	public void SendFormulaRequest(sbyte type, sbyte action, sbyte option)
	{
		GameUtil.Log("get fomula");
		ColorBlock message = new ColorBlock(-18);
		try
		{
			message.GetWriter().WriteSByteValue(type);
			message.GetWriter().WriteSByteValue(action);
			if (action == 2)
			{
				message.GetWriter().WriteSByteValue(option);
			}
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Action 0 writes the action, the count, and count (id int, value byte) pairs. Action 1 writes
	/// only the action, and any other action leaves the payload empty but still sends. Both arrays
	/// must hold at least count entries.
	/// </summary>
	public void SendInventoryUpdate(sbyte action, sbyte count, int[] ids, sbyte[] values)
	{
		ColorBlock message = new ColorBlock(17);
		try
		{
			if (action == 0)
			{
				message.GetWriter().WriteSByteValue(action);
				message.GetWriter().WriteSByteValue(count);
				GameUtil.Log("Num= " + count);
				for (int i = 0; i < (int)count; i++)
				{
					message.GetWriter().WriteInt(ids[i]);
					message.GetWriter().WriteSByteValue(values[i]);
					GameUtil.Log("ID= " + ids[i]);
				}
			}
			if (action == 1)
			{
				message.GetWriter().WriteSByteValue(action);
			}
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The action byte always goes first; the three further bytes follow only for action 1.
	/// </summary>
	public void SendFourFlags(sbyte action, sbyte first, sbyte second, sbyte third)
	{
		ColorBlock message = new ColorBlock(-3);
		try
		{
			message.GetWriter().WriteSByteValue(action);
			if (action == 1)
			{
				message.GetWriter().WriteSByteValue(first);
				message.GetWriter().WriteSByteValue(second);
				message.GetWriter().WriteSByteValue(third);
			}
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	public void SendRefreshList()
	{
		ColorBlock message = new ColorBlock(-4);
		this.Link.SendMessage(message);
	}

	public void SendRequestStatus()
	{
		ColorBlock message = new ColorBlock(-19);
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// As with SendFourFlags, only action 1 carries the extra bytes, here two of them.
	/// </summary>
	public void SendOptionPair(sbyte action, sbyte first, sbyte second)
	{
		ColorBlock message = new ColorBlock(-12);
		try
		{
			message.GetWriter().WriteSByteValue(action);
			if (action == 1)
			{
				message.GetWriter().WriteSByteValue(first);
				message.GetWriter().WriteSByteValue(second);
			}
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// The type and the int page are both written through WriteSByteValue under -14.
	/// </summary>
	public void SendPagedRequest(sbyte type, int page)
	{
		GameUtil.Log("request list : page= " + page);
		ColorBlock message = new ColorBlock(-14);
		try
		{
			message.GetWriter().WriteSByteValue(type);
			message.GetWriter().WriteSByteValue(page);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendLuckyGift(sbyte index)
	{
		GameUtil.Log("Send Lucky Gift");
		ColorBlock message = new ColorBlock(-17);
		try
		{
			message.GetWriter().WriteSByteValue(index);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The mission id byte follows the action only when action is 1.
	/// </summary>
	public void SendMissionRequest(sbyte action, sbyte missionId)
	{
		GameUtil.Log("Get mission");
		ColorBlock message = new ColorBlock(-23);
		try
		{
			message.GetWriter().WriteSByteValue(action);
			if (action == 1)
			{
				message.GetWriter().WriteSByteValue(missionId);
			}
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The type byte and int amount under -21; SendRenewal writes the same layout under -25.
	/// </summary>
	public void SendDeposit(sbyte type, int amount)
	{
		GameUtil.Log("Gop tien " + type + " soluong= " + amount);
		ColorBlock message = new ColorBlock(-21);
		try
		{
			message.GetWriter().WriteSByteValue(type);
			message.GetWriter().WriteInt(amount);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendRenewal(sbyte type, int amount)
	{
		GameUtil.Log("Gia han");
		ColorBlock message = new ColorBlock(-25);
		try
		{
			message.GetWriter().WriteSByteValue(type);
			message.GetWriter().WriteInt(amount);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendEffectRequest(short effectId)
	{
		GameUtil.Log("gui eff id");
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-112);
			message.GetWriter().WriteShort(effectId);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sends an empty -31 message. SendRequestProfile logs the same REQUEST DATA text but uses -38,
	/// so the log line alone does not show which of the two was sent.
	/// </summary>
	public void SendRequestData()
	{
		GameUtil.Log("REQUEST DATA");
		ColorBlock message = new ColorBlock(-31);
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendRequestBigImage()
	{
		GameUtil.Log("REQUEST BIG");
		ColorBlock message = new ColorBlock(-60);
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendRequestBackground()
	{
		GameUtil.Log("REQUEST BACK GROUND");
		ColorBlock message = new ColorBlock(-55);
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendRequestItemList()
	{
		GameUtil.Log("REQUEST ITEM");
		ColorBlock message = new ColorBlock(-32);
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendLoadDataOk()
	{
		GameUtil.Log("loadDataOk");
		ColorBlock message = new ColorBlock(-37);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// For type 6, the index is checked against Player.Items and WaitingRoom.HasItemConflict; a
	/// conflict shows a message and returns without sending. The short-circuit order keeps
	/// Player.Items[index] from being read when the index is negative or past the end. Other types,
	/// and out-of-range indexes, skip the check and are sent as given.
	/// </summary>
	public void SendGetItem(sbyte type, sbyte index)
	{
		if (type == 6 && index >= 0 && Player.Items != null && (int)index < Player.Items.Length && WaitingRoom.HasItemConflict(Player.Items[(int)index], -1))
		{
			GameMain.ShowMessage("Tối đa 2 dịch chuyển, 2 cứu thương cơ bản; các vật phẩm khác chỉ được mang 1 mỗi loại.");
			return;
		}
		GameUtil.Log("get +" + type + " id= " + index);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-44);
			message.GetWriter().WriteSByteValue(type);
			message.GetWriter().WriteSByteValue(index);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Same type and index layout as SendGetItem, but under code -47 and without the conflict
	/// check. SendCommMenu also uses -47, with a single byte.
	/// </summary>
	public void SendGetItemWithCount(sbyte type, sbyte index)
	{
		GameUtil.Log("get +" + type + " id= " + index);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-47);
			message.GetWriter().WriteSByteValue(type);
			message.GetWriter().WriteSByteValue(index);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendGetBullInfo(short bulletId)
	{
		GameUtil.Log("GET BULL ID " + bulletId);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-40);
			message.GetWriter().WriteShort(bulletId);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendRequestConfig()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-67);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendRequestProfile()
	{
		GameUtil.Log("REQUEST DATA");
		ColorBlock message = new ColorBlock(-38);
		this.Link.SendMessage(message);
		message.Flush();
	}

	/// <summary>
	/// The name string comes first, then six shorts in the order head, leg, body, wing, weapon,
	/// backpack. The log is built before the send, so it appears even when SendMessage throws.
	/// </summary>
	public void SendCreateCharacter(string name, short head, short leg, short body, short wing, short weapon, short backpack)
	{
		GameUtil.Log("CREATE CHAR");
		ColorBlock message = new ColorBlock(-99);
		try
		{
			message.GetWriter().WriteUtf8String(name);
			message.GetWriter().WriteShort(head);
			message.GetWriter().WriteShort(leg);
			message.GetWriter().WriteShort(body);
			message.GetWriter().WriteShort(wing);
			message.GetWriter().WriteShort(weapon);
			message.GetWriter().WriteShort(backpack);
			GameUtil.Log(string.Concat(new object[]
			{
				"name= ",
				name,
				" head",
				head,
				" leg ",
				leg,
				" body",
				body,
				" wing",
				wing,
				"weapon ",
				weapon,
				" balo ",
				backpack
			}));
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// The tab then page bytes; Toast.ShowStatus runs only when SendMessage returned without
	/// throwing.
	/// </summary>
	public void SendRequestTab(sbyte tab, sbyte page)
	{
		GameUtil.Log(string.Concat(new object[]
		{
			"request tab ",
			tab,
			" page= ",
			page
		}));
		ColorBlock message = new ColorBlock(-43);
		try
		{
			message.GetWriter().WriteSByteValue(tab);
			message.GetWriter().WriteSByteValue(page);
			this.Link.SendMessage(message);
			Toast.ShowStatus();
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendCommMenu(sbyte menuId)
	{
		GameUtil.Log(">> Gui menu giao tiep " + menuId);
		ColorBlock message = new ColorBlock(-47);
		try
		{
			message.GetWriter().WriteSByteValue(menuId);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		Toast.ShowStatus();
		message.Flush();
	}

	/// <summary>
	/// The wire order is slot, a constant 1, item id, price, quantity, which differs from the
	/// parameter order. There is no catch, so exceptions reach the caller after the finally
	/// flushes. SendDiscardItem uses the same -48 code with the slot byte alone.
	/// </summary>
	public void SendMoveItem(sbyte slot, int quantity, int itemId, int price)
	{
		ColorBlock message = new ColorBlock(-48);
		try
		{
			message.GetWriter().WriteSByteValue(slot);
			message.GetWriter().WriteSByteValue(1);
			message.GetWriter().WriteShortFromInt(itemId);
			message.GetWriter().WriteInt(price);
			message.GetWriter().WriteInt(quantity);
			this.Link.SendMessage(message);
			Toast.ShowStatus();
		}
		finally
		{
			message.Flush();
		}
	}

	public void SendDiscardItem(sbyte slot)
	{
		GameUtil.Log(">> ban item tai vi tri " + slot);
		ColorBlock message = new ColorBlock(-48);
		try
		{
			message.GetWriter().WriteSByteValue(slot);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		Toast.ShowStatus();
		message.Flush();
	}

	/// <summary>
	/// The slot comes first, then 1 where SendUseBodyItem writes 0, then the quantity in a variable
	/// form. A quantity of 1 or less adds nothing, 2 to 127 adds one byte, and above 127 adds -1
	/// followed by the full int. Example: 5 gives slot, 1, 5; 500 gives slot, 1, -1, 500.
	/// </summary>
	public void SendUseBagItem(sbyte slot, int quantity = 1)
	{
		GameUtil.Log(">> su dung item trong BAG tai vi tri " + slot);
		ColorBlock message = new ColorBlock(26);
		try
		{
			message.GetWriter().WriteSByteValue(slot);
			message.GetWriter().WriteSByteValue(1);
			// The -1 marker precedes the full int because values above 127 do not fit the one-byte
			// form used in the next branch.
			if (quantity > 127)
			{
				message.GetWriter().WriteSByteValue(-1);
				message.GetWriter().WriteInt(quantity);
			}
			else if (quantity > 1)
			{
				message.GetWriter().WriteSByteValue(quantity);
			}
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		Toast.ShowStatus();
		message.Flush();
	}

	/// <summary>
	/// The same code 26 as SendUseBagItem and TryUseItem, with 0 in the second byte and no
	/// quantity.
	/// </summary>
	public void SendUseBodyItem(sbyte slot)
	{
		GameUtil.Log(">> su dung item trong BODY tai vi tri " + slot);
		ColorBlock message = new ColorBlock(26);
		try
		{
			message.GetWriter().WriteSByteValue(slot);
			message.GetWriter().WriteSByteValue(0);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		Toast.ShowStatus();
		message.Flush();
	}

	/// <summary>
	/// Writes 3 then the text under -28, fitting the mode-first layout of SendEmptyRoomRequest as a
	/// further mode.
	/// </summary>
	public void SendStringAction(string text)
	{
		ColorBlock message = new ColorBlock(-28);
		try
		{
			message.GetWriter().WriteSByteValue(3);
			message.GetWriter().WriteUtf8String(text);
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		Toast.ShowStatus();
		message.Flush();
	}

	/// <summary>
	/// first is always written; second, third and fourth are each written only when they are not
	/// -1, in that order. Example: (2, -1, 5, -1) sends 2 then 5, and (2, 4, -1, -1) sends 2 then
	/// 4.
	/// </summary>
	public void SendOptionalValues(int first, int second, int third, int fourth)
	{
		ColorBlock message = new ColorBlock(-65);
		try
		{
			message.GetWriter().WriteSByteValue(first);
			if (second != -1)
			{
				message.GetWriter().WriteSByteValue(second);
			}
			if (third != -1)
			{
				message.GetWriter().WriteSByteValue(third);
			}
			if (fourth != -1)
			{
				message.GetWriter().WriteSByteValue(fourth);
			}
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		Toast.ShowStatus();
		message.Flush();
	}

	/// <summary>
	/// A count byte from holes.GetCount() is followed, for each entry, by Attack, Defense and
	/// Health as shorts and Tier as a byte. Every entry must be an ItemStats; otherwise the cast
	/// throws InvalidCastException, which escapes because only IOException is caught.
	/// </summary>
	public void SendHoleMap(ObjectList holes)
	{
		ColorBlock message = new ColorBlock(-92);
		try
		{
			GameUtil.Log("so lo duc " + holes.GetCount());
			message.GetWriter().WriteSByteValue(holes.GetCount());
			for (int i = 0; i < holes.GetCount(); i++)
			{
				ItemStats stats = (ItemStats)holes.GetAt(i);
				message.GetWriter().WriteShort(stats.Attack);
				message.GetWriter().WriteShort(stats.Defense);
				message.GetWriter().WriteShort(stats.Health);
				message.GetWriter().WriteSByteValue(stats.Tier);
				GameUtil.Log(string.Concat(new object[]
				{
					"da gui hole map ",
					stats.Attack,
					" x= ",
					stats.Defense,
					" y= ",
					stats.Health,
					" type= ",
					stats.Tier
				}));
			}
		}
		catch (IOException)
		{
		}
		this.Link.SendMessage(message);
		message.Flush();
	}

	public void SendEmptyAction(sbyte value)
	{
	}

	/// <summary>
	/// Type 0 carries the text and is first checked with TryHandleCommand. Type 2 carries value as
	/// an int, and other types send only the type byte.
	/// </summary>
	public void SendClanMessage(int type, string text, int value)
	{
		if (type == 0 && BossAutoController.TryHandleCommand(text))
		{
			return;
		}
		ColorBlock message = null;
		try
		{
			GameUtil.Log("CLAN MESSAGE type= " + type);
			message = new ColorBlock(-106);
			message.GetWriter().WriteSByteValue(type);
			if (type == 0)
			{
				message.GetWriter().WriteUtf8String(text);
			}
			if (type == 2)
			{
				message.GetWriter().WriteInt(value);
			}
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sends -109 with no payload; SendKickFromClan uses the same code with a 1 byte and the member
	/// id.
	/// </summary>
	public void SendLeaveClan()
	{
		GameUtil.Log("LEAVE CLAN");
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-109);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Toast.ShowStatus runs before sending. There is no try, so exceptions from the writer or the
	/// link reach the caller.
	/// </summary>
	public void SendKickFromClan(int memberId)
	{
		ColorBlock message = new ColorBlock(-109);
		message.GetWriter().WriteSByteValue(1);
		message.GetWriter().WriteInt(memberId);
		Toast.ShowStatus();
		this.Link.SendMessage(message);
	}

	/// <summary>
	/// Actions 2 and 4 write the icon id short and the slogan string; every other action writes
	/// value as a single byte instead.
	/// </summary>
	public void SendClanUpdate(sbyte action, short iconId, string slogan, sbyte value)
	{
		GameUtil.Log("get clan + " + iconId);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-103);
			message.GetWriter().WriteSByteValue(action);
			if (action == 2 || action == 4)
			{
				message.GetWriter().WriteShort(iconId);
				message.GetWriter().WriteUtf8String(slogan);
				GameUtil.Log("SEND SLOGAN= " + slogan);
			}
			else
			{
				message.GetWriter().WriteSByteValue(value);
			}
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendSearchClan(string name)
	{
		GameUtil.Log("send SEARCH CLAN " + name);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-113);
			message.GetWriter().WriteUtf8String(name);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// The clan id int comes first, then the action byte.
	/// </summary>
	public void SendJoinClan(int clanId, sbyte action)
	{
		GameUtil.Log("JOIN CLAN " + clanId);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-104);
			message.GetWriter().WriteInt(clanId);
			message.GetWriter().WriteSByteValue(action);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendEmptyClanAction(int value)
	{
	}

	/// <summary>
	/// Action 0 adds the player id. Actions 1 and 2 add the clan id and code as two ints, and other
	/// actions send only the action byte.
	/// </summary>
	public void SendClanInvite(sbyte action, int playerId, int clanId, int code)
	{
		GameUtil.Log(string.Concat(new object[]
		{
			"invite action = ",
			action,
			"layerid= ",
			playerId,
			" clanID= ",
			clanId,
			" code= ",
			code
		}));
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-111);
			message.GetWriter().WriteSByteValue(action);
			if (action == 0)
			{
				message.GetWriter().WriteInt(playerId);
			}
			if (action == 1 || action == 2)
			{
				message.GetWriter().WriteInt(clanId);
				message.GetWriter().WriteInt(code);
			}
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendResetFlow()
	{
		Clock.ResetTimer();
	}

	/// <summary>
	/// The page byte under -118.
	/// </summary>
	public void SendClanShopPage(sbyte page)
	{
		GameUtil.Log("shop clan page " + page);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-118);
			message.GetWriter().WriteSByteValue(page);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendClanShopRefresh()
	{
		ColorBlock message = new ColorBlock(-119);
		this.Link.SendMessage(message);
	}

	public void SendRequestClanItem(sbyte index)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(121);
			message.GetWriter().WriteSByteValue(index);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendClanPair(sbyte first, sbyte second)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-91);
			message.GetWriter().WriteSByteValue(first);
			message.GetWriter().WriteSByteValue(second);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Code 88 with sub-action 0; SendTradeMode writes sub-action 1 followed by the mode byte.
	/// </summary>
	public void SendTradeOpen()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(88);
			message.GetWriter().WriteSByteValue(0);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendTradeMode(sbyte mode)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(88);
			message.GetWriter().WriteSByteValue(1);
			message.GetWriter().WriteSByteValue(mode);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Code -98 groups many requests by their first byte: 0 here, 1 SendTradeCancel, 2
	/// SendTradeOffer, 3 SendTradeName and TryAddTradeName, 4 SendTradeLock, 5 SendTradeConfirm, 7
	/// SendTradeAccept, 8 SendTradeGold, 9 SendTradeAction, 11 SendNpcInteract, 12
	/// SendTradeThreeValues and SendConfirmMenu, 14 the window methods, 16 SendTradeRefresh.
	/// </summary>
	public void SendTradeReset()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(0);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sub-action 2 followed by both values through WriteShortFromInt.
	/// </summary>
	public void SendTradeOffer(int first, int second)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(2);
			message.GetWriter().WriteShortFromInt(first);
			message.GetWriter().WriteShortFromInt(second);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Gated by TryHandleCommand, then sub-action 3 and the name string.
	/// </summary>
	public void SendTradeName(string name)
	{
		if (BossAutoController.TryHandleCommand(name))
		{
			return;
		}
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(3);
			message.GetWriter().WriteUtf8String(name);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Returns true when TryHandleCommand consumes the name, or when the message is handed to Link.
	/// Returns false without sending when Link is null or is an AppState whose static IsReady is
	/// false, and false when writing or sending throws. The finally flushes on both the success and
	/// failure paths.
	/// </summary>
	public bool TryAddTradeName(string name)
	{
		if (BossAutoController.TryHandleCommand(name))
		{
			return true;
		}
		if (this.Link == null || (this.Link is AppState && !AppState.IsReady))
		{
			return false;
		}
		ColorBlock message = new ColorBlock(-98);
		try
		{
			message.GetWriter().WriteSByteValue(3);
			message.GetWriter().WriteUtf8String(name);
			this.Link.SendMessage(message);
			return true;
		}
		catch (Exception)
		{
		}
		finally
		{
			message.Flush();
		}
		return false;
	}

	public void SendTradeLock(sbyte value)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(4);
			message.GetWriter().WriteSByteValue(value);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendTradeConfirm()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(5);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendTradeCancel()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(1);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendEmptyTrade(int value)
	{
	}

	/// <summary>
	/// Action 2 with a negative index returns before anything is built. The layout is 9 and the
	/// action, then the player id int for actions 0 and 1, the index byte and quantity int for
	/// action 2, the index byte alone for action 4, and nothing more for other actions.
	/// </summary>
	public void SendTradeAction(sbyte action, int playerId, sbyte index, int quantity)
	{
		if (action == 2 && index < 0)
		{
			return;
		}
		GameUtil.Log("giao dich action = " + action);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(9);
			message.GetWriter().WriteSByteValue(action);
			if (action == 0 || action == 1)
			{
				message.GetWriter().WriteInt(playerId);
			}
			if (action == 2)
			{
				GameUtil.Log(string.Concat(new object[]
				{
					"gui len indxe =",
					index,
					" num= ",
					quantity
				}));
				message.GetWriter().WriteSByteValue(index);
				message.GetWriter().WriteInt(quantity);
			}
			if (action == 4)
			{
				message.GetWriter().WriteSByteValue(index);
			}
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Code -123 with a single 1 byte.
	/// </summary>
	public void SendCancelRequest()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-123);
			message.GetWriter().WriteSByteValue(1);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendTradeAccept()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(7);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendTradeGold(int amount, int unused)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(8);
			message.GetWriter().WriteSByteValue(amount);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sub-action 11 followed by the npc id through WriteShortFromInt.
	/// </summary>
	public void SendNpcInteract(int npcId)
	{
		GameUtil.Log("npc id" + npcId);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(11);
			message.GetWriter().WriteShortFromInt(npcId);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sub-action 12 with three bytes; SendConfirmMenu sends 12 followed by a single byte.
	/// </summary>
	public void SendTradeThreeValues(int first, int second, int third)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(12);
			message.GetWriter().WriteSByteValue(first);
			message.GetWriter().WriteSByteValue(second);
			message.GetWriter().WriteSByteValue(third);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendConfirmMenu(sbyte menuId)
	{
		GameUtil.Log("confirme menu=" + menuId);
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(12);
			message.GetWriter().WriteSByteValue(menuId);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Sub-group 14 under -98 has a second byte: 0 here, 1 or 2 in SendTradeWindowToggle (open
	/// gives 1), 3 in SendTradeWindowClose, and 4 or 5 in SendTradeWindowMode (enabled gives 4).
	/// </summary>
	public void SendTradeOpenWindow()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(14);
			message.GetWriter().WriteSByteValue(0);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// The slot byte follows the 1 or 2 chosen from open.
	/// </summary>
	public void SendTradeWindowToggle(bool open, sbyte slot)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(14);
			message.GetWriter().WriteSByteValue((!open) ? 2 : 1);
			message.GetWriter().WriteSByteValue(slot);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendTradeWindowClose()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(14);
			message.GetWriter().WriteSByteValue(3);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendTradeWindowMode(bool enabled, sbyte slot)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(14);
			message.GetWriter().WriteSByteValue((!enabled) ? 5 : 4);
			message.GetWriter().WriteSByteValue(slot);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// A value of -2 adds the text, with null sent as the empty string; any other value sends the
	/// int alone. Example: (-2, null) writes -2 and an empty string, while (7, "x") writes only 7.
	/// </summary>
	public void SendTradeValue(int value, string text = null)
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-126);
			message.GetWriter().WriteInt(value);
			if (value == -2)
			{
				message.GetWriter().WriteUtf8String((text == null) ? string.Empty : text);
			}
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendTradeRefresh()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(-98);
			message.GetWriter().WriteSByteValue(16);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// An empty -122 message. With no catch, a send failure reaches the caller after the finally
	/// flushes.
	/// </summary>
	public void SendTradeFlush()
	{
		ColorBlock message = new ColorBlock(-122);
		try
		{
			this.Link.SendMessage(message);
		}
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// Always writes five strings, with fifth defaulting to empty so that callers passing four
	/// still produce five fields. It shares code 43 with SendSubmitCode.
	/// </summary>
	public void SendTextFields(string first, string second, string third, string fourth, string fifth = "")
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(43);
			message.GetWriter().WriteUtf8String(first);
			message.GetWriter().WriteUtf8String(second);
			message.GetWriter().WriteUtf8String(third);
			message.GetWriter().WriteUtf8String(fourth);
			message.GetWriter().WriteUtf8String(fifth);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	public void SendRequestInfo()
	{
		ColorBlock message = null;
		try
		{
			message = new ColorBlock(119);
			this.Link.SendMessage(message);
		}
		catch (Exception ex)
		{
                ((object)ex.StackTrace).ToString();
            }
		finally
		{
			message.Flush();
		}
	}

	/// <summary>
	/// The sink every send hands its message to. It is public, so it can be replaced directly as
	/// well as through SetConnection.
	/// </summary>
	public IRequestSink Link;

	/// <summary>
	/// The backing field for GetInstance; it is protected, so a subclass can set it, and whatever
	/// it holds is what GetInstance returns.
	/// </summary>
	protected static ServerMessenger Instance;

	/// <summary>
	/// A counter shared across all instances, advanced only by SendTimedAction through
	/// Interlocked.Increment.
	/// </summary>
	private static long requestSequence;
}
