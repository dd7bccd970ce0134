/// <summary>
/// Runs a step-by-step training walkthrough. UpdateTutorial checks the condition for the current
/// StepIndex, and perform handles both dialog button ids and internal advances. Each step either
/// shows a message whose button calls back into perform, or sets the two stepFlags from input and
/// player state and then advances. Steps 4, 5 and 7 instead set awaitingAction and hand completion
/// to CanProceed or a check on player values. HintX and HintY tell DrawHint where to blink the
/// pointer icons, and (0, 0) means no hint.
/// </summary>
public class TrainingTutorial : IActionHandler {
    public int HintX;

    public int HintY;

    /// <summary>
    /// Indexes the message arrays and StepEnabled; -1 marks the walkthrough as finished and stops
    /// both updating and drawing.
    /// </summary>
    public int StepIndex;

    public static Texture2 GuardIcon;

    public bool Disabled;

    /// <summary>
    /// When true, UpdateTutorial skips the per-step setup and only checks the completion condition
    /// for steps 4, 5 and 7.
    /// </summary>
    private bool awaitingAction;

    private int blinkCounter;

    /// <summary>
    /// Steps 4 and 7 clear this when they start waiting and advance only once it becomes true.
    /// </summary>
    public static bool CanProceed;

    /// <summary>
    /// Two progress flags reused by every step, with a meaning that depends on StepIndex; a set
    /// stepFlags[1] also hides the hint in DrawHint.
    /// </summary>
    private bool[] stepFlags = new bool[2];

    public TrainingTutorial() {
        this.StepIndex = 0;
        // The saved value is read only when GameBootstrap2.IsReady is false. A value of 1 disables
        // the walkthrough; -1 or any other value leaves Disabled false.
        if (!GameBootstrap2.IsReady) {
            int a = Storage.LoadInt("trainarm3");
            if (a == -1) {
                this.Disabled = false;
            }
            if (a == 1) {
                this.Disabled = true;
                return;
            }
        } else {
            this.Disabled = true;
        }
    }

    /// <summary>
    /// Fills the static GuardIcon that DrawHint draws for every instance.
    /// </summary>
    public static void LoadGuardIcon() {
        TrainingTutorial.GuardIcon = GameMain.LoadImage("/gui/bantay.png");
    }

    public void UpdateTutorial() {
        if (this.Disabled || this.StepIndex == -1) {
            return;
        }
        this.blinkCounter++;
        if (this.blinkCounter > 5) {
            this.blinkCounter = 0;
        }
        if (this.awaitingAction) {
            switch (this.StepIndex) {
            case 4:
            case 7:
                // Steps 4 and 7 finish through the same advance path as a button press with id
                // 1000.
                if (TrainingTutorial.CanProceed) {
                    this.awaitingAction = false;
                    this.perform(1000, null);
                }
                break;
            case 5:
                // Step 5 completes once eny drops below enz on the active player.
                if (PlayerManager.GetActivePlayer().eny < PlayerManager.GetActivePlayer().enz) {
                    this.awaitingAction = false;
                    this.perform(1000, null);
                }
                break;
            }
        } else {
            switch (this.StepIndex) {
            case 1:
                if (GameMain.IsTouchDevice) {
                    // The hint starts at (17, ScreenHeight - 17) and moves to x 49 once
                    // stepFlags[0] is set. For example, a screen 320 pixels high gives (17, 303)
                    // and then (49, 303).
                    this.HintX = 0;
                    this.HintY = GameMain.ScreenHeight - 34;
                    if (!this.stepFlags[0]) {
                        this.HintX += 17;
                        this.HintY += 17;
                    } else if (!this.stepFlags[1]) {
                        this.HintX += 49;
                        this.HintY += 17;
                    }
                }
                // Only while eno is 1: Direction 2 sets the first flag, and Direction 0 counts
                // only after that, so both directions must be seen in that order.
                if (PlayerManager.GetActivePlayer().eno == 1) {
                    if (PlayerManager.GetActivePlayer().Direction == 2) {
                        this.stepFlags[0] = true;
                    }
                    if (this.stepFlags[0] && PlayerManager.GetActivePlayer().Direction == 0) {
                        this.stepFlags[1] = true;
                    }
                }
                // Advancing waits for GameMain.IsPointerDown to clear, so both flags can be set well before
                // the step moves on.
                if (this.stepFlags[0] && this.stepFlags[1] && !GameMain.IsPointerDown) {
                    this.perform(1000, null);
                    return;
                }
                break;
            case 3:
                if (GameMain.IsTouchDevice) {
                    // Subtracts the view offset from the player's hint point so the hint follows
                    // the view.
                    this.HintX = PlayerManager.GetActivePlayer().TutorialHintX - CursorController.ViewX;
                    this.HintY = PlayerManager.GetActivePlayer().TutorialHintY - CursorController.ViewY;
                }
                // Either dragging the aim, or pressing key 2 or 8 and then releasing both,
                // completes the step.
                if (PlayerManager.GetActivePlayer().IsDraggingAim) {
                    this.stepFlags[1] = true;
                }
                if (GameMain.KeyHeld[2] || GameMain.KeyHeld[8]) {
                    this.stepFlags[0] = true;
                }
                if (this.stepFlags[0]) {
                    if (!GameMain.KeyHeld[2] && !GameMain.KeyHeld[8]) {
                        this.stepFlags[1] = true;
                    }
                }
                if (this.stepFlags[1] && !GameMain.IsPointerDown) {
                    this.perform(1000, null);
                    return;
                }
                break;
            case 4:
                if (GameMain.IsTouchDevice) {
                    this.HintX = GameMain.ScreenWidth - 20;
                    this.HintY = GameMain.ScreenHeight - 17;
                }
                if (PlayerManager.GetActivePlayer().IsFireHeld || GameMain.KeyHeld[5]) {
                    this.stepFlags[0] = true;
                }
                if (this.stepFlags[0]) {
                    if (!PlayerManager.GetActivePlayer().IsFireHeld || !GameMain.KeyHeld[5]) {
                        this.stepFlags[1] = true;
                    }
                }
                // The step does not advance here. It waits in the awaitingAction branch for
                // CanProceed, which is cleared first so it must become true again.
                if (this.stepFlags[0] && this.stepFlags[1]) {
                    this.awaitingAction = true;
                    TrainingTutorial.CanProceed = false;
                    return;
                }
                break;
            case 5:
                // StepEnabled for step 5 is 0, so entering it shows nothing. Its message is shown
                // here instead, with the touch text on every device, and its 1004 button starts
                // the wait for the eny check.
                if (GameMain.ActiveDialog == null) {
                    GameMain.ShowMessage(TrainingTutorial.TouchMessages[this.StepIndex], new MenuButton(string.Empty, this, 1004, null));
                    return;
                }
                break;
            case 6:
                if (GameMain.IsTouchDevice) {
                    this.HintX = 13;
                    this.HintY = 9;
                } else {
                    this.HintX = 13;
                    this.HintY = GameMain.ScreenHeight - 9;
                }
                // Completes once the menu has been opened and then closed again.
                if (GameMain.Menu.isActive) {
                    this.stepFlags[0] = true;
                }
                if (this.stepFlags[0] && !GameMain.Menu.isActive) {
                    this.perform(1000, null);
                    return;
                }
                break;
            case 7:
                if (GameMain.IsTouchDevice) {
                    this.HintX = 0;
                    this.HintY = 0;
                } else if (GameMain.Scene.IsOpen) {
                    this.HintX = 0;
                    this.HintY = 0;
                } else {
                    this.HintX = GameMain.ScreenWidth - 12;
                    this.HintY = GameMain.ScreenHeight - 12;
                }
                // Cursor mode 0 or 9 clears the hint and switches to waiting on CanProceed. It
                // also sets emh false on the active player.
                if (CursorController.CurrentMode == 0 || CursorController.CurrentMode == 9) {
                    this.HintX = 0;
                    this.HintY = 0;
                    this.awaitingAction = true;
                    TrainingTutorial.CanProceed = false;
                    PlayerManager.GetActivePlayer().emh = false;
                    return;
                }
                break;
            case 8:
                if (GameMain.IsTouchDevice) {
                    this.HintX = GameMain.ScreenWidth - 10;
                    this.HintY = 60;
                } else {
                    this.HintX = GameMain.ScreenWidth - 10;
                    this.HintY = 25;
                }
                // perform opened this step's message when it entered step 8, so the step advances
                // once that dialog is dismissed.
                if (GameMain.ActiveDialog == null) {
                    this.perform(1000, null);
                    return;
                }
                break;
            case 9:
                if (GameMain.IsTouchDevice) {
                    this.HintX = GameMain.ScreenWidth - 10;
                    this.HintY = 60;
                } else {
                    this.HintX = GameMain.ScreenWidth - 10;
                    this.HintY = 25;
                }
                if (GameMain.ActiveDialog == null) {
                    // Shown after the step 9 message is dismissed; its 1003 button ends the
                    // walkthrough.
                    GameMain.ShowMessage("Hãy tiêu diệt kẻ thù để vượt qua nhiệm vụ đầu tiên nhé...", new MenuButton(Strings.Yes(), this, 1003, null));
                    return;
                }
                break;
            default:
                if (GameMain.ActiveDialog == null) {
                    // Steps without their own case, such as 0 and 2, show the message for the
                    // device type with a 1000 button, so pressing it advances.
                    GameMain.ShowMessage((!GameMain.IsTouchDevice) ? TrainingTutorial.KeyboardMessages[this.StepIndex] : TrainingTutorial.TouchMessages[this.StepIndex], new MenuButton(string.Empty, this, 1000, null));
                }
                break;
            }
        }
    }

    public void AdvanceStep() {
        // Clearing both flags lets each step reuse stepFlags. Without this, a step could complete
        // at once on flags left over from the step before.
        this.stepFlags[0] = (this.stepFlags[1] = false);
        this.StepIndex++;
    }

    public void DrawHint(GuiPainter a) {
        if (!this.Disabled && this.StepIndex != -1 && TrainingTutorial.StepEnabled[this.StepIndex] != 0 && !this.stepFlags[1]) {
            // Hints appear only when the active player is local, except in steps 8 and 9, which
            // show them regardless.
            if (BattleScene.MatchModel.IsActivePlayerLocal() || this.StepIndex == 8 || this.StepIndex == 9) {
                if (this.HintX != 0 || this.HintY != 0) {
                    int b = this.HintX + a.GetOffsetX();
                    int c = this.HintY + a.GetOffsetY();
                    // Blinks on a six-frame cycle. Frames with remainder 0 to 3 draw the focus
                    // image and the guard icon 12 pixels left of it. The other two frames draw
                    // only the guard, 14 pixels left and 2 pixels up.
                    if (GameMain.FrameCount % 6 < 4) {
                        a.DrawIconAt(BattleScene.FocusImage, b, c, 3, false);
                        a.DrawIconAt(TrainingTutorial.GuardIcon, b - 12, c, 0, false);
                    } else {
                        a.DrawIconAt(TrainingTutorial.GuardIcon, b - 14, c - 2, 0, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Id 1000 closes the dialog and advances, then shows the new step's message with a 1001 button
    /// if its StepEnabled entry is nonzero. Id 1001 only closes the dialog, 1002 turns off training
    /// mode, 1003 finishes and saves, and 1004 closes the dialog and starts waiting.
    /// </summary>
    public void perform(int actionId, object data) {
        if (actionId == 1000) {
            GameMain.ActiveDialog = null;
            this.AdvanceStep();
            if (TrainingTutorial.StepEnabled[this.StepIndex] != 0) {
                string c;
                if (GameMain.IsTouchDevice) {
                    c = TrainingTutorial.TouchMessages[this.StepIndex];
                }
                else {
                    c = TrainingTutorial.KeyboardMessages[this.StepIndex];
                }
                GameMain.ShowMessage(c, new MenuButton(string.Empty, this, 1001, null));
            }
        }
        if (actionId == 1001) {
            GameMain.ActiveDialog = null;
        }
        if (actionId == 1002) {
            BattleScene.IsTrainingMode = false;
        }
        if (actionId == 1003) {
            GameMain.ActiveDialog = null;
            this.StepIndex = -1;
            BattleScene.IsTrainingMode = false;
            // Storing 1 makes the constructor set Disabled in later instances.
            Storage.SaveInt("trainarm3", 1);
        }
        if (actionId == 1004) {
            GameMain.ActiveDialog = null;
            this.awaitingAction = true;
        }
    }

    /// <summary>
    /// Indexed by StepIndex and used on touch devices; step 5 uses it on every device.
    /// </summary>
    public static string[] TouchMessages = new string[]{
        "Chào mừng bạn đến với trại huấn luyện Pháo Thủ Đại Chiến",
        "Bạn hãy bấm phím mũi tên trái phải để di chuyển nhân vật.",
        "Thanh lực màu vàng bên dưới cho biết quãng đường bạn có thể đi.",
        "Kéo nòng nhắm để chỉnh hướng bắn. ",
        "Nhấn và giữ cò súng để canh lực bắn. Thanh lực phía trên hiển thị góc gió và lực của gió",
        "Hãy cố gắng bắn trúng đối thủ của bạn.",
        "Dùng vật phẩm bơm máu để chữa trị các vết thương và tiếp tục cuộc chiến.",
        "Nắm kéo màn hình để quan sát trận địa.",
        "Vũ khí của bạn sẽ có tốc độ nạp đạn, chỉ số này được hiển thị bên góc phải màn hình",
        "chỉ số này sẽ tăng lên sau khi bắn và giảm xuống sau khi chuyển lượt, lượt tiếp theo sẽ thuộc về người có chỉ số tốc độ nạp đạn thấp nhất"
    };

    /// <summary>
    /// Used instead of TouchMessages on non-touch devices, with the same indexing.
    /// </summary>
    public static string[] KeyboardMessages = new string[]{
        "Chào mừng bạn đến với trại huấn luyện Pháo Thủ Đại Chiến",
        "Bạn hãy bấm phím mũi tên trái phải để di chuyển nhân vật.",
        "Thanh lực màu vàng bên dưới cho biết quãng đường bạn có thể đi.",
        "Dùng các phím mũi tên lên xuống để nhắm.",
        "Nhấn và giữ phím giữa để canh lực và bắn.",
        "Hãy cố gắng bắn trúng đối thủ của bạn.",
        "Dùng vật phẩm bơm máu để chữa trị các vết thương và tiếp tục cuộc chiến.",
        "Hãy dùng camera để quan sát địa hình.",
        "Vũ khí của bạn sẽ có tốc độ nạp đạn, chỉ số này được hiển thị bên góc phải màn hình",
        "chỉ số này sẽ tăng lên sau khi bắn và giảm xuống sau khi chuyển lượt, lượt tiếp theo sẽ thuộc về người có chỉ số tốc độ nạp đạn thấp nhất"
    };

    /// <summary>
    /// Indexed by StepIndex. A nonzero entry means the step's message is shown when perform
    /// advances into it, and that DrawHint may draw its hint.
    /// </summary>
    public static int[] StepEnabled = new int[]{
        0,
        1,
        0,
        1,
        1,
        0,
        1,
        1,
        1,
        1,
        1
    };
}
