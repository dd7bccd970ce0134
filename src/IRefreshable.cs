/// <summary>
/// Single-method contract for a void Update call that takes no arguments.
/// </summary>
public interface IRefreshable
{
	void Update();
}
