/*
 * Runs a short timed flare sequence centered on the screen and draws it. Initialize resets the
 * position and timers. Tick then waits out a start delay, registers up to four Effect bursts,
 * switches to waiting and finally counts down a fade that sets isDone. Initialize never sets the
 * public phase, and Tick fires bursts only while phase is not -1 and fades only while it is 0.
 */
using UnityEngine;

public class SunFlare {
    public sbyte phase = -1;

    public bool isWaiting = true;

    int burstsLeft;

    short savedX;

    short savedY;

    static Texture2 backgroundTexture;

    int[] offsetsX;

    int[] offsetsY;

    int[] pointsX;

    int[] pointsY;

    int mode;

    int startDelay;

    int holdTimer;

    int fadeTimer;

    bool isActive;

    int speed;

    bool hideFrame;

    public bool isDone = true;

    public short alpha;

    public short size;

    public short frame;

    public int centerX;

    public int centerY;

    int radius;

    int angle;

    int startAngle;

    int angleStep;

    int pointCount;

    public ObjectList effects = new ObjectList();

    /// <summary>
    /// Places each point on a circle of radius around the center. The angle is wrapped into [0,
    /// 360), absolute offsets come from GameUtil.Sin and Cos times radius over 1024, and the
    /// quadrant picks their signs, with angles under 180 subtracting from centerY. The angle then
    /// drops by angleStep for the next point.
    /// </summary>
    void UpdatePoints() {
        for (int i = 0; i < offsetsY.Length; i++) {
            if (angle >= 360) {
                angle -= 360;
            }
            if (angle < 0) {
                angle = 360 + angle;
            }
            offsetsY[i] = GameUtil.Abs(radius * GameUtil.Sin(angle) / 1024);
            offsetsX[i] = GameUtil.Abs(radius * GameUtil.Cos(angle) / 1024);
            if (angle < 90) {
                pointsX[i] = centerX + offsetsX[i];
                pointsY[i] = centerY - offsetsY[i];
            } else if (angle >= 90 && angle < 180) {
                pointsX[i] = centerX - offsetsX[i];
                pointsY[i] = centerY - offsetsY[i];
            } else if (angle >= 180 && angle < 270) {
                pointsX[i] = centerX - offsetsX[i];
                pointsY[i] = centerY + offsetsY[i];
            } else {
                pointsX[i] = centerX + offsetsX[i];
                pointsY[i] = centerY + offsetsY[i];
            }
            angle -= angleStep;
        }
    }

    public void Initialize(int mode) {
        this.mode = mode;
        radius = 90;
        centerX = GameMain.HalfWidth;
        centerY = GameMain.HalfHeight;
        pointCount = 1;
        angle = startAngle = 1;
        burstsLeft = 4;
        speed = 1;
        isActive = true;
        isDone = false;
        isWaiting = false;
        // With one point the step is a full turn, so UpdatePoints leaves angle at 1 - 360 = -359,
        // which the next call wraps back to 1.
        angleStep = 360 / pointCount;
        offsetsX = new int[pointCount];
        offsetsY = new int[pointCount];
        pointsX = new int[pointCount];
        pointsY = new int[pointCount];
        UpdatePoints();
        hideFrame = true;
        startDelay = 10;
        holdTimer = 30;
        fadeTimer = 10;
    }

    public void Tick() {
        // Both timers drop by one per Tick and stop at zero. Nothing else runs until startDelay
        // reaches zero, 10 Ticks after Initialize.
        startDelay--;
        if (startDelay < 0) {
            startDelay = 0;
        }
        holdTimer--;
        if (holdTimer < 0) {
            holdTimer = 0;
        }
        if (startDelay != 0) {
            return;
        }
        if (!isWaiting) {
            if (burstsLeft > 0) {
                // One burst fires whenever GameMain.FrameCount is a multiple of 10, so four bursts span
                // at least 30 of its steps.
                if (phase != -1 && GameMain.FrameCount % 10 == 0) {
                    EffectManager.Register(new Effect(21, centerX - 10, centerY + 25, 3, 1, 1));
                    burstsLeft--;
                    return;
                }
            } else if (GameMain.FrameCount % 20 == 0) {
                isWaiting = true;
                return;
            }
        } else {
            if (!isWaiting) {
                return;
            }
            if (phase != 0) {
                return;
            }
            // From 10, fadeTimer needs 61 decrements to fall below -50, which resets phase to -1
            // and sets isDone.
            fadeTimer--;
            if (fadeTimer < -50) {
                fadeTimer = -50;
                phase = -1;
                isDone = true;
            }
        }
    }

    static Texture2 flareTexture = GameMain.LoadImage("/gui/myTexture2dflare.png");

    public void Draw(GuiPainter painter) {
        if (!GameMain.StateFlag1) {
            painter.DrawSprite(backgroundTexture, 0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        }
        // The flare image is drawn only when GameMain.FrameCount is a multiple of 4, which makes it
        // flicker.
        if (GameMain.FrameCount % 4 == 0) {
            painter.DrawIconAt(flareTexture, centerX, centerY + 15, GuiPainter.AlignBottom | GuiPainter.AlignCenterX, true);
        }
        if (!hideFrame) {
            SpriteCache.DrawSprite(painter, (int)frame, (float)centerX, (float)centerY, 0, GuiPainter.AlignCenterY | GuiPainter.AlignCenterX, true);
        }
        Debug.Log(frame);
    }
}
