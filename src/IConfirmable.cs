/// <summary>
/// Four-call contract: Apply takes a ColorBlock, while Cancel, Confirm and Dismiss take no
/// arguments.
/// </summary>
public interface IConfirmable
{
	void Apply(ColorBlock p0);

	void Cancel();

	void Confirm();

	void Dismiss();
}
