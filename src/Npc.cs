/// <summary>
/// Defines map NPCs plus several small game types that share static lists and a global Clock. Npc
/// adds hit-testing, selection, a screen marker and layered drawing (sprite, name label, selection
/// icon, guide arrow) on top of Player, and ResetAll clears every NPC's link in MainScene.NpcList.
/// HomingMissile is launched once and then stepped each tick, turning toward a target Player and
/// speeding up in 1024-scaled fixed point, with Draw projecting it from a shared base point.
/// SkillMonster runs a per-type state machine in OnUpdate: states 20 to 25 drive gather, sweep,
/// leap, carry, pull and drop of a partner, pausing and later resuming the Clock. ClanEmblem and
/// ChatBubble keep static lists searched in order, and ChatBubble.Push caps its list at 20 entries.
/// </summary>
public class Npc : Player
{
	public const sbyte Idle = 0;
	public const sbyte Walk = 1;
	public const sbyte Attack = 2;
	public const sbyte Hurt = 3;
	public const sbyte Die2 = 4;
	public const sbyte Dead = 5;
	public const sbyte Respawn = 6;
	public NpcTemplate Template;
	public int Id;
	public int Style;
	public static NpcTemplate[] Templates;
	public int Level;
	public bool Hidden;
	public int AvatarId;
	private int extraX;
	private int extraY;
	public bool IsVisible = true;
	/// <summary>
	/// Advances the idle frames first, then lets the base Player update run.
	/// </summary>
	public virtual void OnUpdate()
	{
		PlayIdleFrames();
		base.OnUpdate();
	}
	/// <summary>
	/// Draws a portrait marker near the top-right corner. The painter offset is subtracted, so the
	/// spot stays put on screen when the painter is translated: with ScreenWidth 800 and no offset
	/// the sprite lands at x 769. A military icon takes priority, and the sprite is drawn only when
	/// DrawNpcIcon returns false.
	/// </summary>
	public void DrawMarker(GuiPainter painter)
	{
		if (MilitaryNpcs.DrawNpcIcon(MilitaryNpcs.GetRoleIndex(this), painter, GameMain.ScreenWidth - 54 - painter.GetOffsetX(), 36 - painter.GetOffsetY(), 32f))
		{
			return;
		}
		// Needs Template to be set, which the constructor does not do. The sprite comes from the
		// first part of the current Frame, and Direction 0 picks different draw flags from every
		// other direction.
		SlotGroup group = GameMain.PartGroups[Template.SpriteIndex];
		if (Direction == 0)
		{
			SpriteCache.DrawSprite(painter, (int) group.Slots[Player.FrameParts[Frame][0][0]].Amount, (float) (GameMain.ScreenWidth - 31 - painter.GetOffsetX()), (float) (2 - painter.GetOffsetY()), 0, 0, false);
		}
		else
		{
			SpriteCache.DrawSprite(painter, (int) group.Slots[Player.FrameParts[Frame][0][0]].Amount, (float) (GameMain.ScreenWidth - 31 - painter.GetOffsetX()), (float) (2 - painter.GetOffsetY()), 2, 24, false);
		}
	}
	/// <summary>
	/// Hidden NPCs can never be picked. Military NPCs use a 32x40 box whose top-left corner is at
	/// (PosX-16, PosY-36), and others use a 20x40 box at (PosX-10, PosY-40). An NPC at (100,200) is
	/// hit from x 90 to 110 when it is not military. A hit makes this the only target: the player
	/// target is cleared and the NPC and its Id are stored.
	/// </summary>
	public bool TrySelect(int x, int y)
	{
		bool isMilitary = MilitaryNpcs.GetRoleIndex(this) >= 0;
		if (!Hidden)
		{
			if (GameUtil.PointInRect(x, y, PosX - (isMilitary ? 16 : 10), PosY - (isMilitary ? 36 : 40), isMilitary ? 32 : 20, isMilitary ? 40 : 40))
			{
				PlayerManager.GetSelectedObject().TargetPlayer = null;
				PlayerManager.GetSelectedObject().TargetNpc = this;
				PlayerManager.GetSelectedObject().TargetIndex = Id;
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Without a selection object nothing is drawn at all, not even the sprite. The NPC counts as
	/// selected only when TargetNpc is set and TargetIndex equals this Id.
	/// </summary>
	public virtual void OnDraw(GuiPainter painter)
	{
		bool selected = false;
		if (PlayerManager.GetSelectedObject() == null)
		{
			return;
		}
		if (PlayerManager.GetSelectedObject().TargetNpc != null && PlayerManager.GetSelectedObject().TargetIndex != -1 && PlayerManager.GetSelectedObject().TargetIndex == Id)
		{
			selected = true;
			// The menu icon sits above the head, higher for military NPCs, and moves with
			// PlayerManager.BobOffset.
			painter.DrawIconAt(BattleScene.MenuIconImage, PosX, PosY - (MilitaryNpcs.GetRoleIndex(this) >= 0 ? 62 : 55) + PlayerManager.BobOffset, 3, false);
		}
		if (!Hidden)
		{
			// Short-circuit chain: each specialised drawer is tried in turn, and the generic
			// player sprite is drawn only if all three return false.
			if (!MilitaryNpcs.DrawNpc(this, painter) && !NpcUpgradeMenu.DrawNpcSprite(this, painter) && !SquadLeaderPortrait.DrawCaptainPortrait(this, painter))
			{
				DrawPlayerSprite(painter, PosX, PosY);
			}
			// The name height depends on the case: 40 above PosY for military NPCs, 35 when
			// selected and this is the ranked NPC, 65 when merely selected (clearing the menu
			// icon), 45 otherwise. Each also subtracts the outline text height.
			if (MilitaryNpcs.GetRoleIndex(this) >= 0)
			{
				TextStyle.BrightText.DrawString(painter, NameText, PosX, PosY - 32 - 8 - TextStyle.OutlineStyle.GetHeight(), TextStyle.AlignCenter, TextStyle.OutlineStyle);
			}
			else if (selected && MainScene.GetRankIndex() == Id)
			{
				TextStyle.BrightText.DrawString(painter, NameText, PosX, PosY - 35 - TextStyle.OutlineStyle.GetHeight(), TextStyle.AlignCenter, TextStyle.OutlineStyle);
			}
			else if (selected)
			{
				TextStyle.BrightText.DrawString(painter, NameText, PosX, PosY - 65 - TextStyle.OutlineStyle.GetHeight(), TextStyle.AlignCenter, TextStyle.OutlineStyle);
			}
			else
			{
				TextStyle.BrightText.DrawString(painter, NameText, PosX, PosY - 45 - TextStyle.OutlineStyle.GetHeight(), TextStyle.AlignCenter, TextStyle.OutlineStyle);
			}
		}
		sbyte rankIndex = MainScene.GetRankIndex();
		// This sits outside the Hidden check, so the guide arrow is drawn even for hidden NPCs.
		if (GameBootstrap2.Navigator.ActiveGuide != null && rankIndex == Id)
		{
			int[] arrowFrames = new int[3]
			{
				2099,
				2100,
				2101
			};
			// Each arrow frame is held for two game frames. At FrameCount 7, 7/2=3 and 3%3=0, so
			// the first entry shows.
			int frame = arrowFrames[(int)(GameMain.FrameCount / 2 % arrowFrames.Length)];
			SpriteCache.DrawSprite(painter, frame, PosX, PosY - (MilitaryNpcs.GetRoleIndex(this) >= 0 ? 46f : 70f), 0, 3, true);
		}
	}
	public void ClearState()
	{
	}
	/// <summary>
	/// spriteId is not used. GunSlot is always set to -1 whatever else is passed, and Template is
	/// left unset.
	/// </summary>
	public Npc(int id, int spriteId, string name, int x, int y, int style, int avatarId, short head, short arm, short body, short back)
	{
		Id = id;
		AvatarId = avatarId;
		GameUtil.Log("npc avatar= " + AvatarId.ToString());
		PosX = x;
		PosY = y;
		Style = style;
		NameText = name;
		HeadSlot = head;
		ArmSlot = arm;
		BodySlot = body;
		GunSlot = -1;
		BackSlot = back;
	}
	/// <summary>
	/// Every entry in MainScene.NpcList is cast to Npc, so the list must hold only Npc objects or
	/// the cast throws. Each link is cleared, with -1 marking no linked index.
	/// </summary>
	public static void ResetAll()
	{
		for (int si = 0; si < MainScene.NpcList.GetCount(); si++)
		{
			Npc cl = (Npc) MainScene.NpcList.GetAt(si);
			cl.LinkedObject = null;
			cl.LinkedIndex = -1;
		}
	}
}
/// <summary>
/// Shared per-kind NPC data. SpriteIndex indexes GameMain.PartGroups when Npc.DrawMarker draws the
/// marker.
/// </summary>
public class NpcTemplate
{
	public int Id;
	public string Name;
	public int SpriteIndex;
	public int MoveSpeed;
	public int Defense;
	public string[][] Dialogues;
	public int Category;
}
public class HomingMissile : MovingRect
{
	public const sbyte FLY_SWORD_SIMPLE = 0;
	private Player target;
	/// <summary>
	/// BaseX and BaseY are static, so every missile projects its drawn position from the same
	/// origin.
	/// </summary>
	public static int BaseX;
	public static int BaseY;
	/// <summary>
	/// Heading in degrees, which Step steers toward the target. Launch leaves it unchanged.
	/// </summary>
	private int heading;
	private int spare;
	private int speed;
	private int drawX;
	private int drawY;
	private int kind;
	private bool finished;
	private int facing;
	/// <summary>
	/// Remaining steps. Step decrements it after each move and marks the missile finished once it
	/// reaches zero.
	/// </summary>
	private int lifeTime;
	public int Layer;
	/// <summary>
	/// Resets the missile for reuse. Speed starts at 0, so both velocities are zero at launch
	/// whatever degree is passed, and Step builds speed up later. The &gt;&gt; 10 undoes the 1024
	/// scale of the Cos/Sin results.
	/// </summary>
	public void Launch(sbyte type, int fromX, int fromY, int degree, Player targetPlayer)
	{
		X = fromX;
		Y = fromY;
		kind = type;
		target = targetPlayer;
		VelocityX = 0;
		VelocityY = 0;
		speed = 0;
		lifeTime = 100;
		Tag = 0;
		Width = 5;
		Height = 5;
		if (type == FLY_SWORD_SIMPLE)
		{
			speed = 0;
			Layer = 3;
		}
		VelocityX = speed * GameUtil.Cos(degree) >> 10;
		VelocityY = speed * GameUtil.Sin(degree) >> 10;
		// Only exact right angles set facing; any other degree keeps the previous value.
		switch (degree)
		{
		case 0:
			facing = 3;
			break;
		case 90:
			facing = 1;
			break;
		case 180:
			facing = 2;
			break;
		case 270:
			facing = 0;
			break;
		}
		finished = false;
	}
	/// <summary>
	/// Once lifeTime has run out, the call only sets finished and does not move. A fresh launch
	/// therefore moves for 100 steps and finishes on the next call.
	/// </summary>
	public void Step()
	{
		if (lifeTime <= 0)
		{
			finished = true;
			return;
		}
		if (kind == FLY_SWORD_SIMPLE)
		{
			if (target != null)
			{
				// Aims at the target's centre, raised by 17 units.
				int _x = target.PosX + (target.Width >> 1) - X;
				int _y = target.PosY - 17 + (target.Height >> 1) - Y;
				int degreeFly = GameUtil.Atan2Degrees(_x, _y);
				// Steers only when the target lies within 90 degrees of the heading or is farther
				// than 64 units (4096 is 64 squared). A close target behind the missile is flown
				// past instead of turned toward.
				if ((MathHelper.Abs(degreeFly - heading) < 90) || _x * _x + _y * _y > 4096)
				{
					// Turns by at most 15 degrees per step and snaps onto the exact angle when
					// nearer than that.
					if (MathHelper.Abs(degreeFly - heading) < 15)
					{
						heading = degreeFly;
					}
					else if (degreeFly - heading >= 0 && degreeFly - heading < 180 || degreeFly - heading < -180)
					{
						heading = GameUtil.NormalizeAngle(heading + 15);
					}
					else
					{
						heading = GameUtil.NormalizeAngle(heading - 15);
					}
				}
				// Accelerates by 1024 per step and reaches the 8192 cap after eight steps.
				if (speed < 8192)
				{
					speed += 1024;
				}
				VelocityX = speed * GameUtil.Cos(heading) >> 10;
				VelocityY = speed * GameUtil.Sin(heading) >> 10;
				// Tag moves one unit per step toward the target's FlyTime, whether up or down.
				if (Tag < target.FlyTime)
				{
					Tag++;
				}
				if (Tag > target.FlyTime)
				{
					Tag--;
				}
				// At Tag 0 the drawn point equals X,Y. Larger Tag pushes it away from BaseX,BaseY
				// in proportion to Tag / DefaultWidth.
				drawX = (X - BaseX) * Tag / MovingRect.DefaultWidth + X;
				drawY = (Y - BaseY) * Tag / MovingRect.DefaultWidth + Y;
				// Adds a trail puff every third frame.
				if (GameMain.FrameCount % 3 == 0)
				{
					BattleScene.BombList.AddTrail(drawX, drawY, 1);
				}
				// A hit is checked only once Tag has caught up with FlyTime.
				if (Tag == target.FlyTime && target.CheckHitBy(this))
				{
					finished = true;
				}
			}
		}
		Move();
		if (lifeTime > 0)
		{
			lifeTime--;
		}
	}
	/// <summary>
	/// Recomputes the projected point, because Tag may have changed since Step, and queues a 5-unit
	/// line along the heading.
	/// </summary>
	public void Draw(GuiPainter rHandler)
	{
		if (kind == FLY_SWORD_SIMPLE)
		{
			drawX = (X - BaseX) * Tag / MovingRect.DefaultWidth + X;
			drawY = (Y - BaseY) * Tag / MovingRect.DefaultWidth + Y;
			int toX = drawX + (5 * GameUtil.Cos(heading) >> 10);
			int toY = drawY + (5 * GameUtil.Sin(heading) >> 10);
			ObjectList lineQueue = new ObjectList();
			rHandler.QueueLine(drawX, drawY, toX, toY, 16777215, ref lineQueue);
		}
	}
}
internal class SkillMonster : Player
{
	public const sbyte SkillIdle = 1;
	public const sbyte SkillCharge = 2;
	public const sbyte SkillRelease = 3;
	public const sbyte SkillRecover = 4;
	/// <summary>
	/// OnUpdate tests State against these values as bare numbers. State 22 appears only in the
	/// movement block.
	/// </summary>
	public const sbyte Gather = 20;
	public const sbyte Sweep = 21;
	public const sbyte Leap = 22;
	public const sbyte Latch = 23;
	public const sbyte Pull = 24;
	public const sbyte Drop = 25;
	/// <summary>
	/// Where the partner is dropped in state 25.
	/// </summary>
	public int TargetX;
	public int TargetY;
	/// <summary>
	/// Where the monster walks back to after reaching the leap destination in state 22.
	/// </summary>
	public int ReturnX;
	public int ReturnY;
	public int Angle2;
	/// <summary>
	/// Index into PlayerManager.Players of the carried partner.
	/// </summary>
	public sbyte PartnerIndex;
	public EffectData Effect;
	public int[] SweepFrames;
	public int[] ChargeFrames;
	public int[] GatherFrames;
	public int[] WalkFrames;
	public int[] PullFrames;
	/// <summary>
	/// Counts ticks spent in state 4 or 8 and resets in any other state.
	/// </summary>
	private int timeLoop;
	/// <summary>
	/// Succeeds only for in-range indices, a holder that is a type 1 SkillMonster, and an existing
	/// target. The holder faces the target, enters sweep state 21 and pauses the Clock. StepSweep
	/// resumes the Clock when the sweep ends.
	/// </summary>
	public static bool TryBindPartner(int holderIndex, int target)
	{
		if (PlayerManager.Players == null || holderIndex < 0 || holderIndex >= PlayerManager.Players.Length || target < 0 || target >= PlayerManager.Players.Length)
		{
			return false;
		}
		SkillMonster holder = PlayerManager.Players[holderIndex] as SkillMonster;
		Player targetCl = PlayerManager.Players[target];
		if (holder == null || holder.MonsterType != 1 || targetCl == null)
		{
			return false;
		}
		holder.FaceSide(targetCl.PosX);
		holder.State = 21;
		Clock.Pause();
		return true;
	}
	/// <summary>
	/// Lets the landing effects fire once per fall. Restart sets it again.
	/// </summary>
	private bool clearMissed = true;
	/// <summary>
	/// Width and Height come from the loaded effect. Type 1 gets no PullFrames, and type 2 gets no
	/// SweepFrames or GatherFrames; those stay null. Other types get no frame tables at all.
	/// Repeated entries hold one frame for two table steps.
	/// </summary>
	public SkillMonster(sbyte type)
	{
		MonsterType = type;
		LoadEffect(type);
		Direction = 2;
		DefaultDirection = 2;
		switch (type)
		{
		case 1:
			IdleFrames = new int[4]
			{
				0,
				0,
				1,
				1
			};
			SwingFrames = new int[8]
			{
				1,
				1,
				2,
				2,
				3,
				3,
				2,
				2
			};
			AimFrames = new int[8]
			{
				1,
				1,
				2,
				2,
				3,
				3,
				2,
				2
			};
			SweepFrames = new int[3]
			{
				5,
				6,
				7
			};
			ChargeFrames = new int[3]
			{
				1,
				9,
				10
			};
			GatherFrames = new int[12]
			{
				0,
				0,
				8,
				8,
				0,
				0,
				8,
				8,
				0,
				0,
				8,
				8
			};
			WalkFrames = new int[4]
			{
				1,
				1,
				11,
				11
			};
			break;
		case 2:
			IdleFrames = new int[4]
			{
				0,
				1,
				2,
				1
			};
			SwingFrames = new int[4]
			{
				0,
				1,
				2,
				1
			};
			AimFrames = new int[4]
			{
				0,
				1,
				2,
				1
			};
			ChargeFrames = new int[6]
			{
				3,
				3,
				4,
				4,
				5,
				5
			};
			WalkFrames = new int[4]
			{
				0,
				0,
				7,
				7
			};
			PullFrames = new int[8]
			{
				0,
				0,
				1,
				1,
				2,
				2,
				5,
				5
			};
			break;
		}
		EffectFrame = 0;
	}
	/// <summary>
	/// Dereferences Effect, so it must not be called when Effect is already null. Afterwards OnDraw
	/// skips rendering.
	/// </summary>
	public void ReleaseEffect()
	{
		Effect.Texture = null;
		Effect = null;
	}
	/// <summary>
	/// Type 2 uses effect 30 and every other type uses 28. With uiScale 2, type 2 loads
	/// "/effect/30/x2.png". Load errors are swallowed, so Effect is still non-null and Width and
	/// Height take whatever it holds.
	/// </summary>
	public void LoadEffect(sbyte type)
	{
		Effect = null;
		Effect = new EffectData();
		int EFFECT_id = 28;
		switch (type)
		{
		case 1:
			EFFECT_id = 28;
			break;
		case 2:
			EFFECT_id = 30;
			break;
		}
		string effectPath = "/effect/" + EFFECT_id.ToString() + "/data";
		try
		{
			Effect.LoadLegacy(effectPath);
			Effect.Texture = GameMain.LoadImageFile("/effect/" + EFFECT_id.ToString() + "/x" + GuiPainter.uiScale.ToString() + ".png");
		}
		catch (System.Exception)
		{
		}
		EffectFrame = 0;
		Width = Effect.Width;
		Height = Effect.Height;
	}
	/// <summary>
	/// Each table entry is held for frameDelay ticks: 3, or 6 at a high frame rate. With 4 walk
	/// frames and delay 3, the counter runs 1 to 11 over indices 0 to 3. At 12 it resets and the
	/// frame is left unchanged for that tick. Walking loops.
	/// </summary>
	public void StepWalk()
	{
		int frameDelay = !Screen2.HasHighFrameRate() ? 3 : 6;
		AnimCounter++;
		if (AnimCounter >= WalkFrames.Length * frameDelay)
		{
			AnimCounter = 0;
			return;
		}
		Frame = WalkFrames[AnimCounter / frameDelay];
	}
	/// <summary>
	/// Plays the charge table once, then returns to state 0.
	/// </summary>
	public void StepCharge()
	{
		int frameDelay = !Screen2.HasHighFrameRate() ? 3 : 6;
		AnimCounter++;
		if (AnimCounter >= ChargeFrames.Length * frameDelay)
		{
			AnimCounter = 0;
			State = 0;
			return;
		}
		Frame = ChargeFrames[AnimCounter / frameDelay];
	}
	/// <summary>
	/// When the pull table ends, the state becomes drop (25) and the partner unit is selected if it
	/// still exists. The last frame is kept on that tick.
	/// </summary>
	public void StepPull()
	{
		int frameDelay = !Screen2.HasHighFrameRate() ? 3 : 6;
		AnimCounter++;
		if (AnimCounter >= PullFrames.Length * frameDelay)
		{
			AnimCounter = 0;
			State = 25;
			if (PlayerManager.Players[PartnerIndex] != null)
			{
				BattleScene.ActorCommands.SelectUnit(PartnerIndex);
				return;
			}
		}
		else
		{
			Frame = PullFrames[AnimCounter / frameDelay];
		}
	}
	/// <summary>
	/// Plays the gather table once, then returns to state 0.
	/// </summary>
	public void StepGather()
	{
		int frameDelay = !Screen2.HasHighFrameRate() ? 3 : 6;
		AnimCounter++;
		if (AnimCounter >= GatherFrames.Length * frameDelay)
		{
			AnimCounter = 0;
			State = 0;
			return;
		}
		Frame = GatherFrames[AnimCounter / frameDelay];
	}
	/// <summary>
	/// Ending the sweep resumes the Clock paused by TryBindPartner.
	/// </summary>
	public void StepSweep()
	{
		int frameDelay = !Screen2.HasHighFrameRate() ? 3 : 6;
		AnimCounter++;
		if (AnimCounter >= SweepFrames.Length * frameDelay)
		{
			Clock.Resume();
			AnimCounter = 0;
			State = 0;
			return;
		}
		Frame = SweepFrames[AnimCounter / frameDelay];
	}
	/// <summary>
	/// Starts a fall at speed 15 and re-arms the landing effects.
	/// </summary>
	public void Restart()
	{
		FallSpeed = 15;
		clearMissed = true;
		IsFalling = true;
	}
	public override void OnUpdate()
	{
		UpdateSmoke();
		// While smoking, two puffs are spawned every third tick until SmokeCount runs out.
		// SmokeAge stops counting at 25.
		if (IsSmoking)
		{
			if (SmokeCount > 0)
			{
				if (SmokeCount % 3 == 0)
				{
					SpawnSmoke(0, PosX - 6, PosY + 3);
					SpawnSmoke(2, PosX + 6, PosY + 3);
				}
				SmokeCount--;
			}
			if (SmokeAge < 25)
			{
				SmokeAge++;
			}
		}
		AnimateHp();
		switch (MonsterType)
		{
		case 1:
			if (State == 4 || State == 8)
			{
				timeLoop++;
			}
			else
			{
				timeLoop = 0;
			}
			switch (State)
			{
			// Holds frame 0 for 50 ticks, then plays the charge, which ends in state 0.
			case 4:
				if (timeLoop > 50)
				{
					StepCharge();
				}
				else
				{
					Frame = 0;
				}
				break;
			// Walks for 50 ticks, then drops back to state 0.
			case 8:
				if (timeLoop > 50)
				{
					State = 0;
				}
				else
				{
					StepWalk();
				}
				break;
			case 20:
				StepGather();
				break;
			case 21:
				StepSweep();
				break;
			default:
				Frame = 0;
				break;
			}
			break;
		case 2:
			if (State == 4 || State == 8)
			{
				timeLoop++;
			}
			else
			{
				timeLoop = 0;
			}
			switch (State)
			{
			case 4:
				if (timeLoop > 50)
				{
					StepCharge();
				}
				else
				{
					Frame = 0;
				}
				break;
			case 8:
				if (timeLoop > 50)
				{
					State = 0;
				}
				else
				{
					StepWalk();
				}
				break;
			// Pins the partner to the monster each tick at PosY + 20, offset 15 in x (+15 when
			// Direction is 2, otherwise -15).
			case 23:
				if (PlayerManager.Players[PartnerIndex] != null)
				{
					Player partner = PlayerManager.Players[PartnerIndex];
					int holdX = Direction != 2 ? PosX - 15 : PosX + 15;
					partner.DestX = holdX;
					partner.PosX = holdX;
					partner.PreciseX = holdX;
					partner.DestY = PosY + 20;
					partner.PosY = PosY + 20;
				}
				PlayIdleFrames();
				break;
			case 24:
				StepPull();
				if (PlayerManager.Players[PartnerIndex] != null)
				{
					Player partner = PlayerManager.Players[PartnerIndex];
					int holdX = Direction != 2 ? PosX - 15 : PosX + 15;
					partner.DestX = holdX;
					partner.PosX = holdX;
					partner.PreciseX = holdX;
					partner.DestY = PosY + 20;
					partner.PosY = PosY + 20;
				}
				break;
			// Moves the partner 40 units per tick along the angle to TargetX,TargetY, snapping
			// each axis once it is within 40. On arrival every position field is synced, effect 7
			// is spawned, the Clock resumes and the state returns to 0.
			case 25:
				if (PlayerManager.Players[PartnerIndex] != null)
				{
					Player partner = PlayerManager.Players[PartnerIndex];
					int speed = 40;
					Angle2 = GameUtil.Atan2Degrees(TargetX - partner.PosX, TargetY - partner.PosY);
					if (MathHelper.Abs(TargetX - partner.PosX) <= speed)
					{
						partner.PosX = TargetX;
					}
					else
					{
						partner.PosX = partner.PosX + (speed * GameUtil.Cos(Angle2) >> 10);
					}
					if (MathHelper.Abs(TargetY - partner.PosY) <= speed)
					{
						partner.PosY = TargetY;
					}
					else
					{
						partner.PosY = partner.PosY + (speed * GameUtil.Sin(Angle2) >> 10);
					}
					partner.PreciseX = partner.PosX;
					if (TargetX == partner.PosX && TargetY == partner.PosY)
					{
						partner.PosX = TargetX;
						partner.PreciseX = TargetX;
						partner.DestX = TargetX;
						partner.MoveX = TargetX;
						partner.SyncX = (short) TargetX;
						partner.DestY = TargetY;
						partner.PosY = TargetY;
						partner.MoveY = TargetY;
						partner.SyncY = (short) TargetY;
						new VisualEffect(TargetX, TargetY, (sbyte) 7);
						Clock.Resume();
						State = 0;
					}
				}
				break;
			default:
				PlayIdleFrames();
				break;
			}
			break;
		}
		// Outside state 1, PreciseX follows PosX. In state 1 the movement block below drives PosX
		// from PreciseX instead.
		if (State != 1)
		{
			PreciseX = PosX;
		}
		if (HasMoveTarget && !IsAiControlled() && !IsFrozen && !IsLocked)
		{
			// Arrival means an exact match, or a match within 2 units when LooseMatch is set.
			if (GameUtil.Abs(MoveX - PosX) == 0 && !LooseMatch || GameUtil.Abs(PosX - MoveX) <= 2 && LooseMatch)
			{
				if (GameUtil.Abs(MoveY - PosY) == 0 && !LooseMatch || GameUtil.Abs(MoveY - PosY) <= 2 && LooseMatch)
				{
					if (IsWalking || State == 1 || State == 0)
					{
						State = 0;
						PlayIdleFrames();
					}
				}
			}
			if (MoveX < PosX && !IsFalling)
			{
				TurnTo(2);
			}
			else if (MoveX > PosX && !IsFalling)
			{
				TurnTo(0);
			}
			// When only Y differs, the monster jumps straight to MoveY while idle.
			if (MoveX == PosX && MoveY != PosY && State == 0 && !IsFalling)
			{
				PosY = MoveY;
			}
		}
		// A pending fall waits until ShootingController is no longer active.
		if (PendingFall && !ShootingController.IsActive)
		{
			IsFalling = true;
			PendingFall = false;
			HasFallen = true;
		}
		// Fall speed drops by one each tick before it is applied: a Restart at 15 first moves PosY
		// by 14, then 13, and so on.
		if (FallSpeed > 0)
		{
			FallSpeed--;
		}
		if (IsFalling)
		{
			PosY -= FallSpeed;
			UpdateFalling();
			// Landing is detected when UpdateFalling clears IsFalling. Three dust effects, a
			// screen shake and a Clock resume then fire once.
			if (!IsFalling && clearMissed)
			{
				new VisualEffect(PosX - 20, PosY + 10, (sbyte) 1);
				new VisualEffect(PosX, PosY + 10, (sbyte) 1);
				new VisualEffect(PosX + 20, PosY + 10, (sbyte) 1);
				CursorController.ShakeMode = 2;
				clearMissed = false;
				Clock.Resume();
			}
		}
		if (!ItemUsed && OwnerSlot == BattleScene.LocalSlot)
		{
			ClampAimToBounds();
		}
		// Glows for 20 ticks, with a sparkle every other frame, then sets GameMain.IsCountingDown.
		if (IsGlowing)
		{
			GlowTimer++;
			if (GlowTimer == 20)
			{
				GlowTimer = 0;
				IsGlowing = false;
				GameMain.IsCountingDown = true;
			}
			if (GameMain.FrameCount % 2 == 0)
			{
				new VisualEffect(GameUtil.RandomRange(PosX - 10, PosX + 10), GameUtil.RandomRange(PosY - 20, PosY + 2), (sbyte) 10);
			}
		}
		// The movement below runs only in states 1, 22 or 23, or while a move is requested.
		if (State != 1 && !MoveRequested && State != 22 && State != 23)
		{
			return;
		}
		// Player-controlled monsters only detect arrival at DestX,DestY while walking.
		if (!IsAiControlled())
		{
			if ((GameUtil.Abs(PosX - DestX) == 0 && !LooseMatch || GameUtil.Abs(PosX - DestX) <= 2 && LooseMatch) && (GameUtil.Abs(PosY - DestY) == 0 && !LooseMatch || GameUtil.Abs(PosY - DestY) <= 2 && LooseMatch) && IsWalking)
			{
				IsWalking = false;
				State = 0;
				GameUtil.Log("DA TOI NOI DA TOI NOI DA TOI NOI x= " + PosX.ToString() + "y = " + PosY.ToString());
				Clock.Resume();
			}
		}
		else
		{
			if (!GameMain.StateFlag8 || OwnerSlot != GameBootstrap2.Navigator.OwnerSlot || BattleScene.AimState == 5 || BattleScene.AimState == 6)
			{
				if (!HasMoveTarget)
				{
					return;
				}
			}
			// Step of 5 units per tick, or 12 during leap and carry. PreciseX 100 toward DestX 130
			// becomes 105 and faces Direction 0.
			float absovlute = 5f;
			if (State == 22 || State == 23)
			{
				absovlute = 12f;
			}
			IsRunning = false;
			if (MathHelper.Abs((int) (DestX - PreciseX)) <= absovlute)
			{
				PreciseX = DestX;
			}
			else if (DestX - PreciseX > absovlute)
			{
				PreciseX += absovlute;
				Direction = 0;
				IsWalkAnim = true;
			}
			else if (DestX - PreciseX < absovlute)
			{
				PreciseX -= absovlute;
				Direction = 2;
				IsWalkAnim = true;
			}
			if (MathHelper.Abs(DestY - PosY) <= absovlute)
			{
				PosY = DestY;
				MoveY = PosY;
			}
			else if (DestY - PosY > absovlute)
			{
				PosY += (int) absovlute;
				MoveY = PosY;
				IsWalkAnim = true;
			}
			else if (ClimbHeight < ClimbLimit)
			{
				MoveY = PosY;
				PosY -= (int) absovlute;
				IsWalkAnim = true;
			}
			PosX = (int) PreciseX;
			// On arrival, leap (22) turns into carry (23) back to ReturnX,ReturnY, and carry turns
			// into pull (24) starting from PullFrames[0]. States 24 and 25 are left as they are.
			// Any other state resumes the Clock and goes idle.
			if (PosX == DestX && PosY == DestY && !HoldPosition)
			{
				DestX = PosX;
				DestY = PosY;
				GameUtil.Log("|||||||||||||||| send move " + MoveRequested.ToString() + " " + State.ToString());
				MoveRequested = false;
				if (GameMain.StateFlag8)
				{
					IsWalkAnim = false;
				}
				switch (State)
				{
				case 24:
				case 25:
					return;
				case 22:
					State = 23;
					FaceSide(ReturnX);
					DestX = ReturnX;
					DestY = ReturnY;
					return;
				case 23:
					Direction = DefaultDirection;
					State = 24;
					AnimCounter = 0;
					Frame = PullFrames[0];
					return;
				}
				Clock.Resume();
				State = 0;
			}
		}
	}
	/// <summary>
	/// The effect is mirrored unless Direction is 0. HP text is hidden from other owners and teams
	/// when HideHpFromEnemies is set. Exceptions are swallowed, so a draw error skips this monster
	/// for the frame.
	/// </summary>
	public override void OnDraw(GuiPainter painter)
	{
		try
		{
			if (DisplayMode != 2 && Effect != null && IsLoaded)
			{
				Effect.Render(painter, Frame, PosX, PosY, Direction == 0 ? 0 : 1, 2);
				if (!HideHpFromEnemies || OwnerSlot == BattleScene.LocalSlot || PlayerManager.GetCurrentPlayer()?.Team == Team)
				{
					DrawDamageText(painter, MonsterType == 2 ? 112 : 72);
				}
				DrawDamageChange(painter);
				DrawSmoke(painter);
			}
		}
		catch (System.Exception)
		{
		}
	}
	/// <summary>
	/// The HP change is Hp minus PreviousHp: 80 against 100 draws "-20" in WarningText. Losses are
	/// drawn only when the current screen is not GameScreenView. Once Hp reaches TargetHp, the text
	/// hides after 30 more ticks.
	/// </summary>
	private void DrawDamageChange(GuiPainter rHandler)
	{
		if (!ShowDamage)
		{
			return;
		}
		rHandler.SetColor(16711680);
		int dis = Hp - PreviousHp;
		TextStyle color = dis <= 0 ? TextStyle.WarningText : TextStyle.GoodText;
		if (dis != 0)
		{
			if (dis > 0 || !ReferenceEquals(GameMain.CurrentScreen, GameMain.GameScreenView))
			{
				int dy = MonsterType == 2 ? 155 : 110;
				color.DrawString(rHandler, (dis <= 0 ? string.Empty : "+") + dis.ToString(), PosX, PosY - dy, GuiPainter.AlignCenterY | GuiPainter.AlignCenterX, TextStyle.DefaultText);
			}
		}
		if (Hp == TargetHp)
		{
			DamageTimer++;
			if (DamageTimer > 30)
			{
				DamageTimer = 0;
				ShowDamage = false;
				DamageText = string.Empty;
				GameMain.IsCountingDown = true;
			}
		}
	}
}
internal class ClanEmblem
{
	public string ClanName;
	public short ClanId;
	public int Mark;
	public int Rank;


	/// <summary>
	/// Sends an empty action carrying ClanId, cast to sbyte, and appends the emblem to ClanImages.
	/// </summary>
	public static void Unregister(ClanEmblem ci)
	{
		ServerMessenger.GetInstance().SendEmptyAction((sbyte) ci.ClanId);
		ClanImages.Add(ci);
	}

	// vClanImage
	public static ObjectList ClanImages = new ObjectList("vClanImage");
	public static KeyedStore ClanCache = new KeyedStore();
	/// <summary>
	/// Linear scan that returns the first emblem with a matching ClanId, or null.
	/// </summary>
	public static ClanEmblem FindById(sbyte id)
	{
		for (int si = 0; si < ClanImages.GetCount(); si++)
		{
			ClanEmblem ci = (ClanEmblem) ClanImages.GetAt(si);
			if (ci.ClanId == id)
			{
				return ci;
			}
		}
		return null;
	}
	public static bool ExistsId(int id)
	{
		for (int si = 0; si < ClanImages.GetCount(); si++)
		{
			if (((ClanEmblem) ClanImages.GetAt(si)).ClanId == id)
			{
				return true;
			}
		}
		return false;
	}
}
public class ChatBubble
{
	public int MessageId;
	public int Kind;
	public int Time;
	public string Sender;
	public long Timestamp;
	public int Color;
	public string[] Lines;
	public sbyte Layout;
	public sbyte Tone;
	private int timeRemove;
	public int ReadCount;
	public int MaxReads;
	public string[] Extra;


	// v Message
	public static ObjectList Messages = new ObjectList("v Message");

	/// <summary>
	/// An entry with the same MessageId is replaced, either at the same index or at the front, and
	/// the method returns before the cap check. During the scan, entries whose ReadCount has
	/// reached a non-zero MaxReads are removed and the index steps back. A new message is appended
	/// when type is -1, otherwise inserted first. Beyond 20 entries the last one is dropped.
	/// </summary>
	public static void Push(ChatBubble msg, int type, bool beginFirstPos)
	{
		for (int si = 0; si < Messages.GetCount(); si++)
		{
			ChatBubble m = (ChatBubble) Messages.GetAt(si);
			if (m.MessageId == msg.MessageId)
			{
				Messages.RemoveItem(m);
				if (!beginFirstPos)
				{
					Messages.InsertAt(msg, si);
					return;
				}
				Messages.InsertAt(msg, 0);
				return;
			}
			if (m.MaxReads != 0 && m.ReadCount == m.MaxReads)
			{
				Messages.RemoveItem(m);
				si--;
			}
		}
		if (type == -1)
		{
			Messages.Add(msg);
		}
		else
		{
			Messages.InsertAt(msg, 0);
		}
		if (Messages.GetCount() > 20)
		{
			Messages.RemoveAt(Messages.GetCount() - 1);
		}
	}
	public void Draw(GuiPainter rHandler, int x, int y, bool hightLight)
	{
		TextStyle colorFriend = hightLight ? TextStyle.SelectedText : TextStyle.DefaultText;
		if (Tone == 0)
		{
			colorFriend = hightLight ? TextStyle.SelectedText : TextStyle.WarningText;
		}
		else if (Tone == 1)
		{
			colorFriend = hightLight ? TextStyle.SelectedText : TextStyle.GoodText;
		}
		else if (Tone == 2)
		{
			colorFriend = hightLight ? TextStyle.SelectedText : TextStyle.InfoText;
		}
		// Kind 0 shows the sender, the first line (with "..." if more lines follow) and the
		// elapsed time, so Lines must not be empty. Highlighting overrides the Tone colour.
		if (Kind == 0)
		{
			colorFriend.DrawString(rHandler, Sender, x + 3, y + 1, 0, !hightLight ? null : TextStyle.DefaultText);
			if (Layout == 0)
			{
				(!hightLight ? TextStyle.BodyText : TextStyle.BrightText).DrawString(rHandler, Lines[0] + (Lines.Length <= 1 ? string.Empty : "..."), x + 3, y + 11, 0);
			}
			else
			{
				(!hightLight ? TextStyle.BodyText : TextStyle.BrightText).DrawString(rHandler, Lines[0] + (Lines.Length <= 1 ? string.Empty : "..."), x + 3, y + 11, 0);
			}
			(hightLight ? TextStyle.BrightText : TextStyle.TimeText).DrawString(rHandler, FormatUtils.FormatDurationPh(timeRemove) + " " + Strings.TimeAgo(), x + GameMain.Menu.ContentWidth - 3, y + 1, TextStyle.AlignRight);
		}
		if (Kind == 2)
		{
			colorFriend.DrawString(rHandler, Sender, x + 3, y + 1, 0);
			(!hightLight ? TextStyle.HintText : TextStyle.BrightText).DrawString(rHandler, Strings.InviteLabel(), x + 3, y + 11, 0);
		}
	}
	public void OnEvent(int cmd, object cl)
	{
	}
	/// <summary>
	/// Elapsed seconds since Timestamp: 125000 ms with Timestamp 100 gives 25. Timestamp 0 leaves
	/// the value unchanged.
	/// </summary>
	public void UpdateElapsed()
	{
		if (Timestamp != 0)
		{
			timeRemove = (int) (Clock.CurrentTimeMillis() / 1000L - Timestamp);
		}
	}
}
internal class GridPoint2
{
	public int GridX;
	public int GridY;
}
public class DialogText
{
	public int Id;
	public short Level;
	public short Job;
	public short Rank;
	public string Title;
	public sbyte Type;
	public string Body;
	public int Gold;
	public int Points;
	public int Cost;
	public int Count;
	public string Note;
	/// <summary>
	/// Maps 0, 1 and 2 to class names and returns an empty string for any other value.
	/// </summary>
	public static string LabelFor(int ClassCase)
	{
		switch (ClassCase)
		{
		case 0:
			return Strings.FirstClassName();
		case 1:
			return Strings.SecondClassName();
		}
		if (ClassCase == 2)
		{
			return Strings.ThirdClassName();
		}
		return string.Empty;
	}
}
