/// <summary>
/// Single-method contract that hands one string to the implementer's Notify.
/// </summary>
public interface INotifier
{
	void Notify(string p0);
}
