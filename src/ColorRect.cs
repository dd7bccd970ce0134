using UnityEngine;

public class ColorRect
{
    public int X = 0;
    public int Width = 0;
    public int Y = 0;
    public int Height = 0;
    public float Blue = 0.0f;
    public float Red = 0.0f;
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
        // Red sits in the low byte, then green, then blue; 0x0000FF gives Red 255/256, about
        // 0.996.
        int red = color & 255;
        int green = color >> 8 & 255;
        int blue = color >> 16 & 255;
        this.Red = (float)red / 256.0f;
        this.Green = (float)green / 256.0f;
        this.Blue = (float)blue / 256.0f;
        this.Alpha = 255f;
        return;
    }
}
