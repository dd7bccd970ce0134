/// <summary>
/// Keeps the live effects in one static list and runs them. Register adds an effect unless effects
/// are disabled or one with the same EffectId is already present. Each draw method renders the
/// effects of one layer, and UpdateAll advances every effect. Effects may remove themselves from
/// this list during their own Update.
/// </summary>
public class EffectManager {
    public static ObjectList effects = new ObjectList();

    /// <summary>
    /// Only the first effect per EffectId is kept; a later one with the same id is dropped
    /// silently.
    /// </summary>
    public static void Register(Effect effect) {
        if (!BackgroundRenderer.IsDisabled) {
            for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
                if (((Effect)EffectManager.effects.GetAt(i)).EffectId == effect.EffectId) {
                    return;
                }
            }

            EffectManager.effects.Add(effect);
        }
    }

    public static void Unregister(int n) {
        if (FindById(n) != null) {
            // Only the first match is removed; FindById runs once to test and once more to remove.
            EffectManager.effects.RemoveItem(FindById(n));
        }
    }

    public static Effect FindById(int n) {
        for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
            Effect effect = (Effect)EffectManager.effects.GetAt(i);
            if (effect.EffectId == n) {
                return effect;
            }
        }

        return null;
    }

    /// <summary>
    /// Draws the effects whose Layer equals the negated group, so group 2 draws layer -2, shifted
    /// by the given offset.
    /// </summary>
    public static void NotifyGroup(GuiPainter g, int offsetX, int offsetY, int group) {
        for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
            if (((Effect)EffectManager.effects.GetAt(i)).Layer == -group) {
                ((Effect)EffectManager.effects.GetAt(i)).DrawAt(g, offsetX, offsetY);
            }
        }
    }

    public static void DrawBehind(GuiPainter g) {
        for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
            if (((Effect)EffectManager.effects.GetAt(i)).Layer == 0) {
                ((Effect)EffectManager.effects.GetAt(i)).DrawAtBack(g);
            }
        }
    }

    public static void DrawFront(GuiPainter g) {
        for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
            if (((Effect)EffectManager.effects.GetAt(i)).Layer == 1) {
                ((Effect)EffectManager.effects.GetAt(i)).Draw(g);
            }
        }
    }

    public static void DrawOverlay(GuiPainter g) {
        for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
            if (((Effect)EffectManager.effects.GetAt(i)).Layer == 2) {
                ((Effect)EffectManager.effects.GetAt(i)).Draw(g);
            }
        }
    }

    public static void DrawTop(GuiPainter g) {
        for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
            if (((Effect)EffectManager.effects.GetAt(i)).Layer == 3) {
                ((Effect)EffectManager.effects.GetAt(i)).Draw(g);
            }
        }
    }

    public static void UpdateAll() {
        // The count is read again on each pass because an effect's Update can remove it from this
        // list.
        for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
            ((Effect)EffectManager.effects.GetAt(i)).Update();
        }
    }

    /// <summary>
    /// Matches on TypeId, not EffectId, and returns the first hit or null.
    /// </summary>
    public static Effect FindByType(int n) {
        for (int i = 0; i < EffectManager.effects.GetCount(); i++) {
            if (((Effect)EffectManager.effects.GetAt(i)).TypeId == n) {
                return (Effect)EffectManager.effects.GetAt(i);
            }
        }

        return null;
    }
}
