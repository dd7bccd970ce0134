/*
 * Keeps up to 20 profile records. Below 20 a record is appended; at 20 the last is dropped and the
 * new one goes first. The other members return fixed defaults.
 */
using UnityEngine;

public class SaveController {
    	public void SaveAvatar(ProfileRecord record) {
        if (this.Session.GetCount() < 20) {
            this.Session.Add(record);
            GameUtil.Log("save icon");
            return;
        }
        this.Session.RemoveAt(19);
        this.Session.InsertAt(record, 0);
    }
    public void Reset() {
    }
    public bool CanUnlock(int id) {
        return false;
    }
    public Texture2 GetTexture(int id) {
        return null;
    }
     public ObjectList Session = new ObjectList();
    }
