/*
 * Routes touch and key input to menus, camera dragging, target picking and tap-to-move, advances
 * NPCs, effects, countdowns and timers each Update, and draws the map, units and HUD. HandleInput
 * either lets ActionHud take the input in GUI mode or runs HandleScaledInput, which checks corner
 * hot zones, map picks, camera drag and double taps in that order before the base screen's
 * handling. Much of the state is static and shared with other screens: NpcList,
 * PlayerManager.Minions, the map layers, ActionState and the chest sprite. Buttons created here
 * come back through perform with an action code, which sends server requests, switches screens or
 * closes dialogs. While IsInMenu is set, a 3x3 chest menu opened by OpenSlotMenu takes over both
 * input and drawing.
 */
using System;

/// <summary>
/// Implements IActionHandler so that every MenuButton built here with this as handler calls perform
/// with its action code and attached object.
/// </summary>
public class MainScene : Screen2 , IActionHandler
{
    /// <summary>
    /// In GUI mode ActionHud gets the input first; a true return means it consumed the event, and
    /// nothing else runs this frame.
    /// </summary>
    public override void HandleInput()
    {
        if(InterfaceRenderer.GuiEnabled && !IsInMenu && ActionHud.HandleInput())
        {
            return;
        }
        // With any menu, dialog or scene open the handler runs directly; only the plain world view
        // is passed through CameraZoom.RunWithScaledScreen.
        if (IsInMenu || GameMain.Menu.isActive || GameMain.ActiveDialog != null || GameMain.Scene.IsOpen)
        {
            HandleScaledInput();
            return;
        }
        CameraZoom.RunWithScaledScreen(new System.Action(HandleScaledInput));
    }
    /// <summary>
    /// The order of checks matters: a hot zone returns at once, and a map pick clears
    /// IsPointerStill so the same tap cannot also trigger tap-to-move further down.
    /// </summary>
    private void HandleScaledInput()
    {
        // Nothing runs without a selected object, since later steps call its ProcessInput and read
        // its flags.
        if (PlayerManager.GetSelectedObject() == null)
        {
            return;
        }
        // While the chest menu is open it takes all input, and the world below gets none.
        if (IsInMenu)
        {
            HandleSlotMenuInput();
            return;
        }
        // These corner hot zones exist only without the GUI mode. Each one clears GameMain.IsPointerReleased so
        // the same touch is not reused as a map tap further down.
        if(!InterfaceRenderer.GuiEnabled && GameMain.IsPointerReleased)
        {
            // The 30x30 zone at (ScreenWidth - 30, 20) matches the chat icon and counter that Draw
            // paints while ChatStartIndex is above zero; tapping it opens the menu on its clan
            // tab.
            if (GameMain.Menu.ChatStartIndex > 0 && !GameMain.Menu.isActive && GameMain.IsTouchInArea(GameMain.ScreenWidth - 30, 20, 30, 30) && GameMain.IsPointerStill)
            {
                GameMain.IsPointerStill = false;
                GameMain.Menu.ShowClanTab();
                GameMain.Menu.Enter();
                GameMain.IsPointerReleased = false;
                return;
            }
            // The 26x66 strip in the top-left corner opens settings; ActionState 3 selects
            // HudPositions[3] = (13, 9), where Draw paints the focus highlight on touch devices.
            if(GameMain.IsTouchInArea(0 , 0 , 26 , 66) && !GameMain.Menu.isActive)
            {
                GameMain.Menu.ShowSettingsTab();
                GameMain.Menu.Enter();
                ActionState = 3;
                GameMain.IsPointerReleased = false;
                return;
            }
            // The 35x20 top-right zone opens the chat entry dialog unless a dialog (GameMain.ActiveDialog)
            // is already up. The touch is consumed either way.
            if (GameMain.IsTouchInArea(Screen2.ScreenWidth - 35  , 0 , 35 , 20) == true)
            {
                if(GameMain.ActiveDialog == null)
                {
                    // The chat dialog's OK button carries action 1, which perform routes to
                    // ProcessChatInput, and Close carries action 4, which only clears the dialog.
                    GameMain.CardEntry = new CardEntryDialog();
                    GameMain.CardEntry.SetupSerialEntry("Chat" , new MenuButton(Strings.Ok() , this , 1 , null) , new MenuButton(Strings.Close() , this , 4 , null), ArtSprite.AnyText, false);
                    GameMain.CardEntry.SwitchToMe();
                    if (GameMain.IsTouchDevice && GuiPainter.uiScale > 1)
                    {
                        GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
                    }
                    // On Windows Phone the field switches to native input and gets its own OK
                    // button with the same action 1.
                    if (Platform.isWindowsPhone)
                    {
                        GameMain.CardEntry.PrimaryField.SetNativeInput(true);
                        GameMain.CardEntry.PrimaryField.DoneButton = new MenuButton(Strings.Ok() , this , 1 , null);
                    }
                    // ActionState 1 selects HudPositions[1] = (ScreenWidth - 14, 10), next to the
                    // zone just tapped.
                    ActionState = 1;
                }
                GameMain.IsPointerReleased = false;
                return;
            }
        }
        if(GameMain.IsPointerStill == true)
        {
            // Map picking adds the view offset to the touch to get world coordinates. A hit clears
            // GameMain.IsPointerStill so later handlers do not treat the touch as fresh.
            for (int i = 0; i < NpcList.GetCount(); i++)
            {
                // The first NPC whose TrySelect accepts the world point ends this scan, but the
                // minion scan below still runs, because it does not test IsPointerStill.
                Npc vNpc = (Npc)NpcList.GetAt(i);
                if (vNpc.TrySelect(GameMain.TouchX + CursorController.ViewX, GameMain.TouchY + CursorController.ViewY))
                {
                    GameMain.IsPointerStill = false;
                    break;
                }
            }
            // The minion scan covers 100 slots and skips the local unit (IsSelf); the first hit
            // ends it.
            for (int i = 0; i < 100; i++)
            {
                if (PlayerManager.Minions[i] != null && !PlayerManager.Minions[i].IsSelf && PlayerManager.Minions[i].SelectUnderCursor(GameMain.TouchX + CursorController.ViewX , GameMain.TouchY + CursorController.ViewY))
                {
                    GameMain.IsPointerStill = false;
                    break;
                }
            }
        }
        // The selected unit reads its own input before the camera logic; while it is aiming
        // (IsDraggingAim) or holding fire, the camera drag below is skipped.
        PlayerManager.GetSelectedObject().ProcessInput();
        // ActionState 4, 5 and 6 stop input here, so the camera drag, double tap, settings key and
        // base handling are all skipped in those states.
        if(ActionState == 5 || ActionState == 6 || ActionState == 4)
        {
            return;
        }
        if(GameMain.IsTouchDevice)
        {
            if (PlayerManager.GetSelectedObject().IsDraggingAim || PlayerManager.GetSelectedObject().IsFireHeld)
            {
                return;
            }
            // IsTouched marks a new press and is cleared once read, so the start point is recorded
            // once per press and dragSteps restarts at zero.
            if(GameMain.IsTouched)
            {
                GameMain.IsTouched = false;
                dragSteps = 0;
                lastTouchX = (touchStartX = GameMain.TouchX);
                lastTouchY = (touchStartY = GameMain.TouchY);
            }
            // Each held frame moves the camera by the finger's change since the previous frame
            // with the sign flipped: a move from x 100 to 110 gives i = 10 and VelX drops by 10.
            // Mode 9 marks a free camera drag.
            if(GameMain.IsPointerDown)
            {
                int i = GameMain.TouchX - lastTouchX;
                int y = GameMain.TouchY - lastTouchY;
                idleFrames = 0;
                CursorController.CurrentMode = 9;
                lastTouchX = GameMain.TouchX;
                lastTouchY = GameMain.TouchY;
                dragSteps ++;
                CursorController.VelX -= i;
                CursorController.VelY -= y;
            }
            // After release in drag mode, the camera waits until idleFrames passes 25, that is 26
            // frames without a press, and then returns to tracking the unit.
            if(CursorController.CurrentMode == 9 && !GameMain.IsPointerDown)
            {
                idleFrames ++;
                if(idleFrames > 25)
                {
                    idleFrames = 0;
                    CursorController.TrackUnit();
                }
            }
            // Tap-to-move stores a world-space target in ert and eru. esw starts the marker, which
            // Update clears after 8 frames. The tap is consumed even when IsTapMoveBlocked blocks the move.
            if (PlayerManager.GetSelectedObject().IsAiControlled() && GameMain.IsPointerReleased && GameMain.IsPointerStill)
            {
                if (!PlayerManager.GetSelectedObject().IsTapMoveBlocked)
                {
                    // The target is in world coordinates: a tap at screen x 50 with ViewX 300
                    // walks the unit to x 350.
                    PlayerManager.GetSelectedObject().TargetX = GameMain.TouchX + CursorController.ViewX;
                    PlayerManager.GetSelectedObject().TargetY = GameMain.TouchY + CursorController.ViewY;
                    PlayerManager.GetSelectedObject().ShowMoveMarker = true;
                    PlayerManager.GetSelectedObject().State = 1;
                    PlayerManager.GetSelectedObject().IsWalkingToTarget = true;
                    CursorController.TrackUnit();
                }
                GameMain.IsPointerReleased = false;
            }
        }
        // Double tap runs after the drag logic and before the base handler; when it sees a release
        // it clears IsPointerReleased, so later handlers see none.
        HandleDoubleTap();
        // Key slot 12 opens the settings tab; ClearInputState resets the input flags before
        // returning.
        if (GameMain.KeyPressed[12])
        {
            GameMain.Menu.ShowSettingsTab();
            GameMain.Menu.Enter();
            Screen2.ClearInputState();
            return;
        }
        // Reached only when nothing above returned; the base screen then handles its own keys and
        // buttons.
        base.HandleInput();
    }
    /// <summary>
    /// Tap timing works in Clock.CurrentTimeMillis units. A second tap within 300 of the first picks a target.
    /// Once 300 have passed since the last tap, HandleLongPress runs, unless holdHandled is set.
    /// </summary>
    private void HandleDoubleTap()
    {
        // With a dialog open or no selection, the pending tap time is left as it is.
        if (GameMain.ActiveDialog != null || PlayerManager.GetSelectedObject() == null)
        {
            return;
        }
        // LongPressStartTime is 0 while no tap is pending; the first release sets it, and a second
        // tap or expiry clears it.
        long tnanoseg = Clock.CurrentTimeMillis();
        // Example: a first release at t = 1000 stores 1000; at t = 1301 with no second release,
        // this branch clears the timer, marks the touch as not new, and with holdHandled unset
        // calls HandleLongPress and clears IsPointerStill.
        if (LongPressStartTime != 0 && tnanoseg - LongPressStartTime > 300)
        {
            LongPressStartTime = 0;
            GameMain.IsTouched = false;
            if (!holdHandled)
            {
                HandleLongPress();
                GameMain.IsPointerStill = false;
            }
        }
        if (GameMain.IsPointerReleased)
        {
            // A second release at t = 1200 gives 200 < 300 and selects. With no pending tap the
            // difference is the full clock reading, so unless that reading is below 300 the else
            // branch starts a new wait.
            if (tnanoseg - LongPressStartTime < 300)
            {
                LongPressStartTime = 0;
                SelectAtTouch();
            }
            else
            {
                // The view offset at the first tap is stored, so SelectAtTouch maps the second tap
                // with that same offset even if the camera moved in between.
                LongPressStartTime = tnanoseg;
                pressViewX = CursorController.ViewX;
                pressViewY = CursorController.ViewY;
            }
            GameMain.IsPointerReleased = false;
        }
    }
    private void HandleLongPress()
    {
    }
    private void SelectAtTouch()
    {
        // Turns the touch into a world point using the view offset saved at the first tap
        // (pressViewX, pressViewY), not the current one.
        int num = GameMain.TouchX + pressViewX;
        int num2 = GameMain.TouchY + pressViewY;
        for (int i = 0; i < PlayerManager.Minions.Length; i++)
        {
            // Each unit's hit box is 20 wide and 40 tall, spanning PosX - 10 to PosX + 10 and PosY
            // - 40 to PosY. Every hit retargets and opens that unit's target menu, so with
            // overlaps the last match wins.
            if (PlayerManager.Minions[i] != null && GameUtil.PointInRect(num, num2, PlayerManager.Minions[i].PosX - 10, PlayerManager.Minions[i].PosY - 40, 20, 40))
            {
                PlayerManager.GetSelectedObject().TargetPlayer = PlayerManager.Minions[i];
                PlayerManager.GetSelectedObject().TargetNpc = null;
                // TargetIndex holds the Minions slot for a player target but the NPC's Id for an
                // NPC target.
                PlayerManager.GetSelectedObject().TargetIndex = i;
                PlayerManager.Minions[i].OpenTargetMenu();
            }
        }
        // NPCs are scanned after players, so when boxes overlap, an NPC hit replaces the player
        // target set above.
        for (int i = 0; i < NpcList.GetCount(); i++)
        {
            Npc vNpc = (Npc)NpcList.GetAt(i);
            if (vNpc != null && GameUtil.PointInRect(num, num2, vNpc.PosX - 10, vNpc.PosY - 40, 20, 40))
            {

                PlayerManager.GetSelectedObject().TargetPlayer = null;
                PlayerManager.GetSelectedObject().TargetNpc = vNpc;
                PlayerManager.GetSelectedObject().TargetIndex = vNpc.Id;
                vNpc.OpenTargetMenu();
            }
        }
    }
    /// <summary>
    /// Expects a selected object, since it reads ShowMoveMarker without a null check. Per frame it
    /// moves the background, steps NPCs, timers, effects and countdowns, then units, bombs and
    /// effects, and updates the camera last.
    /// </summary>
    public override void Update()
    {
        BackgroundRenderer.MoveClouds();
        BackgroundRenderer.MoveSunRays();
        // Every NPC gets its OnUpdate call here, before the timers and unit updates below.
        for (int i = 0; i < NpcList.GetCount(); i++)
        {
            ((Npc)NpcList.GetAt(i)).OnUpdate();
        }
        // ActionState -1 and 4 never expire here; any other state lasts until StatusTimer passes
        // 10, that is 11 updates, and then the HUD highlight is cleared to -1.
        if (ActionState != -1 && ActionState != 4)
        {
            StatusTimer++;
            if (StatusTimer > 10)
            {
                StatusTimer = 0;
                ActionState = -1;
            }
        }
        // While the move marker is shown, esq is reset on every update; Draw picks one of two
        // marker frames from markerFrame % 2.
        if (PlayerManager.GetSelectedObject().ShowMoveMarker)
        {
            PlayerManager.GetSelectedObject().esq = false;
            markerFrame++;
            if (markerFrame > 7)
            {
                markerFrame = 0;
                PlayerManager.GetSelectedObject().ShowMoveMarker = false;
            }
        }
        TickCooldown();
        UpdateFade();
        // animFrame steps only on even frame counts and cycles 0 to 5, so a full cycle takes 12
        // frames.
        if (GameMain.FrameCount % 2 == 0)
        {
            animFrame++;
            if (animFrame > 5)
            {
                animFrame = 0;
            }
        }
        for (int i = 0; i < Effects.Length; i++)
        {
            if (Effects[i] != null)
            {
                if (Effects[i].IsVisible)
                {
                    Effects[i] = null;
                }
                else
                {
                    Effects[i].Step();
                }
            }
        }
        // Countdowns on Player and on Overlays each tick once per update; Draw later shows the
        // Player ones as badges.
        for (int i = 0; i < Player.Countdowns.GetCount(); i++)
        {
            ((CountdownEffect)Player.Countdowns.GetAt(i)).Tick();
        }
        for (int i = 0; i < Overlays.GetCount(); i++)
        {
            ((CountdownEffect)Overlays.GetAt(i)).Tick();
        }
        UnitManager.UpdateObjects();
        BattleScene.BombList.Update();
        EffectManager.UpdateAll();
        // The view is updated first and then clamped, with 24 and PixelWidth - 24 as the x bounds
        // and 0 and PixelHeight - 24 as the y bounds, before the zoom is clamped.
        cursor.UpdateView();
        CursorController.ClampView(24, TileMap.PixelWidth - 24, 0, TileMap.PixelHeight - 24);
        CameraZoom.ClampZoom();
    }
    /// <summary>
    /// Raises fadeAlpha by 5 per update up to 100: from 0 it takes 20 updates, and any value above
    /// 100 is pulled back to 100.
    /// </summary>
    private void UpdateFade()
    {
        if (fadeAlpha < 100)
        {
            fadeAlpha += 5;
        }
        if (fadeAlpha > 100)
        {
            fadeAlpha = 100;
        }
    }

    /// <summary>
    /// Runs once before the type is first used: it creates the shared NPC list and starts
    /// ActionState at -1, so no HUD highlight shows.
    /// </summary>
    static MainScene()
    {
        MainScene.NpcList = new ObjectList("vNpc");
        MainScene.bubbleCooldownMax = 140;
        MainScene.ActionState = -1;
    }
    /// <summary>
    /// Builds the per-scene unit manager, effect slots and cursor, and rebuilds the shared tables;
    /// the chest texture and sheet are static and are loaded only when they are still null.
    /// </summary>
    public MainScene()
    {
        // Maps the six animation steps of a chest (slotFrames 0 to 5) to three tiles, two steps
        // each: step 3 shows tile 1 and step 5 shows tile 2.
        chestFrames = new int[]
        {
            0,
            0,
            1,
            1,
            2,
            2
        };
        if (ChestTexture == null)
        {
            ChestTexture = GameMain.LoadImage("/gui/chest.png");
        }
        if (ChestSprite == null)
        {
            ChestSprite = new TileSheet(ChestTexture, 32, 32);
        }
        UnitManager = new PlayerManager();
        UnitManager.AllocateBuffers();
        // Creating the scene gives PlayerManager.Minions a new array of MaxPlayers slots, all
        // starting empty.
        PlayerManager.Minions = new Player[PlayerManager.MaxPlayers];
        // Up to 100 missiles can be active at once; a null slot is free.
        Effects = new HomingMissile[100];
        resetCounter = 0;
        CursorController.CurrentMode = 1;
        cursor = new CursorController();
        CursorController.TrackUnit();
        if (GameMain.IsTouchDevice)
        {
            hudTopY = 0;
            hudBottomY = -BattleScene.ItemBarOffset + 22;
        }
        else
        {
            hudTopY = 0;
            hudBottomY = Screen2.ScreenHeight-26+BattleScene.ItemBarOffset+4;
        }
        // HudPositions is indexed by ActionState and gives the screen point of the focus highlight
        // in Draw, fixed from the screen size at construction. Entries 12 to 15 are empty, so only
        // states 0 to 11 have a position.
        BattleScene.HudPositions = new int[][]
        {
            new int[]
            {
                Screen2.ScreenWidth - 58,
                12
            },
            new int[]
            {
                Screen2.ScreenWidth - 14,
                10
            },
            new int[]
            {
                Screen2.ScreenWidth - 16,
                12
            },
            new int[]
            {
                13,
                9
            },
            new int[]
            {
                Screen2.ScreenWidth - 19,
                Screen2.ScreenHeight - 17
            },
            new int[]
            {
                17,
                Screen2.ScreenHeight - 17
            },
            new int[]
            {
                49,
                Screen2.ScreenHeight - 17
            },
            new int[]
            {
                Screen2.ScreenWidth - 58,
                12
            },
            new int[]
            {
                Screen2.ScreenWidth - 20,
                Screen2.ScreenHeight - 53
            },
            new int[]
            {
                Screen2.ScreenWidth - 50,
                Screen2.ScreenHeight - 40
            },
            new int[]
            {
                Screen2.ScreenWidth - 17,
                12
            },
            new int[]
            {
                29,
                130
            },
            new int[0],
            new int[0],
            new int[0],
            new int[0]
        };
    }
    /// <summary>
    /// Resets the bomb list and reloads the tile assets and base map; the item map is loaded only
    /// while the background renderer is enabled, and Draw skips it otherwise.
    /// </summary>
    public void LoadMap()
    {
        BackgroundRenderer.LoadBackground(15);
        BattleScene.BombList = new BombManager();
        resetCounter = 0;
        TileMap.LoadAssets();
        MapLayer = new TileMap();
        MapLayer.Load("map0");
        SceneDecor.Initialize();
        if (!BackgroundRenderer.IsDisabled)
        {
            ItemMapLayer = new TileMap();
            ItemMapLayer.Load("itemmap0");
        }
    }
    /// <summary>
    /// Linear scan that returns the first NPC with that Id, or null when none matches.
    /// </summary>
    public static Npc FindNpcById(short num)
    {
        for (int i = 0; i < MainScene.NpcList.GetCount(); i++)
        {
            Npc vNpc = (Npc)MainScene.NpcList.GetAt(i);
            if (vNpc.Id == num)
            {
                return vNpc;
            }
        }
        return null;
    }
    /// <summary>
    /// Cycles the selected unit's target. num is the current target, which is a Minions slot while
    /// a player is targeted and an NPC Id otherwise; the return value uses the same two meanings,
    /// or -1 when nothing is found.
    /// </summary>
    public int SelectNextTarget(int num)
    {
        // With no target index set and NPCs present, the player target is dropped so the NPC
        // branch below is taken.
        if (PlayerManager.GetSelectedObject().TargetIndex == -1 && MainScene.NpcList.GetCount() > 0)
        {
            PlayerManager.GetSelectedObject().TargetPlayer = null;
        }
        if (PlayerManager.GetSelectedObject().TargetPlayer != null)
        {
            // The next player is the first slot after num that is filled, is not the selected unit
            // and is not in State 5; if none remains, targeting moves to the first NPC.
            for (int i = 0; i < 100; i++)
            {
                if (i > num && PlayerManager.Minions[i] != null && PlayerManager.Minions[i] != PlayerManager.GetSelectedObject() && PlayerManager.Minions[i].State != 5)
                {
                    PlayerManager.GetSelectedObject().TargetPlayer = PlayerManager.Minions[i];
                    PlayerManager.GetSelectedObject().TargetNpc = null;
                    return i;
                }
            }
            if (MainScene.NpcList.GetCount() > 0)
            {
                Npc vNpc = (Npc)MainScene.NpcList.GetAt(0);
                PlayerManager.GetSelectedObject().TargetNpc = vNpc;
                PlayerManager.GetSelectedObject().TargetPlayer = null;
                return (int)vNpc.Id;
            }
        }
        else
        {
            // num2 stays 0 when num matches no NPC Id, so the scan below then picks the NPC at
            // list position 1.
            int num2 = 0;
            if (MainScene.NpcList.GetCount() == 0)
            {
                return -1;
            }
            if (num == -1 || MainScene.NpcList.GetCount() == 1)
            {
                Npc vNpc2 = (Npc)MainScene.NpcList.GetAt(0);
                PlayerManager.GetSelectedObject().TargetNpc = vNpc2;
                PlayerManager.GetSelectedObject().TargetPlayer = null;
                return (int)vNpc2.Id;
            }
            // Finds the list position of the current NPC. With NPC Ids 7, 9 and 12, num = 9 gives
            // position 1 and returns 12, while num = 12 is the last position and targeting moves
            // on to players.
            for (int j = 0; j < MainScene.NpcList.GetCount(); j++)
            {
                if ((int)((Npc)MainScene.NpcList.GetAt(j)).Id == num)
                {
                    num2 = j;
                    break;
                }
            }
            if (num2 == MainScene.NpcList.GetCount() - 1)
            {
                // From the last NPC the player scan starts again at slot 0; with no eligible
                // player it wraps to the first NPC.
                for (int i = 0; i < 100; i++)
                {
                    if (PlayerManager.Minions[i] != null && PlayerManager.Minions[i] != PlayerManager.GetSelectedObject() && PlayerManager.Minions[i].State != 5)
                    {
                        PlayerManager.GetSelectedObject().TargetPlayer = PlayerManager.Minions[i];
                        PlayerManager.GetSelectedObject().TargetNpc = null;
                        return i;
                    }
                }
                if (MainScene.NpcList.GetCount() > 0)
                {
                    Npc vNpc3 = (Npc)MainScene.NpcList.GetAt(0);
                    PlayerManager.GetSelectedObject().TargetNpc = vNpc3;
                    PlayerManager.GetSelectedObject().TargetPlayer = null;
                    return (int)vNpc3.Id;
                }
            }
            else
            {
                for (int j = 0; j < MainScene.NpcList.GetCount(); j++)
                {
                    if (j > num2)
                    {
                        Npc vNpc3 = (Npc)MainScene.NpcList.GetAt(j);
                        PlayerManager.GetSelectedObject().TargetNpc = vNpc3;
                        PlayerManager.GetSelectedObject().TargetPlayer = null;
                        return (int)vNpc3.Id;
                    }
                }
            }
        }
        return -1;
    }
    /// <summary>
    /// Returns -1 without an active quest, the RankTable entry for the quest's CurrentStep when
    /// that step is inside the table, and 0 for a step past its end.
    /// </summary>
    public static sbyte GetRankIndex()
    {
        sbyte result = 0;
        if (GameBootstrap2.Navigator.Quest == null)
        {
            result = -1;
        }
        else if (GameBootstrap2.Navigator.Quest.CurrentStep <= MainScene.RankTable.Length - 1)
        {
            result = (sbyte)MainScene.RankTable[(int)GameBootstrap2.Navigator.Quest.CurrentStep];
        }
        return result;
    }
    /// <summary>
    /// Picks the NPC closest to the selected unit. The first non-null NPC sets the baseline and
    /// only a strictly smaller distance replaces it, so ties keep the earlier NPC. Returns its Id,
    /// or clears both targets and returns -1 when there are no NPCs.
    /// </summary>
    public int SelectNearestTarget()
    {
        int result = 0;
        int num = 0;
        int num2 = 0;
        Player fd = PlayerManager.GetSelectedObject();
        for (int i = 0; i < NpcList.GetCount(); i++)
        {
            Npc vNpc = (Npc)MainScene.NpcList.GetAt(i);
            if (vNpc != null)
            {
                result++;
                // IntegerSqrt of the squared offsets gives the distance: a unit at (0, 0) and NPCs
                // at (30, 40) and (0, 50) are both 50 apart, so the first NPC is kept.
                int num3 = MathHelper.Abs(MathHelper.IntegerSqrt((fd.PosX - vNpc.PosX) * (fd.PosX - vNpc.PosX) + (fd.PosY - vNpc.PosY) * (fd.PosY - vNpc.PosY)));
                if (result == 1)
                {
                    num = num3;
                    num2 = i;
                }
                else if (num3 < num)
                {
                    num = num3;
                    num2 = i;
                }
            }
        }
        if (result > 0)
        {
            PlayerManager.GetSelectedObject().TargetNpc = (Npc)NpcList.GetAt(num2);
            PlayerManager.GetSelectedObject().TargetPlayer = null;
            return (int)((Npc)NpcList.GetAt(num2)).Id;
        }
        PlayerManager.GetSelectedObject().TargetPlayer = null;
        PlayerManager.GetSelectedObject().TargetNpc = null;
        return -1;
    }
    /// <summary>
    /// num4 is the Minions slot the missile heads for; -1 means no target, and nothing is launched.
    /// The missile starts at the selected unit's position.
    /// </summary>
    public void SpawnEffect(sbyte num, int num2, int num3, int num4)
    {
        if (num4 == -1)
        {
            return;
        }
        int slot = 0;
        for (int i = 0; i < Effects.Length; i++)
        {
            if (Effects[i] == null)
            {
                slot = i;
                break;
            }
        }
        Effects[slot] = new HomingMissile();
        Effects[slot].Launch(num, PlayerManager.GetSelectedObject().PosX, PlayerManager.GetSelectedObject().PosY, 0, PlayerManager.Minions[num4]);
    }
    public void OnViewportChanged(int num, int num2)
    {
    }
    /// <summary>
    /// Counts filled Minions slots and returns one less: three filled slots give 2, and none gives
    /// -1.
    /// </summary>
    public int CountPlayers()
    {
        int num = 0;
        for (int i = 0; i < PlayerManager.Minions.Length; i++)
        {
            if (PlayerManager.Minions[i] != null)
            {
                num++;
            }
        }
        return num - 1;
    }
    /// <summary>
    /// Draws the four corner icons, each with its own alignment flag set for the corner it is drawn
    /// at.
    /// </summary>
    public void DrawBorders(GuiPainter g, int num, int num2)
    {
        g.DrawIconAt(BattleScene.MoveIcon, 0, Screen2.ScreenHeight, GameUtil.FlagSetE, false);
        g.DrawIconAt(BattleScene.ShotIcon, Screen2.ScreenWidth, Screen2.ScreenHeight, GameUtil.FlagSetF, false);
        g.DrawIconAt(BattleScene.FunctionIcon, Screen2.ScreenWidth, 0, GameUtil.FlagSetC, false);
        g.DrawIconAt(BattleScene.ListImage, 0, 0, 0, false);
    }
    /// <summary>
    /// Draws a 50-pixel background bar, then the colored bar clipped to LevelProgress &gt;&gt; 1
    /// pixels: progress 60 shows 30 pixels and 100 fills all 50. ResetTranslation runs after
    /// drawing.
    /// </summary>
    public static void DrawPlayerHud(GuiPainter g, int num, int num2)
    {
        int num3 = GameBootstrap2.Navigator.LevelProgress;
        BattleScene.DrawBorderBar(BattleScene.LineBack0, BattleScene.LineBack1, BattleScene.LineBack2, (float)num, (float)num2, 50, g);
        g.SetClip(num, num2, num3 >> 1, 7);
        BattleScene.DrawBorderBar(BattleScene.LineColor00, BattleScene.LineColor01, BattleScene.LineColor02, (int)num, (int)num2, g);
        GameMain.ResetTranslation(g);
    }
    /// <summary>
    /// Same layout as DrawPlayerHud, but with Energy as the fill and the second color set: Energy
    /// 40 shows 20 of the 50 pixels.
    /// </summary>
    public static void DrawAvengerHud(GuiPainter g, int num, int num2)
    {
        int num3 = GameBootstrap2.Navigator.Energy;
        BattleScene.DrawBorderBar(BattleScene.LineBack0, BattleScene.LineBack1, BattleScene.LineBack2, (float)num, (float)num2, 50, g);
        g.SetClip(num, num2, num3 >> 1, 7);
        BattleScene.DrawBorderBar(BattleScene.LineColor20, BattleScene.LineColor21, BattleScene.LineColor22, (int)num, (int)num2, g);
        GameMain.ResetTranslation(g);
    }
    /// <summary>
    /// Money sits 50 pixels left of screen center and the badge count 40 pixels right of it, both
    /// at y 2, with each value 22 pixels right of its icon.
    /// </summary>
    public void DrawCurrencies(GuiPainter g)
    {
        TextStyle jh = TextStyle.YellowValue;
        TextStyle jh2 = TextStyle.BlackListText;
        int num = GameMain.HalfWidth;
        int num2 = 2;
        g.DrawIconAt(ActionMenu.IconMoney, num - 50, num2, 0, false);
        jh.DrawString(g, GameBootstrap2.Navigator.MoneyText, num - 28, num2 + 2, 0, jh2);
        num2 = 2;
        g.DrawIconAt(ActionMenu.BadgeTexture, num + 40, num2, 0, false);
        jh.DrawString(g, GameBootstrap2.Navigator.BadgeText, num + 62, num2 + 2, 0, jh2);
    }
    /// <summary>
    /// Resets all chest state for a new opening: nine closed slots, no choice made and no reveal.
    /// Key devices get a button with action 33 that opens the selected chest; touch devices get one
    /// with action 32 that closes the menu, since they choose by tapping a chest.
    /// </summary>
    public void OpenSlotMenu()
    {
        if (!GameMain.IsTouchDevice)
        {
            slotMenuButton = new MenuButton("Mở", this, 33, null);
        }
        else
        {
            slotMenuButton = new MenuButton("Đóng", this, 32, null);
        }
        slotMenuButton.IsHovered = true;
        slotMenuButton.PosX = GameMain.ScreenWidth / 2 - Screen2.ButtonWidth / 2;
        int num = 3;
        int num2 = 32;
        // Shift binds after subtraction, so this is (ScreenHeight - 96) >> 1, the grid's top. At
        // height 240 that is 72, and the button goes at 182, 14 pixels below the 96-pixel grid.
        int num3 = Screen2.ScreenHeight - num2 * num >> 1;
        slotMenuButton.PosY = num3 + 110;
        IsInMenu = true;
        slotChosen = false;
        revealing = false;
        revealTimer = 0;
        slotStates = new int[9];
        slotFrames = new int[9];
        slotItems = new Item[9];
        if (GameMain.IsTouchDevice)
        {
            // Touch starts with no cell selected, so no focus marker shows; on key devices
            // SelectedCell keeps its previous value.
            SelectedCell = -1;
        }
        CenterButton = slotMenuButton;
    }
    /// <summary>
    /// Copies the first nine items into the chest slots. Call it after OpenSlotMenu, which replaces
    /// slotItems with a new empty array; hgo needs at least nine entries.
    /// </summary>
    public void SetMenuItems(Item[] hgo)
    {
        for (int i = 0; i < 9; i++)
        {
            slotItems[i] = hgo[i];
        }
    }
    private void HandleSlotMenuInput()
    {
        // keyHighlightTimer counts down one per call and stops at 0; key presses set it to 50,
        // which keeps the key-selected chest shaking in DrawSlotMenu.
        keyHighlightTimer--;
        if (keyHighlightTimer < 0)
        {
            keyHighlightTimer = 0;
        }
        if (GameMain.IsTouchDevice)
        {
            if (slotMenuButton != null && slotMenuButton.TryHandleClick())
            {
                slotMenuButton.Execute();
            }
        }
        else
        {
            base.HandleInput();
        }
        // Once a chest finishes opening, revealing starts a 30-call wait. After that, revealTimer
        // stays at 31 and each call opens the next closed chest, so the rest open one per call in
        // slot order.
        if (revealing)
        {
            revealTimer++;
            if (revealTimer > 30)
            {
                revealTimer = 31;
                for (int i = 0; i < 9; i++)
                {
                    if (slotStates[i] == 0)
                    {
                        slotStates[i] = 1;
                        break;
                    }
                }
            }
        }
        // Slot states are 0 closed, 1 opening and 2 open. An opening chest advances one frame per
        // call and is open after frame 5, and that starts the reveal of the others.
        for (int i = 0; i < 9; i++)
        {
            if (slotStates[i] == 1)
            {
                slotFrames[i]++;
                if (slotFrames[i] > 5)
                {
                    slotFrames[i] = 5;
                    slotStates[i] = 2;
                    revealing = true;
                }
            }
        }
        // Once a chest is chosen, key and touch selection stop, but the animations above keep
        // running.
        if (slotChosen)
        {
            return;
        }
        // Key 2 moves one row back and key 8 one row forward, wrapping: from cell 1, key 2 gives
        // -2 + 9 = 7. Keys 4 and 6 move by one cell and wrap across rows, so key 4 from cell 0
        // goes to 8. Each key flag is cleared once used.
        if (GameMain.KeyPressed[2])
        {
            keyHighlightTimer = 50;
            SelectedCell -= 3;
            if (SelectedCell < 0)
            {
                SelectedCell += 9;
            }
            GameMain.KeyPressed[2] = false;
        }
        if (GameMain.KeyPressed[8])
        {
            keyHighlightTimer = 50;
            SelectedCell += 3;
            if (SelectedCell > 8)
            {
                SelectedCell -= 9;
            }
            GameMain.KeyPressed[8] = false;
        }
        if (GameMain.KeyPressed[4])
        {
            keyHighlightTimer = 50;
            SelectedCell--;
            if (SelectedCell < 0)
            {
                SelectedCell = 8;
            }
            GameMain.KeyPressed[4] = false;
        }
        if (GameMain.KeyPressed[6])
        {
            keyHighlightTimer = 50;
            SelectedCell++;
            if (SelectedCell > 8)
            {
                SelectedCell = 0;
            }
            GameMain.KeyPressed[6] = false;
        }
        int num = 3;
        int num2 = 3;
        int num3 = 32;
        // Same centering as DrawSlotMenu: at width 320 the grid starts at x = (320 - 96) >> 1 =
        // 112.
        int num4 = Screen2.ScreenWidth - num3 * num >> 1;
        int num5 = Screen2.ScreenHeight - num3 * num2 >> 1;
        int num6 = num4;
        for (int i = 0; i < num2; i++)
        {
            num4 = num6;
            for (int j = 0; j < num; j++)
            {
                // A still release inside a 32x32 cell picks it (row i and column j give cell j +
                // 3i), starts its opening, asks the server for info and consumes the touch.
                if (GameMain.IsPointerReleased && GameMain.IsTouchInArea(num4, num5 + i * num3, num3, num3) && GameMain.IsPointerStill)
                {
                    SelectedCell = j + i * 3;
                    slotStates[SelectedCell] = 1;
                    GameMain.IsPointerStill = false;
                    GameMain.IsPointerReleased = false;
                    ServerMessenger.GetInstance().SendRequestInfo();
                    Toast.ShowStatus();
                    slotChosen = true;
                    return;
                }
                num4 += num3;
            }
        }
    }

    /// <summary>
    /// Draws the panel, then each chest with its animation tile, its shake and focus marker, and,
    /// once it is open, its item.
    /// </summary>
    public void DrawSlotMenu(GuiPainter g)
    {
        int num = 3;
        int num2 = 3;
        int num3 = 32;
        int num4 = Screen2.ScreenWidth - num3 * num >> 1;
        int num5 = Screen2.ScreenHeight - num3 * num2 >> 1;
        int num6 = num4;
        Screen2.DrawAltFramedPanel(g, num4 - 3, num5 + 1, 106, 106);
        for (int i = 0; i < num2; i++)
        {
            num4 = num6;
            for (int j = 0; j < num; j++)
            {
                int num7 = j + i * 3;
                int num8 = 0;
                // An opening chest, or the key-selected one while keyHighlightTimer runs on a key
                // device, is shifted by 0, 1 or -1 pixel as FrameCount % 3 cycles, which makes it
                // shake.
                if (slotStates[num7] == 1 || (!GameMain.IsTouchDevice && keyHighlightTimer > 0 && SelectedCell == num7))
                {
                    if (GameMain.FrameCount % 3 == 0)
                    {
                        num8 = 0;
                    }
                    else if (GameMain.FrameCount % 3 == 1)
                    {
                        num8 = 1;
                    }
                    else
                    {
                        num8 = -1;
                    }
                }
                MainScene.ChestSprite.DrawTile(chestFrames[slotFrames[num7]], num4 + num8, num5 + i * num3, 0, 0, g, false);
                // The focus marker shows when FrameCount % 5 is 3 or 4, two frames in five, so it
                // blinks.
                if (num7 == SelectedCell && GameMain.FrameCount % 5 > 2)
                {
                    g.DrawIconAt(BattleScene.FocusImage, num4 + 1 + 15, num5 + i * num3 + 5 + 15, 3, false);
                }
                if (slotStates[num7] == 2)
                {
                    Item hq = slotItems[num7];
                    if (hq != null)
                    {
                        SpriteCache.DrawUnit(g, hq, num4 + 16, num5 + i * num3 + 16, 0, 3, true);
                        // The enchant number is drawn only when it is above 1.
                        if (slotItems[num7].Enchant > 1)
                        {
                            TextStyle.SmallBlack.DrawString(g, slotItems[num7].Enchant + string.Empty, num4 + 22, num5 + i * num3 + 30, 2, TextStyle.WhiteText);
                        }
                    }
                }
                num4 += num3;
            }
        }
        slotMenuButton.Draw(g);
    }
    /// <summary>
    /// Static, but each constructor call assigns a new array with the same six values.
    /// </summary>
    static int[] chestFrames;
    /// <summary>
    /// num is an object index for PlayerManager.GetObjectAt, and -1 skips the bubble. Either way
    /// the shared cooldown is started at bubbleCooldownMax (140) when it is idle, and TickCooldown
    /// lowers it by one per Update.
    /// </summary>
    public void ShowSpeechBubble(int num, string str)
    {
        if (num != -1)
        {
            Player fd = PlayerManager.GetObjectAt((int)num);
            if (fd != null)
            {
                SpeechBubble2 el = new SpeechBubble2();
                el.ShowAnchored(90, fd, str);
            }
        }
        if (MainScene.bubbleCooldown == 0)
        {
            MainScene.bubbleCooldown = MainScene.bubbleCooldownMax;
        }
    }
    /// <summary>
    /// Saves GUI.matrix first and restores it in finally, so the zoom matrix does not carry into
    /// later drawing even when an exception escapes.
    /// </summary>
    public override void Draw(GuiPainter g)
    {
        UnityEngine.Matrix4x4 matrix = UnityEngine.GUI.matrix;
        
        try
        {
            g.SetColor(0);
            g.FillRect(0, 0, Screen2.ScreenWidth, Screen2.ScreenHeight, false);
            if (!SceneDecor.IsEnabled)
            {
                BackgroundRenderer.DrawBackground(g);
            }
            if (!GameMain.Menu.isActive)
            {
                GameMain.NotifyHeaderLayers(g);
            }
            // From here until the matrix is restored, drawing is in zoomed world space with the
            // view offset applied.
            CameraZoom.ApplyZoomMatrix();
            CursorController.ApplyViewOffset(g);
            // With SceneDecor enabled, the banner and unit shadows replace the tile map; otherwise
            // the tiles and, when enabled, the item layer are drawn.
            if (SceneDecor.IsEnabled)
            {
                SceneDecor.DrawBanner(g);
                for (int i = 0; i < MainScene.NpcList.GetCount(); i++)
                {
                    Npc vNpc = (Npc)MainScene.NpcList.GetAt(i);
                    if (vNpc != null && !vNpc.Hidden)
                    {
                        SceneDecor.DrawShadow(g, vNpc.PosX, vNpc.PosY);
                    }
                }
                for (int i = 0; i < PlayerManager.Minions.Length; i++)
                {
                    if (PlayerManager.Minions[i] != null)
                    {
                        SceneDecor.DrawShadow(g, PlayerManager.Minions[i].PosX, PlayerManager.Minions[i].PosY);
                    }
                }
            }
            else
            {
                if (MapLayer != null)
                {
                    MainScene.MapLayer.DrawTiles(g);
                }
                if (!BackgroundRenderer.IsDisabled && ItemMapLayer != null)
                {
                    MainScene.ItemMapLayer.DrawItems(g);
                }
            }
            if (MainScene.NpcList.GetCount() > 0)
            {
                for (int i = 0; i < MainScene.NpcList.GetCount(); i++)
                {
                    Npc vNpc = (Npc)MainScene.NpcList.GetAt(i);
                    if (vNpc != null)
                    {
                        vNpc.OnDraw(g);
                    }
                }
            }
            for (int i = 0; i < Effects.Length; i++)
            {
                if (Effects[i] != null)
                {
                    Effects[i].Draw(g);
                }
            }
            
            // Units are drawn after NPCs and missiles so they appear on top; leaves and the move
            // marker come after the units.
            MainScene.UnitManager.DrawObjects(g);
            SceneDecor.DrawLeaves(g);
            if (PlayerManager.GetSelectedObject() != null && PlayerManager.GetSelectedObject().ShowMoveMarker)
            {
                g.DrawIconAt(BattleScene.SmallFrames[markerFrame % 2], PlayerManager.GetSelectedObject().TargetX, PlayerManager.GetSelectedObject().TargetY, 3, false);
            }
            // Every entry of GameMain.Layers except GameMain.Banner is rendered here in world
            // space.
            for (int num2 = 0; num2 < GameMain.Layers.GetCount(); num2++)
            {
                if (GameMain.Layers.GetAt(num2) != GameMain.Banner)
                {
                    ((Entity)GameMain.Layers.GetAt(num2)).Render(g);
                }
            }
            EffectManager.DrawBehind(g);
            EffectManager.DrawFront(g);
            EffectManager.DrawOverlay(g);
            EffectManager.DrawTop(g);
            BattleScene.BombList.Draw(g);
            // Restoring the matrix and cancelling the graphics offset switch back to screen space
            // for the HUD, and SetClip resets the clip to the full screen.
            UnityEngine.GUI.matrix = matrix;
            g.AddOffset(-g.GetOffsetX(), -g.GetOffsetY());
            g.SetClip(0, 0, Screen2.ScreenWidth, Screen2.ScreenHeight);
            if (!InterfaceRenderer.GuiEnabled)
            {
                DrawCurrencies(g);
            }
            for (int i = 0; i < Player.Countdowns.GetCount(); i++)
            {
                CountdownEffect hw = (CountdownEffect)Player.Countdowns.GetAt(i);
                if (hw != null)
                {
                    // Badges sit 24 pixels apart, starting 32 pixels right of the current player's
                    // x at y 55: the third badge (i = 2) is at x + 80.
                    hw.DrawBadge(g, PlayerManager.GetCurrentPlayer().PosX + 32 + i * 24, 55);
                }
            }
            if (GameMain.IsTouchDevice&& !InterfaceRenderer.GuiEnabled)
            {
                DrawBorders(g, (Screen2.ScreenWidth >> 1) + 70, Screen2.ScreenHeight - 25);
            }
            else if (!InterfaceRenderer.GuiEnabled && UnitManager.IsActivePlayerLocal())
            {
                g.DrawIcon(BattleScene.ListImage, 0, 0, 35, 20, 1, 0, Screen2.ScreenHeight - 20, 0, false);
            }
            // The focus highlight uses HudPositions[ActionState]; because Update clears
            // ActionState after 11 frames, the highlight only briefly marks the last control used.
            if (!InterfaceRenderer.GuiEnabled && GameMain.IsTouchDevice && ActionState != -1 && CursorController.CurrentMode != 0)
            {
                g.DrawIconAt(BattleScene.FocusImage, BattleScene.HudPositions[ActionState][0], BattleScene.HudPositions[ActionState][1], 3, false);
            }
            if (!InterfaceRenderer.GuiEnabled && GameMain.Menu.ChatStartIndex > 0 && !GameMain.Menu.isActive)
            {
                g.DrawIconAt(BossRoomScreen.ChatIcon, GameMain.ScreenWidth-5, 25, (int)((GuiPainter.AlignMiddle | GuiPainter.AlignRight)), false);
                TextStyle.YellowBold11.DrawString(g, GameMain.Menu.ChatStartIndex + string.Empty, GameMain.ScreenWidth - 28, 27, 1, TextStyle.BlackText);
            }
            // In GUI mode the ActionHud overlay is drawn except while the chest menu is open; the
            // chest menu is drawn last, so it sits above everything else.
            if (InterfaceRenderer.GuiEnabled && !IsInMenu)
            {
                ActionHud.DrawOverlay(g);
            }
            if (IsInMenu)
            {
                DrawSlotMenu(g);
            }
        }
        catch(System.Exception e)
        {
            e.ToString();
            throw;
        }
        finally
        {
            UnityEngine.GUI.matrix = matrix;
        }
    }
    /// <summary>
    /// Lowers the shared bubble cooldown by one per call and stops at 0.
    /// </summary>
    public static void TickCooldown()
    {
        if (MainScene.bubbleCooldown > 0)
        {
            MainScene.bubbleCooldown--;
        }
    }
    /// <summary>
    /// Non-empty text is sent with SendTradeName. The text "dis" also calls FormatUtils.ResetSession. The dialog
    /// is cleared in every case.
    /// </summary>
    public void ProcessChatInput()
    {
        string text = GameMain.CardEntry.PrimaryField.GetText();
        if (!text.Equals(string.Empty))
        {
            ServerMessenger.GetInstance().SendTradeName(text);
        }
        if (text.Equals("dis"))
        {
            FormatUtils.ResetSession();
        }
        GameMain.ClearDialog();
    }
    /// <summary>
    /// In GUI mode the key goes to the base handler unless the chat panel has text focus, in which
    /// case it is dropped here.
    /// </summary>
    public void HandleChatRequest(int num)
    {
        if (InterfaceRenderer.GuiEnabled && !IsInMenu)
        {
            if (ChatPanel.IsTextFocused)
            {
                return;
            }
            base.OnKeyDown(num);
            return;
        }
        // Outside GUI mode, a key that is not 10 and not a system code opens the chat dialog when
        // no menu, scene or dialog is open and the cursor mode is not 0; HandleKeyCode then passes
        // that same key to the new dialog.
        if (!GameMain.Scene.IsOpen && !GameMain.Menu.isActive && num != 10 && GameMain.ActiveDialog == null && CursorController.CurrentMode != 0 && CursorController.CurrentMode != 0 && GameMain.ActiveDialog == null && !BossRoomScreen.IsSystemCode(num))
        {
            GameMain.CardEntry.PrimaryField.IsFocused = true;
            GameMain.CardEntry.SetupSerialEntry("Chat" , new MenuButton(Strings.Ok() , this , 1 , null) , new MenuButton(Strings.Close() , this , 4 , null), ArtSprite.AnyText, false);
            GameMain.CardEntry.SwitchToMe();
            GameMain.CardEntry.HandleKeyCode(num);
            if (GameMain.IsTouchDevice && GuiPainter.uiScale > 1)
            {
                GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
            }
        }
        // The base handler receives the key in every non-GUI case, whether or not chat opened.
        base.OnKeyDown(num);
    }
    /// <summary>
    /// Places the selected unit 40 pixels off screen center. With PosX 500 and HalfWidth 160,
    /// Direction 2 gives ViewX 300 and the unit at screen x 200; any other direction gives ViewX
    /// 380 and screen x 120.
    /// </summary>
    public void CenterCameraOnPlayer()
    {
        BossRoomScreen.IsLoadingRoom = false;
        GameMain.ClearDialog();
        if (PlayerManager.GetSelectedObject().Direction == 2)
        {
            CursorController.ViewX = PlayerManager.GetSelectedObject().PosX - 40 - GameMain.HalfWidth;
        }
        else
        {
            CursorController.ViewX = PlayerManager.GetSelectedObject().PosX + 40 - GameMain.HalfWidth;
        }
        // On screens shorter than 200 pixels ViewY is 40 lower, so the unit sits 40 pixels below
        // center.
        CursorController.ViewY = PlayerManager.GetSelectedObject().PosY - GameMain.HalfHeight - ((GameMain.ScreenHeight < 200) ? 40 : 0);
        CursorController.TrackUnit();
        // The map is loaded only when coming from another screen; map data, battle view textures
        // and sprite slots are cleared after the switch.
        if (GameMain.CurrentScreen != this)
        {
            LoadMap();
        }
        base.SwitchToMe();
        MapManager.ClearAllMapData();
        if (GameMain.GameScreenView != null)
        {
            GameMain.GameScreenView.ResetBattle();
            GameMain.GameScreenView.ReleaseTextures();
        }
        SpriteCache.ClearSlots();
    }
    /// <summary>
    /// Yes carries action 11114, which sends trade action 1 for this player, and No carries 4,
    /// which only closes the dialog. Nothing shows when the Id is not found.
    /// </summary>
    public void ConfirmChallenge(int num)
    {
        Player fd = PlayerManager.FindObjectById(num);
        if (fd != null)
        {
            GameMain.ShowConfirm(fd.NameText + Strings.WantsToTradeSuffix, new MenuButton(Strings.Yes(), this, 11114, fd), new MenuButton(Strings.No(), this, 4, fd));
        }
    }
    /// <summary>
    /// Handles every MenuButton created with this scene. Each code has its own if, and the codes
    /// differ, so a call runs one branch. Several chain: 2 shows a confirm whose Yes is 3, 19
    /// builds a list whose entries all use 23, 28 ends with an OK that is 29, and the chest buttons
    /// use 32 and 33.
    /// </summary>
    public void perform(int num, object obj)
    {
        if (num == 1)
        {
            ProcessChatInput();
        }
        if (num == 2)
        {
            Player fd = (Player)obj;
            // The challenge prompt shows only while the challenger still has a slot in
            // PlayerManager; its Yes (3) sends the confirm.
            if (PlayerManager.FindObjectSlot(fd.Id) != -1)
            {
                GameMain.ShowConfirm("Người chơi " + fd.NameText + " muốn thách đấu với bạn", new MenuButton(Strings.Yes(), this, 3, null), new MenuButton(Strings.No(), this, 4, null));
            }
        }
        if (num == 3)
        {
            ServerMessenger.GetInstance().SendTradeConfirm();
            GameMain.ClearDialog();
        }
        if (num == 4)
        {
            GameMain.ClearDialog();
        }
        if (num == 5)
        {
            GameMain.Menu.CloseMenu();
            GameMain.ClearDialog();
        }
        if (num == 6)
        {
            Player fd2 = (Player)obj;
            if (fd2 != null)
            {
                ServerMessenger.GetInstance().SendTradeAction(0, fd2.Id, -1, -1);
            }
            GameMain.ClearDialog();
        }
        if (num == 7)
        {
            int num2 = PlayerManager.FindObjectSlot(((Player)obj).Id);
            if (num2 != -1)
            {
                ServerMessenger.GetInstance().SendTradeLock((sbyte)num2);
            }
            GameMain.ClearDialog();
        }
        if (num == 11113)
        {
            Player fd3 = (Player)obj;
            if (fd3 != null)
            {
                ServerMessenger.GetInstance().SendTradeAction(0, fd3.Id, -1, -1);
            }
        }
        if (num == 11114)
        {
            GameMain.ClearDialog();
            Player fd4 = (Player)obj;
            if (fd4 == null)
            {
                return;
            }
            ServerMessenger.GetInstance().SendTradeAction(1, fd4.Id, -1, -1);
        }
        // obj holds the chosen index when the button carries one; otherwise the scene's current
        // selection is used.
        if (num == 8)
        {
            int num3 = (obj is int) ? ((int)obj) : GameMain.Scene.SelectedIndex;
            ServerMessenger.GetInstance().SendConfirmMenu((sbyte)num3);
            ChatPopup.Current = null;
        }
        if (num == 9)
        {
            Player fd5 = (Player)obj;
            ServerMessenger.GetInstance().SendTradeValue(fd5.Id, null);
        }
        if (num == 10)
        {
            Player fd6 = (Player)obj;
            if (fd6 != null)
            {
                ServerMessenger.GetInstance().SendFriendAction(1, fd6.Id);
            }
            Toast.ShowStatus();
        }
        if (num == 11)
        {
            ChatPopup.Current = null;
            Toast.ShowStatus();
            ServerMessenger.GetInstance().SendRequestShopData();
        }
        if (num == 12)
        {
            ChatPopup.Current = null;
            Toast.ShowStatus();
            ServerMessenger.GetInstance().SendRequestShopEquip();
        }
        if (num == 13)
        {
            ChatPopup.Current = null;
            if (MainMenu.MenuItems[(int)MainMenu.BaseMenuIndex].Length == 4)
            {
                MainMenu.GetInstance().SelectTab(0);
            }
        }
        if (num == 14)
        {
            ChatPopup.Current = null;
            if (MainMenu.MenuItems[(int)MainMenu.BaseMenuIndex].Length == 4)
            {
                MainMenu.GetInstance().SelectTab(1);
            }
        }
        if (num == 15)
        {
            ChatPopup.Current = null;
            GameMain.Menu.ShowHomeTab();
            GameMain.Menu.Enter();
        }
        if (num == 16)
        {
            ChatPopup.Current = null;
            MainMenu.GetInstance().OpenTeam();
        }
        if (num == 17)
        {
            ChatPopup.Current = null;
            ServerMessenger.GetInstance().SendTopRanking(-1);
            Toast.ShowStatus();
        }
        if (num == 18)
        {
            ChatPopup.Current = null;
            ServerMessenger.GetInstance().SendTradeOpen();
            Toast.ShowStatus();
        }
        // The values 0 to 5 travel as each button's object and come back in action 23.
        if (num == 19)
        {
            ObjectList lf = new ObjectList("menu");
            lf.Add(new MenuButton(Strings.Random(), this, 23, 0));
            lf.Add(new MenuButton("1 VS 1", this, 23, 1));
            lf.Add(new MenuButton("2 VS 2", this, 23, 2));
            lf.Add(new MenuButton("3 VS 3", this, 23, 3));
            lf.Add(new MenuButton("4 VS 4", this, 23, 4));
            lf.Add(new MenuButton("Săn Boss", this, 23, 5));
            GameMain.Scene.Initialize(lf, 0);
        }
        if (num == 20)
        {
            ChatPopup.Current = null;
            // Play is refused while any equipped item has Variant <= 0. A non-zero Mode also needs
            // Energy above 0.
            if (HasBrokenEquipment())
            {
                GameMain.ShowMessage("Cần sửa trang bị trước khi chơi.");
            }
            else
            {
                if (PlayerManager.GetSelectedObject().Mode != 0 && GameBootstrap2.Navigator.Energy <= 0)
                {
                    GameMain.ShowMessage("Năng lượng avenger đã cạn");
                    return;
                }
                // Training starts by switching to the tip screen, setting the redirect and
                // training flags, clearing the chat log and showing a wait message before the
                // request is sent.
                TipScreen.GetInstance().SwitchToMe();
                BossRoomScreen.IsLoadingRoom = false;
                MainMenu.RedirectPending = true;
                BattleScene.IsTrainingMode = true;
                BattleScene.ChatLog.ClearAll();
                GameMain.ShowStatus(Strings.PleaseWait());
                ServerMessenger.GetInstance().SendTraining();
            }
        }
        if (num == 21)
        {
            ChatPopup.Current = null;
            MainMenu.PendingJoin = true;
            ServerMessenger.GetInstance().SendResetAll();
            Toast.ShowStatus();
        }
        if (num == 22)
        {
            ChatPopup.Current = null;
            MainMenu.GetInstance().EnterBase();
        }
        if (num == 23)
        {
            GameMain.Menu.CloseMenu();
            GameMain.ClearDialog();
            ChatPopup.Current = null;
            if (HasBrokenEquipment())
            {
                GameMain.ShowMessage("Cần sửa trang bị trước khi chơi.");
            }
            else
            {
                if (PlayerManager.GetSelectedObject().Mode != 0 && GameBootstrap2.Navigator.Energy <= 0)
                {
                    GameMain.ShowMessage("Năng lượng avenger đã cạn");
                    return;
                }
                // Mode 0 is the random choice: it clears the image cache and asks the server for
                // any room, while 1 to 5 go to MainMenu.EnterMode. Values outside 0 to 5 do
                // nothing more, the dialog being closed already.
                int num2 = (obj is int) ? ((int)obj) : GameMain.Scene.SelectedIndex;
                if (num2 < 0 || num2 > 5)
                {
                    return;
                }
                if (num2 == 0)
                {
                    MapManager.ImageCache.ClearAll();
                    ServerMessenger.GetInstance().SendEmptyRoomRequest(0, -1, null);
                    Toast.ShowStatus();
                }
                else
                {
                    MainMenu.GetInstance().EnterMode((sbyte)num2);
                }
            }
        }
        if (num == 26)
        {
            MainMenu.GetInstance().OpenForumUrl();
        }
        if (num == 27)
        {
            // Sound is toggled and stored as 1 or 0 under "dissound"; turning it off also stops
            // haptics.
            Clock.SoundDisabled = !Clock.SoundDisabled;
            if (Clock.SoundDisabled)
            {
                Haptics.StopAll();
            }
            GameUtil.SaveInt("dissound", (sbyte)(Clock.SoundDisabled ? 1 : 0));
        }
        if (num == 28)
        {
            // Flips the stored "graphic" flag, and turning it on also sets "effect" to 1. The
            // change needs a restart, so the message's OK runs action 29, which exits.
            bool flag = Storage.LoadInt("graphic") == 1;
            flag = !flag;
            if (flag)
            {
                GameUtil.SaveInt("effect", 1);
            }
            GameUtil.SaveInt("graphic", (sbyte)(flag ? 1 : 0));
            GameMain.ShowMessage("Vui lòng khởi động lại game để thay đổi cấu hình", new MenuButton(Strings.Ok(), this, 29, null));
        }
        if (num == 29)
        {
            Platform.exit();
        }
        if (num == 30)
        {
            ChatPopup.Current = null;
            ServerMessenger.GetInstance().SendTradeRefresh();
        }
        if (num == 31)
        {
            ChatPopup.Current = null;
            FormatUtils.ResetSession();
            LoginScreen2.GetInstance().EnterAltMode();
            LoginScreen2.GetInstance().SwitchToMe();
        }
        // Closes the chest menu and removes the centered button.
        if (num == 32)
        {
            IsInMenu = false;
            CenterButton = null;
        }
        if (num == 33)
        {
            // Key devices open SelectedCell here, as a tap does in HandleSlotMenuInput, then swap
            // the button for one with action 32 in the same place, so the next press closes the
            // menu.
            slotStates[SelectedCell] = 1;
            ServerMessenger.GetInstance().SendRequestInfo();
            Toast.ShowStatus();
            slotChosen = true;
            if (!GameMain.IsTouchDevice)
            {
                slotMenuButton = new MenuButton("Đóng", this, 32, null);
                slotMenuButton.IsHovered = true;
                slotMenuButton.PosX = GameMain.ScreenWidth / 2 - Screen2.ButtonWidth / 2;
                int num4 = 3;
                int num5 = 32;
                int num6 = Screen2.ScreenHeight - num5 * num4 >> 1;
                slotMenuButton.PosY = num6 + 110;
            }
            CenterButton = slotMenuButton;
        }
    }
    /// <summary>
    /// True when any equipped item has Variant 0 or below; empty slots are ignored.
    /// </summary>
    public static bool HasBrokenEquipment()
    {
        for (int i = 0; i < Player.Equipped.Length; i++)
        {
            if (Player.Equipped[i] != null && Player.Equipped[i].Variant <= 0)
            {
                return true;
            }
        }
        return false;
    }
    public const sbyte MaxCount = 100;
    public static int[] RankTable;
    public static ObjectList Overlays = new ObjectList(string.Empty);
    public static ObjectList ChatList = new ObjectList("chatList");
    public static ObjectList NpcList;
    public static TileMap MapLayer;
    public static TileMap ItemMapLayer;
    public HomingMissile[] Effects;
    private CursorController cursor;
    public static PlayerManager UnitManager;
    /// <summary>
    /// Frames left on the speech bubble cooldown; 0 means idle.
    /// </summary>
    private static int bubbleCooldown;
    private static int bubbleCooldownMax = 140;
    public static sbyte LastSkillIndex;
    public static sbyte LastItemIndex;
    public static Texture2 ChestTexture;
    public static TileSheet ChestSprite;
    private int resetCounter;
    private int idleFrames;
    private int lastTouchX;
    private int lastTouchY;
    private int touchStartX;
    private int touchStartY;
    private int dragSteps;
    private int markerFrame;
    private int animFrame;
    /// <summary>
    /// Clock time of a first tap waiting for a second one; 0 when none is pending.
    /// </summary>
    public long LongPressStartTime;
    private bool holdHandled;
    private int pressViewX;
    private int pressViewY;
    private int fadeAlpha;
    public bool IsInMenu;
    private bool slotChosen;
    private bool revealing;
    private int revealTimer;
    private MenuButton slotMenuButton;
    private Item[] slotItems;
    private int keyHighlightTimer;
    public int SelectedCell;
    private int[] slotStates = new int[9];
    private int[] slotFrames = new int[9];
    public int StatusTimer;
    /// <summary>
    /// Index into BattleScene.HudPositions for the HUD focus highlight; -1 shows none.
    /// </summary>
    public static int ActionState;
    private int hudTopY;
    private int hudBottomY;
    private int hudOffset;
}
