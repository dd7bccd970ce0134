/// <summary>
/// Receives an integer action id with an object payload. PagedItemPanel implements it and handles
/// ids 1 and 2.
/// </summary>
public interface IActionHandler
{
	void perform(int p0, object p1);
}
