/// <summary>
/// One chat line from the server (R5, R123): sender id (-1 = server notice), sender name, text,
/// and whether the player has opened it in the message list.
/// </summary>
public class ChatMessage
{
	public int SenderId;

	public string SenderName;

	public string Text;

	public bool IsRead;
}
