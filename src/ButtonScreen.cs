/// <summary>
/// Base for screens with three soft buttons. Draw resets the painter offset and clip to the full
/// screen, then the HUD draws the buttons. HandleKeyCode maps raw key codes into GameMain's KeyHeld
/// and KeyPressed slots. Update fires a button when its slot is pressed or the pointer is released
/// on it, with slots 12, 5 and 13 going to the left, center and right buttons. Update ends by
/// clearing all key state, so a press is seen by one Update only.
/// </summary>
public abstract class ButtonScreen {
    public MenuButton LeftButton;
    public MenuButton CenterButton;
    public MenuButton RightButton;
    public abstract void SwitchToMe();

    public virtual void Draw(GuiPainter graphics) {
        // Adding the negated current offset brings the translation back to zero, so the buttons
        // draw in screen coordinates whatever the previous draw left behind.
        graphics.AddOffset(-graphics.GetOffsetX(), -graphics.GetOffsetY());
        graphics.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        GameMain.Hud.DrawButtons(graphics, LeftButton, CenterButton, RightButton);
    }

    public virtual void HandleKeyCode(int n) {
        // Each pair of codes sets one slot, and codes not listed are ignored. Slots 2 and 8 are
        // set here but Update does not read them.
        switch (n) {
        case -1:
        case -38:
            GameMain.KeyHeld[2] = true;
            GameMain.KeyPressed[2] = true;
            break;
        case -2:
        case -39:
            GameMain.KeyHeld[8] = true;
            GameMain.KeyPressed[8] = true;
            break;
        case -6:
        case -21:
            GameMain.KeyHeld[12] = true;
            GameMain.KeyPressed[12] = true;
            break;
        case -7:
        case -22:
            GameMain.KeyHeld[13] = true;
            GameMain.KeyPressed[13] = true;
            break;
        case -5:
        case 10:
            GameMain.KeyHeld[5] = true;
            GameMain.KeyPressed[5] = true;
            break;
        }
    }

    public virtual void Update() {
        if (this.CenterButton != null) {
            if (GameMain.KeyPressed[5] || Screen2.IsHovered(this.CenterButton)) {
                // The key slot, pointer flags and hover index are cleared before Execute, so the
                // release that fired this button is not taken again by the left and right checks
                // below.
                GameMain.KeyPressed[5] = false;
                GameMain.IsPointerDown = false;
                Screen2.HoveredButton = -1;
                GameMain.IsPointerReleased = false;
                if (this.CenterButton != null) {
                    this.CenterButton.Execute();
                }

                Screen2.HoveredButton = -1;
            }
        }

        if (this.LeftButton != null) {
            if (GameMain.KeyPressed[12] || Screen2.IsHovered(this.LeftButton)) {
                GameMain.KeyPressed[12] = false;
                GameMain.IsPointerDown = false;
                Screen2.HoveredButton = -1;
                GameMain.IsPointerReleased = false;
                if (this.LeftButton != null) {
                    this.LeftButton.Execute();
                }

                Screen2.HoveredButton = -1;
            }
        }

        if (this.RightButton != null) {
            if (GameMain.KeyPressed[13] || Screen2.IsHovered(this.RightButton)) {
                GameMain.KeyPressed[13] = false;
                GameMain.IsPointerDown = false;
                GameMain.IsPointerReleased = false;
                Screen2.HoveredButton = -1;
                if (this.RightButton != null) {
                    this.RightButton.Execute();
                }

                Screen2.HoveredButton = -1;
            }
        }

        // Clearing here drops any press that had no matching button, so it does not carry into the
        // next frame.
        GameMain.ClearKeyState();
        GameMain.ClearKeyHold();
    }
}
