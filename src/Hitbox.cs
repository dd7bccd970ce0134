/*
 * Plain data holder for a collision box: position, edges, depth, layer, tag, flags, priority and
 * an owning CallbackInvoker are public fields, and each constructor sets only its own group of
 * fields, leaving the others at zero.
 */
using System;
using UnityEngine;

public class Hitbox
{
    public int X;

    public int Y;

    public int Left;

    public int Top;

    public int Right;

    public int Bottom;

    public int Depth;

    public int Layer;

    public int Tag;

    public int Flags;

    public int Priority;

    public CallbackInvoker Owner;

    private int size;

    public Hitbox(int x, int y)
    {
        this.X = x;
        this.Y = y;
    }

    public Hitbox(int x, int y, int size)
    {
        this.X = x;
        this.Y = y;
        this.size = size;
    }

    public Hitbox(int left, int top, int right, int bottom)
    {
        this.Left = left;
        this.Top = top;
        this.Right = right;
        this.Bottom = bottom;
    }
}
