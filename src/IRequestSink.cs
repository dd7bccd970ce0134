/// <summary>
/// Pairs setting an IConfirmable connection with sending a ColorBlock message.
/// </summary>
public interface IRequestSink
{
	void SetConnection(IConfirmable p0);

	void SendMessage(ColorBlock p0);
}
