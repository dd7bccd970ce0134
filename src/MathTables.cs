/// <summary>
/// Text helper for quest texts the server sends (R118): never null, line breaks in one form.
/// </summary>
public class MathTables
{
	public static string ncr(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		return text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\\n", "\n");
	}
}
