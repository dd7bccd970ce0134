/*
 * Holds an integer rectangle and a color split from one packed RGB integer into float channels.
 * The constructor stores the bounds and then unpacks the color through SetColor, which can also be
 * called later to recolor the rectangle.
 */
using UnityEngine;

public class ColorRect
{
    public int X = 0;
    public int Width = 0;
    public int Y = 0;
    public int Height = 0;
    public float Red = 0.0f;
    public float Blue = 0.0f;
    public float Green = 0.0f;
    public float Alpha = 0.0f;//color a
    public ColorRect(int x, int y, int width, int height, int color)
    {
        this.X = x;
        this.Y = y;
        this.Width = width;
        this.Height = height;
        this.SetColor(color);
    }

    public void SetColor(int color)
    {
        // Blue sits in the low byte, then green, then red; 0x0000FF gives Blue 255/256, about
        // 0.996.
        int blue = color & 255;
        int green = color >> 8 & 255;
        int red = color >> 16 & 255;
        this.Blue = (float)blue / 256.0f;
        this.Green = (float)green / 256.0f;
        this.Red = (float)red / 256.0f;
        this.Alpha = 255f;
        return;
    }
}
