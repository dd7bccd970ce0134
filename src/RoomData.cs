/*
 * Plain record of a room's id, text, level, capacity, cost, and locked and visible flags.
 */
using UnityEngine;

public class RoomData
{
    public int Id = 0;
    public string Title = null;
    public string Description = null;
    public int Level = 0;
    public int Capacity = 0;
    public int Cost = 0;
    public bool IsLocked = false;
    public bool IsVisible = false;
}
