/*
 * Pairs an index and texture with a level and a 7 by 7 TileSheet cut from that texture.
 */
using System;
using UnityEngine;

public class GridSlot {
    public int Index;
    public Texture2 Texture;
    public int Level;
    	public TileSheet Grid;
    
     public GridSlot(int index, Texture2 texture) {this.Index = index;this.Texture = texture;this.Grid = new TileSheet(texture, 7, 7);}
     }
