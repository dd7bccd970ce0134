/*
 * Draws avatar avatarId at x, y inside frame through AvatarManager, passing style through
 * unchanged.
 */
using UnityEngine;

public static class DrawHelper
{
    public static void DrawRect(int avatarId, int x, int y, Rect frame, int style = -1)
    {
        AvatarManager.DrawAvatarWithFrame(avatarId, frame, x, y, style);
        return;
    }
}
