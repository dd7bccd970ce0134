/*
 * Base for drawable game objects: subclasses implement Render, and Register adds the object to
 * GameMain.Layers. RefreshRegistration removes any existing entry before registering again, so the
 * object is never listed twice.
 */
using UnityEngine;

public abstract class Entity
{
    public abstract void Render(GuiPainter painter);

    public virtual void OnSpawn()
    {
    }

    public virtual void Register()
    {
        GameMain.Layers.Add(this);
    }

    public virtual void RefreshRegistration()
    {
        if (GameMain.Layers.Contains(this))
        {
            GameMain.Layers.RemoveItem(this);
        }
        Register();
    }

    public void Deregister()
    {
        if (GameMain.Layers.Contains(this))
        {
            GameMain.Layers.RemoveItem(this);
        }
    }
}
