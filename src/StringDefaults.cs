/// <summary>
/// Static default strings shared as a four-entry label array and two text fields.
/// </summary>
public class StringDefaults
{
	public static string[] DefaultLabels = new string[4] { " ", string.Empty, string.Empty, string.Empty };

	public static string PendingText = string.Empty;

	public static string SelectedText = string.Empty;
}
