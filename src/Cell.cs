/*
 * Holds shared static state: a labelled cell position, five panel device slots, and the active
 * touch keyboard along with the routine that closes it.
 */
using System;
public class Cell {
    public sbyte X;
    public sbyte Y;
    public string Label;
}
public class Panels {
    public static DeviceModel PrimaryPanel;
    public static DeviceModel SecondaryPanel;
    public static DeviceModel TertiaryPanel;
    public static DeviceModel QuaternaryPanel;
    public static DeviceModel QuinaryPanel;
}
public class KeyboardHelper {
    public static TouchKeyboard ActiveKeyboard;
    public static int PendingCount;
    public static int StateIdle = 1;
    public static int StateActive = 2;
    private static MenuButton menuButton;
    /// <summary>
    /// Acts only on a multiline keyboard. It passes the keyboard's text to the menu button if one
    /// is set, then clears the text and drops the reference. Any exception is logged with its stack
    /// trace instead of propagating.
    /// </summary>
    public static void CloseKeyboard() {
        try {
            if (ActiveKeyboard != null && ActiveKeyboard.IsMultiline) {
                if (menuButton != null) {
                    menuButton.RaiseSelected(ActiveKeyboard.Text);
                }
                ActiveKeyboard.Text = string.Empty;
                ActiveKeyboard = null;
            }
        } catch (Exception e) {
            Logger.LogError("ipKeyboard: " + e.StackTrace);
        }
    }
}
