/// <summary>
/// Plain holder for four string labels kept in public fields.
/// </summary>
public class LabelSet
{
	public string firstLabel;

	public string secondLabel;

	public string thirdLabel;

	public string fourthLabel;
}
