/*
 * Pairs an index with a texture; both fields are public and mutable.
 */
using System;
using UnityEngine;

public class TextureSlot {
    	public int Index;
    public Texture2 Texture;
     public TextureSlot(int index, Texture2 texture) {this.Index = index;this.Texture = texture;}
     
     }
