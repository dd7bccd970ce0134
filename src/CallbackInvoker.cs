/*
 * Holds three public delegate fields; each Raise method invokes its matching delegate directly,
 * passing arguments unchanged.
 */
using UnityEngine;

public class CallbackInvoker
{
    public NoArgCallback OnCompleted;

    public DrawHandler OnRequest;

    public IntCallback OnIndex;

    /// <summary>
    /// If the delegate is unassigned, this call throws NullReferenceException.
    /// </summary>
    public void RaiseCompleted()
    {
        OnCompleted();
    }

    public void RaiseRequest(GuiPainter painter, int first, int second)
    {
        OnRequest(painter, first, second);
    }

    public void RaiseIndex(int index)
    {
        OnIndex(index);
    }
}
