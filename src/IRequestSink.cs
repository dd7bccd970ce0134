/// <summary>
/// Implementers must provide both members.
/// </summary>
public interface IRequestSink
{
	void Accept(IConfirmable p0);

	void ApplyColor(ColorBlock p0);
}
