/// <summary>
/// Abstract base for effects that are updated and drawn each frame, plus four static lists shared
/// by every subclass.
/// </summary>
public abstract class EffectBase {
    public abstract void Update();

    public abstract void Draw(GuiPainter painter);

    public static ObjectList PendingEffects = new ObjectList();

    public static ObjectList ActiveEffects = new ObjectList();

    public static ObjectList FinishedEffects = new ObjectList();

    public static ObjectList PooledEffects = new ObjectList();
}
